/*
 * Static helpers for a Revit add-in: licence bookkeeping against a remote licence service,
 * connectivity probing, URL-safe Base64, string and file-name helpers, unit conversion and ribbon
 * panel lookup. Licence state lives in two local files whose paths come from App, and in static
 * App fields (licBorrowed, subscrId, licConnectFailed) that these methods set. Each licence call
 * first probes connectivity with MachineIsOnline, then builds a query URL and sends it through
 * RequestWithRetries. That call returns a RetriedResponse holding either the server text and
 * status, or the errorStr sentinel with RequestTimeout after three failed tries. A connection
 * failure is reported back through DomainOfflineAlert, which also raises App.licConnectFailed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RvFamilyPurge.Components
{
    class Utils
    {
        /// <summary>
        /// Returned by GetSubscrId when no licence file exists, so callers compare against it to
        /// detect that no id is stored.
        /// </summary>
        public static string defaultStr = "Not found";
        /// <summary>
        /// Sentinel body that RequestWithRetries returns when every attempt threw; callers compare
        /// StringResponse to it to tell a connection failure apart from an HTTP status.
        /// </summary>
        public static string errorStr = "CONNECTION FAILED";

        /// <summary>
        /// The version comes from the assembly's AssemblyConfigurationAttribute, trimmed. The
        /// attribute must be present: otherwise the as-cast yields null and reading Configuration
        /// throws.
        /// </summary>
        public static string GetIntendedRevitVersion()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyConfigurationAttribute));
            AssemblyConfigurationAttribute versionAttribute = attribute as AssemblyConfigurationAttribute;
            string revitVersion = versionAttribute.Configuration.Trim();
            return revitVersion;
        }

        /// <summary>
        /// HasBorrowedLicense reads this file back, and ReturnLicense later overwrites it with
        /// "No".
        /// </summary>
        public static void LogBorrowedLicense()
        {
            File.WriteAllText(App.licBorrowedFilePath, "Yes");
        }

        /// <summary>
        /// Overwrites any earlier id; GetSubscrId reads the text back verbatim, without trimming.
        /// </summary>
        public static void LogSubscrId(string subscr_id)
        {
            File.WriteAllText(App.licFilePath, subscr_id);
        }

        /// <summary>
        /// Returns the stored id, or defaultStr when the licence file is missing.
        /// </summary>
        public static string GetSubscrId(string intendedVersion)
        {
            if (File.Exists(App.licFilePath))
            {
                string subscrId = File.ReadAllText(App.licFilePath);

                return subscrId;
            }

            return defaultStr;
        }

        /// <summary>
        /// The match ignores case, so "Yes" and "TRUE" both count, but there is no trimming: "yes"
        /// followed by a newline, the "No" written by ReturnLicense, or a missing file all give
        /// false.
        /// </summary>
        public static bool HasBorrowedLicense()
        {
            if (File.Exists(App.licBorrowedFilePath))
            {
                string borrowInfo = File.ReadAllText(App.licBorrowedFilePath).ToLower();
                if (borrowInfo == "yes" || borrowInfo == "true")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Return a borrowed single license.
        /// </summary>
        public static void ReturnLicense(string subscrId)
        {
            // When offline, the method returns before any request, so the borrow file stays
            // unchanged and HasBorrowedLicense still reports true.
            if (!MachineIsOnline())
            {
                TaskDialog.Show("RV RoomLink", "Can't return license without Internet. Please reconnect to the Internet, then close and reopen Revit.");
                return;
            }

            // EscapeUriString percent-encodes characters such as spaces in the id or product name
            // so the query stays a valid URI.
            string urlStr = Uri.EscapeUriString("https://lorlato.com/ipn/lic_return.php?subscr_id=" + subscrId + "&product=" + App.fullAppName);

            var response = RequestWithRetries(urlStr);
            // Only a 200 status clears the borrowed flag on disk. Any other status is left silent
            // unless the body is the errorStr sentinel, which triggers the offline report.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                File.WriteAllText(App.licBorrowedFilePath, "No");
            }
            else if (response.StringResponse == errorStr)
            {
                DomainOfflineAlert(App.subscrId, "Return License", "Connection failed");
            }
        }

        /// <summary>
        /// This method borrows a license, if one is available. The return value is true if the function is successful
        /// otherwise it is false.
        /// </summary>
        public static bool BorrowLicense(bool firstRun, string subscrId, string licType, string domainName, int usedSeatCount)
        {
            // When the connectivity probe fails, the method returns false before building any
            // request.
            if (!MachineIsOnline())
            {
                TaskDialog.Show("Can't obtain license without Internet", "Please reconnect to the Internet and try again");
                return false;
            }

            // The domain name is sent in URL-safe Base64 so characters such as backslashes or dots
            // survive inside the query string.
            string urlStr = Uri.EscapeUriString("https://lorlato.com/ipn/lic_borrow_b64.php?subscr_id=" + subscrId
                                                                                      + "&lic_type=" + licType
                                                                                      + "&first_run=" + firstRun.ToString()
                                                                                      + "&domain_name=" + Base64Encode(domainName)
                                                                                      + "&usedSeatCount=" + usedSeatCount.ToString()
                                                                                      + "&product=" + App.fullAppName);

            var response = RequestWithRetries(urlStr);
            // Checks run in order: 404, then 500, then the connection-failure sentinel. Any other
            // outcome falls through and is treated as a successful borrow.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                System.Windows.MessageBox.Show("Invalid license key.");
                return false;
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");

                return false;
            }
            else if (response.StringResponse == errorStr)
            {
                DomainOfflineAlert(App.subscrId, "Borrow License", "Connection failed");
                return false;
            }

            // In-memory App state is updated first and then persisted, so a later session sees the
            // borrow through HasBorrowedLicense.
            App.licBorrowed = true;
            App.subscrId = subscrId;
            LogBorrowedLicense();

            return true;
        }

        /// <summary>
        /// Network activation uses the same endpoint with lic_type Network and first_run True,
        /// identifying the machine by its domain name.
        /// </summary>
        public static bool InitiateNetworkLicense(string subscrId, int usedSeatCount, string domainName)
        {
            if (!MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
            }

            string urlStr = Uri.EscapeUriString("https://lorlato.com/ipn/lic_borrow_b64.php?subscr_id=" + subscrId
                                                                                              + "&lic_type=" + "Network"
                                                                                              + "&first_run=" + "True"
                                                                                              + "&usedSeatCount=" + usedSeatCount.ToString()
                                                                                              + "&domainName=" + Base64Encode(domainName)
                                                                                              + "&product=" + App.fullAppName);

            var response = RequestWithRetries(urlStr);
            // Only a 200 status counts as success here. No App field or local file is updated, so
            // recording the licence is left to the caller.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    System.Windows.MessageBox.Show("Invalid license key.");
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    System.Windows.MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");
                }
                else if (response.StringResponse == errorStr)
                {
                    DomainOfflineAlert(App.subscrId, "Initiate Network License", "Connection failed");
                }

                return false;
            }
        }

        /// <summary>
        /// Single-seat activation identifies the machine by five hardware ids, each Base64-encoded
        /// into the query.
        /// </summary>
        public static bool InitiateSingleLicense(string subscrId, int usedSeatCount, string biosId, string boardId, string cpuId, string diskId, string vidId)
        {
            if (!MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
            }

            string urlStr = Uri.EscapeUriString("https://lorlato.com/ipn/lic_borrow_b64.php?subscr_id=" + subscrId
                                                                                              + "&lic_type=" + "Single"
                                                                                              + "&first_run=" + "True"
                                                                                              + "&usedSeatCount=" + usedSeatCount.ToString()
                                                                                              + "&biosId=" + Base64Encode(biosId)
                                                                                              + "&boardId=" + Base64Encode(boardId)
                                                                                              + "&cpuId=" + Base64Encode(cpuId)
                                                                                              + "&diskId=" + Base64Encode(diskId)
                                                                                              + "&vidId=" + Base64Encode(vidId)
                                                                                              + "&product=" + App.fullAppName);

            var response = RequestWithRetries(urlStr);
            // Status handling matches InitiateNetworkLicense: true only on 200, otherwise one
            // message chosen by status or the sentinel, then false.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    System.Windows.MessageBox.Show("Invalid license key.");
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    System.Windows.MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");
                }
                else if (response.StringResponse == errorStr)
                {
                    DomainOfflineAlert(App.subscrId, "Initiate Single License", "Connection failed");
                }

                return false;
            }
        }

        /// <summary>
        /// The flag is set before the report is sent, so it holds even when the report itself
        /// cannot reach the server.
        /// </summary>
        public static void DomainOfflineAlert(string subscrId, string failedAction, string message)
        {
            App.licConnectFailed = true;

            string urlStr = Uri.EscapeUriString("https://lorlato.com/ipn/lic_offline.php?subscr_id=" + subscrId + "&failed_action=" + failedAction + "&message=" + message);
            // Going through RequestWithRetries means one report can add up to three more attempts
            // and several seconds of waiting; the response is not inspected.
            var response = RequestWithRetries(urlStr);
        }

        // Get current computer's domain
        public static string GetDomainName()
        {
            string domainName = "";
            try
            {
                // On a machine that is not joined to a domain, GetComputerDomain throws, and the
                // user's logon domain from Environment.UserDomainName is used instead.
                domainName = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;
            }
            catch (Exception)
            {
                domainName = Environment.UserDomainName;
            }

            return domainName;
        }

        /// <summary>
        /// Return a string that contains only alphanumeric characters
        /// </summary>
        /// <param name="str">The string to clean</param>
        public static string CleanString(string str)
        {
            // Whitespace is removed first, then the loop keeps only ASCII letters and digits; for
            // example "Ab-1 é" becomes "Ab1".
            str = Regex.Replace(str, @"\s+", "");

            StringBuilder strBuilder = new StringBuilder(); 
            for (int i = 0; i < str.Length; i++)
            {
                if ((str[i] >= '0' && str[i] <= '9') || (str[i] >= 'A' && str[i] <= 'Z') || (str[i] >= 'a' && str[i] <= 'z'))
                {
                    strBuilder.Append(str[i]);
                }
            }
            return strBuilder.ToString();
        }

        public static bool MachineIsOnline()
        {
            // Three public sites are tried in turn; the first that opens a stream returns true,
            // and false comes only when all three throw. Each probe waits on WebClient's default
            // timeout, so a fully offline machine can block here for a while.
            try
            {
                // Try Google
                using (System.Net.WebClient client = new System.Net.WebClient())
                using (client.OpenRead("http://google.com/generate_204"))
                    return true;
            }
            catch
            {
                // Try Twitter
                try
                {
                    using (System.Net.WebClient client = new System.Net.WebClient())
                    using (client.OpenRead("https://twitter.com/home"))
                        return true;
                }
                catch (Exception)
                {
                    // Try Facebook
                    try
                    {
                        using (System.Net.WebClient client = new System.Net.WebClient())
                        using (client.OpenRead("https://www.facebook.com/"))
                            return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        public static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI; UriBuilder.Path keeps escapes such as "%20", which are
            // decoded before the folder of the add-in DLL is taken.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Add spaces to a CamelCase string (sentence)
        /// </summary>
        public static string AddSpacesToSentence(string text, bool preserveAcronyms)
        {
            // Null, empty or whitespace-only input yields an empty string, which also guards the
            // text[0] access below.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            StringBuilder newText = new StringBuilder(text.Length * 2);
            newText.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                // A space goes before an upper-case letter that follows a lower-case letter, or
                // that ends an acronym when preserveAcronyms is set. "camelCase" gives "camel
                // Case". With preserveAcronyms, "HTMLParser" gives "HTML Parser": P follows
                // upper-case L and precedes lower-case a. Without preserveAcronyms it stays
                // unchanged.
                if (char.IsUpper(text[i]))
                    if ((text[i - 1] != ' ' && !char.IsUpper(text[i - 1])) ||
                        (preserveAcronyms && char.IsUpper(text[i - 1]) && i < text.Length - 1 && !char.IsUpper(text[i + 1])))
                        newText.Append(' ');
                newText.Append(text[i]);
            }
            return newText.ToString();
        }

        /// <summary>
        /// Make a request to web server with 3 trials in case of connection/web server errors.
        /// </summary>
        /// <param name="url">URL to request</param>
        /// <returns>Server response text and status code</returns>
        public static RetriedResponse RequestWithRetries(string url)
        {
            // Sentinel starting values: if every attempt throws, the caller receives errorStr with
            // RequestTimeout.
            string requestResponse = Utils.errorStr;
            System.Net.HttpStatusCode responseCode = System.Net.HttpStatusCode.RequestTimeout;
            int retries = 0;
            while (retries < 3)
            {
                try
                {
                    // The counter is incremented before the request, so waits after failures grow
                    // as 1, 2 and 3 seconds. The third wait happens even though no attempt follows
                    // it.
                    retries++;
                    var webRequest = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                    using (var webResponse = webRequest.GetResponse() as System.Net.HttpWebResponse)
                    {
                        responseCode = webResponse.StatusCode;
                        var sr = new StreamReader(webResponse.GetResponseStream());
                        requestResponse = sr.ReadToEnd();

                        // The first attempt that does not throw returns immediately with its
                        // status and body.
                        return new RetriedResponse(requestResponse, responseCode);
                    }
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(1000 * retries);
                }
            }

            // Tried 3 times without success
            return new RetriedResponse(requestResponse, responseCode);
        }

        static char[] padding = { '=' };

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            // URL-safe Base64 without padding: "+" becomes "-", "/" becomes "_", and trailing "="
            // are dropped; for example "ab" becomes "YWI=", then "YWI".
            return System.Convert.ToBase64String(plainTextBytes).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
        }
        public static string Base64Decode(string base64EncodedData)
        {
            string incoming = base64EncodedData.Replace('_', '/').Replace('-', '+');
            // Padding is rebuilt from the length mod 4: a remainder of 2 adds "==" and 3 adds "=".
            // A remainder of 1 is never valid Base64, and FromBase64String throws. For example
            // "YWI" has length 3, becomes "YWI=" and decodes to "ab".
            switch (base64EncodedData.Length % 4)
            {
                case 2: incoming += "=="; break;
                case 3: incoming += "="; break;
            }
            var base64EncodedBytes = Convert.FromBase64String(incoming);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Return the LorlaTo ribbon panel. It is created if not exists.
        /// </summary>
        public static RibbonPanel GetRibbonPanel(UIControlledApplication uiControlledApp)
        {
            RibbonPanel ribbonPanel = null;

            // Try to locate existed panel
            var ribbonPanels = uiControlledApp.GetRibbonPanels();
            // The lookup is by exact panel name. Repeated calls therefore reuse one panel instead
            // of creating duplicates.
            foreach (var rPanel in ribbonPanels)
            {
                if (rPanel.Name == "LorlaTo")
                {
                    ribbonPanel = rPanel;
                    break;
                }
            }

            // If the panel wasn't found - create new panel
            if (ribbonPanel == null)
            {
                ribbonPanel = uiControlledApp.CreateRibbonPanel("LorlaTo");
            }

            return ribbonPanel;
        }

        public static List<string> GetCommonNames(List<List<string>> lists)
        {
            // The lists are intersected one by one; Intersect also drops duplicates and keeps the
            // first list's order. For example [[a,b,b,c],[b,c,d]] gives [b,c]. An empty outer list
            // gives an empty result, while a single list is returned as is, duplicates included.
            List<string> commonNames = lists.FirstOrDefault();
            if (commonNames == null) return new List<string>();
            for (int i = 1; i < lists.Count; i++) commonNames = commonNames.Intersect(lists[i]).ToList();
            return commonNames;
        }

        /// <summary>
        /// A convenient way to convert length values in millimeters to
        /// Revit internal units.
        /// </summary>
        public static double LengthFromMM(double val)
        {
            // Revit's internal length unit is decimal feet, so 304.8 mm converts to 1.0.
            return UnitUtils.ConvertToInternalUnits(val, UnitTypeId.Millimeters);
        }

        /// <summary>
        /// Determine if a Revit file path is a backup file
        /// </summary>
        public static bool IsBackupFile(string fPath)
        {
            // Backup copies carry a numbered segment before the extension. For "Model.0003.rvt"
            // the name "Model.0003" splits into "Model" and "0003", whose last part matches four
            // digits, so the result is true. "Model.rvt" has no dot in its name and gives false.
            // The regex is unanchored, so any last segment containing four consecutive digits also
            // qualifies.
            string fName = Path.GetFileNameWithoutExtension(fPath);
            if (fName.Contains("."))
            {
                List<string> fNameParts = fName.Split(".".ToCharArray()).ToList();
                List<string> fNamePartsClean = fNameParts.Where(s => !String.IsNullOrWhiteSpace(s)).ToList();
                if (fNamePartsClean.Count > 1)
                {
                    string lastNamePart = fNamePartsClean[fNamePartsClean.Count - 1];
                    if (Regex.Match(lastNamePart, @"\d{4}").Success)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

/*
 * Works out a machine's licence state from a web licensing service and returns it as a
 * LicCheckResult. Verify goes on only if the machine is online, and then takes one of two paths.
 * With no stored subscription id, it asks the first-run endpoint about a trial for this domain and
 * hardware. Otherwise it queries the licence endpoint, checks the seat counts, then checks the
 * domain (Network) or the hardware fingerprint through SameHardware (Single), and finally leaves
 * the verdict to Utils.BorrowLicense. Responses are matched by marker substrings before any JSON
 * is parsed.
 */
using Newtonsoft.Json.Linq;
using RvFamilyPurge.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace RvFamilyPurge.Components
{
    public static class WebLicenceCheck
    {
        public static LicCheckResult Verify(string intendedVersion)
        {
            if (!Utils.MachineIsOnline())
            {
                return LicCheckResult.NoInternet;
            }


            string subscrId = Utils.GetSubscrId(intendedVersion);

            // Either the default placeholder or null counts as no stored key, and the call is
            // handled as a first-run trial check.
            if (subscrId == Utils.defaultStr || subscrId == null)
            {
                string computerDomain = Utils.GetDomainName();
                string hardwareIdStr = String.Join(" ", HardwareId.GetHardwareIds());

                string firstRunUrl = Uri.EscapeUriString("https://licensing.example/ipn/lic_firstRun_check.php?"
                + "product_family=" + App.productFamily
                + "&domain_name=" + Utils.Base64Encode(computerDomain)
                + "&hardware_id=" + Utils.Base64Encode(hardwareIdStr)
                );

                RetriedResponse result = Utils.RequestWithRetries(firstRunUrl);
                string firstRunResponse = result.StringResponse;

                // Markers are tested in order and the first hit wins, so a body containing both
                // FAILED and TRIAL EXPIRED gives Unknown; a body matching none of them gives
                // NotFound.
                if (firstRunResponse.Contains("NO TRIAL FOUND")) return LicCheckResult.FirstRun;
                if (firstRunResponse.Contains("FAILED")) return LicCheckResult.Unknown;
                if (firstRunResponse.Contains("TRIAL EXPIRED")) return LicCheckResult.TrialExpired;
                if (firstRunResponse.Contains("VALID TRIAL")) return LicCheckResult.Valid;

                return LicCheckResult.NotFound;
            }

            string url = Uri.EscapeUriString("https://licensing.example/ipn/lic_check.php?"
                + "subscr_id=" + subscrId
                + "&rv_version=" + intendedVersion
                + "&product=" + App.fullAppName);

            RetriedResponse response = Utils.RequestWithRetries(url);
            // A failed request does not deny access: the id is stored in App, the borrow is logged
            // and Valid is returned without any seat, domain or hardware check.
            if (response.StringResponse == Utils.errorStr)
            {
                MessageBox.Show("License use permitted");
                Utils.DomainOfflineAlert(subscrId, "Verify License", "Connection failed");
                // Allow the license to be used during unexpected Internet outage such as corporate network outage
                App.licBorrowed = true;
                App.subscrId = subscrId;
                Utils.LogBorrowedLicense();

                return LicCheckResult.Valid;
            }

            string json = response.StringResponse;
            // An empty body counts as an unknown key, and only a body matching none of the markers
            // reaches JSON parsing.
            if (json.Length == 0) return LicCheckResult.NotFound;
            if (json.Contains("WRONG REVIT VERSION")) return LicCheckResult.WrongVersion;
            if (json.Contains("EXPIRED")) return LicCheckResult.Expired;
            if (json.Contains("LICENSE KEY NOT FOUND")) return LicCheckResult.NotFound;

            JObject o = JObject.Parse(json);
            // Every value is read as a string, so seat_count and seats_in_use must hold integer
            // text or int.Parse throws.
            Dictionary<string, string> dict = o.ToObject<Dictionary<string, string>>();

            string licType = dict["lic_type"];      // single (hardware linked) or network (tied to user's domain)
            int seatCount = int.Parse(dict["seat_count"]);
            int seatsInUse = int.Parse(dict["seats_in_use"]);
            string domainName = "";

            // Only the two known licence types are refused when full; any other lic_type skips
            // both branches below and reaches BorrowLicense with an empty domain.
            if (seatsInUse >= seatCount)
            {
                if (licType == "Network")
                {
                    return LicCheckResult.NoFreeNetworkLicense;
                }
                else if (licType == "Single")
                {
                    return LicCheckResult.NoFreeSingleLicense;
                }
            }


            // For example, with seat_count 5 and seats_in_use 3 the check continues here. The
            // domain comparison is case-sensitive, but a recorded "any" in any letter case matches
            // every machine.
            if (licType == "Network")      // seatsInUse < seatCount
            {
                domainName = dict["domain_name"];
                if (domainName == null) return LicCheckResult.NotFound;
                if (domainName != Utils.GetDomainName())
                {
                    if (domainName.ToLower() != "any")
                    {
                        return LicCheckResult.WrongDomain;
                    }
                }
            }
            else if (licType == "Single")
            {
                string hardwareIdStr = dict["hardware_id"];
                if (hardwareIdStr == null) return LicCheckResult.NotFound;
                if (!WebLicenceCheck.SameHardware(hardwareIdStr))
                {
                    return LicCheckResult.HardwareChanged;
                }
            }

            bool validLicense = Utils.BorrowLicense(false, subscrId, licType, domainName, seatsInUse);

            if (validLicense) return LicCheckResult.Valid;
            else return LicCheckResult.Unknown;
        }

        /// <summary>
        /// A value of "any" matches every machine. On a mismatch, this machine's ids are joined and
        /// stored in App.newHardwareId before false is returned.
        /// </summary>
        public static bool SameHardware(string webIdStr)
        {
            if (webIdStr.ToLower() == "any")
            {
                return true;
            }

            List<string> webIds = webIdStr.Split(' ').ToList();
            List<string> appIds = HardwareId.GetHardwareIds();

            // Intersect removes duplicates, and the ratio is taken over this machine's id count: 3
            // shared ids out of 5 gives 0.6 and passes, while 2 out of 5 gives 0.4 and fails.
            List<string> commonIds = webIds.Intersect(appIds).ToList();

            // It's a match if 0.6 = 60% of the hardware fingerprints match with the web's recorded hardware fingerprints
            if (Convert.ToDouble(commonIds.Count) / appIds.Count < 0.6)
            {
                App.newHardwareId = String.Join(" ", appIds);
                return false;
            }
            return true;
        }
    }
}

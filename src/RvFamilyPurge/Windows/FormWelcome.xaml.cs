/*
 * Licence welcome window shown inside Revit, where the user can apply a licence key, start a trial
 * or open the purchase page. Applying a key queries the same licence endpoint as
 * WebLicenceCheck.Verify. It then applies the Single or Network rules and, once a seat is
 * obtained, closes the window and calls App.GrantAccess. Starting a trial sends this machine's
 * domain and hardware ids to the trial endpoint and, on success, grants access by raising a string
 * event through App.stringEventHandler. The UIApplication is kept in a static field, so every new
 * window overwrites the value shared by all instances.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RvFamilyPurge.Components;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RvFamilyPurge.Windows
{
    public partial class FormWelcome : Window
    {
        public static UIApplication _uiapp;

        /// <summary>
        /// Input the parameters if required
        /// </summary>
        public FormWelcome(UIApplication uiapp)
        {
            _uiapp = uiapp;
            InitializeComponent();
        }

        /// <summary>
        /// The borrowed flag is set before the event is raised and stays set even if raising fails;
        /// in that case the window stays open and the error text is shown.
        /// </summary>
        public void GrantTrialAccess()
        {
            App.licBorrowed = true;
            try
            {
                App.stringEventHandler.Raise("GrantTrialAccess");
                this.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@licensing.example" + System.Environment.NewLine +
                    System.Environment.NewLine + "Error Detail:" + System.Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Checks a typed key against the service and, once a seat is obtained, grants access.
        /// Every refusal found here shows a message and returns without changing App state.
        /// </summary>
        private void ApplyKeyButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
                return;
            }

            // Surrounding whitespace is trimmed, so a pasted key with stray spaces is still sent
            // as the bare key.
            string key = licKeyTextBox.Text.Trim();
            string url = Uri.EscapeUriString("https://licensing.example/ipn/lic_check.php?"
              + "subscr_id=" + key
              + "&rv_version=" + App.intendedVersion
              + "&product=" + App.fullAppName);

            RetriedResponse response = Utils.RequestWithRetries(url);
            // After the offline alert, the handler keeps going with the same response text.
            if (response.StringResponse == Utils.errorStr)
            {
                Utils.DomainOfflineAlert(App.subscrId, "Apply License Key", "Connection failed");
            }

            string json = response.StringResponse;

            // Marker order matters: a body containing both WRONG REVIT VERSION and EXPIRED is
            // reported as the wrong version, and an expired key ends the handler without any JSON
            // being parsed.
            if (json.Contains("LICENSE KEY NOT FOUND"))
            {
                MessageBox.Show("No payment linked to this license key or this key is for different Revit version. Please check.");
                return;
            }
            else if (json.Contains("WRONG REVIT VERSION"))
            {
                MessageBox.Show("This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.");
                return;
            }
            else if (json.Contains("EXPIRED"))
            {
                MessageBox.Show("License key expired. Please buy a new one.");
            }
            else
            {
                JObject o = JObject.Parse(json);
                Dictionary<string, string> dict = o.ToObject<Dictionary<string, string>>();

                int seatCount = int.Parse(dict["seat_count"]);
                int seatsInUse = int.Parse(dict["seats_in_use"]);
                string lic_type = dict["lic_type"];
                string domainName = dict["domain_name"];

                bool borrowed = false;

                // A Single key is refused when its seats are full. If the key already records a
                // hardware id, this machine must match it; if not, a new binding is started from
                // this machine's five ids.
                if (lic_type == "Single")
                {
                    if (seatsInUse >= seatCount)
                    {
                        MessageBox.Show("Can't obtain your Single license because another computer is using it.");
                        return;
                    }

                    string hardwareIdStr = dict["hardware_id"];

                    if (hardwareIdStr != null)
                    {
                        if (!WebLicenceCheck.SameHardware(hardwareIdStr))
                        {
                            MessageBox.Show("This is not the same computer linked to this Single license.");
                            return;
                        }
                        else
                        {
                            // A matching machine is accepted here without calling BorrowLicense.
                            borrowed = true;
                        }
                    }
                    else
                    {
                        // The five ids are read one by one and passed to InitiateSingleLicense as
                        // separate values, unlike the single space-joined string that SameHardware
                        // compares.
                        string biosId = HardwareId.biosId();
                        string boardId = HardwareId.boardId();
                        string cpuId = HardwareId.cpuId();
                        string diskId = HardwareId.diskId();
                        string vidId = HardwareId.vidControllerId();

                        borrowed = Utils.InitiateSingleLicense(key, seatsInUse, biosId, boardId, cpuId, diskId, vidId);
                    }
                }
                else if (lic_type == "Network")
                {
                    if (seatsInUse >= seatCount)
                    {
                        MessageBox.Show("All network licenses from this key are in use. Please ask other users to close Revit to release a license.");
                        return;
                    }

                    string computerDomain = Utils.GetDomainName();

                    // A Network key with no recorded domain takes this computer's domain, so
                    // BorrowLicense always receives a non-empty domain on this path.
                    if (domainName == null || domainName.Length == 0)
                    {
                        domainName = computerDomain;
                    }
                    else if (domainName != computerDomain)
                    {
                        // The recorded domain must equal this computer's domain exactly, unless it
                        // is "any" in any letter case.
                        if (domainName.ToLower() != "any")
                        {
                            MessageBox.Show("This computer is outside of the enterprise network registered to this Network license. Please reconnect to your company's network and try again.");
                            return;
                        }
                    }

                    borrowed = Utils.BorrowLicense(true, key, lic_type, domainName, seatsInUse);
                }

                // The window closes before App.GrantAccess runs, and only when a seat was
                // obtained; an unrecognised lic_type leaves borrowed false, so nothing happens.
                if (borrowed)
                {
                    this.Close();
                    App.GrantAccess(key);
                }
            }
        }

        private void LicKeyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            System.Windows.Controls.TextBox sen = sender as System.Windows.Controls.TextBox;

            // Only the exact placeholder text is cleared on focus; any other text, including a key
            // already pasted, is kept.
            if (sen.Text == "(Paste license key here)")
            {
                sen.Text = string.Empty;
            }
        }

        /// <summary>
        /// Asks for a new trial bound to this machine's domain and hardware ids, which are
        /// Base64-encoded in the same way as the first-run check in WebLicenceCheck. Only the three
        /// known markers produce feedback, and any other response is silently ignored.
        /// </summary>
        private void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            // The offline warning is only shown; the request is still attempted afterwards.
            if (!Utils.MachineIsOnline()) MessageBox.Show("Internet connection required");

            string domainName = Utils.GetDomainName();
            string hardwareIdStr = String.Join(" ", HardwareId.GetHardwareIds());

            string url = Uri.EscapeUriString("https://licensing.example/ipn/lic_trial_create.php?"
                + "product_family=" + App.productFamily
                + "&domain_name=" + Utils.Base64Encode(domainName)
                + "&hardware_id=" + Utils.Base64Encode(hardwareIdStr)
                );

            RetriedResponse response = Utils.RequestWithRetries(url);
            string json = response.StringResponse;

            if (json.Contains("TRIAL CREATED"))
            {
                MessageBox.Show("Trial activated. Enjoy!");
                GrantTrialAccess();
            }
            else if (json.Contains("FAILED TO CREATE NEW TRIAL"))
            {
                MessageBox.Show("Failed to create new trial. Please try again now.");
            }
            else if (json.Contains("CONNECTION FAILED"))
            {
                MessageBox.Show("An error occurred. Please try again now. If the problem persists, please contact support@licensing.example");
            }
        }

        private void buttonBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://licensing.example/buy-now/";
            // If the system cannot open the link, the address is shown so the user can visit it by
            // hand.
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("Please go to {0}", url));
            }
        }
    }
}

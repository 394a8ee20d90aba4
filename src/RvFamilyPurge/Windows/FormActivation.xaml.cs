/*
 * Licence activation dialog, built with a LicCheckResult whose case picks the problem title and
 * hint shown to the user. The user pastes a key and either applies it or moves it to this
 * computer. Both paths first test connectivity, then send a request through
 * Utils.RequestWithRetries and branch on the reply. Apply parses seat counts and licence type from
 * JSON. It registers a Single licence or borrows a Network seat through Utils, and on success
 * closes the window and calls App.GrantAccess. Move sends this machine's base64-encoded hardware
 * ids and reports the outcome from the HTTP status and body.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using RvFamilyPurge.Components;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RvFamilyPurge.Windows
{

    public partial class FormActivation : Window
    {

        /// <summary>
        /// Static, so each new dialog overwrites it and all instances share the last UIApplication
        /// passed in.
        /// </summary>
        public static UIApplication _uiapp;

        public FormActivation(UIApplication uiapp, LicCheckResult checkResult)
        {
            _uiapp = uiapp;

            InitializeComponent();

            switch (checkResult)
            {

                case LicCheckResult.TrialExpired:
                    txtBlockProblem.Text = "Trial expired";
                    hintTextBlock.Text = "Please buy a license using the button below. You will receive a license key immediately by email. Replace this text by that key and click Apply.";
                    break;
                case LicCheckResult.Expired:
                    txtBlockProblem.Text = "License expired";
                    hintTextBlock.Text = "Please ensure your subscription payment is still valid, or buy a new license";
                    break;
                case LicCheckResult.WrongVersion:
                    txtBlockProblem.Text = "Wrong Revit version";
                    hintTextBlock.Text = "This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.";
                    break;
                case LicCheckResult.NoFreeNetworkLicense:
                    txtBlockProblem.Text = "No floating license available";
                    hintTextBlock.Text = "Please ask other users to close Revit to release a license, or buy more licenses.";
                    break;
                case LicCheckResult.NoFreeSingleLicense:
                    txtBlockProblem.Text = "Single license already in use";
                    hintTextBlock.Text = "If you are not using this Single license, someone else is, likely because they got access to your license key.";
                    break;
                case LicCheckResult.NotFound:
                    txtBlockProblem.Text = "No license found";
                    hintTextBlock.Text = "Please buy a new license (You will received a key immediately) then paste it here and click Apply. If you just changed computer, use the Move License button instead.";
                    break;
                case LicCheckResult.WrongDomain:
                    txtBlockProblem.Text = "Cannot run outside of your company's network.";
                    hintTextBlock.Text = "Please reconnect to the enterprise network associated with purchased licenses.";
                    break;
                case LicCheckResult.HardwareChanged:
                    txtBlockProblem.Text = "Computer not registered to this Single license.";
                    hintTextBlock.Text = "If you just changed computer, please replace this text with your Single license key and click Move License.";
                    break;
                case LicCheckResult.NoInternet:
                    txtBlockProblem.Text = "Can't validate license without an internet connection.";
                    hintTextBlock.Text = "Please reconnect to the Internet and launch this app again.";
                    break;
                // Any result not listed above, including values added to the enum later, falls
                // back to a generic message.
                default:
                    txtBlockProblem.Text = "Unknown licensing issue";
                    hintTextBlock.Text = "Please try again now and If the problem persists, contact support@lorlato.com";
                    break;
            }

        }

        private void buttonBuyLicense_Click(object sender, RoutedEventArgs e)
        {
            string link = "https://lorlato.com/rv-family-purge-buy-now/";
            // If Process.Start throws, for example when no browser can be launched, the address is
            // shown in a message box so the user can copy it.
            try
            {
                Process.Start(link);
            }
            catch (Exception)
            {
                MessageBox.Show($"Please go to {link}");
            }
        }


        /// <summary>
        ///  Triggered by pressing the Apply License Key button, this sends the input license key to the host server
        ///  and acts upon the validation result (per Revit version).
        /// </summary>
        private void buttonApplyKey_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't activate license without Internet", "Please reconnect to the Internet and try again");
                return;
            }

            string subscriptionId = txtBoxSolution.Text.Trim();
            // The key goes through EscapeDataString, so an & or = typed in it stays part of the
            // value. The rest of the query uses EscapeUriString, which keeps & and = as parameter
            // separators.
            string url = "https://lorlato.com/ipn/lic_check.php?subscr_id=" + Uri.EscapeDataString(subscriptionId)
                + Uri.EscapeUriString("&rv_version=" + App.intendedVersion + "&product=" + App.fullAppName);
            RetriedResponse response = Utils.RequestWithRetries(url);

            // Host server not retrieved
            if (response.StringResponse == Utils.errorStr)
            {
                Utils.DomainOfflineAlert(App.subscrId, "Apply License Key", "Connection failed");
            }

            string stringResponse = response.StringResponse;

            // Plain-text markers are tested in this order, so the first one found decides the
            // message. Only replies containing none of them reach the JSON parse.
            if (stringResponse.Contains("LICENSE KEY NOT FOUND"))
            {
                MessageBox.Show("No payment linked to this license key or this key is for different Revit version. Please check.");
                return;
            }
            else if (stringResponse.Contains("WRONG REVIT VERSION"))
            {
                MessageBox.Show("This license key isn't linked to this Revit version. For example, a key bought for Revit 2019 can't be used for Revit 2020. Please try another key.");
                return;
            }
            else if (stringResponse.Contains("EXPIRED"))
            {
                MessageBox.Show("License key expired. Please buy a new one.");
                return;
            }

            // Read all json elements
            var jsonRead = JObject.Parse(stringResponse);
            Dictionary<string, string> jsonDicRead = jsonRead.ToObject<Dictionary<string, string>>();
            int loginLimit = int.Parse(jsonDicRead["seat_count"]);
            int loginCurrent = int.Parse(jsonDicRead["seats_in_use"]);
            string licType = jsonDicRead["lic_type"];
            string domainName = jsonDicRead["domain_name"];

            // Stays false for any lic_type other than Single or Network, in which case the window
            // simply stays open.
            bool SUCCESS = false; // Did the license succeed?

            if (licType == "Single")
            {
                // Example: seat_count 1 with seats_in_use 1 gives 1 >= 1, so the key is refused.
                // With seats_in_use 0 it goes on to the hardware check.
                if (loginCurrent >= loginLimit)
                {
                    MessageBox.Show("Can't obtain your Single license because another computer is using it.");
                    return;
                }

                string licensedSingleHardwareId = jsonDicRead["hardware_id"];
                // A non-null hardware_id means the server already ties this key to a machine, so
                // only that same machine may use it.
                if (licensedSingleHardwareId != null) // The user is trying to SHARE this subscription license key (which is ok only if it's on the same machine)
                {
                    // Check if they are the same hardware or else ask them to press Move License. Continue if OK
                    if (!WebLicenceCheck.SameHardware(licensedSingleHardwareId))
                    {                                                                                            
                        MessageBox.Show("This is not the same computer linked to this Single license. If you just changed computer, please use the Move License button.");
                        return; // DO NOT CONTINUE
                    }
                    // Success is granted here without another server call, because this machine
                    // already matches the registered hardware.
                    SUCCESS = true; // No need to log this user because this is the same hardware as a logged one.
                }
                else // This particular subscriptionId has never been used before. Do the logging.
                {
                    // The ids come from HardwareId and are passed with the current seat count to
                    // Utils.InitiateSingleLicense, whose return value alone decides success.
                    string cpu = HardwareId.biosId();
                    string bios = HardwareId.boardId();
                    string mac = HardwareId.cpuId();
                    string disk = HardwareId.diskId();
                    string gpu = HardwareId.vidControllerId();

                    SUCCESS = Utils.InitiateSingleLicense(subscriptionId, loginCurrent, cpu, bios, mac, disk, gpu);
                }
            }
            else if (licType == "Network")
            {
                // Example: seat_count 5 with seats_in_use 5 is refused, while seats_in_use 4
                // continues to the domain check.
                if (loginCurrent >= loginLimit)
                {
                    MessageBox.Show("All network licenses from this key are in use. Please ask other users to close Revit to release a license.");
                    return;
                }

                // Check domain name vs PC domain and act accordingly
                string activeDomainName = Utils.GetDomainName();
                // An empty registered domain adopts this computer's domain, which is then sent to
                // BorrowLicense. An exact match passes. "any" in any letter case passes. Any other
                // domain is refused before a seat is borrowed.
                if (domainName == null || domainName.Length == 0)
                {
                    domainName = activeDomainName;
                }                                  
                else if (domainName == activeDomainName) // Perfect: Authorized domain = current domain
                {         
                }
                else if (domainName.ToLower() != "any") //... else if any domain allowed ok
                {                                   
                    MessageBox.Show("This computer is outside of the enterprise network registered to this Network license. Please reconnect to your company's network and try again.");
                    return;
                }

                SUCCESS = Utils.BorrowLicense(true, subscriptionId, licType, domainName, loginCurrent);
            }

            // The window closes before access is granted, so a failed step above always leaves the
            // dialog open for another try.
            if (SUCCESS)
            {
                Close();
                App.GrantAccess(subscriptionId);
            }

        }


        /// <summary>
        /// Sends this computer's hardware ids to the host server so that a Single license key is moved to this computer.
        /// </summary>
        private void buttonMoveLicense_Click(object sender, RoutedEventArgs e)
        {
            if (!Utils.MachineIsOnline())
            {
                TaskDialog.Show("Can't move license without Internet", "Please reconnect to the Internet and try again");
                return;
            }

            string subscriptionId = txtBoxSolution.Text.Trim();

            // Format new machine info
            if (App.newHardwareId == null) App.newHardwareId = String.Join(" ", HardwareId.GetHardwareIds());

            // The hardware string is base64-encoded and then escaped with EscapeUriString together
            // with the product name, while the key alone goes through EscapeDataString.
            string url = "https://lorlato.com/ipn/lic_move_b64.php?subscr_id=" + Uri.EscapeDataString(subscriptionId)
                + Uri.EscapeUriString("&new_hardware_id=" + Utils.Base64Encode(App.newHardwareId) + "&product=" + App.fullAppName);

            RetriedResponse response = Utils.RequestWithRetries(url);

            // Status codes are checked before the body: 404 means an unknown key and 500 a server
            // error. The error sentinel string then marks a connection failure.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                MessageBox.Show("Invalid license key.");
                return;
            }
            else if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");
                return;
            }
            else if (response.StringResponse == Utils.errorStr)
            {
                MessageBox.Show("An error occurred. Please try again now and If the problem persists, contact support@lorlato.com");
                Utils.DomainOfflineAlert(App.subscrId, "Return License", "Connection failed");
                return;
            }

            string stringResponse = response.StringResponse;

            // The server marks network licences in the body text, and this dialog refuses to move
            // them.
            if (stringResponse.Contains("Network License"))
            {
                MessageBox.Show("Cannot move a Network license. Only Single license can be moved. Please try 'Apply Key' or contact your administrator.");
                return;
            }

            // Only a 200 reply confirms the move and closes the window. Any other status reaching
            // here leaves the dialog open with no message.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                MessageBox.Show("License moved to this new computer. Please launch this app again & re-apply the license key for this change to take effect.");
                Close();
            }


        }



        /// <summary>
        /// On first click, erase the default text.
        /// </summary>
        private void txtBoxSolution_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only the exact placeholder text is cleared, so a key the user has already typed or
            // pasted is kept when focus returns.
            if (textBox.Text == "(Paste license key here)")
            {
                textBox.Text = string.Empty;
            }
        }

    }
}

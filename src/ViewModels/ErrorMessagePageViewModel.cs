/*
 * Shows an error text chosen on navigation by a "tag" parameter, starting from a generic default
 * message. Each known tag maps to one fixed text; any other tag leaves Message as it was.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using Syrovex.Database;
using Syrovex.Events;
using Syrovex.Helper;
using Syrovex.Models;
using Syrovex.Network;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Syrovex.ViewModels
{
    public class ErrorMessagePageViewModel : LegacyBaseViewModel
    {
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
        /// <summary>
        /// This default stays on screen when the tag is missing, blank or matches none of the cases
        /// below.
        /// </summary>
        private string _message = "There is some problem. Please try after sometime.";

        public ErrorMessagePageViewModel()
        {

        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The "as string" cast yields null when the value is not a string, so the check below
            // then skips the switch.
            string tag = parameters["tag"] as string;
            // IsNullOrWhiteSpace already rejects null and empty values, so a whitespace-only tag
            // also keeps the current message.
            if (!string.IsNullOrEmpty(tag) && !String.IsNullOrWhiteSpace(tag))
            {
                // Matching is exact and case-sensitive, so "authenticationfailed" would match
                // nothing; there is no default branch, so an unknown tag changes nothing.
                switch (tag)
                {
                    case "InvalidData":
                        Message = "Found some problem in data. Please try after sometime.";
                        break;
                    case "LocationDenied":
                        Message = "GPS locations services are needed to use this application. Please go to device settings and allow location access.";
                        break;
                    case "NoInternet":
                        Message = "Please check internet connection and try again";
                        break;
                    case "SyncFail":
                        Message = "There has been a problem syncing your data. Please try again. If the problem persists, please contact help.desk@support.example";
                        break;
                    case "DataNotFound":
                        Message = "No device details found after sync, please seek assistance";
                        break;
                    // Gives the same text as "LocationDenied", so both tags show the same message.
                    case "LocationOff":
                        Message = "GPS locations services are needed to use this application. Please go to device settings and allow location access.";
                        break;
                    case "authenticationFailed":
                        Message = "Unable to sync database, authentication failed. Please contact customer services on +44(0) 20 7946 0000";
                        break;
                    case "InactiveDevice":
                        Message = "Device is inactive. Please contact customer services on +44(0) 20 7946 0000";
                        break;
                    case "InvalidSyncParam":
                        Message = "Invalid sync data. Please contact customer services on +44(0) 20 7946 0000";
                        break;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Syrovex.Utils
{
    /// <summary>
    /// Properties are staged in shared dictionaries by callers and sent with the next LogEvent or
    /// LogCrash call.
    /// </summary>
    public static class AppCenterLogging
    {
        /// <summary>
        /// Crash properties must not be null or empty
        /// Key - Any value with maximum limit of 125 characters
        /// Value - any value less than 64000 characters
        /// </summary>
        private static Dictionary<string, string> crashProperties { get; set; }
        /// <summary>
        /// Created on first read, so callers never get null.
        /// </summary>
        public static Dictionary<string, string> CrashProperties { 
            get 
            { 
                if(crashProperties == null )
                {
                    crashProperties = new Dictionary<string, string>();
                }
                return crashProperties; 
            } 
        }

        /// <summary>
        /// Analytics Properties are key-value pair
        /// Key - value must not be null or empty with maximum limit of 125 characters
        /// Value - Must not be null or empty with maximum limit of 128 characters
        /// </summary>
        private static Dictionary<string, string> analyticsProperties { get; set; }
        public static Dictionary<string, string> AnalyticsProperties
        {
            get
            {
                if (analyticsProperties == null)
                {
                    analyticsProperties = new Dictionary<string, string>();
                }
                return analyticsProperties;
            }
        }

        /// <summary>
        /// Log an Analytics event
        /// </summary>
        /// <param name="analyticsName">Name of the Event, with maximum limit of 256 Characters</param>
        public static void LogEvent(string analyticsName)
        {
            try
            {
                bool isEnabled = Analytics.IsEnabledAsync().Result;
                if (isEnabled)
                {
                    Analytics.TrackEvent(analyticsName, AnalyticsProperties);
                }
                // Cleared even when analytics is disabled, so staged properties belong to one
                // event only. If the call above throws, they stay for the next event.
                AnalyticsProperties.Clear();
            }catch(Exception ex)
            {
                // Errors go to the local log instead of being thrown, so a logging failure never
                // breaks the caller.
                LocalPropertiesStorage.WriteInLocalLog("AppCenterLogging -> LogEvent -> Error -> " + ex.Message);
                LocalPropertiesStorage.WriteInLocalLog("AppCenterLogging -> LogEvent -> Error -> " + analyticsName);
            }            
        }

        /// <summary>
        /// Log the crashes
        /// </summary>
        /// <param name="exception">Pass an exception object</param>
        public static void LogCrash(Exception exception)
        {
            try
            {
                bool isEnabled = Crashes.IsEnabledAsync().Result;
                if (isEnabled)
                {
                    Crashes.TrackError(exception, CrashProperties);
                }
                // Same rule as for analytics: cleared whether or not crash reporting is enabled,
                // but kept if tracking throws.
                CrashProperties.Clear();
            }catch(Exception ex)
            {
                LocalPropertiesStorage.WriteInLocalLog("AppCenterLogging -> LogEvent -> Error -> " + ex.Message);
                LocalPropertiesStorage.WriteInLocalLog("AppCenterLogging -> LogCrash -> Error -> " + exception.Message);
            }
        }

        public static void GenerateCrashReport()
        {
        }
    }
}

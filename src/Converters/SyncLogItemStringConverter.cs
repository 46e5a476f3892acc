/*
 * Formats one sync log row as a single display line.
 */
using System;
using Syrovex.Database.Tables;
using Syrovex.Utils;
using Xamarin.Forms;
using System.Globalization;

namespace Syrovex.Converters
{
    public class SyncLogItemStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = "";
            if (value != null)
            {
                if (value is DeviceSyncLogTable)
                {
                    var syncLogTable = (DeviceSyncLogTable)value;
                    // The result has the form: start time, the start-to-stop duration in brackets
                    // from AppDateTime.GetDateTimeDifference, who started the sync, a dash, and
                    // then the status. A value that is not a DeviceSyncLogTable gives an empty
                    // string.
                    result = syncLogTable.sync_start_time + " (";
                    result += AppDateTime.GetDateTimeDifference(syncLogTable.sync_start_time, syncLogTable.sync_stop_time) + ") ";
                    result += syncLogTable.sync_start_by + " - " + syncLogTable.sync_status;
                }
            }
            return result;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}

namespace Syrovex.Database.QueryResultModels
{
    /// <summary>
    /// Row of a query selecting the device settings string "as config_settings".
    /// </summary>
    public class ConfigSettingsQueryResult
    {
        public string config_settings { get; set; }
    }
}

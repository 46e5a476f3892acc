namespace Syrovex.Database.QueryResultModels
{
    /// <summary>
    /// Row of a query selecting a fingerprint sensor slot ID.
    /// </summary>
    public class SensorIDQueryResult
    {
        public int ID { get; set; }
    }
}

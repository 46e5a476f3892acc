namespace Syrovex.Database.QueryResultModels
{
    /// <summary>
    /// Row of a query selecting one id "as ID".
    /// </summary>
    public class IDQueryResult
    {
        public int ID { get; set; }
    }
}

namespace Syrovex.Database.QueryResultModels
{
    /// <summary>
    /// Row of a "COUNT(...) as Count" query.
    /// </summary>
    public class TotalCountQueryResult
    {
        public int Count { get; set; }
    }
}

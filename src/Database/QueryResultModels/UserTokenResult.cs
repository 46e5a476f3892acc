namespace Syrovex.Database.QueryResultModels
{
    /// <summary>
    /// Row of a query selecting the user_id a token belongs to.
    /// </summary>
    public class UserTokenResult
    {
        public int user_id { get; set; }
    }
}

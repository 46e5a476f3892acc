/*
 * Maps rows of the tblTrades table, reading only the trade name.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// A trade.
    /// </summary>
    [Table("tblTrades")]
    public class TradeTypesModel
    {
        public string trade_name { get; set; }
    }
}

using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// Kinds of visit a user can be signed in for.
    /// </summary>
    [Table("tblVisitTypes")]
    public class VisitTypesTable
    {
        public int visit_type_id { get; set; }
        public string visit_name { get; set; }
    }
}

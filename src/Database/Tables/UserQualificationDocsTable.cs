using SQLite;

namespace Syrovex.Database.Tables
{
    /// <summary>
    /// Links a user qualification to a stored document.
    /// </summary>
    [Table("tblUserQualificationDocs")]
    public class UserQualificationDocsTable
    {
        [PrimaryKey, AutoIncrement]
        public int qualification_doc_id { get; set; }
        public int user_qualification_id { get; set; }
        public int document_id { get; set; }
    }
}

/*
 * Maps a stored file in tblDocuments: its name, extension, MIME type, size and raw bytes, with
 * dates kept as strings.
 */
using SQLite;

namespace Syrovex.Database.Tables
{
    [Table("tblDocuments")]
    public class DocumentsTable
    {
        /// <summary>
        /// document_id is assigned by SQLite on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int document_id { get; set; }
        public string document_file_name { get; set; }
        public string document_file_extension { get; set; }
        public string document_file_lastmodifieddate { get; set; }
        public string document_mime_type { get; set; }
        public byte[] document_object { get; set; }
        public int document_size { get; set; }
        public string date_modified { get; set; }
        public string date_created { get; set; }
    }

}

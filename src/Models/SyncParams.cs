namespace Syrovex.Models
{
    /// <summary>
    /// Sync settings kept in the [z$sync_params] row, plus the password and the outcome text of a
    /// run, which are not stored.
    /// </summary>
    public class SyncParams
    {
        /// <summary>
        /// The row's _ROWID_; 0 when none is stored yet.
        /// </summary>
        public int RowID { get; set; }
        public string URL { get; set; }
        public string DBFile { get; set; }
        public bool SendAuth { get; set; }
        public string Scheme { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string SyncDescription { get; set; }
    }
}

/*
 * Holds the sync settings that GetSyncAuthApi and PreRegisterDeviceApi get by decrypting the
 * server's result and parsing it with JsonConvert. Each property goes through Prism's SetProperty,
 * which stores the value and raises PropertyChanged only when the new value differs from the old
 * one.
 */
using Prism.Mvvm;

namespace Syrovex.Network
{
    public class SyncParamsResponse : BindableBase
    {
        private string _sync_ws = null;
        private string _sync_un = null;
        private string _sync_pw = null;
        private string _is_active = null;
        private string _sync_dbfile = null;
        /// <summary>
        /// Stays 0 when the parsed JSON has no remote_cmd value.
        /// </summary>
        private int _remote_cmd = 0;

        public string sync_ws
        {
            get => _sync_ws;
            set => SetProperty(ref _sync_ws, value);
        }


        public string sync_un
        {
            get => _sync_un;
            set => SetProperty(ref _sync_un, value);
        }

        public string sync_pw
        {
            get => _sync_pw;
            set => SetProperty(ref _sync_pw, value);
        }

        public string is_active
        {
            get => _is_active;
            set => SetProperty(ref _is_active, value);
        }

        public string sync_dbfile
        {
            get => _sync_dbfile;
            set => SetProperty(ref _sync_dbfile, value);
        }

        public int remote_cmd
        {
            get => _remote_cmd;
            set => SetProperty(ref _remote_cmd, value);
        }
    }
}

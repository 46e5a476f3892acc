/*
 * Shows device log text. On navigation it loads the current log file into Logs and lists all log
 * file names for a picker. After that, picking an entry or running LoadLogsCommand reads the
 * chosen file and replaces Logs. The _isReady flag holds back picker-driven loads until
 * OnNavigatedTo has filled FileNameList.
 */
using Syrovex.Utils;
using Syrovex.ViewModels.Base;
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using Syrovex.Services;
using Syrovex.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Navigation;
using Prism.Commands;

namespace Syrovex.ViewModels
{
    public class DeviceLogsPageViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Stays false until OnNavigatedTo finishes, so any load requested earlier is skipped,
        /// including the one triggered by the index set during navigation.
        /// </summary>
        private bool _isReady = false;
        private string _logs;
        private int _pickerSelectedIndex = -1;

        public string Logs
        {
            get { return _logs; }
            set => SetProperty(ref _logs, value);
        }

        public int PickerSelectedIndex
        {
            get
            {
                return _pickerSelectedIndex;
            }
            set
            {
                SetProperty(ref _pickerSelectedIndex, value);

                // The file is reloaded on every assignment, even when the index is unchanged,
                // because this call does not depend on what SetProperty returns.
                LoadLogFileFromPickerIndex(_pickerSelectedIndex);
            }
        }

        public ObservableCollection<String> _fileNameList;

        public ObservableCollection<String> FileNameList
        {
            get { return _fileNameList; }
            set
            {
                SetProperty(ref _fileNameList, value);
            }
        }

        public ICommand LoadLogsCommand { get; set; }

        public DeviceLogsPageViewModel(INavigationService navigationService, ILocalLogsService localLogsService)
            : base(navigationService,
                localLogsService)
        {
            LoadLogsCommand = new DelegateCommand(LoadLogsClicked);
        }

        /// <summary>
        /// Returns an empty string and leaves Logs untouched when fileName is null or isDisplay is
        /// false. Otherwise each line read becomes one line of the result.
        /// </summary>
        private async Task<string> ReadFileAndDisplay(string fileName, bool isDisplay = false)
        {
            String fileData = "";

            if (fileName != null)
            {
                if (isDisplay == true)
                {
                    var builder = new StringBuilder();
                    var data = await LocalLogsService.ReadLogFile(fileName);

                    foreach (var item in data)
                    {
                        builder.Append(item);
                        builder.Append(Environment.NewLine);
                    }

                    fileData = builder.ToString();

                    Logs = fileData;
                }
            }

            return fileData;
        }

        void LoadLogsClicked()
        {
            LoadLogFileFromPickerIndex(PickerSelectedIndex);
        }

        async void LoadLogFileFromPickerIndex(int keyFileNameIndex)
        {
            if (_isReady == true)
            {
                // The index must fall inside the list, so -1, the value before any selection, is
                // rejected.
                if (keyFileNameIndex >= 0 && FileNameList.Count > 0 && keyFileNameIndex < FileNameList.Count)
                {
                    String fileName = FileNameList[keyFileNameIndex];

                    await ReadFileAndDisplay(fileName, true);
                }
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            IsBusy = true;
            var builder = new StringBuilder();
            var data = await LocalLogsService.ReadCurrentLogFile();

            foreach (var item in data)
            {
                builder.Append(item);
                builder.Append(Environment.NewLine);
            }

            Logs = builder.ToString();

            var logFiles = LocalLogsService.GetAllLogFileName();
            FileNameList = new ObservableCollection<string>(logFiles);
            
            if (FileNameList.Count > 0)
            {
                // Selecting the first file here does not load it, since _isReady is still false,
                // so Logs keeps the current file's contents.
                PickerSelectedIndex = 0;
            }

            IsBusy = false;

            _isReady = true;
        }
    }
}

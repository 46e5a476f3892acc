/*
 * Local log files: append a line, delete old files, read the current or a named file, and list
 * file names or details.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface ILocalLogsService
    {
        void AppendLog(string message);
        void DeleteOldLogs();
        Task<IEnumerable<string>> ReadCurrentLogFile();
        List<string> GetAllLogFileName();
        Task<IEnumerable<string>> ReadLogFile(string fileName);
        string GetLogFilesFolderPath();
        List<FileInfoModel> GetAllLogFilesDetail();
    }
}

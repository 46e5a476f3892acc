/*
 * Manages plain-text log files kept in a Log folder under the user's local application data, and
 * leaves AppendLog to subclasses. Every path is built from GetLogFilesFolderPath, which creates
 * the folder if it is missing. The current file is Logs.txt while the device id is 0 and otherwise
 * a name for today. Reading returns lines newest first, and DeleteOldLogs trims dated files by
 * creation time without touching Logs.txt. Most I/O failures are swallowed and give null, empty
 * results or no action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syrovex.Models;
using Syrovex.Utils;

namespace Syrovex.Services {
    public abstract class LocalLogsService : ILocalLogsService {
        private const string DEFAULT_FILE_NAME = "Logs.txt";

        public abstract void AppendLog(string message);

        /// <summary>
        /// Loops because GetOldestFileName returns a file only while 30 or more dated files remain;
        /// with 32 files it deletes the three oldest and stops at 29. Each deletion is recorded
        /// through LocalPropertiesStorage, and any exception ends the loop silently.
        /// </summary>
        public virtual void DeleteOldLogs() {
            try {
                FileInfo fileInfo = GetOldestFileName();
                while (fileInfo != null) {
                    fileInfo.Delete();
                    LocalPropertiesStorage.WriteInLocalLog("Delete Old Log File Name = " + fileInfo.Name);
                    fileInfo = GetOldestFileName();
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Lists names newest first by creation time but moves Logs.txt, when present, to the end;
        /// unlike the other readers it does not catch exceptions.
        /// </summary>
        public virtual List<string> GetAllLogFileName() {
            List<string> fileNames = new List<string>();
            bool isDefaultLogFile = false;
            string folderPath = GetLogFilesFolderPath();
            DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
            foreach (string fileName in directoryInfo.GetFiles().OrderByDescending(f => f.CreationTime).Select(x => x.Name)) {
                if (DEFAULT_FILE_NAME.Equals(fileName)) {
                    isDefaultLogFile = true;
                    continue;
                }
                fileNames.Add(fileName);
            }
            if (isDefaultLogFile) {
                fileNames.Add(DEFAULT_FILE_NAME);
            }
            return fileNames;
        }

        public virtual List<FileInfoModel> GetAllLogFilesDetail() {
            List<FileInfoModel> fileInfoList = new List<FileInfoModel>();

            try {
                string folderPath = GetLogFilesFolderPath();
                // GetLogFilesFolderPath gives null when the folder lookup fails, and then an empty
                // list is returned.
                if (!string.IsNullOrEmpty(folderPath)) {
                    DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                    foreach (FileInfo fInfo in directoryInfo.EnumerateFiles()) {
                        FileInfoModel fileInfoModel = new FileInfoModel {
                            Name = fInfo.Name,
                            Path = fInfo.FullName
                        };
                        fileInfoList.Add(fileInfoModel);
                    }
                }
            } catch (Exception) {
            }
            return fileInfoList;
        }

        /// <summary>
        /// Returns null only for file-not-found and directory-not-found errors; any other exception
        /// reaches the caller.
        /// </summary>
        public virtual string GetLogFilesFolderPath() {
            try {
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Log");
                if (!Directory.Exists(path)) {
                     Directory.CreateDirectory(path);
                }
                return path;
            } catch (FileNotFoundException) {
            } catch (DirectoryNotFoundException) {
            }
            return null;
        }

        public virtual Task<IEnumerable<string>> ReadCurrentLogFile() {
            string filePath = GetCurrentLogFilePath();
            return ReadFile(filePath);
        }

        public virtual Task<IEnumerable<string>> ReadLogFile(string fileName) {
            string filePath = GetLogFilePath(fileName);
            return ReadFile(filePath);
        }

        protected virtual void WriteInDefaultLogFile(string message) {
            try {
                Console.WriteLine(" writeInDefaultLogFile " + message);
                string filePath = GetLogFilePath(DEFAULT_FILE_NAME);
                if (filePath != null) {
                    // The stamp follows the pattern dd/MM/yy @ HH:mm:ss, then " - " and the
                    // message; writing "\r\n" before the line leaves an empty line between
                    // entries.
                    message = AppDateTime.GetCurrentDateTimeString("dd/MM/yy @ HH:mm:ss") + " - " + message;
                    using (StreamWriter writer = File.AppendText(filePath)) {
                        writer.Write("\r\n");
                        writer.WriteLine(message);
                    }
                }
            } catch (IOException) {
            } catch(Exception) {
            }
        }

        protected virtual string GetLogFilePath(string fileName) {
            try {
                string logsFolder = GetLogFilesFolderPath();
                string filePath = Path.Combine(logsFolder, fileName);
                return filePath;
            } catch (FileNotFoundException) {
            } catch (DirectoryNotFoundException) {
            }
            return null;
        }

        protected virtual string GetCurrentLogFilePath() {
            try {
                string logsFolder = GetLogFilesFolderPath();
                string logFileName = GetLogFilename();
                string filePath = Path.Combine(logsFolder, logFileName);
                return filePath;
            } catch (FileNotFoundException) {
            } catch (DirectoryNotFoundException) {
            }
            return null;
        }

        /// <summary>
        /// With device id 0, entries go to Logs.txt; any other id takes today's log file name from
        /// CommonUtil.
        /// </summary>
        protected virtual string GetLogFilename() {
            int deviceId = LocalPropertiesStorage.GetDeviceId();
            if (deviceId == 0) {
                return DEFAULT_FILE_NAME;
            }
            return CommonUtil.GetTodayFileName(FileNameEnumeration.LogFile);
        }

        protected virtual FileInfo GetOldestFileName() {
            FileInfo fileInfoModel = null;
            // Threshold for trimming: the oldest dated file is returned only when at least this
            // many exist, so DeleteOldLogs leaves 29.
            int numberOfFilesCheck = 30;
            try {
                string folderPath = GetLogFilesFolderPath();
                DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                // Logs.txt is left out of both the count and the candidates, and ascending
                // creation time puts the oldest file at index 0.
                FileInfo[] fileInfos = directoryInfo.GetFiles().Where(f => !DEFAULT_FILE_NAME.Equals(f.Name)).OrderBy(f => f.CreationTime).ToArray();
                if (fileInfos.Length >= numberOfFilesCheck) {
                    fileInfoModel = fileInfos[0];
                }
            } catch (IndexOutOfRangeException) {
            } catch (Exception) {
            }
            return fileInfoModel;
        }

        /// <summary>
        /// Reads the whole file line by line as UTF-8, honouring a byte order mark, and returns the
        /// lines reversed so the last-written entry comes first. On any failure, a missing file
        /// included, it returns the lines read before the failure, reversed, which may be none.
        /// </summary>
        protected virtual async Task<IEnumerable<string>> ReadFile(string filePath) {
            LinkedList<string> logs = new LinkedList<string>();
            try {
                using (FileStream fs = File.OpenRead(filePath)) {
                    using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8, true, 32768)) {
                        string line;
                        while ((line = await sr.ReadLineAsync()) != null) {
                            logs.AddLast(line);
                        }
                    }
                }
            } catch (FileNotFoundException) {
            } catch (DirectoryNotFoundException) {
            } catch (Exception) {
            }
            return logs.Reverse();
        }
    }
}

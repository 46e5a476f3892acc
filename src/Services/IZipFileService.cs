/*
 * Gets zip files of the database or logs as FileInfoModel, lists the zip folder, and deletes
 * single files or the whole folder.
 */
using System.Collections.Generic;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface IZipFileService
    {
        FileInfoModel GetZipDBFile();
        FileInfoModel GetZipLogsFile();
        void DeleteZipFile(FileInfoModel fileInfoModel);
        List<FileInfoModel> GetZipFolderFilesInfo();
        void DeleteZipFolder();
    }
}

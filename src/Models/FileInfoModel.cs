/*
 * Describes a file by name, path and byte size, with an optional stream and read string;
 * UploadDataHelper skips files whose Size is zero.
 */
using System.IO;
namespace Syrovex.Models
{
    public class FileInfoModel
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public Stream stream { get; set; }
        public string read { get; set; }
    }
}

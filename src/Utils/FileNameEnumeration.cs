/*
 * Kinds of file: log, zipped log and zipped database; LogFile is 0.
 */
namespace Syrovex.Utils
{
    public enum FileNameEnumeration
    {
        LogFile,
        LogZipFile,
        DBZipFile
    }
}

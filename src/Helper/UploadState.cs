/*
 * Stages of an upload; default(UploadState) is Initilization, the first member, valued 0.
 */
namespace Syrovex.Helper
{
    public enum UploadState
    {
        Initilization,
        Uploading,
        Success,
        Failed
    }
}

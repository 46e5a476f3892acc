/*
 * A synchronous update check plus async version update and install.
 */
using System.Threading.Tasks;

namespace Syrovex.Services
{
    public interface IUpdateAppService
    {
        Task UpdateAppVersion();
        Task InstallUpdatedVersion();
        bool UpdateAvailable();
    }
}

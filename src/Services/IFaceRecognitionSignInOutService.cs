/*
 * Looks up face sign-in settings and offers two async checks for bypassing the threshold or GPS.
 */
using System.Threading.Tasks;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface IFaceRecognitionSignInOutService
    {
        Task<FacialRecognitionSettingsModel> GetProjectSettings();
        Task<bool> IsBypassThreshold();
        Task<bool> IsBypassGps();
    }
}

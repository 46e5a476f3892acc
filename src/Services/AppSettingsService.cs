/*
 * Exposes app-wide settings as read-only properties by reading each one from the injected
 * AppSettingsRepository on every access, so callers always see the repository's current value and
 * nothing is cached here. The service adds no logic of its own apart from casting the two gradient
 * colours to System.Drawing.Color.
 */
using Syrovex.Models;
using Syrovex.Utils;
using System.Drawing;

namespace Syrovex.Services
{
    public class AppSettingsService : IAppSettingsService
    {
        private readonly AppSettingsRepository _appSettingsRepository;

        public AppSettingsService(AppSettingsRepository appSettingsRepository)
        {
            _appSettingsRepository = appSettingsRepository;
        }

        public LocationDetailsModel LocationDetails => _appSettingsRepository.LocationDetails;
        public string HeaderTitle => _appSettingsRepository.HeaderTitle;
        public string HeaderIcon => _appSettingsRepository.HeaderIcon;
        /// <summary>
        /// Both gradient properties repeat the cast on every read, and the cast succeeds only if
        /// the stored repository value converts to Color.
        /// </summary>
        public Color StartGradientColor => (Color)_appSettingsRepository.StartGradientColor;
        public Color EndGradientColor => (Color)_appSettingsRepository.EndGradientColor;
        /// <summary>
        /// These settings are passed through as int exactly as the repository holds them, so
        /// callers decide what each value means.
        /// </summary>
        public int CSCSSettings => _appSettingsRepository.CSCSSettings;
        public int CheckQualifications => _appSettingsRepository.CheckQualifications;
        public int MultiProjectSignIn => _appSettingsRepository.MultiProjectSignIn;
        public bool CheckQualificationsIncludingArchived => _appSettingsRepository.CheckQualificationsIncludingArchived;
        public int CheckQualificationsNonArchived => _appSettingsRepository.CheckQualificationsNonArchived;
        public bool IsAllowPendingOliUser => _appSettingsRepository.IsAllowPendingOliUser;
        public bool AutoSyncAfterSignInOut => _appSettingsRepository.AutoSyncAfterSignInOut;
        public int IsSingleUserMode => _appSettingsRepository.IsSingleUserMode;

        public bool IsFacialRecognition => _appSettingsRepository.IsFacialRecognition;

        public bool ShouldConfirmPPE => _appSettingsRepository.ShouldConfirmPPE;

        public int CaptureWBSType => _appSettingsRepository.CaptureWBSType;

        public int CaptureWBS => _appSettingsRepository.CaptureWBS;

        public int NumberOfFaceDetection => _appSettingsRepository.NumberOfFaceDetection;
    }
}

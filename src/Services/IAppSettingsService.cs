/*
 * Read-only app and location settings: header title and icon, gradient colours, and switches for
 * sign-in features. Several switches are int rather than bool, such as CSCSSettings and
 * IsSingleUserMode, so their meaning depends on the values the implementation uses.
 */
using Syrovex.Models;
using System.Drawing;

namespace Syrovex.Services
{
    public interface IAppSettingsService
    {
        LocationDetailsModel LocationDetails { get; }
        string HeaderTitle { get; }
        string HeaderIcon { get; }
        Color StartGradientColor { get; }
        Color EndGradientColor { get; }
        int CSCSSettings { get; }
        int MultiProjectSignIn { get; }
        int CheckQualifications { get; }
        bool CheckQualificationsIncludingArchived { get; }
        int CheckQualificationsNonArchived { get; }
        bool IsAllowPendingOliUser { get; }
        bool AutoSyncAfterSignInOut { get; }
        int IsSingleUserMode { get; }
        bool IsFacialRecognition { get; }
        bool ShouldConfirmPPE { get; }
        int CaptureWBSType { get; }
        int CaptureWBS { get; }
        int NumberOfFaceDetection { get; }
        
    }
}

/*
 * Read-only name, IDs and photo of the current sign-in subject, plus three settable nullable
 * overrides for location and client.
 */
using System;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface ISignInSignOutService
    {
        bool IsSignInItem { get; }
        string FirstName { get; }
        string SecondName { get; }
        int UserID { get; }
        Guid UserGuid { get; }
        byte[] Photo { get; }
        int? TimeLogsLocationWBSId { get; set; }
        int? LocationOverride { get; set; }
        int? ClientIdOverride { get; set; }
    }
}

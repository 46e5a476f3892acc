/*
 * Get and set pairs for per-user WBS and location defaults, each read and written as a whole list.
 */
using System.Collections.Generic;
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface ILocalStorageService
    {
        List<UserWBSDefaultModel> GetUserWBSDefaults();
        void SetUserWBSDefaults(List<UserWBSDefaultModel> list);
        List<UserLocationDefaultModel> GetUserLocationDefaults();
        void SetUserLocationDefaults(List<UserLocationDefaultModel> list);
    }
}

/*
 * Exposes the signed-in user's details from the SignInSignOutRepository instance obtained at
 * construction, reading each value from the repository on every access. The name, id, photo and
 * guid are read-only. The location WBS id, location override and client id override read and write
 * straight through to the repository.
 */
using System;
using Syrovex.Models;
using Syrovex.Utils;

namespace Syrovex.Services {
    public class SignInSignOutService : ISignInSignOutService {
        SignInSignOutRepository _signInSignOutRepo = null;

        public SignInSignOutService() {
            _signInSignOutRepo = SignInSignOutRepository.GetInstance();
        }

        public bool IsSignInItem => _signInSignOutRepo.IsSignInItem;

        public string FirstName => _signInSignOutRepo.FirstName;

        public string SecondName => _signInSignOutRepo.SecondName;

        public int UserID => _signInSignOutRepo.UserID;

        /// <summary>
        /// Maps to the repository's ProfilePhoto property.
        /// </summary>
        public byte[] Photo => _signInSignOutRepo.ProfilePhoto;

        public Guid UserGuid => _signInSignOutRepo.UserGuid;

        public int? TimeLogsLocationWBSId {
            get => _signInSignOutRepo.TimeLogsLocationWBSId;
            set => _signInSignOutRepo.TimeLogsLocationWBSId = value;
        }

        public int? LocationOverride {
            get => _signInSignOutRepo.LocationOverride;
            set => _signInSignOutRepo.LocationOverride = value;
        }

        public int? ClientIdOverride {
            get => _signInSignOutRepo.ClientIdOverride;
            set => _signInSignOutRepo.ClientIdOverride = value;
        }
    }
}

/*
 * Wraps the UserEnrolmentRepository instance obtained at construction and passes every property
 * read and write straight to it. The service keeps no state of its own; the repository holds the
 * user id, names, card model and edit-mode flag.
 */
using Syrovex.Models;
using Syrovex.Utils;

namespace Syrovex.Services {
    public class UserEnrolmentService : IUserEnrolmentService {

        UserEnrolmentRepository _userEnrolmentRepository;
        public UserEnrolmentService() {
            _userEnrolmentRepository = UserEnrolmentRepository.GetInstance();
        }

        public int UserID {
            get => _userEnrolmentRepository.UserID;
            set => _userEnrolmentRepository.UserID = value;
        }

        public string FirstName {
            get => _userEnrolmentRepository.FirstName;
            set => _userEnrolmentRepository.FirstName = value;
        }

        public string LastName {
            get => _userEnrolmentRepository.LastName;
            set => _userEnrolmentRepository.LastName = value;
        }

        /// <summary>
        /// Backed by the repository member named cardModel, in lower case.
        /// </summary>
        public CSCSCardModel CardModel {
            get => _userEnrolmentRepository.cardModel;
            set => _userEnrolmentRepository.cardModel = value;
        }

        public bool IsEditModeActive {
            get => _userEnrolmentRepository.IsEditModeActive;
            set => _userEnrolmentRepository.IsEditModeActive = value;
        }
    }
}

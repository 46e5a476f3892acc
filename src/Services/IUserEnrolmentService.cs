/*
 * Settable state for the user being enrolled: ID, names, card and edit-mode flag.
 */
using Syrovex.Models;

namespace Syrovex.Services
{
    public interface IUserEnrolmentService
    {
        int UserID { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        CSCSCardModel CardModel { get; set; }
        bool IsEditModeActive { get; set; }
    }
}

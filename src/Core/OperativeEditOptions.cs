/*
 * Editable operative fields, numbered from 1 to 9. The default value 0 names no option.
 */
namespace Syrovex.Core
{
    public enum OperativeEditOptions
    {
        MobileNumber = 1,

        Contractor = 2,

        Trade = 3,

        OperativeType = 4,

        Fingerprint = 5,

        Photo = 6,

        CSCSCard = 7,

        Mifare = 8,

        FaceTemplate = 9
    }
}

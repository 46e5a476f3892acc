/*
 * Face-check failure kinds, paired with FaceDetectionErrorValue, which says whether a measure was
 * empty, too low or too high.
 */
namespace Syrovex.Models.FacialRecognition
{
    public enum FaceDetectionError
    {
        Brightness,
        FaceIsNotSharp,
        FaceSize,
        FaceIsCropped
    }

    public enum FaceDetectionErrorValue
    {
        Empty,
        TooLow,
        TooHigh
    }
}

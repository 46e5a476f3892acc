/*
 * PreviewOff (0) makes ByteToImageFieldAtSignInConverter use the photo instead of login_image.
 */
namespace Syrovex.Core
{
    public enum PreviewSetting
    {
	    PreviewOff = 0,
		PreviewWithFaceDetection = 1,
		PreviewWithoutFaceDetection = 2,
        PreviewWithMandatoryFaceDetection = 3
    }
}

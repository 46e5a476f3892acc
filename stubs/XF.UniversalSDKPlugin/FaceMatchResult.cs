// Stand-in for XF.UniversalSDKPlugin: the FaceMatchResult enum the app passes on.
namespace XF.UniversalSDKPlugin
{
    public enum FaceMatchResult
    {
        Unknown
    }
}

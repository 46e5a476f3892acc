/*
 * Three fingerprint editing steps, numbered 1 to 3, in order.
 */
namespace Syrovex.Data
{
    public enum EditFingerPrintSteps
    {
        STEP1FINGERPRINTGUIDE = 1,
        
        STEP2TAKEFINGERPRINT = 2,

        STEP3TAKEFINGERPRINT = 3
    }
}


/*
 * Chooses the Adjust SDK environment: sandbox is 0, production is 1.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox = 0,
        Production = 1
    }
}

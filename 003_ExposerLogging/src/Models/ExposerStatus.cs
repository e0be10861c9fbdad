/*
 * Connection state used by LogStatus; it has no member for zero.
 */
namespace Exposer.Logging.Models
{
    public enum ExposerStatus : long
    {
        Connected = 1,
        Disconnected = 2,
    }
}

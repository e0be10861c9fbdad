/*
 * Lifecycle state of an app, with Unknown as the zero default.
 */
namespace Exposer.Logging.Models
{
    public enum ExposerAppStatus : long
    {
        Unknown = 0,
        Start = 1,
        Stop = 2,
    }
}

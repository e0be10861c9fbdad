/*
 * The kind of network connection, which LogNetwork uses to choose its title, text and timeline
 * rule.
 */
namespace Exposer.Logging.Models
{
    public enum ExposerNetworkType : long
    {
        Lan = 1,
        Wifi = 2,
        Metered = 3,
    }
}

/*
 * The scale of LogNetwork.Strength, which selects the set of thresholds GetStrength applies.
 */
namespace Exposer.Logging.Models
{
    public enum MeasurementTypes : long
    {
        RSSI100 = 1,
        dBm = 2,
        RSSI255 = 3,
    }
}

/*
 * Signal quality bands produced by GetStrength, which never returns Unusable.
 */
namespace Exposer.Logging.Models
{
    public enum WifiStrength : long
    {
        Excelent = 1,
        VeryGood = 2,
        Okay = 3,
        NotGood = 4,
        Unusable = 5,
        Unknown = 10,
    }
}

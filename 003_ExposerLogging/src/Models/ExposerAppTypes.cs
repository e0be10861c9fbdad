/*
 * Kinds of client and server app, each stored as a long code. Related platforms share a numeric
 * band, such as Android at 20 to 28, and gaps are left between the bands.
 */
namespace Exposer.Logging.Models
{
    public enum ExposerAppTypes : long
    {
        JSClient = 1,
        ChromeOS_Player = 2,
        Server = 10,
        Android_Player = 20,
        Android_Launcher = 21,
        Android_Installer = 22,
        Android_Service = 23,
        Android_Google_WebView = 24,
        Android_System_WebView = 25,
        Android_Player_Cordova = 26,
        Android_TV_Player = 27,
        Android_Player_Native = 28,
        Windows_Player = 30,
        RaspberryPI_Player = 40,
        Tizen_Player = 50,
        Web_Player = 800,
        Other = 1000,
    }
}

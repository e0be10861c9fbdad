/*
 * Static methods pass each message unchanged to Serilog's static logger at a fixed level.
 */
using Serilog;
using System;

namespace Tortevio.Microservices
{

    public static class Log
    {
        public static void Debug(string message) => Serilog.Log.Debug(message);
        /// <summary>
        /// Info maps onto Serilog's Information level.
        /// </summary>
        public static void Info(string message) => Serilog.Log.Information(message);
        public static void Warning(string message) => Serilog.Log.Warning(message);
        public static void Error(string message) => Serilog.Log.Error(message);
        /// <summary>
        /// Console records the exception together with the message at Error level through Serilog.
        /// </summary>
        public static void Console(Exception ex , string message) => Serilog.Log.Error(ex, message);
    }
}

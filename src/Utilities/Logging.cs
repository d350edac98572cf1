/*
 * Shared helpers: an attribute holder passed in config tags to a configuration manager, float
 * truncation for display, and a named BepInEx log source.
 */
using System;
using BepInEx.Logging;
using JetBrains.Annotations;
namespace BeeKeeper.Utilities
{
    public class ConfigurationManagerAttributes
    {
        [UsedImplicitly] public bool? ShowRangeAsPercent;
    }
    public static class Helper
    {
        /// <summary>
        /// Cuts to the given digits toward zero without rounding: 12.349 with 2 digits gives
        /// 1234.9, truncated to 1234, so 12.34; -1.239 gives -1.23.
        /// </summary>
        public static float tFloat(this float value, int digits)
        {
            double mult = Math.Pow(10.0, digits);
            return (float)(Math.Truncate(mult * value) / mult);
        }
    }
    public static class Logging
    {
        private static readonly ManualLogSource BKLogger = BepInEx.Logging.Logger.CreateLogSource("BeeKeeper");
        public static void LogDebug(string debug) => BKLogger.LogDebug(debug);

        public static void LogInfo(string info) => BKLogger.LogInfo(info);
        public static void LogWarning(string warning) => BKLogger.LogWarning(warning);
        public static void LogError(string error) => BKLogger.LogError(error);
    }
}

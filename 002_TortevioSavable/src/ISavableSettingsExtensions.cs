/*
 * Gives typed access to the key-value settings of an ISavableSettings object. Values are stored as
 * objects and read back by checking them against the requested type, with a fallback when the
 * stored value is absent or of another type. Writes and GetOrCreateSetting create the settings
 * container on first use; plain reads do not.
 */
using System;

namespace Tortevio.Savable
{
	public static class ISavableSettingsExtensions
	{
		public static ISavableSettings SetSetting<T>(this ISavableSettings obj, string key, T setting)
		{
			if (obj.Settings == null)
			{
				obj.Settings = new SavableSettings();
			}
			obj.Settings[key] = setting;
			return obj;
		}

		public static T GetSetting<T>(this ISavableSettings obj, string key, Func<T> defaultValueSelector = null)
		{
			var s = obj.Settings?[key];
			// A stored double is converted when decimal is asked for, so a stored 1.5 read with
			// GetSetting<decimal> yields 1.5m rather than the fallback.
			if (s is double && typeof(T) == typeof(decimal))
			{
				s = Convert.ToDecimal(s);
			}
			if (s is not T)
			{
				return defaultValueSelector != null ? defaultValueSelector() : default;
			}
			return (T)s;
		}
		public static T GetSetting<T>(this ISavableSettings obj, string key, T defaultValue)
			where T : struct 
			=> obj.GetSetting(key, () => defaultValue);
		public static string GetSetting(this ISavableSettings obj, string key, string defaultValue)
			=> obj.GetSetting<string>(key, () => defaultValue);

		public static T GetOrCreateSetting<T>(this ISavableSettings obj, string key, Func<T> defaultValueSelector)
		{
			if (obj.Settings == null)
			{
				obj.Settings = new SavableSettings();
			}
			var s = obj.Settings?[key];
			if (s is double && typeof(T) == typeof(decimal))
			{
				s = Convert.ToDecimal(s);
			}
			if (s is not T)
			{
				// The fallback is written back under the key, so later reads find it there.
				obj.Settings[key] = s = defaultValueSelector();
			}
			return (T)s;
		}
		public static T GetOrCreateSetting<T>(this ISavableSettings obj, string key, T defaultValue)
			where T : struct
			=> obj.GetOrCreateSetting(key, () => defaultValue);
		public static string GetOrCreateSetting(this ISavableSettings obj, string key, string defaultValue)
			=> obj.GetOrCreateSetting<string>(key, () => defaultValue);
		public static void RemoveSetting(this ISavableSettings obj, string key)
		{
			if (obj.Settings == null) return;
			obj.Settings?.Remove(key);
		}
	}
}

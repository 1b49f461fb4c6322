/*
 * Points the current AppDomain's configuration file at another path for as long as an instance
 * lives. The constructor saves the old APP_CONFIG_FILE value, sets the new path and clears
 * ConfigurationManager's private static caches through reflection, and Dispose does the same with
 * the saved value, so the next configuration read loads whichever file is current.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace DocExchange.ComClient.Core
{
    /// <summary>
    /// Подменяет файл конфигурации домена на конфигурацию библиотеки, Dispose возвращает прежний
    /// </summary>
    public class AlternateAppConfig : IDisposable
    {
        const string ConfigKey = "APP_CONFIG_FILE";
        readonly object oldConfig;

        public AlternateAppConfig(string path)
        {
            oldConfig = AppDomain.CurrentDomain.GetData(ConfigKey);
            AppDomain.CurrentDomain.SetData(ConfigKey, path);
            ResetConfiguration();
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.SetData(ConfigKey, oldConfig);
            ResetConfiguration();
        }

        /// <summary>
        /// Сбрасывает кэш ConfigurationManager, чтобы файл был перечитан
        /// </summary>
        static void ResetConfiguration()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
            var initState = typeof(ConfigurationManager).GetField("s_initState", flags);
            // Each private member is looked up by name and skipped when it is absent, so a runtime
            // without one of them just leaves that cache in place.
            if (initState != null)
                initState.SetValue(null, Enum.ToObject(initState.FieldType, 0));
            ClearField(typeof(ConfigurationManager), "s_configSystem", flags);
            var paths = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigPaths");
            if (paths != null)
                ClearField(paths, "s_current", flags);
        }

        static void ClearField(Type type, string name, BindingFlags flags)
        {
            var field = type.GetField(name, flags);
            if (field != null)
                field.SetValue(null, null);
        }
    }
}

using System;
using System.Collections.Generic;

namespace JALRAVIO.Core
{
    /// <summary>
    /// Marks a class of settings of the whole system.
    /// </summary>
    public interface ISystemSetting
    {
    }

    /// <summary>
    /// Marks a class of settings of one machine part.
    /// </summary>
    public interface IMachineSetting
    {
    }

    /// <summary>
    /// Settings stored by key. A stored value is kept as the object it was, so the getters of the
    /// derived classes can unbox it with direct casts; a default is returned, never stored.
    /// </summary>
    public class SystemSettingBase
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object this[string key, object defaultValue]
        {
            get
            {
                lock (Values)
                {
                    object value;
                    return Values.TryGetValue(key, out value) ? value : defaultValue;
                }
            }
        }

        public object this[string key]
        {
            set
            {
                lock (Values)
                {
                    Values[key] = value;
                }
            }
        }
    }

    /// <summary>
    /// Hands out one shared instance of each settings class, loaded from Config/ when it was saved
    /// before.
    /// </summary>
    public class SystemSettingProvider
    {
        public static SystemSettingProvider Provider { get; } = new SystemSettingProvider();

        private readonly Dictionary<Type, SystemSettingBase> settings = new Dictionary<Type, SystemSettingBase>();

        private static string SettingFile(Type type)
        {
            return LoadConfigFile.ConfigFolder + type.Name + ".setting";
        }

        public T GetSystemSetting<T>() where T : SystemSettingBase, new()
        {
            lock (settings)
            {
                SystemSettingBase setting;
                if (!settings.TryGetValue(typeof(T), out setting))
                {
                    setting = new T();
                    Dictionary<string, object> saved = LoadConfigFile.Load<Dictionary<string, object>>(SettingFile(typeof(T)));
                    if (saved != null)
                    {
                        foreach (KeyValuePair<string, object> pair in saved)
                        {
                            setting.Values[pair.Key] = pair.Value;
                        }
                    }
                    settings.Add(typeof(T), setting);
                }
                return (T)setting;
            }
        }

        /// <summary>
        /// Writes every setting loaded so far.
        /// </summary>
        public void SaveSystemSetting()
        {
            lock (settings)
            {
                foreach (KeyValuePair<Type, SystemSettingBase> pair in settings)
                {
                    lock (pair.Value.Values)
                    {
                        LoadConfigFile.Save(pair.Value.Values, SettingFile(pair.Key));
                    }
                }
            }
        }
    }
}

/*
 * Wraps the app's isolated storage settings as one static key-value store: Get returns null when
 * the key is missing, Set changes the value in the settings dictionary, and Save persists it.
 */
using System.IO.IsolatedStorage;

namespace ObnoVia
{
    /// <summary>
    /// 应用设置
    /// </summary>
    public static class Config
    {
        public static object Get(string key)
        {
            object value = null;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue(key, out value);
            return value;
        }

        public static void Set(string key, object value)
        {
            IsolatedStorageSettings.ApplicationSettings[key] = value;
        }

        public static void Save()
        {
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }
}

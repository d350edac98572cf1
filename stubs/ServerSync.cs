// Stand-in for the ServerSync library: entries are registered, but with no game server here nothing is synced.
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync(string name)
    {
        public string Name { get; } = name;
        public string DisplayName, CurrentVersion, MinimumRequiredVersion;

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry) => new(configEntry);
        public void AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) { }
    }

    public class SyncedConfigEntry<T>(ConfigEntry<T> sourceConfig)
    {
        public ConfigEntry<T> SourceConfig { get; } = sourceConfig;
        public bool SynchronizedConfig = true;
    }
}

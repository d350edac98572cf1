/*
 * At startup, binds every setting to the config file and registers each with server sync. It then
 * creates the Bee Keeping skill, keeping its gain and loss in step with their settings, and
 * applies every Harmony patch in the assembly. Finally it watches the config file and reloads it
 * on edits. The patches read the static entries at run time, so Awake must bind them before
 * patched game code uses them.
 */
using System.IO;
using BeeKeeper.Utilities;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using SkillManager;
using static BeeKeeper.Utilities.Toggle;

namespace BeeKeeper
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        #region Constants & Static variables.
        private const string modGUID = "seltetor.BeeKeeper";
        public const string modName = "BeeKeeper";
        public const string modAuthor = "seltetor";
        public const string modVersion = "1.0.2";
        public const string modLink = "https://valheim.thunderstore.io/package/seltetor/BeeKeeper/";
        private static string configFileName = $"{modGUID}.cfg";
        private static string configFileFullPath = Paths.ConfigPath + Path.DirectorySeparatorChar + configFileName;
        /// <summary>
        /// The Harmony instance and sync object are keyed by the mod's id, and the sync's minimum
        /// version equals its current version, so peers must match exactly.
        /// </summary>
        private static readonly Harmony _harmony = new(modGUID);
        private static readonly ConfigSync _configSync = new(modGUID) {DisplayName = modName, CurrentVersion = modVersion, MinimumRequiredVersion = modVersion};
        private static ConfigEntry<Toggle> _serverConfigLocked = null!;
        #endregion

        #region Global Variables.
        public static ConfigEntry<float> _productionSpeed = null!;
        public static ConfigEntry<int> _maxHoney = null!;
        private static ConfigEntry<float> _expGainFactor = null!;
        private static ConfigEntry<int> _expLoss = null!;
        public static ConfigEntry<int> _showProductionLevel = null!;
        public static ConfigEntry<Toggle> _displayExpGain = null!;
        public static ConfigEntry<float> _interactDelayTime = null!;
        public static ConfigEntry<float> _queenBeeDropChance = null!;
        public static ConfigEntry<float> _productionTimeFactor = null!;
        #endregion

        private static Skill _beeKeeper = null!;

        private void Awake()
        {
            // Registered as the locking entry, so per its description only admins may change
            // synced settings while it is on.
            _serverConfigLocked = config("1 - General", "Lock Configuration", On, new ConfigDescription("If on, only server admins can change the configuration."));
            _configSync.AddLockingConfigEntry(_serverConfigLocked);

            _productionSpeed = config("2 - Beehive", "Production Speed", 1200f, new ConfigDescription("Seconds a hive takes to make one honey at skill 0."));
            _productionTimeFactor = config("2 - Beehive", "Production Time Factor", 600f, new ConfigDescription("Seconds taken off the production speed at skill 100."));
            _maxHoney = config("2 - Beehive", "Max Honey", 4, new ConfigDescription("Honey a hive holds."));
            _queenBeeDropChance = config("2 - Beehive", "Queen Bee Drop Chance", 5f, new ConfigDescription("Percent chance of a queen bee when harvesting a full hive.", new AcceptableValueRange<float>(0f, 100f), new ConfigurationManagerAttributes { ShowRangeAsPercent = true }));

            _expGainFactor = config("3 - Skill", "Skill Experience Gain Factor", 1f, new ConfigDescription("Factor on the Bee Keeping experience gained."));
            _expLoss = config("3 - Skill", "Skill Experience Loss", 5, new ConfigDescription("Percent of the Bee Keeping level lost on death.", new AcceptableValueRange<int>(0, 100)));
            _interactDelayTime = config("3 - Skill", "Interact Delay Time", 10f, new ConfigDescription("Seconds between skill gains from checking a hive."));
            _showProductionLevel = config("3 - Skill", "Show Production Level", 25, new ConfigDescription("Skill level from which the hover text shows the honey count and time left; 0 hides them.", new AcceptableValueRange<int>(0, 100)));
            // The experience display is the one setting left unsynced, so each player chooses it
            // locally.
            _displayExpGain = config("3 - Skill", "Display Experience Gain", Off, new ConfigDescription("Shows the Bee Keeping progress on each gain."), false);

            // The skill receives plain values, so the handlers below push later setting changes
            // into it.
            _beeKeeper = new Skill("Bee Keeping", "beekeeper.png") { SkillGainFactor = _expGainFactor.Value, SkillLoss = _expLoss.Value };
            _expGainFactor.SettingChanged += (_, _) => _beeKeeper.SkillGainFactor = _expGainFactor.Value;
            _expLoss.SettingChanged += (_, _) => _beeKeeper.SkillLoss = _expLoss.Value;

            // Patches are applied only after every entry is bound, because the patches read these
            // entries.
            _harmony.PatchAll(typeof(Plugin).Assembly);
            ConfigWatcher();
        }

        #region Config Options
        // Bind a config option.
        private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedConfig = true)
        {
            // Tags the description with its sync state while keeping the range and tags, such as
            // the percent display attribute.
            ConfigDescription ModifiedDescription = new(description.Description + (synchronizedConfig ? " [Synced with Server]" : " [Not Synced with Server]"), description.AcceptableValues, description.Tags);
            ConfigEntry<T> configEntry = Config.Bind(group, name, value, ModifiedDescription);

            // Every entry is registered with sync; local-only entries are marked unsynchronized
            // rather than left out.
            SyncedConfigEntry<T> syncedConfigEntry = _configSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = synchronizedConfig;

            return configEntry;
        }
        #endregion

        /// <summary>
        /// Reloads on change, creation or rename of the config file. The synchronizing object
        /// delivers these events through BepInEx's threading helper rather than the watcher's own
        /// thread.
        /// </summary>
        private void ConfigWatcher()
        {
            FileSystemWatcher fileSystemWatcher = new(Paths.ConfigPath, configFileName);
            fileSystemWatcher.Changed += OnConfigChanged;
            fileSystemWatcher.Created += OnConfigChanged;
            fileSystemWatcher.Renamed += OnConfigChanged;
            fileSystemWatcher.IncludeSubdirectories = true;
            fileSystemWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void OnConfigChanged(object sender, FileSystemEventArgs e)
        {
            // The reload is skipped when the file is absent, e.g. after it has been renamed away.
            if (!File.Exists(configFileFullPath)) return;
            try
            {
                Logging.LogDebug("OnConfigChanged called..");
                Config.Reload();
            }
            catch
            {
                Logging.LogError($"There was an issue loading your {configFileName}");
                Logging.LogError("Please check your config entries for spelling and format!");
            }
        }

        /// <summary>
        /// Writes the current settings to the config file when the plugin object is destroyed.
        /// </summary>
        private void OnDestroy() => Config.Save();
    }
}

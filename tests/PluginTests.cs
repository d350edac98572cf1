/*
 * Exercises the BeeKeeper plug-in against the game and engine classes through the same hive,
 * player and item calls the example host makes. The static constructor loads the plug-in once into
 * a new temporary config folder, reads its private gain-factor entry and registers the Honey and
 * QueenBee prefabs. Each test's instance constructor then captures the console, resets four shared
 * settings and makes a new player and hive. Objects, Time.time, EnvMan flags and config values are
 * process-wide, so a test sees what earlier ones left unless it is undone or reset. Assertions
 * read the captured console text or the skill and hive values.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using BeeKeeper;
using BeeKeeper.Utilities;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using SkillManager;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// One class, so the tests run one at a time against the plug-in loaded once.
public class PluginTests
{
    /// <summary>
    /// Static field initializers run before the static constructor body, so this object exists when
    /// the plug-in is added to it.
    /// </summary>
    private static readonly GameObject plugin = new("BeeKeeper");
    private static readonly string file;
    private static readonly Skills.SkillType beeKeeping = Skill.fromName("Bee Keeping");
    private static readonly ConfigEntry<float> gainFactor;
    /// <summary>
    /// Console.SetOut replaces the process-wide writer, so log lines and HUD messages from this
    /// test land here.
    /// </summary>
    private readonly StringWriter console = new();
    private readonly Player player;
    private readonly Beehive hive;

    static PluginTests()
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        file = Path.Combine(Paths.ConfigPath, "seltetor.BeeKeeper.cfg");
        plugin.AddComponent<Plugin>();
        gainFactor = Traverse.Create<Plugin>().Field<ConfigEntry<float>>("_expGainFactor").Value;
        foreach (string item in new[] { "Honey", "QueenBee" })
        {
            GameObject prefab = new(item);
            prefab.AddComponent<ItemDrop>().m_itemData.m_shared = new() { m_name = item };
            ObjectDB.instance.m_items.Add(prefab);
        }
    }

    public PluginTests()
    {
        Console.SetOut(console);
        (Plugin._queenBeeDropChance.Value, gainFactor.Value, Plugin._maxHoney.Value, Plugin._displayExpGain.Value) = (0, 1, 4, Toggle.Off);
        player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        hive = new GameObject("Beehive").AddComponent<Beehive>();
        hive.m_honeyItem = ObjectDB.instance.GetItemPrefab("Honey").GetComponent<ItemDrop>();
    }

    private Skills.Skill SetLevel(float level)
    {
        // Raising by 0 creates the skill entry without adding to its accumulator; the indexer
        // throws if the skill was never defined.
        player.RaiseSkill(beeKeeping, 0f);
        Skills.Skill skill = player.GetSkills().m_skillData[beeKeeping];
        skill.m_level = level;
        return skill;
    }

    private void SetHoney(int level) => hive.m_nview.GetZDO().Set(ZDOVars.s_level, level);

    private string[] Use()
    {
        ItemDrop[] before = Object.FindObjectsOfType<ItemDrop>();
        Check();
        return Object.FindObjectsOfType<ItemDrop>().Except(before).Select(drop => drop.m_itemData.m_shared.m_name).ToArray();
    }

    private void Check() => hive.Interact(player, false, false);

    private static void WaitFor(Func<bool> done)
    {
        // Polls up to 100 times at 50 ms, about 5 s, then asserts once more so that a timeout
        // fails the test.
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
        Assert.True(done());
    }

    [Fact]
    public void LoadWritesConfigAndPatches()
    {
        Assert.Contains("[3 - Skill]", File.ReadAllText(file));
        Assert.Equal(9, Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains("seltetor.BeeKeeper")));
    }

    [Fact]
    public void EditedConfigReloadsAndUnreadableValueLogsErrors()
    {
        string text = File.ReadAllText(file);
        // Nothing here calls Reload, so the test polls until the plug-in has picked up the edited
        // file.
        File.WriteAllText(file, Regex.Replace(text, "Max Honey = .*", "Max Honey = 9"));
        WaitFor(() => Plugin._maxHoney.Value == 9);
        File.WriteAllText(file, Regex.Replace(text, "Max Honey = .*", "Max Honey = many"));
        WaitFor(() => console.ToString().Contains("Please check your config entries for spelling and format!"));
        Assert.Contains("There was an issue loading your seltetor.BeeKeeper.cfg", console.ToString());
        File.WriteAllText(file, Regex.Replace(text, "Max Honey = .*", "Max Honey = 4"));
        WaitFor(() => Plugin._maxHoney.Value == 4);
        Thread.Sleep(300);
    }

    [Fact]
    public void DestroySavesConfig()
    {
        Plugin._interactDelayTime.Value = 7.5f;
        Object.Destroy(plugin);
        Assert.Contains("Interact Delay Time = 7.5", File.ReadAllText(file));
        Thread.Sleep(300);
    }

    [Fact]
    public void HoverShowsWardDetailedOrPlainText()
    {
        Plugin._showProductionLevel.Value = 25;
        Assert.StartsWith("Beehive ( $piece_container_empty )", hive.GetHoverText());
        SetHoney(2);
        Assert.StartsWith("Beehive ( Honey x 2 )", hive.GetHoverText());
        SetLevel(50);
        // At skill 50 the detailed form is expected, with 2 stored shown as 3 and 4 as 6, and a
        // 20:00 timer, which is 1200 s, the hive's default seconds per unit.
        Assert.StartsWith("Beehive\nHoney ( 3 / 4 )  [<color=orange>20:00</color>]", hive.GetHoverText());
        SetHoney(4);
        Assert.StartsWith("Beehive\nHoney ( 6 / 4 ) \n", hive.GetHoverText());
        GameObject ward = new("Ward");
        ward.AddComponent<PrivateArea>();
        // Ward and hive both sit at the origin, so distance 0 is within the 10 radius; the ward is
        // not permitted, so access fails.
        Assert.Equal("Beehive\n$piece_noaccess", hive.GetHoverText());
        Object.Destroy(ward);
    }

    [Fact]
    public void HarvestSpawnsScaledHoneyAndQueenOnlyFromFullHive()
    {
        SetLevel(50);
        SetHoney(3);
        Assert.Equal(["Honey", "Honey", "Honey", "Honey"], Use());
        Assert.Equal(0, hive.GetHoneyLevel());
        // SetLevel left the accumulator at 0, so 1 is the single raise from this harvest, far
        // below the 104 needed at level 50.
        Assert.Equal(1f, player.GetSkills().m_skillData[beeKeeping].m_accumulator);
        Plugin._queenBeeDropChance.Value = 100;
        SetHoney(3);
        Assert.Empty(Use());
        Assert.Equal(4, hive.GetHoneyLevel());
        SetHoney(4);
        Assert.Equal(["QueenBee", "Honey", "Honey", "Honey", "Honey", "Honey", "Honey"], Use());
        SetHoney(4);
        GameObject ward = new("Ward");
        ward.AddComponent<PrivateArea>();
        Assert.Empty(Use());
        Object.Destroy(ward);
    }

    [Fact]
    public void CheckingEmptyHiveTellsWhyOrRaisesSkillOncePerDelay()
    {
        EnvMan.instance.m_wrongBiome = true;
        Check();
        (EnvMan.instance.m_wrongBiome, EnvMan.instance.m_crowded) = (false, true);
        Check();
        (EnvMan.instance.m_crowded, EnvMan.instance.m_night) = (false, true);
        Check();
        EnvMan.instance.m_night = false;
        Plugin._interactDelayTime.Value = 0;
        Check();
        Plugin._interactDelayTime.Value = 1000;
        Check();
        Assert.Equal("[Center] Wrong biome\n[Center] No space\n[Center] Asleep\n[Center] Happy\n[Center] Happy\n", console.ToString());
        // There are two Happy checks but the accumulator is 1: with a 1000 s delay and Time.time
        // unchanged, the second check does not raise.
        Assert.Equal(1f, player.GetSkills().m_skillData[beeKeeping].m_accumulator);
    }

    [Fact]
    public void ProductionSpeedFollowsSkillElseHiveValue()
    {
        hive.UpdateBees();
        Assert.Equal(1200f, hive.m_secPerUnit);
        SetLevel(50);
        SetHoney(2);
        Time.time += 1000f;
        hive.UpdateBees();
        Assert.Equal(900f, hive.m_secPerUnit);
        Assert.Equal(4, hive.GetHoneyLevel());
        Player.m_localPlayer = null;
        SetHoney(1);
        hive.m_secPerUnit = 500f;
        Time.time += 1000f;
        hive.UpdateBees();
        // With no local player the hive's own 500 s applies: 1000 / 500 = 2 units on top of 1
        // gives 3.
        Assert.Equal(3, hive.GetHoneyLevel());
    }

    [Fact]
    public void SkillRpcRaisesByAmountTimesGainFactor()
    {
        Skills.Skill skill = SetLevel(50);
        gainFactor.Value = 2;
        player.m_nview.InvokeRPC("Bee Keeping IncreaseSkill", 3);
        // 3 × gain factor 2 = 6, which stays whole because it is below the 104 needed to level at
        // 50.
        Assert.Equal(6f, skill.m_accumulator);
    }

    [Fact]
    public void UpdateWritesSkillFactorToZdo()
    {
        SetLevel(30);
        player.Update();
        Assert.Equal(0.3f, player.m_nview.GetZDO().GetFloat("Bee Keeping Skill Factor".GetStableHashCode()));
    }

    [Fact]
    public void ExperienceGainShowsProgressOnlyWhenOn()
    {
        SetLevel(50);
        Plugin._displayExpGain.Value = Toggle.On;
        player.RaiseSkill("Bee Keeping");
        Plugin._displayExpGain.Value = Toggle.Off;
        player.RaiseSkill("Bee Keeping");
        // Only the first raise prints: an accumulator of 1 out of the 104 needed at level 50 is
        // 0.96 percent.
        Assert.Equal("[TopLeft] Level 50 Bee Keeping [1/104] (0.96%)\n", console.ToString());
    }

    [Fact]
    public void MaxHoneyOptionSetsWakingHive()
    {
        Plugin._maxHoney.Value = 7;
        Assert.Equal(7, new GameObject("Beehive").AddComponent<Beehive>().m_maxHoney);
    }

    [Fact]
    public void DeathLosesSkillLossPercent()
    {
        Skills.Skill skill = SetLevel(50);
        player.GetSkills().OnDeath();
        // A 5 percent loss: 50 − 50 × 5 / 100 = 47.5.
        Assert.Equal(47.5f, skill.m_level);
    }

    [Fact]
    public void LoggingWritesToConsole()
    {
        Logging.LogWarning("hive");
        Assert.Equal("[Warning: BeeKeeper] hive\n", console.ToString());
    }

    /// <summary>
    /// -1.239 to two places gives -1.23 rather than the rounded -1.24, so tFloat cuts off digits.
    /// </summary>
    [Fact]
    public void TFloatTruncatesTowardZero() => Assert.Equal(-1.23f, (-1.239f).tFloat(2));
}

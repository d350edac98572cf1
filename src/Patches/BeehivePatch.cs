/*
 * Reworks the game's beehive around a Bee Keeping skill. Harvesting and checking hives raise the
 * skill through a player RPC, and the local player's skill factor both shortens the seconds per
 * honey and adds a share to the reported honey level. The UpdateBees prefix and finalizer set and
 * clear a shared flag, so the GetHoneyLevel postfix skips its share while UpdateBees runs. During
 * that method the transpiler sends its reads of the seconds-per-unit field through GetSecPerUnit.
 * Hover text and interaction are fully replaced, and extraction spawns the skill-boosted amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using SkillManager;
using UnityEngine;

namespace BeeKeeper.Patches;

[HarmonyPatch]
public class BeehivePatch
{
    /// <summary>
    /// Time of the last skill gain from checking a hive. It is static, so the delay applies across
    /// all hives, and MinValue lets the first check pass.
    /// </summary>
    private static DateTime lastInteract = DateTime.MinValue;
    /// <summary>
    /// True only while UpdateBees runs, so the GetHoneyLevel postfix then leaves the stored level
    /// untouched.
    /// </summary>
    private static bool updatingBees;

    private static readonly FieldInfo secPerUnit = AccessTools.Field(typeof(Beehive), "m_secPerUnit");
    private static readonly MethodInfo getSecPerUnit = AccessTools.Method(typeof(BeehivePatch), nameof(GetSecPerUnit));

    /// <summary>
    /// Each hive's capacity is copied from config when the hive wakes, so a later config change
    /// reaches only hives that wake afterwards.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.Awake))]
    private static void Awake_Postfix(Beehive __instance) => __instance.m_maxHoney = Plugin._maxHoney.Value;

    #region Prefix

    /// <summary>
    /// Replaces the hover text entirely, since returning false skips the game's method. With the
    /// skill factor at or above the configured percent (25 needs a factor of 0.25), it shows count,
    /// capacity and time left. A setting of 0 always gives the plain text.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.GetHoverText))]
    private static bool GetHoverText_Prefix(ref Beehive __instance, ref string __result)
    {
        if (!PrivateArea.CheckAccess(__instance.transform.position, 0f, false))
        {
            __result = Localization.instance.Localize(__instance.m_name + "\n$piece_noaccess");
            return false;
        }

        int level = __instance.GetHoneyLevel();
        string itemName = __instance.m_honeyItem.m_itemData.m_shared.m_name;

        if (Plugin._showProductionLevel.Value > 0 && Player.m_localPlayer.GetSkillFactor("Bee Keeping") >= Plugin._showProductionLevel.Value / 100f)
        {
            if (level > 0)
            {
                __result = Localization.instance.Localize(__instance.m_name + "\n" + itemName + " ( " + level + " / " + __instance.m_maxHoney + " ) " + TimeLeft(__instance) + "\n[<color=yellow><b>$KEY_Use</b></color>] " + __instance.m_extractText);
                return false;
            }

            __result = Localization.instance.Localize(__instance.m_name + "\n" + itemName + " ( " + level + " / " + __instance.m_maxHoney + " ) " + TimeLeft(__instance) +
                                                      "\n[<color=yellow><b>$KEY_Use</b></color>] " + __instance.m_checkText);
            return false;
        }

        if (level > 0)
        {
            __result = Localization.instance.Localize(__instance.m_name + " ( " + itemName + " x " + level + " )\n[<color=yellow><b>$KEY_Use</b></color>] " + __instance.m_extractText);
            return false;
        }

        __result = Localization.instance.Localize(__instance.m_name + " ( $piece_container_empty )\n[<color=yellow><b>$KEY_Use</b></color>] " + __instance.m_checkText);
        return false;
    }

    [HarmonyPatch(typeof(Beehive), nameof(Beehive.Interact))]
    [HarmonyPrefix]
    private static bool Interact_Prefix(ref Beehive __instance, Humanoid character, ref bool __result)
    {
        // This replaces the game's Interact, its ward check included.
        __result = true;
        // On a failed ward check the result stays true and the game's method is still skipped.
        if (!PrivateArea.CheckAccess(__instance.transform.position)) return false;
        if (__instance.GetHoneyLevel() > 0)
        {
            System.Random random = new();
            // Next's upper bound is exclusive, so chance runs from 1 to 99. With a drop chance of
            // 5, rolls 1 through 5 spawn a queen bee.
            int chance = random.Next(1, 100);
            if (chance <= Plugin._queenBeeDropChance.Value)
            {
                if (__instance.m_nview.GetZDO().GetInt(ZDOVars.s_level) < __instance.m_maxHoney) return false;
                GameObject queenbee = ObjectDB.instance.GetItemPrefab("QueenBee");
                Vector2 circle = UnityEngine.Random.insideUnitCircle * 0.5f;
                Vector3 position = __instance.m_spawnPoint.position + new Vector3(circle.x, 0.25f, circle.y);
                GameObject gameObject = UnityEngine.Object.Instantiate(queenbee, position, Quaternion.identity);
                // The stack size is the game's drop scaling applied to one item.
                gameObject.GetComponent<ItemDrop>()?.SetStack(Game.instance.ScaleDrops(queenbee.GetComponent<ItemDrop>().m_itemData, 1));
            }

            __instance.Extract();
            // Harvesting gives one skill step through the RPC that PlayerPatch registers on each
            // player.
            character.m_nview.InvokeRPC("Bee Keeping IncreaseSkill", 1);
            return false;
        }

        if (!__instance.CheckBiome())
        {
            character.Message(MessageHud.MessageType.Center, __instance.m_areaText);
            return false;
        }

        if (!__instance.HaveFreeSpace())
        {
            character.Message(MessageHud.MessageType.Center, __instance.m_freespaceText);
            return false;
        }

        if (!EnvMan.instance.IsDaylight() && __instance.m_effectOnlyInDaylight)
        {
            character.Message(MessageHud.MessageType.Center, __instance.m_sleepText);
            return false;
        }

        character.Message(MessageHud.MessageType.Center, __instance.m_happyText);

        // Checking a hive raises the skill only for the local player, and at most once per
        // configured delay.
        if (character != Player.m_localPlayer) return false;

        if ((DateTime.Now - lastInteract).TotalSeconds < Plugin._interactDelayTime.Value) return false;
        lastInteract = DateTime.Now;
        character.m_nview.InvokeRPC("Bee Keeping IncreaseSkill", 1);
        return false;
    }

    #endregion

    /// <summary>
    /// Swaps each load of the seconds-per-unit field in UpdateBees for a call to GetSecPerUnit. The
    /// Beehive reference that the load would consume is already on the stack and becomes the call's
    /// argument, so the stack stays balanced.
    /// </summary>
    [HarmonyTranspiler]
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.UpdateBees))]
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        List<CodeInstruction> codes = instructions.ToList();
        foreach (CodeInstruction instruction in codes.Where(t => t.LoadsField(secPerUnit)))
        {
            instruction.opcode = OpCodes.Call;
            instruction.operand = getSecPerUnit;
        }

        return codes;
    }

    // The game stores the level it reads here, so it must read the level without the skill's share.
    [HarmonyPrefix]
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.UpdateBees))]
    private static void UpdateBees_Prefix() => updatingBees = true;

    /// <summary>
    /// A finalizer runs even if UpdateBees throws, so the flag cannot stay set and keep the skill
    /// share off.
    /// </summary>
    [HarmonyFinalizer]
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.UpdateBees))]
    private static void UpdateBees_Finalizer() => updatingBees = false;

    /// <summary>
    /// Spawns one honey item per level that GetHoneyLevel reports, skill share included, then
    /// clears the hive's level. Each item lands randomly within half a unit and 0.25 higher per
    /// index, so six items rise from 0 to 1.25. Nothing happens without a local player or on an
    /// empty hive.
    /// </summary>
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.RPC_Extract))]
    [HarmonyPostfix]
    private static void RpcExtract_Postfix(Beehive __instance)
    {
        if (__instance == null || Player.m_localPlayer == null) return;

        int level = __instance.GetHoneyLevel();
        if (level <= 0) return;
        
        __instance.m_spawnEffect.Create(__instance.m_spawnPoint.position, Quaternion.identity);
        for (int index = 0; index < level; index++)
        {
            Vector2 circle = UnityEngine.Random.insideUnitCircle * 0.5f;
            Vector3 position = __instance.m_spawnPoint.position + new Vector3(circle.x, 0.25f * index, circle.y);
            UnityEngine.Object.Instantiate(__instance.m_honeyItem, position, Quaternion.identity).GetComponent<ItemDrop>()?.SetStack(Game.instance.ScaleDrops(__instance.m_honeyItem.m_itemData, 1));
        }

        __instance.ResetLevel();
    }

    /// <summary>
    /// Seconds per honey for the local player: the configured speed minus the time factor times the
    /// skill factor, e.g. 1200 − 600 × 0.5 = 900. The result is also written back to the hive's
    /// field, which TimeLeft reads. Without a local player or a skill entry, the field's current
    /// value is returned.
    /// </summary>
    private static float GetSecPerUnit(Beehive beehive)
    {
        if (Player.m_localPlayer == null) return beehive.m_secPerUnit;
        if (Player.m_localPlayer.GetSkills().m_skillData.TryGetValue((Skills.SkillType)Mathf.Abs("Bee Keeping".GetStableHashCode()), out Skills.Skill skill))
        {
            return skill != null ? beehive.m_secPerUnit = Plugin._productionSpeed.Value - Plugin._productionTimeFactor.Value * Player.m_localPlayer.GetSkillFactor("Bee Keeping") : beehive.m_secPerUnit;
        }

        return beehive.m_secPerUnit;
    }

    #region HoneyLevel

    /// <summary>
    /// Adds the floored skill share to every level read outside UpdateBees. Level 4 at factor 0.5
    /// becomes 4 + 2 = 6, while level 1 at factor 0.5 stays 1.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Beehive), nameof(Beehive.GetHoneyLevel))]
    private static void GetHoneyLevel_Postfix(ref Beehive __instance, ref int __result)
    {
        if (Player.m_localPlayer == null || updatingBees) return;
        float skillLevel = Player.m_localPlayer.GetSkillFactor("Bee Keeping");
        __result += Mathf.FloorToInt(__result * skillLevel);
    }

    #endregion

    /// <summary>
    /// Returns an empty string for a full hive, otherwise the seconds left on the current unit as
    /// mm:ss. Hours drop out because minutes wrap at 60. With 300 of 900 seconds done, it shows
    /// [10:00].
    /// </summary>
    private static string TimeLeft(Beehive beehive)
    {
        if (beehive.m_nview.GetZDO().GetInt(ZDOVars.s_level) == beehive.m_maxHoney)
        {
            return "";
        }

        float product = beehive.m_nview.GetZDO().GetFloat(ZDOVars.s_product, 0.0f);
        float seconds = MathF.Round(beehive.m_secPerUnit - product);
        int minutes = (int)(seconds / 60) % 60;
        int secondsLeft = Convert.ToInt32(seconds % 60f);

        return $" [<color=orange>{minutes:00}:{secondsLeft:00}</color>]";
    }
}

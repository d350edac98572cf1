/*
 * Gives every player an RPC that raises Bee Keeping by the amount sent, and each frame stores the
 * local player's skill factor on that player's own network object.
 */
using HarmonyLib;
using SkillManager;

namespace BeeKeeper.Patches;

[HarmonyPatch]
public class PlayerPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
    private static void Awake_Postfix(Player __instance)
    {
        __instance.m_nview.Register<int>("Bee Keeping IncreaseSkill", (_, factor) => __instance.RaiseSkill("Bee Keeping", factor));
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    private static void Update_Postfix(Player __instance)
    {
        // Only the local player writes, so each player publishes just their own factor under the
        // shared key.
        if (__instance != Player.m_localPlayer) return;
        __instance.m_nview.GetZDO().Set("Bee Keeping Skill Factor", __instance.GetSkillFactor(Skill.fromName("Bee Keeping")));
    }
}

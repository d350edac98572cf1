/*
 * After any skill rises, shows Bee Keeping progress in the top-left message area, but only when
 * the display toggle is on and the raised skill is Bee Keeping.
 */
using BeeKeeper.Utilities;
using HarmonyLib;
using SkillManager;
using UnityEngine;

namespace BeeKeeper.Patches;

[HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill))]
public class SkillsPatch
{
    private static void Postfix(Skills __instance, Skills.SkillType skillType)
    {
        if (Plugin._displayExpGain.Value == Toggle.Off) return;
        __instance.m_player.GetSkills().m_skillData.TryGetValue((Skills.SkillType)Mathf.Abs("Bee Keeping".GetStableHashCode()), out Skills.Skill beeKeeper);
        if (skillType != beeKeeper?.m_info.m_skill) return;
        try
        {
            float level = beeKeeper.m_level;
            switch (level)
            {
                case < 100f:
                {
                    // The accumulator divided by one percent of the requirement gives the percent
                    // done: 5 of 20 is 25%. At level 100 no message is shown, and any exception is
                    // swallowed so the message never interrupts skill gain.
                    float accumulation = beeKeeper.m_accumulator / (beeKeeper.GetNextLevelRequirement() / 100);
                    __instance.m_player.Message(MessageHud.MessageType.TopLeft, $"Level {beeKeeper.m_level.tFloat(0)} Bee Keeping [{beeKeeper.m_accumulator.tFloat(2)}/{beeKeeper.GetNextLevelRequirement().tFloat(2)}] ({accumulation.tFloat(2)}%)",
                        0, beeKeeper.m_info.m_icon);
                    break;
                }
            }
        }
        catch
        {
            // ignored
        }
    }
}

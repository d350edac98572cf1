// Stand-in for the SkillManager library: makes a plug-in's skill known to the game's Skills, scales its gains and applies its loss on death.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace SkillManager
{
    public class Skill
    {
        internal static readonly Dictionary<string, Skill> skills = new();
        private readonly Skills.SkillType type;
        public float SkillGainFactor = 1f;
        public int SkillLoss;

        static Skill() => new Harmony("SkillManager").Patch(AccessTools.Method(typeof(Skills), nameof(Skills.OnDeath)), new HarmonyMethod(typeof(Skill), nameof(OnDeath)));

        public Skill(string englishName, string icon)
        {
            // Nothing is drawn here, so the icon is only looked up among the plug-in's resources.
            Assembly.GetCallingAssembly().GetManifestResourceNames().Single(name => name.EndsWith(icon));
            type = fromName(englishName);
            Skills.s_skillDefs[type] = new Skills.SkillDef { m_skill = type, m_icon = new Sprite() };
            skills[englishName] = this;
        }

        public static Skills.SkillType fromName(string englishName) => (Skills.SkillType)Math.Abs(englishName.GetStableHashCode());

        private static void OnDeath(Skills __instance)
        {
            foreach (Skill skill in skills.Values)
                if (__instance.m_skillData.TryGetValue(skill.type, out Skills.Skill data)) data.m_level -= data.m_level * skill.SkillLoss / 100f;
        }
    }

    public static class SkillExtensions
    {
        public static float GetSkillFactor(this Character character, string name) => character.GetSkillFactor(Skill.fromName(name));
        public static void RaiseSkill(this Character character, string name, float value = 1f) =>
            character.RaiseSkill(Skill.fromName(name), value * (Skill.skills.TryGetValue(name, out Skill skill) ? skill.SkillGainFactor : 1f));
    }
}

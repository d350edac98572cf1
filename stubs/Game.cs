// Stand-in for the game's own classes: one local player, no network, and a world the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Character : MonoBehaviour
{
    public ZNetView m_nview = new();

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.instance.ShowMessage(type, msg, amount, icon);
    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private Skills m_skills;

    public void Awake() => m_skills = new Skills { m_player = this };
    public void Update() { }
    public Skills GetSkills() => m_skills;
    public override float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillFactor(skill);
    public override void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
}

public class Skills
{
    public enum SkillType
    {
        None
    }

    public class SkillDef
    {
        public SkillType m_skill;
        public Sprite m_icon;
        public float m_increseStep = 1f;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level, m_accumulator;

        /// <summary>
        /// Linear here, level × 2 + 4, which is 104 at level 50; the game's requirement grows with
        /// a power of the next level.
        /// </summary>
        public float GetNextLevelRequirement() => m_level * 2f + 4f;
    }

    // The skills the game knows; SkillManager adds its own here.
    public static readonly Dictionary<SkillType, SkillDef> s_skillDefs = new();
    public Player m_player;
    public Dictionary<SkillType, Skill> m_skillData = new();

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (!s_skillDefs.TryGetValue(skillType, out SkillDef def)) return;
        if (!m_skillData.TryGetValue(skillType, out Skill skill)) m_skillData[skillType] = skill = new Skill { m_info = def };
        skill.m_accumulator += def.m_increseStep * factor;
        for (float next; skill.m_level < 100f && skill.m_accumulator >= (next = skill.GetNextLevelRequirement()); skill.m_level++) skill.m_accumulator -= next;
    }

    public float GetSkillFactor(SkillType skillType) => m_skillData.TryGetValue(skillType, out Skill skill) ? skill.m_level / 100f : 0f;
    /// <summary>
    /// Empty in this stub, while the game lowers all skills on death.
    /// </summary>
    public void OnDeath() { }
}

public class ZNetView
{
    private readonly ZDO m_zdo = new();
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new();

    public void Register(string name, Action<long> f) => m_functions[name] = (sender, _) => f(sender);
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, parameters) => f(sender, (T)parameters[0]);
    /// <summary>
    /// Calls the local handler at once with sender 0 instead of routing over the network; an
    /// unregistered name throws.
    /// </summary>
    public void InvokeRPC(string method, params object[] parameters) => m_functions[method](0L, parameters);
    public ZDO GetZDO() => m_zdo;
}

public class ZDO
{
    private readonly Dictionary<int, float> m_values = new();

    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, float value) => m_values[hash] = value;
    public float GetFloat(int hash, float defaultValue = 0f) => m_values.TryGetValue(hash, out float value) ? value : defaultValue;
    /// <summary>
    /// Ints share the float store here, so GetInt truncates a stored float; the game keeps the two
    /// apart.
    /// </summary>
    public int GetInt(int hash, int defaultValue = 0) => (int)GetFloat(hash, defaultValue);
}

public static class ZDOVars
{
    public static readonly int s_product = "product".GetStableHashCode(), s_level = "level".GetStableHashCode();
}

public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        int hash = unchecked((int)2166136261);
        foreach (char c in str) hash = (hash ^ c) * 16777619;
        return hash;
    }
}

public class Beehive : MonoBehaviour
{
    public string m_name = "Beehive", m_extractText = "Extract", m_checkText = "Check", m_areaText = "Wrong biome", m_freespaceText = "No space", m_sleepText = "Asleep", m_happyText = "Happy";
    public bool m_effectOnlyInDaylight = true;
    public float m_secPerUnit = 1200f;
    public int m_maxHoney = 4;
    public ItemDrop m_honeyItem;
    public Transform m_spawnPoint = new();
    public EffectList m_spawnEffect = new();
    public ZNetView m_nview = new();
    private float m_lastTime;

    public void Awake()
    {
        m_lastTime = Time.time;
        m_nview.Register("RPC_Extract", RPC_Extract);
    }

    /// <summary>
    /// Empty text and no interaction in this stub; in the game these show the honey and extract it.
    /// </summary>
    public string GetHoverText() => "";
    public bool Interact(Humanoid character, bool repeat, bool alt) => false;
    public void RPC_Extract(long caller) { }
    public int GetHoneyLevel() => m_nview.GetZDO().GetInt(ZDOVars.s_level);
    public void ResetLevel() => m_nview.GetZDO().Set(ZDOVars.s_level, 0);
    public void Extract() => m_nview.InvokeRPC("RPC_Extract");
    public bool CheckBiome() => !EnvMan.instance.m_wrongBiome;
    public bool HaveFreeSpace() => !EnvMan.instance.m_crowded;

    public void UpdateBees()
    {
        ZDO zdo = m_nview.GetZDO();
        int level = GetHoneyLevel();
        float product = level < m_maxHoney ? zdo.GetFloat(ZDOVars.s_product) + Time.time - m_lastTime : 0f;
        m_lastTime = Time.time;
        int units = (int)(product / m_secPerUnit);
        zdo.Set(ZDOVars.s_level, Math.Min(level + units, m_maxHoney));
        zdo.Set(ZDOVars.s_product, product - units * m_secPerUnit);
    }
}

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public bool m_permitted;

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) => !FindObjectsOfType<PrivateArea>().Any(area =>
        !area.m_permitted && Math.Pow(area.transform.position.x - point.x, 2) + Math.Pow(area.transform.position.z - point.z, 2) <= Math.Pow(area.m_radius + radius, 2));
}

public class Localization
{
    public static Localization instance = new();
    /// <summary>
    /// Returns text unchanged, so $ tokens pass through; the game translates them.
    /// </summary>
    public string Localize(string text) => text;
}

public class ObjectDB
{
    public static ObjectDB instance = new();
    public List<GameObject> m_items = new();
    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData;

    public void SetStack(int stack) => m_itemData.m_stack = stack;

    // A value here, so that each copy of a drop keeps its own stack.
    public struct ItemData
    {
        public SharedData m_shared;
        public int m_stack;

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class Game
{
    public static Game instance = new();
    public int ScaleDrops(ItemDrop.ItemData drop, int amount) => amount;
}

public class EnvMan
{
    public static EnvMan instance = new();
    public bool m_night, m_wrongBiome, m_crowded;
    public bool IsDaylight() => !m_night;
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance = new();
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null) => Console.WriteLine($"[{type}] {text}");
}

public class EffectList
{
    public void Create(Vector3 basePos, Quaternion baseRot) { }
}

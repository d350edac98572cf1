// The example host: plays the loader and the game around the plug-in, driven by commands on standard input.
using System;
using System.Linq;
using BeeKeeper;
using BepInEx;
using SkillManager;
using UnityEngine;
using Object = UnityEngine.Object;

// Must be set before the plug-in is added, because its base constructor builds the config file
// path from Paths.ConfigPath.
Paths.ConfigPath = args.Length > 0 ? args[0] : "config";
GameObject plugin = new("BeeKeeper");
plugin.AddComponent<Plugin>();
foreach (string item in new[] { "Honey", "QueenBee" })
{
    GameObject prefab = new(item);
    // The hive and this loop find items by GameObject name, so each prefab's name matches its
    // shared item name.
    prefab.AddComponent<ItemDrop>().m_itemData.m_shared = new() { m_name = item };
    ObjectDB.instance.m_items.Add(prefab);
}
// Added as a component so that its Awake creates the Skills that GetSkills returns.
Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
Beehive hive = new GameObject("Beehive").AddComponent<Beehive>();
hive.m_honeyItem = ObjectDB.instance.GetItemPrefab("Honey").GetComponent<ItemDrop>();

for (string line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // An empty line has no first word, so FirstOrDefault gives null and the help text is printed.
    switch (words.FirstOrDefault())
    {
        case "wait" when words.Length > 1 && float.TryParse(words[1], out float seconds):
            // No frame loop runs here, so each wait moves the clock and then calls the hive's and
            // player's updates by hand.
            Time.time += seconds;
            hive.UpdateBees();
            player.Update();
            break;
        case "hover":
            Console.WriteLine(hive.GetHoverText());
            break;
        case "use":
            // Every ItemDrop ever made, prefabs included, stays findable, so only the drops
            // missing from this snapshot are printed.
            ItemDrop[] before = Object.FindObjectsOfType<ItemDrop>();
            hive.Interact(player, false, false);
            foreach (ItemDrop drop in Object.FindObjectsOfType<ItemDrop>().Except(before))
                Console.WriteLine($"Spawned {drop.m_itemData.m_shared.m_name} x{drop.m_itemData.m_stack}");
            break;
        case "skill":
            // A skill that was never raised has no entry, so skill stays null and both values
            // print as 0.
            player.GetSkills().m_skillData.TryGetValue(Skill.fromName("Bee Keeping"), out Skills.Skill skill);
            Console.WriteLine($"Bee Keeping level {skill?.m_level ?? 0f}, accumulator {skill?.m_accumulator ?? 0f}");
            break;
        case "die":
            player.GetSkills().OnDeath();
            break;
        default:
            Console.WriteLine("Commands: wait N (seconds), hover, use, skill, die");
            break;
    }
}
Object.Destroy(plugin);

// The example host: plays the loader's and the game's part for the plug-in, driven by typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jotunn.Managers;
using PerditionQOL;
using UnityEngine;
using UnityEngine.UI;

// Runs the plug-in outside the game: it loads the plug-in, builds a one-player world from the game
// classes, raises the prefabs and GUI events, then reads commands from standard input until input
// ends or quit is typed. Each command changes the world, uses an item or clicks a shown button.
// After each command the loop compares the player's position and the menu text with their state
// before it and prints only what changed. The singletons are set before the events are raised, and
// the stone is looked up only after the prefabs event.
var pluginObject = new GameObject("BepInEx_Manager");
// AddComponent builds the plug-in, whose base constructor reads its .cfg file if one exists, and
// runs its Awake at once.
pluginObject.AddComponent<Plugin>();

Game.instance = new Game();
ZNet.instance = new ZNet();
ZoneSystem.instance = new ZoneSystem();
MessageHud.instance = new MessageHud();
var player = new GameObject("Player").AddComponent<Player>();
player.SetPlayerID(1);
// A peer with the player's own ID 1 stands for the local player in the peer list; join adds others
// beside it.
ZNet.instance.m_peers.Add(new ZNetPeer { m_playerID = 1, m_playerName = "You" });
PrefabManager.RaiseVanillaPrefabsAvailable();
GUIManager.RaiseCustomGUIAvailable();

ItemDrop.ItemData stone = ItemManager.Instance.GetItem("PerditionQOL_Hearthstone")!.ItemDrop.m_itemData;
var belt = new ItemDrop.ItemData { m_dropPrefab = new GameObject("BeltStrength") };
belt.m_shared.m_name = "Megingjord";
belt.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
var inventory = new Inventory();
inventory.m_inventory.AddRange(new[] { stone, belt });

ItemDrop.ItemData.SharedData shared = stone.m_shared;
Console.WriteLine($"Item {stone.m_dropPrefab!.name}: {shared.m_name}, {shared.m_description} " +
    $"({shared.m_itemType}, stack {shared.m_maxStackSize}, icon {shared.m_icons[0].texture.width}x{shared.m_icons[0].texture.height})");
var recipe = ItemManager.Instance.GetRecipe(stone.m_dropPrefab.name)!.Recipe;
Console.WriteLine($"Recipe at {recipe.CraftingStation} level {recipe.MinStationLevel}: " +
    string.Join(", ", recipe.Requirements.Select(r => $"{r.Item} x {r.Amount}")));
Console.WriteLine($"Player at {player.transform.position}. Commands: bed, altar, join, leave, use, use other, click, wait, where, quit.");

string menu = Menu();
string? line;
while ((line = Console.ReadLine()) != null)
{
    // Empty entries are dropped, so a blank or all-space line gives no words and continues without
    // the change checks below.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    Vector3 position = player.transform.position;
    switch (words.FirstOrDefault())
    {
        case null:
            continue;
        case "bed":
            // Needs three numbers after the word: 'bed 10 0 5' makes (10, 0, 5) the custom spawn
            // point.
            Game.instance.GetPlayerProfile().SetCustomSpawnPoint(At(words, 1));
            break;
        case "altar":
            ZoneSystem.instance.m_locationInstances.Add(new ZoneSystem.LocationInstance
            {
                m_location = new ZoneSystem.ZoneLocation { m_prefabName = "StartTemple" },
                m_position = At(words, 1)
            });
            break;
        case "join":
            ZNet.instance.m_peers.Add(new ZNetPeer { m_playerID = long.Parse(words[1]), m_playerName = words[2], m_refPos = At(words, 3) });
            break;
        case "leave":
            ZNet.instance.m_peers.RemoveAll(peer => peer.m_playerID == long.Parse(words[1]));
            break;
        case "use":
            // Only the word 'other' picks the belt; 'use' alone or followed by any other word uses
            // the stone.
            ItemDrop.ItemData item = words.ElementAtOrDefault(1) == "other" ? belt : stone;
            player.UseItem(inventory, item, false);
            // m_equipped is never cleared in the host, so after one 'use other' the belt keeps
            // being reported as equipped.
            Console.WriteLine(item.m_equipped ? $"The game's own use equipped {item.m_shared.m_name}." : $"{item.m_shared.m_name} is not equipped.");
            break;
        case "click":
            // Cuts the five letters of 'click' and trims, keeping the spaces inside the label:
            // 'click  Return to Bed' gives 'Return to Bed'.
            string label = line.Trim()[5..].Trim();
            // Only buttons under an active menu root count; if two share a label, the first one
            // found is clicked.
            Button? button = Buttons().FirstOrDefault(b => b.name == label)?.GetComponent<Button>();
            if (button == null)
            {
                Console.WriteLine($"No button '{label}' is shown.");
            }
            else
            {
                button.onClick.Invoke();
            }

            break;
        case "wait":
            Time.time += Number(words[1]);
            Console.WriteLine($"Game time is {Time.time}s.");
            break;
        case "where":
            Console.WriteLine($"Player at {position}.");
            break;
        case "quit":
            UnityEngine.Object.Destroy(pluginObject);
            return;
        default:
            Console.WriteLine($"Unknown command '{words[0]}'.");
            break;
    }

    if (player.transform.position != position)
    {
        Console.WriteLine($"Player moved to {player.transform.position}.");
    }

    // The assignment inside WriteLine also updates the saved text, so each menu state is printed
    // once, when it first appears.
    string shown = Menu();
    if (shown != menu)
    {
        Console.WriteLine(menu = shown);
    }
}

// Invariant culture, so '1.5' parses the same under any system locale.
float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

Vector3 At(string[] words, int index) => new(Number(words[index]), Number(words[index + 1]), Number(words[index + 2]));

IEnumerable<GameObject> Children(GameObject parent) =>
    Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).gameObject);

// Each active child of the GUI root is taken as a menu panel and its own children as the buttons;
// hidden panels add none.
IEnumerable<GameObject> Buttons() =>
    Children(GUIManager.CustomGUIFront!).Where(root => root.activeSelf).SelectMany(Children);

string Menu() => (Buttons().Any() ? $"Menu: {string.Join(" | ", Buttons().Select(b => b.name))}" : "Menu closed") +
    $" (game input {(GUIManager.IsInputBlocked ? "blocked" : "free")})";

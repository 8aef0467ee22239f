/*
 * Checks the Hearthstone plug-in end to end. The static constructor writes a partial settings
 * file, loads the plug-in and raises the prefabs event while capturing the console. Each test's
 * constructor then swaps in new world singletons, a fresh console writer, a later game time and a
 * new GUI root. Tests use the stone through Humanoid.UseItem, click menu buttons found by their
 * labels, and check the player's position, the shown labels, input blocking and the console lines.
 * The Player, the stone, Time.time and the settings file outlive each test, so only what the
 * constructor resets can be taken as fresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PerditionQOL.Tests;

/// <summary>
/// The plug-in and its Harmony patch are process-wide, so it is loaded once, as the loader does;
/// each test gets a fresh world instead.
/// </summary>
public sealed class HearthstoneTests
{
    private const string StoneName = "PerditionQOL_Hearthstone";
    private const string ConfigPath = "BepInEx/config/com.perdition.qol.cfg";
    private static readonly string[] MainMenu = { "Return to Bed", "Return to World Altar", "Teleport to Player", "Close" };
    /// <summary>
    /// Holds what loading printed, since the per-test writer does not exist yet when the plug-in
    /// loads.
    /// </summary>
    private static readonly string LoadOutput;
    /// <summary>
    /// Static, so the last test can destroy it; field initializers run before the static
    /// constructor body adds the plug-in to it.
    /// </summary>
    private static readonly GameObject PluginObject = new("BepInEx_Manager");
    /// <summary>
    /// Shared by all tests; the instance constructor resets its position but not its rotation.
    /// </summary>
    private static readonly Player Player;
    private static readonly ItemDrop.ItemData Stone;
    private readonly StringWriter output = new();

    static HearthstoneTests()
    {
        // The cooldown is set in the file before load; the wood cost is left for the plug-in to write.
        Directory.CreateDirectory("BepInEx/config");
        // Written before AddComponent because the base plug-in constructor reads this file.
        File.WriteAllText(ConfigPath, "[Hearthstone]\nTeleportCooldownSeconds = 30\n");
        var writer = new StringWriter();
        Console.SetOut(writer);
        PluginObject.AddComponent<Plugin>();
        PrefabManager.RaiseVanillaPrefabsAvailable();
        LoadOutput = writer.ToString();
        Stone = ItemManager.Instance.GetItem(StoneName)!.ItemDrop.m_itemData;
        // Created after the plug-in; its Awake adds it to Player's list, and ID 1 matches the peer
        // that each test adds.
        Player = new GameObject("Player").AddComponent<Player>();
        Player.SetPlayerID(1);
    }

    public HearthstoneTests()
    {
        Console.SetOut(output);
        Game.instance = new Game();
        ZNet.instance = new ZNet();
        // The local player's own peer; the teleport lists in the tests leave this name out.
        ZNet.instance.m_peers.Add(new ZNetPeer { m_playerID = 1, m_playerName = "Me" });
        ZoneSystem.instance = new ZoneSystem();
        MessageHud.instance = new MessageHud();
        Player.transform.position = default;
        // Past any earlier test's cooldown, with a new GUI and so a closed menu.
        Time.time += 1000f;
        // Destroys the old GUI root together with any menu on it and builds a new one, so each
        // test sees a menu that has never been opened.
        GUIManager.RaiseCustomGUIAvailable();
    }

    private static GameObject? Menu => GUIManager.CustomGUIFront!.transform.childCount > 0 ? GUIManager.CustomGUIFront.transform.GetChild(0).gameObject : null;

    /// <summary>
    /// Empty when the menu is missing or hidden, so an empty Labels means the menu is closed.
    /// </summary>
    private static GameObject[] Buttons => Menu is { activeSelf: true } menu
        ? Enumerable.Range(0, menu.transform.childCount).Select(i => menu.transform.GetChild(i).gameObject).ToArray()
        : Array.Empty<GameObject>();

    private static string[] Labels => Buttons.Select(b => b.name).ToArray();

    private static void Use(ItemDrop.ItemData item, Humanoid? user = null) => (user ?? Player).UseItem(new Inventory(), item, false);

    private static void Click(string label) => Buttons.Single(b => b.name == label).GetComponent<Button>()!.onClick.Invoke();

    private static void UseAndClick(params string[] labels)
    {
        Use(Stone);
        foreach (string label in labels)
        {
            Click(label);
        }
    }

    private static void AddLocation(string prefabName, Vector3 position) => ZoneSystem.instance!.m_locationInstances.Add(
        new ZoneSystem.LocationInstance { m_location = new ZoneSystem.ZoneLocation { m_prefabName = prefabName }, m_position = position });

    [Fact]
    public void LoadingLogsAndInstallsTheHook()
    {
        Assert.Contains("[Info : PerditionQOL] PerditionQOL 0.1.4 loaded.", LoadOutput);
        Assert.Contains("Registered Hearthstone item-use hook on Humanoid.UseItem.", LoadOutput);
    }

    [Fact]
    public void SettingsFileKeepsTheUsersValueAndWritesMissingDefaults()
    {
        // Read after the plug-in's binds have rewritten the file, which puts the section header
        // first.
        string[] lines = File.ReadAllLines(ConfigPath);
        Assert.Equal("[Hearthstone]", lines[0]);
        Assert.Contains("# Wood required to craft one Hearthstone.", lines);
        Assert.Contains("WoodCost = 1", lines);
        Assert.Contains("TeleportCooldownSeconds = 30", lines);
    }

    [Fact]
    public void PrefabsEventRegistersTheItemAndItsRecipeOnce()
    {
        ItemDrop.ItemData.SharedData shared = Stone.m_shared;
        Assert.Equal(("Perdition Hearthstone", ItemDrop.ItemData.ItemType.Utility, 1), (shared.m_name, shared.m_itemType, shared.m_maxStackSize));
        Assert.Equal((64, 64), (shared.m_icons[0].texture.width, shared.m_icons[0].texture.height));

        var recipe = ItemManager.Instance.GetRecipe(StoneName)!.Recipe;
        Assert.Equal(("piece_workbench", 1), (recipe.CraftingStation, recipe.MinStationLevel));
        Assert.Equal(("Wood", 1), (recipe.Requirements[0].Item, recipe.Requirements[0].Amount));
        Assert.Contains($"Registered {StoneName} with a 1 Wood recipe.", LoadOutput);

        // The per-test output stays free of any Registered line, so a second prefabs event adds
        // nothing.
        PrefabManager.RaiseVanillaPrefabsAvailable();
        Assert.DoesNotContain("Registered", output.ToString());
    }

    [Fact]
    public void UsingTheStoneOpensTheMenuInsteadOfTheGamesUse()
    {
        Use(Stone);
        Assert.Equal(MainMenu, Labels);
        Assert.True(GUIManager.IsInputBlocked);
        // Still unequipped, so the game's own UseItem body did not run for the stone.
        Assert.False(Stone.m_equipped);
    }

    [Fact]
    public void OtherItemsAndNonPlayersGoThroughTheGamesOwnUse()
    {
        var belt = new ItemDrop.ItemData { m_dropPrefab = new GameObject("BeltStrength") };
        Use(belt);
        // Same drop prefab as the stone, but used by a Humanoid that is not a Player, so it still
        // takes the game's path.
        var stoneOfAnother = new ItemDrop.ItemData { m_dropPrefab = Stone.m_dropPrefab };
        Use(stoneOfAnother, new GameObject("Troll").AddComponent<Humanoid>());
        Assert.True(belt.m_equipped && stoneOfAnother.m_equipped);
        Assert.Empty(Labels);
    }

    [Fact]
    public void ReturnToBedKeepsTheFacingAndClosesTheMenu()
    {
        Game.instance.GetPlayerProfile().SetCustomSpawnPoint(new Vector3(10, 0, 5));
        Player.transform.rotation = new Quaternion(0, 1, 0, 0);
        UseAndClick("Return to Bed");
        Assert.Equal((new Vector3(10, 0, 5), new Quaternion(0, 1, 0, 0)), (Player.transform.position, Player.transform.rotation));
        Assert.Empty(Labels);
        Assert.False(GUIManager.IsInputBlocked);
    }

    [Fact]
    public void ReturnToWorldAltarTakesTheFirstStartTemple()
    {
        AddLocation("Eikthyrnir", new Vector3(1, 0, 1));
        // Two StartTemples after a location of another name: the first in list order wins, (100,
        // 0, 100) rather than (200, 0, 200).
        AddLocation("StartTemple", new Vector3(100, 0, 100));
        AddLocation("StartTemple", new Vector3(200, 0, 200));
        UseAndClick("Return to World Altar");
        Assert.Equal(new Vector3(100, 0, 100), Player.transform.position);
    }

    [Fact]
    public void TeleportToPlayerListsOtherNamedPlayersAndGoesWhereTheyAreNow()
    {
        // A name of only a space is left out of the list, as is the own peer 'Me'; the three peers
        // sharing ID 4 are all listed.
        ZNet.instance!.m_peers.Add(new ZNetPeer { m_playerID = 3, m_playerName = " " });
        var bob = new ZNetPeer { m_playerID = 2, m_playerName = "Bob", m_refPos = new Vector3(50, 0, -20) };
        ZNet.instance.m_peers.Add(bob);
        foreach (string name in new[] { "Ann", "Cid", "Dag" })
        {
            ZNet.instance.m_peers.Add(new ZNetPeer { m_playerID = 4, m_playerName = name });
        }

        UseAndClick("Teleport to Player");
        Assert.Equal(new[] { "Teleport to Bob", "Teleport to Ann", "Teleport to Cid", "Teleport to Dag", "Back" }, Labels);
        // Listed top down, each at least a 48-pixel button below the one before.
        float[] ys = Buttons.Select(b => ((RectTransform)b.transform).anchoredPosition.y).ToArray();
        Assert.All(ys.Zip(ys.Skip(1)), pair => Assert.True(pair.First - pair.Second >= 48f));

        // Bob moves after the list was built and the teleport goes to his new point, so positions
        // are read at click time.
        bob.m_refPos = new Vector3(60, 0, -30);
        Click("Teleport to Bob");
        Assert.Equal(new Vector3(60, 0, -30), Player.transform.position);
        Assert.Contains("Hearthstone teleported the player to Bob.", output.ToString());
    }

    [Fact]
    public void MissingDestinationsShowTheirMessageMoveNobodyAndStartNoCooldown()
    {
        ZNet.instance!.m_peers.Add(new ZNetPeer { m_playerID = 2, m_playerName = "Bob" });
        UseAndClick("Teleport to Player");
        // Index 1 is Bob, after the own peer at index 0; he leaves while his button is still
        // shown.
        ZNet.instance.m_peers.RemoveAt(1);
        Click("Teleport to Bob");
        UseAndClick("Return to Bed");
        AddLocation("Eikthyrnir", new Vector3(1, 0, 1));
        UseAndClick("Return to World Altar");
        ZoneSystem.instance = null;
        UseAndClick("Return to World Altar");
        Assert.Equal(default, Player.transform.position);
        // Exactly these four lines, so the failed attempts print nothing else.
        Assert.Equal(new[]
        {
            "[Center message] That player is no longer online.", "[Center message] No bed spawn point is set.",
            "[Center message] No world altar could be found.", "[Center message] The world altar is not available yet."
        }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));

        // Succeeds right away, showing that none of the failures above started a cooldown.
        Game.instance.GetPlayerProfile().SetCustomSpawnPoint(new Vector3(10, 0, 5));
        UseAndClick("Return to Bed");
        Assert.Equal(new Vector3(10, 0, 5), Player.transform.position);
    }

    [Fact]
    public void CooldownFromTheSettingsBlocksTeleportsUntilItEnds()
    {
        Game.instance.GetPlayerProfile().SetCustomSpawnPoint(new Vector3(10, 0, 5));
        UseAndClick("Return to Bed");
        Player.transform.position = default;
        // No game time passes after the first teleport, which started the 30-second cooldown from
        // the settings file.
        UseAndClick("Return to Bed");
        Assert.Contains("[Center message] Hearthstone is recharging (30s).", output.ToString());
        Assert.Equal(default, Player.transform.position);

        Time.time += 31f;
        UseAndClick("Return to Bed");
        Assert.Equal(new Vector3(10, 0, 5), Player.transform.position);
    }

    [Fact]
    public void CloseReleasesInputAndBackReturnsToTheMainMenu()
    {
        UseAndClick("Close");
        Assert.Empty(Labels);
        Assert.False(GUIManager.IsInputBlocked);

        // Only the own peer is online here, so the list holds the placeholder and Back.
        UseAndClick("Teleport to Player");
        Assert.Equal(new[] { "No other players online", "Back" }, Labels);
        Click("Back");
        Assert.Equal(MainMenu, Labels);
    }

    [Fact]
    public void EachGuiEventRebuildsTheMenuAndNoGuiLogsAnError()
    {
        // A second GUI event within one test: the menu is rebuilt on the new root and stays hidden
        // until the stone is used.
        GUIManager.RaiseCustomGUIAvailable();
        Assert.False(Menu!.activeSelf);
        UseAndClick();
        Assert.Equal(MainMenu, Labels);

        // Destroyed at once, so the root compares equal to null while the property still holds the
        // object.
        UnityEngine.Object.Destroy(GUIManager.CustomGUIFront!);
        UseAndClick();
        Assert.Contains("[Error : PerditionQOL] Unable to open Hearthstone menu because Jotunn GUI is unavailable.", output.ToString());
    }

    [Fact]
    public void DestroyingThePluginStopsListeningForPrefabs()
    {
        // Reads the event's backing field by reflection, because outside its class an event can
        // only be added to or removed from.
        Delegate[] Listeners() => ((Action?)typeof(PrefabManager).GetField(nameof(PrefabManager.OnVanillaPrefabsAvailable),
            BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null))?.GetInvocationList() ?? Array.Empty<Delegate>();
        Delegate listener = Listeners().Single(l => l.Target is Plugin);
        // Destroy calls the plug-in's OnDestroy at once.
        UnityEngine.Object.Destroy(PluginObject);
        Assert.DoesNotContain(Listeners(), l => l.Target is Plugin);
        // Put back, so that the order of the tests does not matter.
        PrefabManager.OnVanillaPrefabsAvailable += (Action)listener;
    }
}

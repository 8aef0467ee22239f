/*
 * BepInEx entry point that requires Jotunn to load first. Awake creates the shared log and config,
 * then wires the service, menu and item-use patch. The item itself is registered later, once
 * vanilla prefabs exist, because it is cloned from one.
 */
using BepInEx;
using BepInEx.Logging;
using Jotunn.Managers;
using PerditionQOL.Hearthstone;

namespace PerditionQOL;

[BepInPlugin(Guid, Name, Version)]
[BepInDependency(Jotunn.Main.ModGuid)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Guid = "com.perdition.qol";
    public const string Name = "PerditionQOL";
    public const string Version = "0.1.4";

    private bool hearthstoneRegistered;
    private OnlinePlayerService onlinePlayerService = null!;

    internal static ManualLogSource Log { get; private set; } = null!;
    internal static PerditionQOLConfig ModConfig { get; private set; } = null!;

    private void Awake()
    {
        // Log is set first because the config, menu and patch code all write through Plugin.Log.
        Log = Logger;
        ModConfig = new PerditionQOLConfig(Config);
        Log.LogInfo($"{Name} {Version} loaded.");

        // The Hearthstone clones a vanilla prefab, so registration waits for Jotunn's signal that
        // vanilla prefabs are loaded.
        PrefabManager.OnVanillaPrefabsAvailable += RegisterHearthstone;

        onlinePlayerService = new OnlinePlayerService();
        var hearthstoneService = new HearthstoneService(ModConfig);
        var hearthstoneMenu = new HearthstoneMenu(hearthstoneService, onlinePlayerService);
        HearthstoneInteraction.Install(hearthstoneService, hearthstoneMenu);
    }

    private void RegisterHearthstone()
    {
        // The flag keeps the item and recipe from being registered twice if the event fires again,
        // which would make Register throw.
        if (hearthstoneRegistered)
        {
            return;
        }

        var item = new HearthstoneItem();
        item.Register(ModConfig.HearthstoneWoodCost.Value);
        hearthstoneRegistered = true;
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps a destroyed plugin from receiving later prefab events.
        PrefabManager.OnVanillaPrefabsAvailable -= RegisterHearthstone;
    }

    private void Update()
    {
    }
}

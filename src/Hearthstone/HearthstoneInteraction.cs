/*
 * Turns using the Hearthstone item into opening its menu. Install must run first: it stores the
 * menu and applies the Harmony patch below, which intercepts the player's item use and hands
 * Hearthstone uses to the menu.
 */
using HarmonyLib;

namespace PerditionQOL.Hearthstone;

internal static class HearthstoneInteraction
{
    private static HearthstoneService Service { get; set; } = null!;
    private static HearthstoneMenu Menu { get; set; } = null!;

    internal static void Install(HearthstoneService service, HearthstoneMenu menu)
    {
        Service = service;
        Menu = menu;
        // PatchAll applies every [HarmonyPatch] class in this assembly, including
        // HumanoidUseItemPatch below.
        new Harmony(Plugin.Guid).PatchAll(typeof(HearthstoneInteraction).Assembly);
        Plugin.Log.LogInfo("Registered Hearthstone item-use hook on Humanoid.UseItem.");
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
    private static class HumanoidUseItemPatch
    {
        private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item)
        {
            // Uses by non-player humanoids, or of items with no drop prefab, fall through to the
            // game's own handling.
            if (__instance is not Player player || item?.m_dropPrefab == null)
            {
                return true;
            }

            if (item.m_dropPrefab.name != HearthstoneItem.PrefabName)
            {
                return true;
            }

            Menu.Open(player);
            // Returning false from a Harmony prefix skips the original UseItem, so the item is not
            // consumed or used in the normal way.
            return false;
        }
    }
}

/*
 * Binds the plugin's two Hearthstone settings in the BepInEx config file: the Wood cost of the
 * recipe, defaulting to 1, and the teleport cooldown, defaulting to 60 seconds.
 */
using BepInEx.Configuration;

namespace PerditionQOL;

internal sealed class PerditionQOLConfig
{
    internal ConfigEntry<int> HearthstoneWoodCost { get; }
    internal ConfigEntry<float> TeleportCooldownSeconds { get; }

    internal PerditionQOLConfig(ConfigFile config)
    {
        HearthstoneWoodCost = config.Bind(
            "Hearthstone",
            "WoodCost",
            1,
            "Wood required to craft one Hearthstone.");

        TeleportCooldownSeconds = config.Bind(
            "Hearthstone",
            "TeleportCooldownSeconds",
            60f,
            "Cooldown applied after a successful teleport.");
    }
}

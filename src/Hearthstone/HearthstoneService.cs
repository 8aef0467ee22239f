/*
 * Performs the Hearthstone's three teleports: to the bed spawn, to the world's start altar, or to
 * another online player's position. Each one resolves its destination on its own. All three then
 * pass through TeleportToDestination, which enforces a cooldown shared by every destination. On
 * failure the player sees a centre-screen message and the method returns false.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace PerditionQOL.Hearthstone;

internal sealed class HearthstoneService
{
    private readonly PerditionQOLConfig config;
    /// <summary>
    /// Starts at 0, so the first use is always allowed. It is only advanced after a successful
    /// teleport.
    /// </summary>
    private float nextAvailableTime;

    internal HearthstoneService(PerditionQOLConfig config)
    {
        this.config = config;
    }

    internal bool ReturnToBed(Player player)
    {
        PlayerProfile profile = Game.instance.GetPlayerProfile();
        // Without a custom spawn point, profile.GetCustomSpawnPoint has no bed to return, so the
        // request stops here.
        if (!profile.HaveCustomSpawnPoint())
        {
            ShowMessage("No bed spawn point is set.");
            return false;
        }

        return TeleportToDestination(player, profile.GetCustomSpawnPoint(), player.transform.rotation, true, "bed spawn");
    }

    internal bool ReturnToWorldSpawn(Player player)
    {
        if (ZoneSystem.instance == null)
        {
            ShowMessage("The world altar is not available yet.");
            return false;
        }

        // GetLocationList is found by reflection, including non-public members, and the entries'
        // fields are read the same way. Any missing member simply fails to match.
        MethodInfo? method = typeof(ZoneSystem).GetMethod("GetLocationList",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (method?.Invoke(ZoneSystem.instance, null) is not IEnumerable locations)
        {
            ShowMessage("No world altar could be found.");
            return false;
        }

        foreach (object entry in locations)
        {
            Type entryType = entry.GetType();
            object? location = entryType.GetField("m_location", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(entry);
            FieldInfo? prefabNameField = location?.GetType().GetField("m_prefabName",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // The first entry whose location prefab is named StartTemple and that has a Vector3
            // m_position is used; later matches are ignored.
            if (prefabNameField?.GetValue(location) is string prefabName && prefabName == "StartTemple")
            {
                if (entryType.GetField("m_position", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(entry) is Vector3 position)
                {
                    return TeleportToDestination(player, position, player.transform.rotation, true, "world altar");
                }
            }
        }

        ShowMessage("No world altar could be found.");
        return false;
    }

    internal bool TeleportToPlayer(Player player, OnlinePlayerTarget target)
    {
        ZNetPeer? targetPeer = null;
        if (ZNet.instance == null)
        {
            ShowMessage("That player is no longer online.");
            return false;
        }

        // The target counts as online only if a current peer has its player ID; the cached
        // OnlinePlayerTarget alone is not enough.
        foreach (ZNetPeer peer in ZNet.instance.GetPeers())
        {
            if (peer.m_playerID == target.PlayerId)
            {
                targetPeer = peer;
                break;
            }
        }

        if (targetPeer is null)
        {
            ShowMessage("That player is no longer online.");
            return false;
        }

        // If the target's Player object is loaded locally, the requester takes its facing and a
        // short-range teleport is used. Otherwise the current facing is kept and the teleport is
        // distant.
        Player? targetPlayer = Player.GetPlayer(target.PlayerId);
        Vector3 destination = targetPeer.GetRefPos();
        Quaternion rotation = targetPlayer != null ? targetPlayer.transform.rotation : player.transform.rotation;
        bool distantTeleport = targetPlayer == null;

        if (!TeleportToDestination(player, destination, rotation, distantTeleport, target.Name))
        {
            return false;
        }

        Plugin.Log.LogInfo($"Hearthstone teleported the player to {target.Name}.");
        return true;
    }

    private bool TeleportToDestination(Player player, Vector3 destination, Quaternion rotation,
        bool distantTeleport, string destinationName)
    {
        if (!CheckCooldown())
        {
            return false;
        }

        // If the teleport fails it shows its own message and does not start the cooldown, so the
        // player can retry at once.
        if (!player.TeleportTo(destination, rotation, distantTeleport))
        {
            ShowMessage("Hearthstone teleport failed.");
            return false;
        }

        StartCooldown();
        Plugin.Log.LogInfo($"Hearthstone returned the player to {destinationName}.");
        return true;
    }

    private bool CheckCooldown()
    {
        // Example: with a 60 s cooldown, a teleport at Time.time 100 sets nextAvailableTime to
        // 160. A use at 130.4 leaves 29.6 s, shown rounded as "30s".
        float secondsRemaining = nextAvailableTime - Time.time;
        if (secondsRemaining > 0f)
        {
            ShowMessage($"Hearthstone is recharging ({secondsRemaining:0}s).");
            return false;
        }

        return true;
    }

    private void StartCooldown()
    {
        // The config value is read at each teleport, so changes to the cooldown take effect on the
        // next use.
        nextAvailableTime = Time.time + config.TeleportCooldownSeconds.Value;
    }

    private static void ShowMessage(string message)
    {
        // Messages are silently dropped when the HUD does not exist.
        if (MessageHud.instance != null)
        {
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, message);
        }
    }
}

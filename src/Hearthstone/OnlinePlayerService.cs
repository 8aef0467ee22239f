/*
 * Lists the peers the Hearthstone menu can offer as teleport targets. Each target holds an ID,
 * name and reference position captured at the moment of listing. The requester and peers with
 * blank names are left out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PerditionQOL.Hearthstone;

internal sealed class OnlinePlayerTarget
{
    internal long PlayerId { get; }
    internal string Name { get; }
    internal Vector3 Position { get; }

    internal OnlinePlayerTarget(long playerId, string name, Vector3 position)
    {
        PlayerId = playerId;
        Name = name;
        Position = position;
    }
}

internal sealed class OnlinePlayerService
{
    internal IReadOnlyList<OnlinePlayerTarget> GetOtherOnlinePlayers(Player requester)
    {
        var results = new List<OnlinePlayerTarget>();
        if (ZNet.instance == null)
        {
            // Without a network instance the list is empty, so the menu shows its "no other
            // players" entry.
            return results;
        }

        long localPlayerId = requester.GetPlayerID();

        foreach (ZNetPeer peer in ZNet.instance.GetPeers())
        {
            // The requester is excluded by player ID, not by name, so a different player with the
            // same name still appears.
            if (peer.m_playerID == localPlayerId || string.IsNullOrWhiteSpace(peer.m_playerName))
            {
                continue;
            }

            results.Add(new OnlinePlayerTarget(peer.m_playerID, peer.m_playerName, peer.GetRefPos()));
        }

        return results;
    }
}

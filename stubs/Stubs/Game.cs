// Stand-in for the game's own classes that the plug-in calls: players, items, the world and the HUD.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    /// <summary>The game's own use of an item: here it equips it. Not inlined, so a patch always takes effect.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        item.m_equipped = true;
    }
}

public class Player : Humanoid
{
    private static readonly List<Player> Players = new();
    private long playerID;

    public static Player? GetPlayer(long playerID) => Players.Find(player => player.playerID == playerID);

    public long GetPlayerID() => playerID;

    public void SetPlayerID(long playerID) => this.playerID = playerID;

    /// <summary>
    /// Moves the transform at once and returns true; the game's own TeleportTo only starts a
    /// teleport, which finishes over later frames.
    /// </summary>
    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }

    private void Awake() => Players.Add(this);

    private void OnDestroy() => Players.Remove(this);
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject? m_dropPrefab;
        public bool m_equipped;

        public enum ItemType
        {
            Material,
            Utility
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = Array.Empty<Sprite>();
        }
    }
}

public class PlayerProfile
{
    private Vector3? customSpawnPoint;

    public bool HaveCustomSpawnPoint() => customSpawnPoint.HasValue;

    public Vector3 GetCustomSpawnPoint() => customSpawnPoint.GetValueOrDefault();

    public void SetCustomSpawnPoint(Vector3 point) => customSpawnPoint = point;
}

public class Game
{
    public static Game instance = null!;
    private readonly PlayerProfile playerProfile = new();

    public PlayerProfile GetPlayerProfile() => playerProfile;
}

public class ZoneSystem
{
    public static ZoneSystem? instance;
    public readonly List<LocationInstance> m_locationInstances = new();

    public List<LocationInstance> GetLocationList() => m_locationInstances;

    public class ZoneLocation
    {
        public string m_prefabName = "";
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
    }
}

public class ZNetPeer
{
    public long m_playerID;
    public string m_playerName = "";
    public Vector3 m_refPos;

    public Vector3 GetRefPos() => m_refPos;
}

public class ZNet
{
    public static ZNet? instance;
    public readonly List<ZNetPeer> m_peers = new();

    public List<ZNetPeer> GetPeers() => m_peers;
}

public class MessageHud
{
    public static MessageHud? instance;

    public enum MessageType
    {
        TopLeft,
        Center
    }

    /// <summary>
    /// Prints the type and text to the console instead of drawing them on the HUD.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => Console.WriteLine($"[{type} message] {text}");
}

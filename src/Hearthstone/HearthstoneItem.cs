/*
 * Defines the Hearthstone item and its crafting recipe, and loads its icon. Register clones an
 * existing prefab through Jotunn, renames and reshapes the item, then registers a workbench
 * recipe. Registration failure throws, so errors surface during startup rather than later in play.
 */
using System;
using System.IO;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace PerditionQOL.Hearthstone;

internal sealed class HearthstoneItem
{
    internal const string PrefabName = "PerditionQOL_Hearthstone";
    private const string SourcePrefabName = "AmberPearl";

    internal void Register(int woodCost)
    {
        // The new prefab is a copy of SourcePrefabName, so the clone's model and behaviour start
        // out as that item's.
        var item = new CustomItem(PrefabName, SourcePrefabName);
        item.ItemDrop.m_itemData.m_shared.m_name = "Perdition Hearthstone";
        item.ItemDrop.m_itemData.m_shared.m_description = "Choose a spawn point or another online player.";
        item.ItemDrop.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
        // A stack size of 1 means each Hearthstone takes its own inventory slot.
        item.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
        item.ItemDrop.m_itemData.m_shared.m_icons = new[] { LoadIcon() };

        // Item and recipe registration each throw if Jotunn rejects them; the recipe is only added
        // once the item exists.
        if (!ItemManager.Instance.AddItem(item))
        {
            throw new InvalidOperationException($"Unable to register item '{PrefabName}'.");
        }

        var recipe = new CustomRecipe(new RecipeConfig
        {
            Item = PrefabName,
            CraftingStation = "piece_workbench",
            MinStationLevel = 1,
            Requirements = new[]
            {
                new RequirementConfig("Wood", woodCost, 0, true)
            }
        });

        if (!ItemManager.Instance.AddRecipe(recipe))
        {
            throw new InvalidOperationException($"Unable to register recipe for '{PrefabName}'.");
        }

        Plugin.Log.LogInfo($"Registered {PrefabName} with a {woodCost} Wood recipe.");
    }

    /// <summary>
    /// Reads the PNG embedded in the assembly, decodes it into a texture and wraps it in a sprite;
    /// any missing, short or undecodable data throws.
    /// </summary>
    private static Sprite LoadIcon()
    {
        const string resourceName = "PerditionQOL.Hearthstone.Assets.Hearthstone.png";

        using Stream? stream = typeof(HearthstoneItem).Assembly.GetManifestResourceStream(resourceName);
        if (stream is null)
        {
            throw new InvalidOperationException($"Embedded Hearthstone icon was not found: {resourceName}");
        }

        var bytes = new byte[stream.Length];
        // A single Read may return fewer bytes than requested, so a short read is treated as
        // failure rather than decoding truncated data.
        if (stream.Read(bytes, 0, bytes.Length) != bytes.Length)
        {
            throw new InvalidOperationException("The embedded Hearthstone icon could not be read completely.");
        }

        // The 2×2 size is only a placeholder; LoadImage resizes the texture to the PNG's real
        // dimensions.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        // LoadImage is looked up by reflection by its assembly-qualified type name, matching the
        // (Texture2D, byte[], bool) overload.
        MethodInfo? loadImage = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")?
            .GetMethod("LoadImage", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) }, null);

        // The final true argument makes the texture non-readable after upload; the call must
        // return exactly true to count as success.
        if (loadImage is null || loadImage.Invoke(null, new object[] { texture, bytes, true }) is not true)
        {
            // The unused texture is destroyed before throwing so it does not linger.
            UnityEngine.Object.Destroy(texture);
            throw new InvalidOperationException("The embedded Hearthstone icon could not be decoded.");
        }

        texture.name = "PerditionQOL_HearthstoneIcon";
        // The sprite covers the whole texture, pivots at its centre, and uses 100 pixels per world
        // unit.
        return Sprite.Create(
            texture,
            new Rect(0f, 0f, texture.width, texture.height),
            new Vector2(0.5f, 0.5f),
            100f);
    }
}

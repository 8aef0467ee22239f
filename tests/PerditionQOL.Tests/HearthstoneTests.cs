using System;
using System.IO;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace PerditionQOL.Tests;

/// <summary>
/// The plug-in and its Harmony patch are process-wide, so it is loaded once, as the loader does;
/// each test gets a fresh world instead.
/// </summary>
public sealed class HearthstoneTests
{
    private const string StoneName = "PerditionQOL_Hearthstone";
    private static readonly string LoadOutput;
    private readonly StringWriter output = new();

    static HearthstoneTests()
    {
        var writer = new StringWriter();
        Console.SetOut(writer);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        PrefabManager.RaiseVanillaPrefabsAvailable();
        LoadOutput = writer.ToString();
    }

    public HearthstoneTests()
    {
        Console.SetOut(output);
    }

    [Fact]
    public void PrefabsEventRegistersTheItemAndItsRecipe()
    {
        ItemDrop.ItemData.SharedData shared = ItemManager.Instance.GetItem(StoneName)!.ItemDrop.m_itemData.m_shared;
        Assert.Equal(("Perdition Hearthstone", ItemDrop.ItemData.ItemType.Utility, 1), (shared.m_name, shared.m_itemType, shared.m_maxStackSize));
        Assert.Equal((64, 64), (shared.m_icons[0].texture.width, shared.m_icons[0].texture.height));

        var recipe = ItemManager.Instance.GetRecipe(StoneName)!.Recipe;
        Assert.Equal(("piece_workbench", 1), (recipe.CraftingStation, recipe.MinStationLevel));
        Assert.Equal(("Wood", 1), (recipe.Requirements[0].Item, recipe.Requirements[0].Amount));
        Assert.Contains($"Registered {StoneName} with a 1 Wood recipe.", LoadOutput);
    }
}

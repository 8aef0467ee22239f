// Stand-in for the Jotunn modding library: item and recipe registration, the two events and the GUI helpers.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public sealed class RecipeConfig
    {
        public string Item { get; set; } = "";
        public string CraftingStation { get; set; } = "";
        public int MinStationLevel { get; set; }
        public RequirementConfig[] Requirements { get; set; } = Array.Empty<RequirementConfig>();
    }

    public sealed class RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
    {
        public string Item { get; } = item;
        public int Amount { get; } = amount;
        public int AmountPerLevel { get; } = amountPerLevel;
        public bool Recover { get; } = recover;
    }
}

namespace Jotunn.Entities
{
    /// <summary>A prefab of the given name holding an ItemDrop whose drop prefab is the prefab itself.</summary>
    public sealed class CustomItem
    {
        public CustomItem(string name, string basePrefabName)
        {
            ItemPrefab = new GameObject(name);
            ItemDrop = ItemPrefab.AddComponent<ItemDrop>();
            ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
    }

    public sealed class CustomRecipe(RecipeConfig recipeConfig)
    {
        public RecipeConfig Recipe { get; } = recipeConfig;
    }
}

namespace Jotunn.Managers
{
    public static class PrefabManager
    {
        public static event Action? OnVanillaPrefabsAvailable;

        /// <summary>Raised by the host once the game's prefabs exist.</summary>
        public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public sealed class ItemManager
    {
        private readonly Dictionary<string, CustomItem> items = new();
        private readonly Dictionary<string, CustomRecipe> recipes = new();

        public static ItemManager Instance { get; } = new();

        public bool AddItem(CustomItem customItem) => items.TryAdd(customItem.ItemPrefab.name, customItem);

        public bool AddRecipe(CustomRecipe customRecipe) => recipes.TryAdd(customRecipe.Recipe.Item, customRecipe);

        public CustomItem? GetItem(string itemName) => items.GetValueOrDefault(itemName);

        public CustomRecipe? GetRecipe(string itemName) => recipes.GetValueOrDefault(itemName);
    }

    public sealed class GUIManager
    {
        public static GUIManager Instance { get; } = new();
        public static GameObject? CustomGUIFront { get; private set; }
        public static bool IsInputBlocked { get; private set; }

        public static event Action? OnCustomGUIAvailable;

        public static void BlockInput(bool block) => IsInputBlocked = block;

        /// <summary>Raised by the host when a scene's GUI is built: the old GUI root and all on it go.</summary>
        public static void RaiseCustomGUIAvailable()
        {
            if (CustomGUIFront != null)
            {
                UnityEngine.Object.Destroy(CustomGUIFront);
            }

            CustomGUIFront = new GameObject("CustomGUIFront");
            OnCustomGUIAvailable?.Invoke();
        }

        /// <summary>A child named after its label, with a RectTransform placed as asked and a Button.</summary>
        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 position, float width, float height)
        {
            var button = new GameObject(text);
            var rect = button.AddComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            button.AddComponent<Button>();
            return button;
        }
    }
}

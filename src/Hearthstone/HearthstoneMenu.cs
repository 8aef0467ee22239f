/*
 * Builds and drives the Hearthstone's on-screen menu. A single root object is created under
 * Jotunn's front GUI canvas, either when Jotunn reports the GUI available or on first Open. The
 * buttons are rebuilt whenever a page is shown: a main page, plus a player list drawn from
 * OnlinePlayerService. Button actions call HearthstoneService and then close the menu. Game input
 * stays blocked while the menu is open.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace PerditionQOL.Hearthstone;

internal sealed class HearthstoneMenu
{
    private readonly HearthstoneService hearthstoneService;
    private readonly OnlinePlayerService onlinePlayerService;
    /// <summary>
    /// Null until CustomGUIFront exists; every method checks it before touching children.
    /// </summary>
    private GameObject? menuRoot;

    internal HearthstoneMenu(HearthstoneService hearthstoneService, OnlinePlayerService onlinePlayerService)
    {
        this.hearthstoneService = hearthstoneService;
        this.onlinePlayerService = onlinePlayerService;
        // Jotunn can raise this event again when the GUI is rebuilt, so CreateMenu discards any
        // old root first.
        GUIManager.OnCustomGUIAvailable += CreateMenu;
    }

    internal void Open(Player player)
    {
        // Lazy creation covers the case where the GUI event fired before this menu subscribed.
        if (menuRoot == null)
        {
            CreateMenu();
        }

        if (menuRoot == null)
        {
            Plugin.Log.LogError("Unable to open Hearthstone menu because Jotunn GUI is unavailable.");
            return;
        }

        // Buttons are rebuilt on each open, so the page always reflects the current player.
        ShowMainMenu(player);
        menuRoot.SetActive(true);
        GUIManager.BlockInput(true);
    }

    private void CreateMenu()
    {
        // Destroying the old root also destroys its buttons; the menu is recreated empty and
        // hidden.
        if (menuRoot != null)
        {
            UnityEngine.Object.Destroy(menuRoot);
            menuRoot = null;
        }

        if (GUIManager.CustomGUIFront == null)
        {
            return;
        }

        menuRoot = new GameObject("PerditionQOL_HearthstoneMenu");
        var root = menuRoot.AddComponent<RectTransform>();
        root.SetParent(GUIManager.CustomGUIFront.transform, false);
        root.anchorMin = new Vector2(0.5f, 0.5f);
        root.anchorMax = new Vector2(0.5f, 0.5f);
        root.anchoredPosition = Vector2.zero;
        menuRoot.SetActive(false);
    }

    private void ShowMainMenu(Player player)
    {
        ClearButtons();
        // Main page buttons sit at fixed vertical offsets from the centre, 60 units apart: 120,
        // 60, 0 and -60.
        AddButton("Return to Bed", 120f, () => CloseAfter(() => hearthstoneService.ReturnToBed(player)));
        AddButton("Return to World Altar", 60f, () => CloseAfter(() => hearthstoneService.ReturnToWorldSpawn(player)));
        AddButton("Teleport to Player", 0f, () => ShowPlayerMenu(player));
        AddButton("Close", -60f, Close);
    }

    private void ShowPlayerMenu(Player requester)
    {
        ClearButtons();
        // The list is taken once per page view; players who log on or off later are not shown
        // until the page is reopened.
        IReadOnlyList<OnlinePlayerTarget> players = onlinePlayerService.GetOtherOnlinePlayers(requester);
        float y = 90f;

        foreach (OnlinePlayerTarget target in players)
        {
            AddButton($"Teleport to {target.Name}", y, () => CloseAfter(() => hearthstoneService.TeleportToPlayer(requester, target)));
            // Players are listed from 90 downward, 60 apart; Back goes below the last of them.
            y -= 60f;
        }

        // With nobody else online, a placeholder at 30 returns to the main page, and Back falls to
        // -120, since y is still 90.
        if (players.Count == 0)
        {
            AddButton("No other players online", 30f, () => ShowMainMenu(requester));
        }

        // Back never rises above -120. With two players y ends at -30, so Back sits at -120; with
        // five players y ends at -210, so Back moves down to -210.
        AddButton("Back", System.Math.Min(y, -120f), () => ShowMainMenu(requester));
    }

    private void AddButton(string label, float y, UnityEngine.Events.UnityAction action)
    {
        if (menuRoot == null)
        {
            return;
        }

        // Each button is 320×48, anchored at the menu's centre and offset vertically by y.
        GameObject? buttonObject = GUIManager.Instance.CreateButton(
            label,
            menuRoot.transform,
            new Vector2(0.5f, 0.5f),
            new Vector2(0.5f, 0.5f),
            new Vector2(0f, y),
            320f,
            48f);
        var button = buttonObject?.GetComponent<Button>();
        if (button == null)
        {
            Plugin.Log.LogError($"Jotunn did not create a Button for '{label}'.");
            return;
        }
        button.onClick.AddListener(action);
    }

    private void ClearButtons()
    {
        if (menuRoot == null)
        {
            return;
        }

        // Removes every existing button. Unity destroys objects at the end of the frame, so the
        // child count does not shrink during the loop.
        for (int i = menuRoot.transform.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(menuRoot.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// The menu closes after the action whether or not the teleport succeeded; failures are
    /// reported by the service's own messages.
    /// </summary>
    private void CloseAfter(System.Action action)
    {
        action();
        Close();
    }

    private void Close()
    {
        if (menuRoot != null)
        {
            menuRoot.SetActive(false);
        }

        // Input is unblocked even if the root is gone, so a close never leaves the player stuck.
        GUIManager.BlockInput(false);
    }
}

/*
 * Plugin entry point: Load binds the configuration entries and hands them, with the logger, to
 * static fields of DumpComponent, RopeRecipeComponent and RopeCraftPatch before attaching the
 * components or applying the patch. Each component reads those statics from its own Update, so the
 * assignments must come before AddComponent. RopeCraftPatch intercepts crafting for the recipe
 * that RopeRecipeComponent registers, matching it by the shared RecipeName.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Sons.Crafting;
using Sons.Inventory;
using Sons.Items.Core;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RopeMod;

/// <summary>
/// The plugin GUID is also used as the Harmony instance id below.
/// </summary>
[BepInPlugin("renmero.sotf.ropemod", "RopeMod", Version)]
public sealed class Plugin : BasePlugin
{
    public const string Version = "1.0.0";

    public override void Load()
    {
        Log.LogInfo($"RopeMod {Version} loaded");

        // Bind returns the value stored in the config file if there is one, otherwise F6.
        var dumpKey = Config.Bind(
            "Hotkeys", "DumpKey", Key.F6,
            "Key to write RopeMod_dump.txt with all item IDs and recipes");
        DumpComponent.DumpKey = dumpKey;
        DumpComponent.Log = Log;
        // Attaches the component so its Update runs every frame.
        AddComponent<DumpComponent>();
        Log.LogInfo($"[RopeMod] ItemDump ready — press {dumpKey.Value} to write RopeMod_dump.txt");

        // The components read these entries' Value on each use, so they get the current setting
        // rather than a copy taken here.
        RopeRecipeComponent.Enabled = Config.Bind(
            "Recipe", "Enabled", true,
            "Add the rope recipe to the crafting mat");
        RopeRecipeComponent.IngredientId = Config.Bind(
            "Recipe", "IngredientItemId", 484,
            "Item ID used as fiber (484 = Leaf; see docs/item-dump.txt for others)");
        RopeRecipeComponent.IngredientAmount = Config.Bind(
            "Recipe", "IngredientAmount", 10,
            "How many of the fiber item make one rope (minimum 1)");
        RopeRecipeComponent.Log = Log;
        AddComponent<RopeRecipeComponent>();

        RopeCraftPatch.Log = Log;
        var harmony = new Harmony("renmero.sotf.ropemod");
        // Patches only the attributes declared on RopeCraftPatch.
        harmony.PatchAll(typeof(RopeCraftPatch));
    }
}

// Crafting the rope recipe skips the vanilla result handling and adds rope directly
// to the local player's inventory.
[HarmonyPatch(typeof(CraftingSystem), nameof(CraftingSystem.CraftResultingItem))]
internal static class RopeCraftPatch
{
    internal static ManualLogSource Log = null!;

    /// <summary>
    /// Returning true lets the original CraftResultingItem run; returning false skips it.
    /// </summary>
    [HarmonyPrefix]
    private static bool Prefix(CraftingRecipe recipe, CraftingRecipe.ResultingItem? resultingItem)
    {
        // Only the cloned recipe, identified by name, is handled; every other recipe passes
        // through unchanged.
        if (recipe == null || recipe.name != RopeRecipeComponent.RecipeName)
            return true;

        try
        {
            // Uses the id from the resulting item if one is supplied, otherwise
            // ItemDatabase.RopeId.
            int ropeId = resultingItem?.Id ?? ItemDatabase.RopeId;
            var inventory = TheForest.Utils.LocalPlayer.Inventory;
            if (inventory == null)
            {
                Log.LogWarning("[RopeRecipe] craft: no local player inventory; rope not given");
                return false;
            }

            // Success is judged by comparing the amounts before and after, not by AddItem's return
            // value.
            int before = inventory.AmountOf(ropeId, false, false);
            if (inventory.HasRoomFor(ropeId, 1))
                inventory.AddItem(ropeId, 1, true, true, null);
            int after = inventory.AmountOf(ropeId, false, false);

            if (after > before)
            {
                Log.LogInfo($"[RopeRecipe] crafted 1 x rope {ropeId} (now {after})");
            }
            else
            {
                // Uses the same Math.Max(1, ...) clamp as the recipe's ingredient count, so the
                // refund matches the count built in TryRegister.
                int cost = Math.Max(1, RopeRecipeComponent.IngredientAmount.Value);
                bool refunded = inventory.AddItem(RopeRecipeComponent.IngredientId.Value, cost, true, false, null);
                Log.LogWarning(
                    $"[RopeRecipe] craft: rope full ({after}); {(refunded ? "refunded" : "could not refund")} " +
                    $"{cost} x item {RopeRecipeComponent.IngredientId.Value}");
            }
        }
        catch (Exception ex)
        {
            Log.LogError($"[RopeRecipe] craft failed: {ex}");
        }
        // Every path, including the exception path, returns false, so the original method never
        // runs for this recipe.
        return false;
    }
}

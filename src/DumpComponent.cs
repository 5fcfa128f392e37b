/*
 * A per-frame key listener that, on a configurable key press, builds a text report of the game's
 * items, crafting recipes and crafting-system layouts and writes it to RopeMod_dump.txt under the
 * BepInEx root. Plugin.Load assigns the static DumpKey and Log before adding the component, and
 * Update uses both without null checks. DoItemDump builds the whole report in one StringBuilder.
 * FindRecipes and AppendMatLayouts write their lookup steps into that same builder. FormatResults
 * sets two flags by reference while each recipe is formatted, and those flags decide the rope
 * summary line placed at the top of the file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Sons.Crafting;
using Sons.Items.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace RopeMod
{
    // Press the dump key in-game to write BepInEx/RopeMod_dump.txt with every item
    // id and recipe from the live game. Used to verify item IDs after game updates.
    internal sealed class DumpComponent : MonoBehaviour
    {
        /// <summary>
        /// Set by Plugin.Load before AddComponent; Update dereferences both on every frame.
        /// </summary>
        internal static ConfigEntry<Key> DumpKey = null!;
        internal static ManualLogSource Log = null!;

        /// <summary>
        /// Makes the "listener running" line appear only on this instance's first Update.
        /// </summary>
        private bool _announced;

        /// <summary>
        /// Pointer constructor through which Il2CppInterop creates instances of injected managed
        /// types.
        /// </summary>
        public DumpComponent(IntPtr ptr) : base(ptr) { }

        public void Update()
        {
            if (!_announced)
            {
                _announced = true;
                Log.LogInfo("[ItemDump] key listener running");
            }

            var keyboard = Keyboard.current;
            Key trigger = DumpKey.Value;
            // Keyboard.current is null when no keyboard is present, and Key.None turns the dump
            // off. wasPressedThisFrame is true only on the frame the key goes down, so holding the
            // key writes the file once.
            if (keyboard == null || trigger == Key.None || !keyboard[trigger].wasPressedThisFrame)
                return;

            // A failed dump is logged and does not propagate out of Update; the next key press
            // tries again.
            try
            {
                DoItemDump();
            }
            catch (Exception ex)
            {
                Log.LogError($"[ItemDump] {ex}");
            }
        }

        private static void DoItemDump()
        {
            // 1 << 16 is 65536 characters of starting capacity; the builder still grows past it.
            var body = new StringBuilder(1 << 16);
            int itemCount = 0;

            body.AppendLine("=== ITEMS ===");
            // Both the item list and the rope id depend on this check, so without a database
            // instance ropeId stays null.
            bool hasDb = ItemDatabaseManager._instance != null;
            var items = hasDb ? ItemDatabaseManager.Items : null;
            if (items == null)
            {
                body.AppendLine(
                    "Items unavailable (item database or item list is null). Load a world and retry.");
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item == null)
                    {
                        body.AppendLine($"(null item at index {i})");
                        continue;
                    }
                    // One line per item as id, tab, name; null entries are reported but not
                    // counted in itemCount.
                    body.Append(item.Id).Append('\t').AppendLine(item.Name ?? "(unnamed item)");
                    itemCount++;
                }
            }

            int? ropeId = hasDb ? ItemDatabase.RopeId : null;
            bool ropeFoundInRecipe = false;
            // Set when the recipe list, a recipe or a result list cannot be read; while it is set,
            // the summary never reports "NO".
            bool incomplete = false;
            int recipeCount = 0;

            body.AppendLine().AppendLine("=== RECIPES (all) ===");
            var recipes = FindRecipes(body);
            if (recipes == null)
            {
                body.AppendLine(
                    "Recipes unavailable (see source lines above). Load a world and retry.");
                incomplete = true;
            }
            else
            {
                for (int i = 0; i < recipes.Count; i++)
                {
                    var recipe = recipes[i];
                    if (recipe == null)
                    {
                        body.AppendLine("(null recipe)");
                        incomplete = true;
                        continue;
                    }
                    body.Append(recipe.Name ?? "(unnamed recipe)")
                        .Append(" | ")
                        .Append(recipe.RecipeType);
                    body.Append(" | ingredients: ").Append(FormatIngredients(recipe));
                    body.Append(" | results: ")
                        .Append(FormatResults(recipe, ropeId, ref ropeFoundInRecipe, ref incomplete));
                    body.Append(" | generated: ")
                        .AppendLine(RopeRecipeComponent.Describe(recipe._generatedResultingItems));
                    recipeCount++;
                }
            }

            AppendMatLayouts(body);

            // YES if any readable result matched the rope id. NO only when the rope id is known
            // and nothing was marked incomplete. Otherwise UNKNOWN. For example, one null recipe
            // and no match gives UNKNOWN.
            string ropeSummary = ropeFoundInRecipe
                ? "YES"
                : ropeId.HasValue && !incomplete
                    ? "NO"
                    : "UNKNOWN (some result data unavailable)";
            string ropeOutput = "Recipe outputs rope (ID " +
                                (ropeId.HasValue ? ropeId.Value.ToString() : "unavailable") +
                                "): " + ropeSummary;
            // The count line goes at the end of the body, while the rope summary is prepended when
            // the file is written.
            body.AppendLine().AppendLine($"items={itemCount}  recipes={recipeCount}");

            string dumpPath = System.IO.Path.Combine(Paths.BepInExRootPath, "RopeMod_dump.txt");
            // Overwrites any earlier dump: the summary line, a blank line, then the body.
            System.IO.File.WriteAllText(dumpPath, ropeOutput + Environment.NewLine + Environment.NewLine + body,
                Encoding.UTF8);
            Log.LogInfo($"[ItemDump] wrote {itemCount} items and {recipeCount} recipes to {dumpPath}");
        }

        // Look in two places: first the live singleton's database, then the largest
        // CraftingRecipeDatabase still alive.
        private static Il2CppSystem.Collections.Generic.List<CraftingRecipe>? FindRecipes(StringBuilder body)
        {
            // Each branch writes a "source:" line, so the report shows which lookup produced the
            // recipes or why the singleton path failed.
            var system = CraftingSystem.Instance;
            if (system == null)
                body.AppendLine("source: CraftingSystem.Instance is null");
            else if (system._recipeDatabase == null)
                body.AppendLine("source: CraftingSystem.Instance._recipeDatabase is null");
            else if (system._recipeDatabase._recipes == null)
                body.AppendLine("source: CraftingSystem.Instance._recipeDatabase._recipes is null");
            else
            {
                body.AppendLine("source: CraftingSystem.Instance._recipeDatabase");
                return system._recipeDatabase._recipes;
            }

            var databases = Resources.FindObjectsOfTypeAll(
                Il2CppInterop.Runtime.Il2CppType.Of<CraftingRecipeDatabase>());
            // A null result from FindObjectsOfTypeAll is treated as zero databases.
            int count = databases == null ? 0 : databases.Length;
            body.AppendLine($"source: Resources.FindObjectsOfTypeAll found {count} CraftingRecipeDatabase object(s)");

            Il2CppSystem.Collections.Generic.List<CraftingRecipe>? best = null;
            for (int i = 0; i < count; i++)
            {
                // TryCast yields null for an element that is not a CraftingRecipeDatabase; such
                // entries are listed as "(null)" and skipped.
                var candidate = databases![i]?.TryCast<CraftingRecipeDatabase>();
                var list = candidate?._recipes;
                body.AppendLine(
                    $"  [{i}] {candidate?.name ?? "(null)"}: {(list == null ? "null list" : list.Count + " recipes")}");
                // A strict greater-than keeps the earliest list on ties: lists of 40, 55 and 55
                // recipes select index 1. Returns null if no database has a list.
                if (list != null && (best == null || list.Count > best.Count))
                    best = list;
            }
            return best;
        }

        // Lists every CraftingSystem with the item ids of its cached result and ingredient layout groups.
        private static void AppendMatLayouts(StringBuilder body)
        {
            body.AppendLine().AppendLine("=== CRAFTING MAT LAYOUTS ===");
            var systems = Resources.FindObjectsOfTypeAll(
                Il2CppInterop.Runtime.Il2CppType.Of<CraftingSystem>());
            int count = systems == null ? 0 : systems.Length;
            body.AppendLine($"CraftingSystem objects: {count}");
            for (int s = 0; s < count; s++)
            {
                // Null or non-castable entries are reported as "(null)" and skipped.
                var system = systems![s]?.TryCast<CraftingSystem>();
                if (system == null)
                {
                    body.AppendLine($"  [{s}] (null)");
                    continue;
                }
                body.AppendLine(
                    $"  [{s}] {system.name}: initialized={system._isInitialized} " +
                    $"available={(system._availableRecipes == null ? "null" : system._availableRecipes.Count.ToString())}");
                var resultGroups = system._craftingResultLayoutItemGroups;
                var resultIds = new List<string>();
                // Checking resultGroups for null in the loop condition makes a null list produce a
                // count of 0 and an empty id string.
                for (int i = 0; resultGroups != null && i < resultGroups.Count; i++)
                    resultIds.Add(resultGroups[i] == null ? "null" : resultGroups[i].ItemId.ToString());
                body.AppendLine($"    result layouts ({resultIds.Count}): {string.Join(", ", resultIds)}");
                var ingredientGroups = system._ingredientLayoutItemGroups;
                var ingredientIds = new List<string>();
                for (int i = 0; ingredientGroups != null && i < ingredientGroups.Count; i++)
                    ingredientIds.Add(ingredientGroups[i] == null
                        ? "null"
                        : ingredientGroups[i].ItemId.ToString());
                body.AppendLine(
                    $"    ingredient layouts ({ingredientIds.Count}): {string.Join(", ", ingredientIds)}");
            }
        }

        private static string FormatIngredients(CraftingRecipe recipe)
        {
            var ingredients = recipe.Ingredients;
            // A null list and an empty list are reported differently: "(null ingredients)" versus
            // "(none)".
            if (ingredients == null)
                return "(null ingredients)";
            if (ingredients.Count == 0)
                return "(none)";
            var parts = new List<string>();
            for (int i = 0; i < ingredients.Count; i++)
            {
                var ingredient = ingredients[i];
                parts.Add(ingredient == null
                    ? "(null ingredient)"
                    : $"{ingredient.ItemId} x {ingredient.Count}");
            }
            return string.Join(", ", parts);
        }

        private static string FormatResults(
            CraftingRecipe recipe,
            int? ropeId,
            ref bool ropeFound,
            ref bool incomplete)
        {
            // The flag chooses which list holds the results. For the generated list, an empty list
            // also counts as unavailable. For the configured list, only null does, and an empty
            // one falls through to "(none)".
            var results = recipe._useContainerDataForResultingItems
                ? recipe._generatedResultingItems
                : recipe._resultingItems;
            if (results == null || (recipe._useContainerDataForResultingItems && results.Count == 0))
            {
                incomplete = true;
                return recipe._useContainerDataForResultingItems
                    ? "(generated results unavailable)"
                    : "(null results)";
            }

            // Duplicate ids are merged with a count: results 7, 7, 9 become "7 x 2, 9 x 1".
            var counts = new Dictionary<int, int>();
            bool hasNullResult = false;
            for (int i = 0; i < results.Count; i++)
            {
                var result = results[i];
                if (result == null)
                {
                    hasNullResult = true;
                    incomplete = true;
                    continue;
                }
                counts.TryGetValue(result.Id, out int count);
                counts[result.Id] = count + 1;
                // Compares an int with an int?, which is false when ropeId is null, so rope is
                // never marked found without an item database.
                if (result.Id == ropeId)
                    ropeFound = true;
            }

            var parts = new List<string>();
            foreach (var entry in counts)
                parts.Add($"{entry.Key} x {entry.Value}");
            if (hasNullResult)
                parts.Add("(null result)");

            return parts.Count == 0 ? "(none)" : string.Join(", ", parts);
        }
    }
}

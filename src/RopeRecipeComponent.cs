/*
 * Registers an extra crafting recipe by cloning a template recipe, giving it a single configurable
 * ingredient and one rope result, and appending it to the live recipe list. Update polls every
 * five seconds of unscaled time while enabled. It keeps the database where the recipe was
 * registered and re-registers only when the recipe is no longer found in that database's list. The
 * clone's RecipeName is what RopeCraftPatch matches on. A single _reportedFailure flag limits the
 * logging of both exceptions and a missing template to one message.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Sons.Crafting;
using Sons.Items.Core;
using UnityEngine;

namespace RopeMod
{
    // Adds a rope recipe to the crafting mat by cloning the Leaf Armour recipe and adding
    // the clone to the live CraftingRecipeDatabase._recipes list.
    internal sealed class RopeRecipeComponent : MonoBehaviour
    {
        internal const string RecipeName = "RopeMod_RopeRecipe";
        private const string TemplateName = "LeafArmourRecipe";
        /// <summary>
        /// Seconds between polls.
        /// </summary>
        private const float SearchInterval = 5f;

        internal static ConfigEntry<bool> Enabled = null!;
        internal static ConfigEntry<int> IngredientId = null!;
        internal static ConfigEntry<int> IngredientAmount = null!;
        internal static ManualLogSource Log = null!;

        /// <summary>
        /// Cleared and searched again whenever the recipe is no longer in this database's list.
        /// </summary>
        private CraftingRecipeDatabase? _database;
        private float _nextCheck;
        private bool _reportedFailure;

        public RopeRecipeComponent(IntPtr ptr) : base(ptr) { }

        public void Update()
        {
            if (!Enabled.Value || Time.unscaledTime < _nextCheck)
                return;
            // Scheduled before the work starts, so even a poll that throws waits the full
            // interval.
            _nextCheck = Time.unscaledTime + SearchInterval;

            try
            {
                if (_database != null && Contains(_database._recipes))
                    return;
                _database = null;
                TryRegister();
            }
            catch (Exception ex)
            {
                // Shares the flag with ReportOnce, so after either kind of report, later failures
                // are silent for this component's lifetime.
                if (_reportedFailure)
                    return;
                _reportedFailure = true;
                Log.LogError($"[RopeRecipe] registration failed: {ex}");
            }
        }

        private void TryRegister()
        {
            // Registration waits until the item database exists.
            if (ItemDatabaseManager._instance == null)
                return;

            var database = FindDatabase();
            var recipes = database?._recipes;
            if (recipes == null)
                return;
            // Already present, for example after the database was found again: only the reference
            // is cached.
            if (Contains(recipes))
            {
                _database = database;
                return;
            }

            CraftingRecipe? template = null;
            for (int i = 0; i < recipes.Count; i++)
            {
                if (recipes[i] != null && recipes[i].name == TemplateName)
                {
                    template = recipes[i];
                    break;
                }
            }
            if (template == null)
            {
                ReportOnce($"[RopeRecipe] template {TemplateName} not found in recipe database; rope recipe not added");
                return;
            }

            // A configured amount of 0 or less becomes 1.
            int amount = Math.Max(1, IngredientAmount.Value);
            // Copies the template through the UnityEngine.Object overload of Instantiate and casts
            // the copy back to CraftingRecipe.
            var clone = UnityEngine.Object.Instantiate(template.Cast<UnityEngine.Object>()).Cast<CraftingRecipe>();
            clone.name = RecipeName;
            // Keeps Unity's unused-asset unloading from destroying the clone.
            clone.hideFlags = HideFlags.DontUnloadUnusedAsset;
            clone._recipeType = CraftingRecipe.Type.Default;
            // With this flag false, results are read from _resultingItems;
            // DumpComponent.FormatResults follows the same rule.
            clone._useContainerDataForResultingItems = false;

            var ingredients = new Il2CppSystem.Collections.Generic.List<CraftingIngredient>();
            var ingredient = new CraftingIngredient();
            ingredient.ItemId = IngredientId.Value;
            ingredient.Count = amount;
            ingredient.IsReusable = false;
            ingredients.Add(ingredient);
            clone._ingredients = ingredients;

            // Both the configured and the generated result lists hold a single rope.
            string generated = Describe(clone._generatedResultingItems);
            clone._resultingItems = RopeList();
            clone._generatedResultingItems = RopeList();

            // Caching the database makes later polls stop at the Contains check.
            recipes.Add(clone);
            _database = database;

            var system = CraftingSystem.Instance;
            // The refresh runs only if the crafting system already exists; the log reports which
            // case applied.
            if (system != null)
                system.RefreshAvailableRecipes(false);

            Log.LogInfo($"[RopeRecipe] registered: {amount} x item {IngredientId.Value} -> 1 x rope {ItemDatabase.RopeId} ({recipes.Count} recipes, mat {(system != null ? "refreshed" : "not active yet")};" +
                $" clone's generated results were {generated})");
        }

        private static Il2CppSystem.Collections.Generic.List<CraftingRecipe.ResultingItem> RopeList()
        {
            var list = new Il2CppSystem.Collections.Generic.List<CraftingRecipe.ResultingItem>();
            var item = new CraftingRecipe.ResultingItem();
            item.Id = ItemDatabase.RopeId;
            list.Add(item);
            return list;
        }

        // "null", "empty" or the list's item ids, e.g. "[1, 2]".
        internal static string Describe(Il2CppSystem.Collections.Generic.List<CraftingRecipe.ResultingItem>? list)
        {
            if (list == null)
                return "null";
            if (list.Count == 0)
                return "empty";
            var ids = new string[list.Count];
            for (int i = 0; i < list.Count; i++)
                ids[i] = list[i] == null ? "null" : list[i].Id.ToString();
            return "[" + string.Join(", ", ids) + "]";
        }

        // The crafting mat's database is found through the CraftingSystem singleton.
        // Resources.FindObjectsOfTypeAll is the fallback for when that is not set up yet.
        private static CraftingRecipeDatabase? FindDatabase()
        {
            var system = CraftingSystem.Instance;
            // Returns this database even when its _recipes is null; TryRegister then stops for
            // this poll without using the fallback.
            if (system != null && system._recipeDatabase != null)
                return system._recipeDatabase;

            // Fall back to the largest CraftingRecipeDatabase that is still alive.
            var databases = Resources.FindObjectsOfTypeAll(
                Il2CppInterop.Runtime.Il2CppType.Of<CraftingRecipeDatabase>());
            CraftingRecipeDatabase? best = null;
            for (int i = 0; databases != null && i < databases.Length; i++)
            {
                var candidate = databases[i]?.TryCast<CraftingRecipeDatabase>();
                if (candidate?._recipes == null)
                    continue;
                // Strict comparison keeps the earliest database on ties.
                if (best == null || candidate._recipes.Count > best._recipes.Count)
                    best = candidate;
            }
            return best;
        }

        private static bool Contains(Il2CppSystem.Collections.Generic.List<CraftingRecipe>? recipes)
        {
            if (recipes == null)
                return false;
            for (int i = 0; i < recipes.Count; i++)
            {
                // Matches by name, the same name that RopeCraftPatch checks.
                if (recipes[i] != null && recipes[i].name == RecipeName)
                    return true;
            }
            return false;
        }

        private void ReportOnce(string message)
        {
            if (_reportedFailure)
                return;
            _reportedFailure = true;
            Log.LogWarning(message);
        }
    }
}

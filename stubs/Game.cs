// Stand-in for the game: its item database, crafting recipes, crafting mat, the local player's
// inventory and a world load that sets them up. A plain version, not the game's code.
using System.Runtime.CompilerServices;
using Sons.Crafting;
using Sons.Inventory;
using Sons.Items.Core;
using TheForest.Utils;
using UnityEngine;
using Il2CppList = Il2CppSystem.Collections.Generic;

namespace Sons
{
    public static class World
    {
        public const int LeafId = 484, StickId = 392, ClothId = 415, LeafArmourId = 473, TorchId = 503;

        // What loading a save sets up: the items, two recipes, the mat and the start stock.
        public static void Load()
        {
            ItemDatabaseManager.Items = new();
            foreach (var (id, name) in new[] { (LeafId, "Leaf"), (ItemDatabase.RopeId, "Rope"), (StickId, "Stick"),
                         (ClothId, "Cloth"), (LeafArmourId, "Leaf Armour"), (TorchId, "Torch") })
                ItemDatabaseManager.Items.Add(new ItemData { Id = id, Name = name });
            ItemDatabaseManager._instance = new ItemDatabaseManager();

            var database = new CraftingRecipeDatabase { name = "CraftingRecipeDatabase" };
            database._recipes.Add(Recipe("LeafArmourRecipe", LeafArmourId, (LeafId, 10)));
            database._recipes.Add(Recipe("TorchRecipe", TorchId, (StickId, 1), (ClothId, 1)));
            var system = new CraftingSystem { name = "CraftingMat", _recipeDatabase = database, _isInitialized = true };
            foreach (var recipe in database._recipes)
            {
                system._craftingResultLayoutItemGroups.Add(new LayoutItemGroup { ItemId = recipe._resultingItems[0].Id });
                foreach (var ingredient in recipe._ingredients)
                    system._ingredientLayoutItemGroups.Add(new LayoutItemGroup { ItemId = ingredient.ItemId });
            }
            system.RefreshAvailableRecipes(false);
            CraftingSystem.Instance = system;

            var inventory = new PlayerInventory();
            foreach (var (id, amount, maximum) in new[] { (LeafId, 50, 99), (ItemDatabase.RopeId, 0, 3), (StickId, 5, 20),
                         (ClothId, 2, 10), (LeafArmourId, 0, 10), (TorchId, 0, 5) })
                inventory.Stock(id, amount, maximum);
            LocalPlayer.Inventory = inventory;
        }

        private static CraftingRecipe Recipe(string name, int resultId, params (int Id, int Count)[] ingredients)
        {
            var recipe = new CraftingRecipe { name = name };
            foreach (var (id, count) in ingredients)
                recipe._ingredients.Add(new CraftingIngredient { ItemId = id, Count = count });
            recipe._resultingItems.Add(new CraftingRecipe.ResultingItem { Id = resultId });
            return recipe;
        }
    }
}

namespace Sons.Items.Core
{
    public class ItemData
    {
        public int Id;
        public string Name;
    }

    public class ItemDatabaseManager
    {
        public static ItemDatabaseManager _instance;
        public static Il2CppList.List<ItemData> Items;
    }

    public static class ItemDatabase
    {
        public const int RopeId = 403;
    }
}

namespace Sons.Crafting
{
    public class CraftingIngredient
    {
        public int ItemId;
        public int Count;
        public bool IsReusable;
    }

    public class CraftingRecipe : UnityEngine.Object
    {
        public enum Type { Default }

        public class ResultingItem
        {
            public int Id;
        }

        public Type _recipeType;
        public bool _useContainerDataForResultingItems;
        public Il2CppList.List<CraftingIngredient> _ingredients = new();
        public Il2CppList.List<ResultingItem> _resultingItems = new();
        public Il2CppList.List<ResultingItem> _generatedResultingItems = new();

        public string Name => name;
        public Type RecipeType => _recipeType;
        public Il2CppList.List<CraftingIngredient> Ingredients => _ingredients;
    }

    public class CraftingRecipeDatabase : UnityEngine.Object
    {
        public Il2CppList.List<CraftingRecipe> _recipes = new();
    }

    public class LayoutItemGroup
    {
        public int ItemId;
    }

    public class CraftingSystem : MonoBehaviour
    {
        public static CraftingSystem Instance;

        public CraftingRecipeDatabase _recipeDatabase;
        public Il2CppList.List<CraftingRecipe> _availableRecipes = new();
        public bool _isInitialized;
        public Il2CppList.List<LayoutItemGroup> _craftingResultLayoutItemGroups = new();
        public Il2CppList.List<LayoutItemGroup> _ingredientLayoutItemGroups = new();

        public CraftingSystem() : base(IntPtr.Zero) { }

        // The mat lists what the database held at the last refresh.
        public void RefreshAvailableRecipes(bool force)
        {
            _availableRecipes = new();
            _availableRecipes.AddRange(_recipeDatabase._recipes.Where(recipe => recipe != null));
        }

        // Crafting on the mat: a listed recipe whose ingredients the inventory holds.
        public void Craft(string recipeName)
        {
            var recipe = _availableRecipes.Find(r => r.name == recipeName)
                ?? throw new InvalidOperationException($"{recipeName} is not listed on the mat");
            var inventory = LocalPlayer.Inventory;
            foreach (var ingredient in recipe._ingredients)
                if (inventory.AmountOf(ingredient.ItemId, false, false) < ingredient.Count)
                    throw new InvalidOperationException($"{recipeName} needs {ingredient.Count} x item {ingredient.ItemId}, " +
                        $"the inventory holds {inventory.AmountOf(ingredient.ItemId, false, false)}");
            foreach (var ingredient in recipe._ingredients.Where(ingredient => !ingredient.IsReusable))
                inventory.Remove(ingredient.ItemId, ingredient.Count);
            var results = recipe._useContainerDataForResultingItems ? recipe._generatedResultingItems : recipe._resultingItems;
            foreach (var result in results)
                CraftResultingItem(recipe, result);
        }

        // The game's own result handling; not inlined, so a patch takes.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CraftResultingItem(CraftingRecipe recipe, CraftingRecipe.ResultingItem resultingItem) =>
            LocalPlayer.Inventory.AddItem(resultingItem.Id, 1, true, true, null);
    }
}

namespace Sons.Inventory
{
    // A count per item id, each with a maximum.
    public class PlayerInventory
    {
        private readonly Dictionary<int, (int Amount, int Maximum)> _items = new();

        internal void Stock(int itemId, int amount, int maximum) => _items[itemId] = (amount, maximum);

        internal void Remove(int itemId, int amount) => Stock(itemId, _items[itemId].Amount - amount, _items[itemId].Maximum);

        // The flags are the game's; the stand-in has one store, so they change nothing.
        public int AmountOf(int itemId, bool includeEquipped, bool includeStorage) => _items.GetValueOrDefault(itemId).Amount;

        public bool HasRoomFor(int itemId, int amount) =>
            _items.TryGetValue(itemId, out var item) && item.Amount + amount <= item.Maximum;

        public bool AddItem(int itemId, int amount, bool autoEquip, bool showNotification, object itemInstance)
        {
            if (!HasRoomFor(itemId, amount))
                return false;
            Stock(itemId, _items[itemId].Amount + amount, _items[itemId].Maximum);
            return true;
        }

        public override string ToString() => string.Join(", ", _items.Select(item => $"{item.Key} x {item.Value.Amount}"));
    }
}

namespace TheForest.Utils
{
    public static class LocalPlayer
    {
        public static PlayerInventory Inventory;
    }
}

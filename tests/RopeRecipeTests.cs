/*
 * These tests cover how the rope recipe is registered. After a world load and a frame, a recipe
 * named RopeMod_RopeRecipe should sit in the recipe list and on the mat, built from the settings
 * while LeafArmourRecipe, its template, is left as it was. Further cases cover changed settings, a
 * missing template, a dropped recipe and a crafting system that is not yet set.
 */
using Sons;
using Sons.Crafting;
using Sons.Items.Core;
using UnityEngine;
using Xunit;

namespace RopeMod.Tests;

public class RopeRecipeTests
{
    /// <summary>
    /// SingleOrDefault gives null when the recipe is absent and throws if two are present, so every
    /// lookup also checks that the recipe was not added twice.
    /// </summary>
    private static CraftingRecipe? Rope(IEnumerable<CraftingRecipe> recipes) =>
        recipes.SingleOrDefault(recipe => recipe.name == "RopeMod_RopeRecipe");

    [Fact]
    public void A_loaded_world_gets_the_rope_recipe_on_the_mat()
    {
        var log = Host.Start();
        World.Load();
        FrameLoop.Frame(5);

        Assert.Contains("[RopeRecipe] registered: 10 x item 484 -> 1 x rope 403", log.ToString());
        Assert.Contains("mat refreshed", log.ToString());
        var rope = Rope(Host.Recipes)!;
        Assert.Contains(rope, CraftingSystem.Instance._availableRecipes);
        var ingredient = Assert.Single(rope._ingredients);
        Assert.Equal((484, 10, false), (ingredient.ItemId, ingredient.Count, ingredient.IsReusable));
        Assert.Equal(ItemDatabase.RopeId, Assert.Single(rope._resultingItems).Id);
        // The template must keep its 10 leaves and its leaf armour result, so building the rope
        // recipe from it must not change it.
        var template = Host.Recipes.Single(recipe => recipe.name == "LeafArmourRecipe");
        Assert.Equal(10, Assert.Single(template._ingredients).Count);
        Assert.Equal(World.LeafArmourId, Assert.Single(template._resultingItems).Id);
    }

    [Fact]
    public void The_settings_choose_the_ingredient_and_turn_the_recipe_off()
    {
        Host.Start("[Recipe]\nIngredientItemId = 392\nIngredientAmount = 0\n");
        World.Load();
        FrameLoop.Frame();
        var ingredient = Assert.Single(Rope(Host.Recipes)!._ingredients);
        // An amount of 0 is expected to come out as a count of 1, so the recipe always asks for at
        // least one of the chosen item.
        Assert.Equal((392, 1), (ingredient.ItemId, ingredient.Count));

        Host.Start("[Recipe]\nEnabled = false\n");
        World.Load();
        FrameLoop.Frame();
        // With Enabled set to false, not even a five-unit frame, which is enough to bring a
        // dropped recipe back, adds the rope recipe.
        FrameLoop.Frame(5);
        Assert.Null(Rope(Host.Recipes));
    }

    [Fact]
    public void A_world_without_the_template_warns_once()
    {
        var log = Host.Start();
        World.Load();
        Host.Recipes.RemoveAll(recipe => recipe.name == "LeafArmourRecipe");
        // Three five-unit frames mean the missing template is looked for more than once, yet the
        // warning must appear only once and no recipe may be added.
        for (int i = 0; i < 3; i++)
            FrameLoop.Frame(5);

        Assert.Equal(1, Host.Count(log, "template LeafArmourRecipe not found"));
        Assert.Null(Rope(Host.Recipes));
    }

    [Fact]
    public void A_dropped_recipe_comes_back_at_the_next_check()
    {
        var log = Host.Start();
        World.Load();
        FrameLoop.Frame();
        Host.Recipes.Remove(Rope(Host.Recipes)!);

        // After the first frame, a wait of 4 leaves the recipe missing, and 4 + 1 = 5 brings it
        // back. The log then shows two registrations, so the recipe list is checked again once
        // five units have passed.
        FrameLoop.Frame(4);
        Assert.Null(Rope(Host.Recipes));
        FrameLoop.Frame(1);
        Assert.NotNull(Rope(Host.Recipes));
        Assert.Equal(2, Host.Count(log, "[RopeRecipe] registered"));
    }

    [Fact]
    public void Without_the_crafting_system_the_live_database_gets_the_recipe()
    {
        var log = Host.Start();
        World.Load();
        var database = CraftingSystem.Instance._recipeDatabase;
        // Clearing Instance leaves no mat. The recipe is expected in the database captured
        // beforehand, and the log must say the mat is not active yet.
        CraftingSystem.Instance = null;
        FrameLoop.Frame();

        Assert.NotNull(Rope(database._recipes));
        Assert.Contains("mat not active yet", log.ToString());
    }
}

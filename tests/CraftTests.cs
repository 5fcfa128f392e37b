using Sons;
using Sons.Crafting;
using Sons.Items.Core;
using TheForest.Utils;
using UnityEngine;
using Xunit;

namespace RopeMod.Tests;

public class CraftTests
{
    private static StringWriter StartWithRopeRecipe()
    {
        var log = Host.Start();
        World.Load();
        // The tests rely on a single frame after the load being enough for RopeMod_RopeRecipe to
        // be listed.
        FrameLoop.Frame();
        return log;
    }

    private static int Amount(int itemId) => LocalPlayer.Inventory.AmountOf(itemId, false, false);

    [Fact]
    public void Crafting_the_rope_recipe_takes_leaves_and_gives_one_rope()
    {
        var log = StartWithRopeRecipe();
        CraftingSystem.Instance.Craft("RopeMod_RopeRecipe");

        // The rope recipe takes 10 leaves, so 50 leaves become 40, and rope goes from 0 to 1.
        Assert.Equal((40, 1), (Amount(World.LeafId), Amount(ItemDatabase.RopeId)));
        Assert.Contains("[RopeRecipe] crafted 1 x rope 403 (now 1)", log.ToString());
    }

    [Fact]
    public void Full_rope_refunds_the_leaves()
    {
        var log = StartWithRopeRecipe();
        // This fills rope to its maximum of 3, leaving no room for the crafted rope. The test
        // expects the 10 leaves to be given back, so the count stays at 50.
        LocalPlayer.Inventory.AddItem(ItemDatabase.RopeId, 3, true, true, null);
        CraftingSystem.Instance.Craft("RopeMod_RopeRecipe");

        Assert.Equal((50, 3), (Amount(World.LeafId), Amount(ItemDatabase.RopeId)));
        Assert.Contains("rope full (3); refunded 10 x item 484", log.ToString());
    }

    [Fact]
    public void Another_recipe_crafts_as_the_game_does()
    {
        var log = StartWithRopeRecipe();
        CraftingSystem.Instance.Craft("LeafArmourRecipe");

        // Leaf armour also costs 10 leaves (50 to 40). The rope count and the rope log line must
        // stay untouched, since only the rope recipe gets the special handling.
        Assert.Equal((40, 1, 0), (Amount(World.LeafId), Amount(World.LeafArmourId), Amount(ItemDatabase.RopeId)));
        Assert.DoesNotContain("[RopeRecipe] crafted", log.ToString());
    }
}

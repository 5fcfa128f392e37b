/*
 * These tests check what loading the plug-in leaves behind: the start and listener log lines, a
 * config file filled with default values, and exactly one Harmony prefix on
 * CraftingSystem.CraftResultingItem.
 */
using HarmonyLib;
using Sons.Crafting;
using UnityEngine;
using Xunit;

namespace RopeMod.Tests;

public class LoadTests
{
    [Fact]
    public void Load_writes_the_settings_adds_the_components_and_patches_crafting()
    {
        var log = Host.Start();
        FrameLoop.Frame();

        Assert.Contains("RopeMod 1.0.0 loaded", log.ToString());
        Assert.Contains("[ItemDump] key listener running", log.ToString());
        var config = File.ReadAllText(Host.ConfigPath);
        foreach (var line in new[] { "DumpKey = F6", "Enabled = true", "IngredientItemId = 484", "IngredientAmount = 10" })
            Assert.Contains(line, config);
        // Harmony.GetPatchInfo lists the patches on the method. Expecting a single prefix means
        // the load must patch it exactly once.
        var patches = Harmony.GetPatchInfo(typeof(CraftingSystem).GetMethod(nameof(CraftingSystem.CraftResultingItem)));
        Assert.Single(patches.Prefixes);
    }

    [Fact]
    public void Load_keeps_a_value_the_user_wrote_and_adds_the_missing_ones()
    {
        // The text passed to Host.Start stands for a file the user wrote. The test expects the
        // user's F7 to be kept and the log to name it, with missing keys such as IngredientAmount
        // added at their default values.
        var log = Host.Start("[Hotkeys]\nDumpKey = F7\n");

        Assert.Contains("press F7", log.ToString());
        var config = File.ReadAllText(Host.ConfigPath);
        Assert.Contains("DumpKey = F7", config);
        Assert.Contains("IngredientAmount = 10", config);
    }
}

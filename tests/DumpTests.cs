/*
 * These tests cover the dump key. Each press runs a frame with the key held and reads back the
 * text written to Host.DumpPath. The tests check the dump before and after a world load, with a
 * changed or disabled key, and after a write that fails.
 */
using Sons;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RopeMod.Tests;

public class DumpTests
{
    private static string Press(Key key)
    {
        FrameLoop.Frame(0, key);
        // A missing file counts as "nothing written" and comes back as an empty string, which the
        // asserts compare against.
        return File.Exists(Host.DumpPath) ? File.ReadAllText(Host.DumpPath) : "";
    }

    [Fact]
    public void The_dump_key_writes_what_the_game_holds()
    {
        Host.Start();
        var dump = Press(Key.F6);
        // Before any world load the dump is still written, with the rope id, items and recipes
        // marked unavailable.
        Assert.Contains("Recipe outputs rope (ID unavailable): UNKNOWN", dump);
        Assert.Contains("Items unavailable", dump);
        Assert.Contains("Recipes unavailable", dump);

        World.Load();
        dump = Press(Key.F6);
        // Right after the load the dump finds no recipe yielding rope. It reports one only after
        // the five-unit frame below.
        Assert.Contains("Recipe outputs rope (ID 403): NO", dump);
        Assert.Contains("484\tLeaf", dump);
        Assert.Contains("source: CraftingSystem.Instance._recipeDatabase", dump);
        Assert.Contains("LeafArmourRecipe | Default | ingredients: 484 x 10 | results: 473 x 1", dump);
        Assert.Contains("ingredient layouts (3): 484, 392, 415", dump);
        Assert.DoesNotContain("unavailable", dump);

        FrameLoop.Frame(5);
        Assert.StartsWith("Recipe outputs rope (ID 403): YES", Press(Key.F6));
    }

    [Fact]
    public void Only_the_configured_key_dumps_and_None_turns_it_off()
    {
        Host.Start("[Hotkeys]\nDumpKey = F7\n");
        Assert.Equal("", Press(Key.F6));
        Assert.Contains("=== ITEMS ===", Press(Key.F7));

        Host.Start("[Hotkeys]\nDumpKey = None\n");
        Assert.Equal("", Press(Key.F6));
    }

    [Fact]
    public void A_failed_dump_is_logged_and_the_next_press_writes()
    {
        var log = Host.Start();
        // A directory at the dump path makes the write fail. The test expects the exception to be
        // logged under the ItemDump tag and no file to be written. Deleting the directory lets the
        // next press succeed, which shows one failure does not stop the listener.
        Directory.CreateDirectory(Host.DumpPath);
        Assert.Equal("", Press(Key.F6));
        Assert.Contains("[ItemDump] System.", log.ToString());

        Directory.Delete(Host.DumpPath);
        Assert.Contains("=== ITEMS ===", Press(Key.F6));
    }
}

using HarmonyLib;
using RopeMod;
using Sons.Crafting;
using Sons.Items.Core;
using TheForest.Utils;
using UnityEngine;
using Xunit;

// The stand-ins hold the game's state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RopeMod.Tests;

// Does the loader's part on a fresh game folder, as the example does.
internal static class Host
{
    public const string ConfigPath = "BepInEx/config/renmero.sotf.ropemod.cfg";
    public const string DumpPath = "BepInEx/RopeMod_dump.txt";

    // config is what a user wrote into the config file before the start; returns the log.
    public static StringWriter Start(string? config = null)
    {
        FrameLoop.Reset();
        CraftingSystem.Instance = null;
        ItemDatabaseManager._instance = null;
        LocalPlayer.Inventory = null;
        new Harmony("renmero.sotf.ropemod").UnpatchAll("renmero.sotf.ropemod");
        if (Directory.Exists("BepInEx"))
            Directory.Delete("BepInEx", true);
        if (config != null)
        {
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText(ConfigPath, config);
        }
        var log = new StringWriter();
        Console.SetOut(log);
        new Plugin().Load();
        return log;
    }

    public static List<CraftingRecipe> Recipes => CraftingSystem.Instance._recipeDatabase._recipes;

    public static int Count(StringWriter log, string text) => log.ToString().Split(text).Length - 1;
}

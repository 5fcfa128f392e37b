// The host's part: loads the plug-in as the loader does, then runs one command a line from
// standard input (load, wait N, press KEY, craft RECIPE, inventory) until the input ends.
using System.Globalization;
using Sons;
using Sons.Crafting;
using TheForest.Utils;
using UnityEngine;
using UnityEngine.InputSystem;

// The plug-in is loaded once before any input is read, as the loader would load it. The world
// stays unloaded until a load command arrives, so craft and inventory print "no world loaded"
// until then.
new RopeMod.Plugin().Load();

string? line;
while ((line = Console.ReadLine()) != null)
{
    // The line splits into at most two parts, the command and the rest, so "wait 2.5" gives
    // ["wait", "2.5"]. An empty or all-space line gives an empty array, FirstOrDefault returns
    // null, and the line is skipped.
    var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    string argument = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "load":
                World.Load();
                Console.WriteLine("world loaded");
                break;
            case "wait":
                // The invariant culture makes "0.5" parse the same under any locale. A bad number
                // throws a FormatException, which the catch below reports.
                FrameLoop.Frame(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "press":
                // A press runs a frame with no time passing and the key held. Parsing ignores
                // case, so "f6" works, and an unknown key name throws an ArgumentException.
                FrameLoop.Frame(0, Enum.Parse<Key>(argument, true));
                break;
            // These guarded cases match only while nothing is loaded, and they must stay above the
            // unguarded craft and inventory cases. Once a world is loaded, matching falls through
            // to those cases.
            case "craft" when CraftingSystem.Instance == null:
            case "inventory" when LocalPlayer.Inventory == null:
                Console.WriteLine("no world loaded");
                break;
            case "craft":
                CraftingSystem.Instance.Craft(argument);
                Console.WriteLine($"crafted {argument} on the mat");
                break;
            case "inventory":
                Console.WriteLine($"inventory: {LocalPlayer.Inventory}");
                break;
            default:
                Console.WriteLine($"unknown command: {line} (load, wait N, press KEY, craft RECIPE, inventory)");
                break;
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException or InvalidOperationException)
    {
        // An empty line never gets here, so words[0] always exists. Crafting failures such as a
        // recipe that is not listed or missing ingredients arrive as InvalidOperationException,
        // are printed here, and the loop carries on. Any other exception ends the program.
        Console.WriteLine($"{words[0]}: {e.Message}");
    }
}

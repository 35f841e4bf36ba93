/*
 * Console commands, each derived from Command: the constructor passes a name, a usage line and a
 * help text to the base class. In args, args[0] is the command word itself, so args[1] is the
 * first user argument. Action returns Usage or an error string on bad input, and null after it
 * logs to SSceneConsole or changes game state. GetParams supplies autocomplete candidates, usually
 * only for the first argument. Several commands build their candidate lists once in the
 * constructor, so those lists reflect the game data as it was at that moment. VarCommand reads and
 * writes static fields through reflection, and CinematicCommand plays the cinematic objects held
 * by SSceneCinematic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class VarCommand : Command
{
    /// <summary>
    /// Filled once in the constructor and used both to resolve class names in Action and to
    /// complete them in GetParams.
    /// </summary>
    private List<Type> _types;

    public VarCommand() : base("var", "/var variable [value]", "Display or edit a variable.")
    {
        _types = new List<Type>();
        // Get all types with attribute "GlobalData"
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // Every type in every loaded assembly is checked, and only those marked with
            // GlobalDataAttribute are kept.
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsDefined(typeof(GlobalDataAttribute)))
                    _types.Add(type);
            }
        }
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count < 2)
            return Usage;

        string[] varAccessor = args[1].argString.Split('.');   // "var GPlanet.dailyTemperature" is seen here as [GPlanet, dailyTemperature].
        // Classes are matched by their simple Name; if two types share a name, the first one found
        // wins.
        Type type = _types.Find(t => t.Name == varAccessor[0]);
        if (type == null)
            return "You are trying to access an invalid class: \"" + varAccessor[0] + "\".";

        string fieldName = varAccessor[1];              // Get name of first field.
        // For "GPlanet.dailyTemperature.count", fieldName is "dailyTemperature" and
        // fieldFeatureName is "count".
        string fieldFeatureName = string.Join('.', varAccessor.Skip(2));// Get name of remaining fields.
            
        FieldInfo fi = type.GetField(fieldName);        // Get first field.
        if (fi == null)
            return "Unknown field \"" + fieldName + "\".";

        // GetValue(null) reads a static field; the result becomes the object whose sub-field is
        // looked up next.
        object obj = fi.GetValue(null);
        if (varAccessor.Length > 2)
        {
            // The sub-field is looked up on the runtime type of the value. With only two parts, fi
            // stays the static field, and reflection ignores the obj passed to it.
            fi = obj.GetType().GetField(fieldFeatureName);              // Get sub-field.
            if (fi == null)
                return "Unknown field \"" + fieldFeatureName + "\".";
        }

        if (args.Count == 3)                            // Update value (if third argument has been set).
        {
            // A value is written only when the parsed argument kind matches the field type
            // exactly, checked in the order bool, int, float, string.
            if (args[2].argBool != null && fi.FieldType == typeof(bool))
                fi.SetValue(obj, args[2].argBool);
            else if (args[2].argInt != null && fi.FieldType == typeof(int))
                fi.SetValue(obj, args[2].argInt);
            else if (args[2].argFloat != null && fi.FieldType == typeof(float))
                fi.SetValue(obj, args[2].argFloat);
            else if (args[2].argString != null && fi.FieldType == typeof(string))
                fi.SetValue(obj, args[2].argString);
            else
                return "Argument and field type doesn't match.";
        }
        // Logs the value after any write, so the output confirms the new value.
        SSceneConsole.Inst.Log(args[1].argString + " = " + GetValueFromField(fi, obj));  // Display value.
        return null;
    }

    private string CompleteFieldName(Type t, string s)
    {
        FieldInfo feature = t.GetField(s);
        // A trailing dot is added when the field's type has public fields, so that completion can
        // go one level deeper.
        return t.Name + "." + s + (feature == null || feature.FieldType.GetFields().Length == 0 ? "" : ".");
    }
        
    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        // Only the first argument, the variable path, is completed.
        if (args.Count > 2)
            return null;

        string s = args.Count > 1 ? args[1].argString : "";
        // The number of dots picks the depth: class names, then fields, then sub-fields.
        int count = s.Count(c => c == '.');

        List<string> ret = new List<string>();
        Type type = count > 0 ? _types.Find(t => t.Name == s.Substring(0, s.IndexOf('.'))) : null;

        if (count == 0)                                 // "var x[TAB]" -> "var XY" or "var XY.".
        {
            for (int i = 0; i < _types.Count; i++)
                ret.Add(_types[i].Name + (_types[i].GetFields().Length == 0 ? "" : "."));
        }
        else
        {
            if (count == 1)                             // "var GPlanet.x[TAB]" -> "var GPlanet.dailyTemperature".
            {
                if (type == null)
                    return ret.ToArray();

                foreach (var field in type.GetFields())
                    ret.Add(CompleteFieldName(type, field.Name));
            }
            else                                        // "var GPlanet.dailyTemperature.x[TAB]" -> "var GPlanet.dailyTemperature.count".
            {
                // Keeps the text between the first and last dot: "GPlanet.dailyTemperature.x"
                // becomes "dailyTemperature".
                s = s.Substring(s.IndexOf('.') + 1, s.LastIndexOf('.') - s.IndexOf('.') - 1);
                FieldInfo field = type?.GetField(s);
                if (field == null)
                    return ret.ToArray();

                foreach (var subfield in field.FieldType.GetFields()) 
                    ret.Add(CompleteFieldName(type, s + '.' + subfield.Name));
            }
        }

        // autoCompleteEnding is cleared only when at least one candidate was found; otherwise it
        // keeps the caller's value.
        if (ret.Count != 0)
            autoCompleteEnding = "";

        return ret.ToArray();
    }

    private string GetValueFromField(FieldInfo fi, object obj)
    {
        var val = fi.GetValue(obj);
        // The string check comes before the IEnumerable<> check because string implements
        // IEnumerable<char> and would otherwise print as a list of characters.
        if (fi.FieldType == typeof(string))
            return string.Format("\"{0}\"", val);
        if (fi.FieldType.GetInterfaces().Any(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
            return ExtendedToString(val as IEnumerable);
        if (val == null)
            return "";
        return val.ToString();
    }

    private string ExtendedToString(IEnumerable source)
    {
        string res = "";
        foreach (var item in source)
            res += item?.ToString() + ", ";
        // Drops the trailing ", ", so items 1 and 2 print as "[1, 2]" and an empty collection
        // prints as "[]".
        if (res.Length >= 2)
            res = res.Substring(0, res.Length - 2);
        return "[" + res + "]";
    }
}

public class LocateCommand : Command
{
    private string[] _itemNames;

    public LocateCommand() : base("locate", "/locate item [skipCount]", "Give the coordinates of the 5 first items.")
    {
        // retrieve all the items names in the global list.
        var tmp = new List<string>();
        for (int i = 0; i < GItems.items.Count; i++)
            if (GItems.items[i] != null)
                tmp.Add(GItems.items[i].codeName);
        // Item names are collected once, with null entries skipped and duplicates removed.
        _itemNames = tmp.Distinct().ToArray();
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count < 2 || args.Count > 3)
            return Usage;

        string res = "";
        int found = 0;
        int toSkip = 0;

        if (args.Count > 2)
            toSkip = args[2].argInt ?? 0;

        // Every hex is visited and each match is counted, but only matches skip through skip+4 are
        // listed; with skip 5, matches 5 to 9 appear.
        SWorld.Inst.ApplyOnHexes((x, y) => {
            CItem itm = SWorld.Inst.GetContentOrGround(new int2(x, y));
            if (itm != null && itm.codeName == args[1].argString) {
                if (found - toSkip >= 0 && found - toSkip < 5)
                    res += $"{itm.GetType().Name} at ({x}, {y})\n";
                found++;
            }
        });

        if (found <= 0)
            return $"Item not found \"{args[1]}\".";

        // For example, toSkip 5 and 7 matches log "Items 5 to 7 over 7 items in total".
        SSceneConsole.Inst.Log(res + $"Items {toSkip} to {Mathf.Min(toSkip + 5, found)} over {found} items in total");
        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        // Candidates are offered only for the item name.
        if (args.Count > 2)
            return null;
        return _itemNames;
    }
}


public class StatsResetCommand : Command
{
    public StatsResetCommand() : base("statsreset", "/statsreset", "Reset all your steam statistics and achievements.")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 1)
            return Usage;

        SStore.Inst.ResetAllStats(true);

        SSceneConsole.Inst.Log("All stats have been reset!");

        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        return null;
    }
}

public class StatsCommand : Command
{
    public StatsCommand() : base("stats", "/stats", "Display all your steam statistics and achievements.")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 1)
            return Usage;

        string res = "";

        // Each key/value pair is deconstructed and added as a "key: value" line.
        foreach (var (k, v) in SStore.Inst.GetAllStats(true))
        {
            string key = k;
            string val = v;
            res += $"{key}: {val}\n";
        }
            
        // SkipLast(1) drops the final newline; with no stats, an empty string is logged.
        SSceneConsole.Inst.Log(new string((res.SkipLast(1).ToArray())));
            
        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        return null;
    }
}

public class DebugPriorityCommand : Command
{
    public DebugPriorityCommand() : base("debugprio", "/debugprio", "Show or hide the depots priorities")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 1)
            return Usage;

        // Each call flips the flag and logs the new state.
        SSceneDebug.Inst.debugPriority = !SSceneDebug.Inst.debugPriority;

        SSceneConsole.Inst.Log("Show depots priority:" + SSceneDebug.Inst.debugPriority);

        return null;
    }
}

public class TrailerLeftCommand : Command
{
    public TrailerLeftCommand() : base("left", "/left", "Set computer to left side for auto trailer")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 1)
            return Usage;

        SSceneTrailer.Inst.side = SSceneTrailer.Side.Left;

        return null;
    }
}

public class TrailerRightCommand : Command
{
    public TrailerRightCommand() : base("right", "/right", "Set computer to right side for auto trailer")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 1)
            return Usage;

        SSceneTrailer.Inst.side = SSceneTrailer.Side.Right;

        return null;
    }
}

public class SpaceLiftAddCommand : Command
{
    public SpaceLiftAddCommand() : base("spaceliftAdd", "/spaceliftAdd", "Build a spacelift")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 1)
            return Usage;

        SSpaceLift.Inst.coordsOnPlanet = int2.negative;
        SSpaceLift.Inst.PlaceSpaceLiftIFP();

        return null;
    }
}

public class RenamePlanetCommand : Command
{
    public RenamePlanetCommand() : base("renamePlanet", "/renamePlanet <name>", "Change current planet name")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 2)
            return Usage;

        GPlanet.name = args[1].argString;

        return base.Action(args);
    }
}

public class CameraFollowCommand : Command
{
    public CameraFollowCommand() : base("cameraFollow", 
        "/cameraFollow [x y]",
        "Camera follow")
    {
    }

    public override string Action(List<Arg> args)
    {
        // With no arguments, the camera follows the first selected coordinates, and a selection is
        // required.
        if (args.Count == 1)
        {
            if (SSelection.Inst.selection.Count < 1)
                return Usage;
            SSceneCinematic.Inst.cameraFollow.PlayFromCoords(SSelection.Inst.GetSelectionFirstCoords());
            return base.Action(args);
        }
        else
        {
            if (args.Count != 3)
                return Usage;
        }

        int x = args[1].argInt.Value;
        int y = args[2].argInt.Value;
        
        SSceneCinematic.Inst.cameraFollow.PlayFromCoords(new int2(x, y));
        return base.Action(args);
    }
}

public class CinematicCommand : Command
{
    private Dictionary<string, Cinematic> _cinematics = new Dictionary<string, Cinematic>();

    public CinematicCommand() : base("cinematic",
        "/cinematic <name>",
        "play a cinematic")
    {
        // Stock all cinematics from sscenecinematic.

        foreach (var field in typeof(SSceneCinematic).GetFields())      // foreach Cinematic field in SSceneCinematic.
        {
            // Entries are keyed by the field's type name, not the field name, so "/cinematic
            // IntroCinematicText" plays that field; fields of the same type overwrite one another.
            var type = field.FieldType;                                 // FieldType must be a Cinematic.
            if (!type.IsSubclassOf(typeof(Cinematic)))                  // is this field a Cinematic?
                continue;

            // The instances are read once from the singleton, so Play acts on the objects the
            // scene itself holds.
            _cinematics[type.Name] = (Cinematic)field.GetValue(SSceneSingleton<SSceneCinematic>.Inst);                                        // store field value.
        }                                                               // foreach
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count != 2)
            return Usage;

        // Unknown names are ignored and still return null, so nothing is reported.
        if (_cinematics.ContainsKey(args[1].argString))
            _cinematics[args[1].argString].Play();

        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        if (args.Count != 2)
            return null;
        
        return _cinematics.Keys.ToArray();
    }
}

public class GiveCommand : Command
{
    private string[] _itemNames;

    public GiveCommand() : base("give", "/give item amount", "Give an amount of items.")
    {
        // retrieve all the items names in the global list.
        var tmp = new List<string>();
        for (int i = 0; i < GItems.items.Count; i++)
            if (GItems.items[i] != null)
                tmp.Add(GItems.items[i].codeName);
        _itemNames = tmp.Distinct().ToArray();
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count < 2)
            return Usage;

        string itemName = args[1].argString;
        // amount defaults to 1 when it is missing or not an integer; the value is added to
        // nbOwned.
        int amount = args.Count > 2 ? args[2].argInt ?? 1 : 1;

        // find the item in the global list.
        int itemIndex = GItems.items.FindIndex((item) => item?.codeName == itemName);

        // no item found.
        if (itemIndex == -1)
            return $"give: Item '{itemName}' not found.";

        // give item.
        GItems.items[itemIndex].nbOwned += amount;

        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        if (args.Count != 2)
            return null;
        return _itemNames;
    }
}

public class Level : Command
{
    public Level() : base("level", "/level (up | n)", "Commands to interact with levels.")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count < 2)
            return Usage;

        string command = args[1].argString;
        // "up" goes to the next level; a number jumps to that level and updates dialog completion.
        if (command == "up")
        {
            SGame.Inst.LevelUp();
        }
        else if (int.TryParse(command, out int lvlNumber))
        {
            GGame.level = SGame.Inst.GetLevel(lvlNumber);
            foreach (var dialog in GGame.dialogs)
                if (dialog.openCondition is CCondition_LevelFinished cond)
                    dialog.isComplete = cond.level.levelNumber < lvlNumber;
            // The levels scene is activated again only when it is already active.
            if (SSceneLevels.Inst.Active)
                SSceneLevels.Inst.Activate();
        }

        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        if (args.Count != 2)
            return null;
        return new[] { "up" };
    }
}

public class Charts : Command
{
    public Charts() : base("charts", "/charts (clear)", "Commands to interact with charts.")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count < 2)
            return Usage;

        string command = args[1].argString;
        if (command == "clear")
        {
            // Empties the four daily series shown in the charts.
            GPlanet.dailyNF3.Clear();
            GPlanet.dailyO2.Clear();
            GPlanet.dailySF6.Clear();
            GPlanet.dailyTemperature.Clear();
        }

        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        if (args.Count != 2)
            return null;
        return new[] { "clear" };
    }
}

public class Date : Command
{
    public Date() : base("date", "/date year [month] [day]", "Command to set planet date.")
    {
    }

    public override string Action(List<Arg> args)
    {
        if (args.Count < 2)
            return Usage;

        // A missing or non-integer year becomes -1 and is rejected below; month and day default to
        // 0.
        int year = args[1]?.argInt ?? -1;
        int month = 0;
        int day = 0;
        if (args.Count > 2)
            month = args[2].argInt ?? 0;
        if (args.Count > 3)
            day = args[3].argInt ?? 0;

        if (year < 0)
            return Usage;

        SPlanet.Inst.SetDate(year, month, day);

        return null;
    }

    public override string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        return null;
    }
}

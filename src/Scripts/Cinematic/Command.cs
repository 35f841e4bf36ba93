using System.Collections.Generic;
using System.Globalization;

public abstract class Command
{
    // One word typed after the command name, read as every type it can be.
    public class Arg
    {
        public string argString;
        public int? argInt;
        public float? argFloat;
        public bool? argBool;

        public Arg(string s)
        {
            argString = s;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) argInt = i;
            if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) argFloat = f;
            if (bool.TryParse(s, out bool b)) argBool = b;
        }

        public override string ToString() => argString;
    }

    public string Name { get; }
    public string Usage { get; }

    protected Command(string name, string usage, string description)
    {
        Name = name;
        Usage = usage + " - " + description;
    }

    // Runs the command; returns an error text, or null when done.
    public virtual string Action(List<Arg> args)
    {
        return null;
    }

    // Words that may follow what is typed (Tab completion); null when there is none.
    public virtual string[] GetParams(List<Arg> args, ref string autoCompleteEnding)
    {
        return null;
    }
}

/*
 * Holds the global creative-mode switch and its options. Each option stores a float value and a
 * default, and is keyed by its locId. Boolean options treat any nonzero value as on; the input
 * option defaults to float.MinValue. listOptions is the set that SCreative saves, loads and
 * resets.
 */
using System.Diagnostics.CodeAnalysis;

public static class GCreativeMode
{
    public static bool creativeOn = false;

    public class Option
    {
        public float value;
        public float defaultValue;
        public string locId;
        public Option(string locId_)
        {
            locId = locId_;
        }
    }
    public class OptionBool : Option
    {
        public OptionBool(string locId_): base(locId_)
        {
            this.value = this.defaultValue = 0f;
        }
        /// <summary>
        /// Any nonzero value counts as on, not just 1.
        /// </summary>
        public bool On => value != 0f;
    }
    public class OptionInput : Option
    {
        public OptionInput(string locId_) : base(locId_)
        {
            this.value = this.defaultValue = float.MinValue;
        }
    }

    public static OptionBool allFree = new OptionBool("Creative_AllFree");
    public static OptionBool allUnlocked = new OptionBool("Creative_AllUnlocked");
    public static OptionBool oreUnlimited = new OptionBool("Creative_OreUnlimited");
    public static OptionBool wasteOptional = new OptionBool("Creative_WasteOptional");
    public static OptionBool supplyOptional = new OptionBool("Creative_SupplyOptional");

    public static OptionInput temperature = new OptionInput("Creative_Temperature");

    /// <summary>
    /// SCreative matches saved entries to these options by locId. Renaming a locId means a
    /// previously saved value for it is skipped on load, and the option keeps its default.
    /// </summary>
    public static Option[] listOptions = new Option[]
    {
        allFree,
        allUnlocked,
        oreUnlimited,
        wasteOptional,
        supplyOptional,
        temperature,
    };
}

/*
 * Objective checks exposed to MoonSharp Lua scripts. GetProgress reads the current value, compares
 * it with the objective, and rebuilds the localized progress text only when the value changes.
 * IsComplete is progress reaching 1. Subclasses override the current value, the objective or the
 * text; the base pair returns 0 and 1, so a condition that overrides neither never completes.
 */
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public class CCondition
{
    protected double _value;
    protected controlValue<double> _valueControl;
    protected string _lastProgressText;

    // To be implemented by child
    public virtual string GetDescription() { return ""; }
    
    /// <summary>
    /// Returns the text built by the last GenerateProgressText, which runs from GetProgress, so it
    /// stays null until progress is first read and changes.
    /// </summary>
    public string GetProgress_GeneratedText()
    {
        return _lastProgressText;
    }
    public virtual void GenerateProgressText()
    {
        _lastProgressText = SLoc.Get("LEVELS_SLIDER", _value, GetObjectiveValue());
    }
    public virtual bool HasLocation()
    {
        return false;
    }
    public virtual int2 GetLocation()
    {
        return int2.negative;
    }

    /// <summary>
    /// Ratio of current to objective; for example, a rise of 0.73 against 2 degrees gives 0.365.
    /// </summary>
    public float GetProgress()
    {
        _value = GetCurrentValue();
        if (_valueControl.IsChanged(_value))
        {
            GenerateProgressText();
        }
        return (float)(_value / GetObjectiveValue());
    }
     /// <summary>
     /// Goes through GetProgress, so checking completion also refreshes the progress text.
     /// </summary>
     public bool IsComplete()
    {
        return GetProgress() >= 1;
    }
    public virtual double GetObjectiveValue()
    {
        return 1;
    }
	public virtual double GetCurrentValue()
    {
		return 0;
    }
    public virtual void ResetProgress()
    {
    }
}

[MoonSharpUserData]
public class CCondition_Int : CCondition
{
    public override void GenerateProgressText()
    {
        _lastProgressText = SLoc.Get("LEVELS_SLIDER_INT", (int)_value, GetObjectiveValue());
    }
}

[MoonSharpUserData]
public class CCondition_Warmer : CCondition
{
	public float degrees;
	public override string GetDescription() { return SLoc.Get("OBJ_WARMER", degrees); }
    public override double GetObjectiveValue()
    {
        return degrees;
    }
    /// <summary>
    /// Rounded to two decimals, so the progress text only changes in 0.01 steps.
    /// </summary>
    public override double GetCurrentValue()
    {
        return SMisc.Round(GPlanet.temperatureRise, 2);
    }
}

[MoonSharpUserData]
public class CCondition_Pop : CCondition_Int
{
	public int population;
    public override string GetDescription() { return SLoc.Get("OBJ_POP", population); }
    public override double GetObjectiveValue()
    {
        return population;
    }
    public override double GetCurrentValue()
    {
        return GGame.population;
    }
}

[MoonSharpUserData]
public class CCondition_EndOfBeta : CCondition
{
    public override void GenerateProgressText()
    {
        _lastProgressText = "End of beta";
    }
    /// <summary>
    /// The value stays 0 against an objective of 1, so this condition never completes.
    /// </summary>
    public override string GetDescription() { return "Locked - End of beta"; }
    public override double GetObjectiveValue()
    {
        return 1;
    }
    public override double GetCurrentValue()
    {
        return 0;
    }
}

[MoonSharpUserData]
public class CCondition_EndGame : CCondition
{
    public override void GenerateProgressText()
    {
        _lastProgressText = "";
    }
    public override string GetDescription() { return SLoc.Get("OBJ_ENDGAME"); }
    public override double GetObjectiveValue()
    {
        return 1;
    }
    public override double GetCurrentValue()
    {
        return 0;
    }
}

[MoonSharpUserData]
public class CCondition_LevelFinished : CCondition
{
    public CLevel level;
    public bool checkOnLaterLevels;
    public override double GetCurrentValue()
	{
	    // The value is 1 when the level's objective is complete and the current level matches it,
	    // or is at or past it when checkOnLaterLevels is set.
	    return (checkOnLaterLevels ? level.levelNumber <= GGame.level.levelNumber : level.levelNumber == GGame.level.levelNumber) && level.objective.IsComplete() ? 1 : 0;
    }
}

[MoonSharpUserData]
public class CCondition_LevelReached : CCondition
{
    public CLevel level;
    public override double GetCurrentValue()
    {
	    // The value is 0 while either level is null, otherwise 1 once the current level number
	    // reaches the target's.
	    return GGame.level != null && level != null && GGame.level.levelNumber >= level.levelNumber ? 1 : 0;
    }
}

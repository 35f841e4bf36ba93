/*
 * An info entry that is locked, unlocked or read. Setting CurrentState always raises
 * OnStateChange, even when the value does not change.
 */
using System;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CInfos : CLuaEntity
{
	public enum State
	{
		Locked,
		Unlocked,
		Read
	}

	public CCondition openCondition;
	public CAssetSprite icon;

	[MoonSharpHidden]
	public State CurrentState
	{
		get
		{
			return state;
		}
		set
		{
			state = value;
			this.OnStateChange?.Invoke();
		}
	}

	public event Action OnStateChange;

	private State state;
}

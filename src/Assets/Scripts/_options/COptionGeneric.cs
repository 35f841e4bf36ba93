/*
 * A typed setting with a default. Init and Load read the stored value through GetSavedValue, and
 * Save_IfChanged writes through DoSave only when the value differs from what is stored.
 */
using System;

public class COptionGeneric<T> : COption where T : IEquatable<T>
{
	public T value;
	public T defaultValue;

	public override void Init(string codeName_)
	{
		base.Init(codeName_);
		value = GetSavedValue();
	}

	public override void Load()
	{
		value = GetSavedValue();
	}

	public override void Reset()
	{
		// The value returns to the default before the base class deletes the stored key.
		value = defaultValue;
		base.Reset();
	}

	public override void Save_IfChanged()
	{
		if (!Equals(value, GetSavedValue()))
			DoSave();
	}

	protected virtual T GetSavedValue()
	{
		return default(T);
	}

	protected virtual void DoSave()
	{
	}
}

/*
 * Apply does not read value; it asks the drone models pool to reapply its effects option.
 */
using UnityEngine;

public class COptionBool_ItemsFx : COptionBool
{
	public override void Apply()
	{
		GDrones.modelsPool.ApplyModelsFxOption();
	}
}

/*
 * Content type whose behaviour comes from Lua. Each hook field holds a Lua function value; each
 * override calls it through SLua when the field is set and falls back to the base class when it is
 * null. Hooks that return bool take the Lua result's Boolean, and the colour hooks build an RGB
 * colour from the first three returned values. Init is the one hook that runs both the Lua
 * function and the base method.
 */
using MoonSharp.Interpreter;
using UnityEngine;
using System.Collections.Generic;
using System;

[MoonSharpUserData]
public class CItem_ContentLua : CItem_Content
{
	/// <summary>
	/// Each field is only checked against null, so any hook left unassigned keeps the base
	/// behaviour.
	/// </summary>
	public DynValue	FillSelectionUI_lua;
	public DynValue Update01s_lua;
	public DynValue Update_IfVisible_lua;
	public DynValue Update_TryToBuild_lua;
	public DynValue Update_IfSelected_lua;
	public DynValue Update_IfGlobal_lua;
	public DynValue Update10s_Planet_lua;
	public DynValue SpawnContentModels_lua;
	public DynValue RefreshTexts_lua;
	public DynValue OnSelectItem_lua;
	public DynValue OnSelectItemInItemBar_lua;
	public DynValue OnUnselectItem_lua;
	public DynValue OnUnselectItemInItemBar_lua;
	public DynValue OnNewlyVisible_lua;
	public DynValue OnDrag_lua;
	public DynValue OnLoadDynamic_lua;
	public DynValue IsSelectable_lua;
	public DynValue IsBuildable_lua;
	public DynValue Init_lua;
	public DynValue InitGlobal_lua;
	public DynValue InitLate_lua;
	public DynValue GetColorWorld_lua;
    public DynValue GetColorGroundMesh_lua;
    public DynValue GenerateItemBuildingMesh_lua;
	
	/// <summary>
	/// Arguments reach the Lua function in the same order as the C# parameters, including the UI
	/// object.
	/// </summary>
	public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)		{ if(FillSelectionUI_lua				!=null) SSingleton<SLua>.Inst.Call(FillSelectionUI_lua, fullReset, coords, uiSelection);		else base.FillSelectionUI(fullReset, coords, uiSelection); }
	/// <summary>
	/// When the hook is set, base Update01s does not run at all, so a Lua update gets none of the
	/// base behaviour.
	/// </summary>
	public override void Update01s(int2 coords)															    { if(Update01s_lua						!=null) SSingleton<SLua>.Inst.Call(Update01s_lua, coords);									else base.Update01s(coords); }
	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)	{ if(Update_IfVisible_lua				!=null) SSingleton<SLua>.Inst.Call(Update_IfVisible_lua, coords, modelsTrs, updateAtBuild);	else base.Update_IfVisible(coords, modelsTrs, updateAtBuild); }
	/// <summary>
	/// The Lua result is read with DynValue.Boolean, so the Lua function must return a boolean,
	/// which becomes the build result.
	/// </summary>
	public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)				{ if(Update_TryToBuild_lua				!=null) return	 SSingleton<SLua>.Inst.Call(Update_TryToBuild_lua, coords, coordsLastFrame, indexInSelection).Boolean;	else return base.Update_TryToBuild(coords, coordsLastFrame, indexInSelection); }
	/// <summary>
	/// The boolean from Lua is returned to the caller in place of the base selection result.
	/// </summary>
	public override bool Update_IfSelected(int2 coords, int indexInSelection)																	{ if(Update_IfSelected_lua				!=null) return	 SSingleton<SLua>.Inst.Call(Update_IfSelected_lua, coords, indexInSelection).Boolean;		else return base.Update_IfSelected(coords, indexInSelection); }
	public override void Update_IfGlobal(int2 coords, GameObject model)																			{ if(Update_IfGlobal_lua				!=null) SSingleton<SLua>.Inst.Call(Update_IfGlobal_lua, coords, model);						else base.Update_IfGlobal(coords, model); }
	public override void Update10s_Planet(int2 coords, float period)																			{ if(Update10s_Planet_lua				!=null) SSingleton<SLua>.Inst.Call(Update10s_Planet_lua, coords, period);					else base.Update10s_Planet(coords, period); }
	public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)										{ if(SpawnContentModels_lua				!=null) SSingleton<SLua>.Inst.Call(SpawnContentModels_lua, parentTr, hexModelsTrs, coords);	else base.SpawnContentModels(parentTr, hexModelsTrs, coords); }
	/// <summary>
	/// RefreshTexts takes no coords, so the Lua function is called with no arguments.
	/// </summary>
	public override void RefreshTexts()																											{ if(RefreshTexts_lua					!=null) SSingleton<SLua>.Inst.Call(RefreshTexts_lua);										else base.RefreshTexts(); }
	public override void OnSelectItem(int2 coords)																								{ if(OnSelectItem_lua					!=null) SSingleton<SLua>.Inst.Call(OnSelectItem_lua, coords);								else base.OnSelectItem(coords); }
	public override void OnSelectItemInItemBar()																								{ if(OnSelectItemInItemBar_lua			!=null) SSingleton<SLua>.Inst.Call(OnSelectItemInItemBar_lua);								else base.OnSelectItemInItemBar(); }
	public override void OnUnselectItem(int2 coords)																							{ if(OnUnselectItem_lua					!=null) SSingleton<SLua>.Inst.Call(OnUnselectItem_lua, coords);								else base.OnUnselectItem(coords); }
	public override void OnUnselectItemInItemBar()																								{ if(OnUnselectItemInItemBar_lua		!=null) SSingleton<SLua>.Inst.Call(OnUnselectItemInItemBar_lua);							else base.OnUnselectItemInItemBar(); }
	/// <summary>
	/// Arguments keep the C# order here: the hex models come first, then coords.
	/// </summary>
	public override void OnNewlyVisible(List<Transform> hexModelsTrs, int2 coords)																{ if(OnNewlyVisible_lua					!=null) SSingleton<SLua>.Inst.Call(OnNewlyVisible_lua, hexModelsTrs, coords);				else base.OnNewlyVisible(hexModelsTrs, coords); }
	public override void OnDrag(int2 from, int2 to)																								{ if(OnDrag_lua							!=null) SSingleton<SLua>.Inst.Call(OnDrag_lua, from, to);									else base.OnDrag(from, to); }
	public override void OnLoadDynamic(int2 coords)																								{ if(OnLoadDynamic_lua					!=null) SSingleton<SLua>.Inst.Call(OnLoadDynamic_lua, coords);								else base.OnLoadDynamic(coords); }
	public override bool IsSelectable(int2 coords)																								{ if(IsSelectable_lua					!=null) return	 SSingleton<SLua>.Inst.Call(IsSelectable_lua, coords).Boolean;								else return base.IsSelectable(coords); }
	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)									{ if(IsBuildable_lua					!=null) return	 SSingleton<SLua>.Inst.Call(IsBuildable_lua, coords, simulateShift, isRecursiveCall).Boolean;else return base.IsBuildable(coords, simulateShift, isRecursiveCall); }
	/// <summary>
	/// Unlike every other hook, Init always runs base.Init as well, after the Lua function, so base
	/// initialisation happens even when the hook is set.
	/// </summary>
	public override void Init()																													{ if(Init_lua != null) SSingleton<SLua>.Inst.Call(Init_lua); base.Init(); }
	/// <summary>
	/// When the hook is set, base InitGlobal is skipped, so the Lua function has to do all of its
	/// work.
	/// </summary>
	public override void InitGlobal(int2 coords, GameObject model)																				{ if(InitGlobal_lua						!=null)	 SSingleton<SLua>.Inst.Call(InitGlobal_lua, coords, model);							else base.InitGlobal(coords, model); }
	public override void InitLate()																												{ if(InitLate_lua						!=null)	 SSingleton<SLua>.Inst.Call(InitLate_lua);											else base.InitLate(); }
	/// <summary>
	/// Lua must return at least three values, read as r, g and b. A value that can't be cast to a
	/// number becomes 0, and alpha takes the three-argument Color default of 1.
	/// </summary>
	public override UnityEngine.Color GetColorWorld(int2 coords)																				{ if(GetColorWorld_lua					!=null)	{var res = SSingleton<SLua>.Inst.Call(GetColorWorld_lua, coords);		return new Color((float)res.Tuple[0].CastToNumber().GetValueOrDefault(),(float)res.Tuple[1].CastToNumber().GetValueOrDefault(),(float)res.Tuple[2].CastToNumber().GetValueOrDefault());} else return base.GetColorWorld(coords);}
    /// <summary>
    /// Uses the same tuple handling as GetColorWorld for the ground mesh colour. For example,
    /// returning 1, 0.5, nil gives (1, 0.5, 0, 1).
    /// </summary>
    public override UnityEngine.Color GetColorGroundMesh(int2 coords)																			{ if(GetColorGroundMesh_lua				!=null)	{var res = SSingleton<SLua>.Inst.Call(GetColorGroundMesh_lua, coords);	return new Color((float)res.Tuple[0].CastToNumber().GetValueOrDefault(),(float)res.Tuple[1].CastToNumber().GetValueOrDefault(),(float)res.Tuple[2].CastToNumber().GetValueOrDefault());} else return base.GetColorGroundMesh(coords);}
    /// <summary>
    /// The item and flags are passed to Lua unchanged. When Lua handles this hook, base mesh
    /// generation does not run.
    /// </summary>
    public override void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0)				{ if(GenerateItemBuildingMesh_lua		!=null)	 SSingleton<SLua>.Inst.Call(GenerateItemBuildingMesh_lua, coords, isValid, item, validWithShift, index);else base.GenerateItemBuildingMesh(coords, isValid, item, validWithShift, index); }
}

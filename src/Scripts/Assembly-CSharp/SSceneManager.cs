/*
 * Collects every SScene component found on the root objects of loaded scenes and passes per-frame
 * updates, save/load, text refresh and UI scaling on to them. Loading runs in three stages:
 * LoadScenes_Scene3D may switch to the scene named "Scene3D" when the launch mode is above Menu,
 * LoadScenes_OtherScenes then adds every other build scene additively, and LoadScenes_Finalize
 * registers the SScene components in _scenes and activates either a fixed set of scene singletons
 * or the first SScene found. Each frame UpdateAllScenes raycasts the UI under the mouse into a
 * shared list, updates the active scenes and routes cancel and escape input. Save and load walk
 * _scenes in the same order, so the reader consumes the stream in the order the writer produced
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Object;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SScenesManager : SSingleton<SScenesManager>
{
	/// <summary>
	/// True only once LoadScenes_Finalize has registered at least two SScene components; a single
	/// registered scene gives false.
	/// </summary>
	public static bool AllScenesLoaded => SSingleton<SScenesManager>.Inst._scenes.Count > 1;

	/// <summary>
	/// Filled by build index, then by root-object order within each scene; updates, saves and loads
	/// go forward through it, while cancel goes backward.
	/// </summary>
	List<SScene> _scenes = new List<SScene>();
	/// <summary>
	/// Refilled by EventSystem.RaycastAll in every UpdateAllScenes, with index 0 as the topmost
	/// hit; callers get this same list by reference, so it is only as fresh as the last update.
	/// </summary>
	List<RaycastResult> _mouserRaycastResults = new List<RaycastResult>();
	/// <summary>
	/// Created on the first update against the EventSystem current at that moment, then reused with
	/// only its position changed.
	/// </summary>
	PointerEventData _pointerEventData;


	//========================================================================   
	
	public List<RaycastResult> GetMouseRaycastResults() => _mouserRaycastResults;

	/// <summary>
	/// Uses only the topmost hit; IsChildOf also returns true for the transform itself, so hovering
	/// go directly counts.
	/// </summary>
	public bool IsMouseOver( GameObject go)
	{
		if ( _mouserRaycastResults.Count == 0)
			return false;
		return _mouserRaycastResults[0].gameObject.transform.IsChildOf( go.transform);
	}
	
	/// <summary>
	/// Any null link in the chain (no event system, nothing selected) makes the result false, as
	/// does a selected object without an InputField.
	/// </summary>
	public bool IsFocusOnInputField()
	{
		return EventSystem.current?.currentSelectedGameObject?.GetComponent<InputField>() != null;
	}

	
	//========================================================================   
	
	public void LoadScenes_Scene3D()
	{
		var sceneInitial = FindObjectOfType<SScene>();
		if ( sceneInitial == null)
			Debug.LogError("Every scene must have 1 SScene script");
		
		LaunchMode.InitValueAtPlay();

		Debug.Log( SDebug.Tabs + $"<color=lightblue>\t- sceneInitial={sceneInitial.name} _launchMode={LaunchMode.GetMode()} </color>");
		// The comparison depends on enum order: any mode declared after Menu counts as gameplay,
		// and a non-additive LoadScene replaces the current scene.
		if ( LaunchMode.GetMode() > LaunchMode.Mode.Menu && sceneInitial.name != "Scene3D")
		{
			SceneManager.LoadScene("Scene3D");
		}
	}

	public void LoadScenes_OtherScenes()
	{
		if ( LaunchMode.GetMode() > LaunchMode.Mode.Menu)
		{
			var sceneCurrent = SceneManager.GetActiveScene();
			// The scenes loaded here are added on a later frame, so LoadScenes_Finalize only sees
			// them once Unity has finished loading them.
			for ( int j = 0; j < SceneManager.sceneCountInBuildSettings; j++)
			{
				if ( j != sceneCurrent.buildIndex)
					SceneManager.LoadScene( j, LoadSceneMode.Additive);
			}
		}
	}
	
	public void LoadScenes_Finalize()
	{
		for ( int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
		{
			var scene = SceneManager.GetSceneByBuildIndex(i);
			if (scene.isLoaded)
			{
				// Only root objects are checked, so an SScene placed under a parent object is not
				// registered; each scene found is told whether the mode is above Menu.
				var gameObjects = scene.GetRootGameObjects();
				for ( int j = 0; j < gameObjects.Length; j++)
				{
					var s = gameObjects[j].GetComponent<SScene>();
					if ( s != null)
					{
						_scenes.Add( s);
						s.FinalizeLoading	( scene, gameObjects, LaunchMode.GetMode() > LaunchMode.Mode.Menu);
					}
				}
			}
		}
		if ( LaunchMode.GetMode() > LaunchMode.Mode.Menu)
		{
			SSceneSingleton< SSceneDebug		>.Inst.Activate();
			SSceneSingleton< SSceneConsole	>.Inst.Activate();
			SSceneSingleton< SSceneLauncher	>.Inst.Activate();
			SSceneSingleton< SSceneUIOverlay	>.Inst.Activate();
			SSceneSingleton< SSceneTooltip	>.Inst.Activate();
			if ( GGame.isPGW)
				SSceneSingleton< SSceneTrailer>.Inst.Activate();
		}
		else
		{
			// In Menu mode only the first SScene found is activated, and the registered scenes
			// stay inactive unless something else activates them.
			FindObjectOfType<SScene>().Activate();
		}
	}
	
	public void RefreshTexts()
	{
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].RefreshTexts();
	}
	
	public void SetUiScaling( float scale)
	{
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].SetUiScaling(scale);
	}

	public void InitAllScenes()
	{
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].Init();
	}
	
	public void ResetAllScenes()
	{
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].Reset();
	}
	
	public void UpdateAllScenes()
	{
		SDebug.FPS_Start("- SScenesManager.UpdateAllScenes()");
		if ( _pointerEventData == null)
			_pointerEventData = new PointerEventData(EventSystem.current);
		_pointerEventData.position = Input.mousePosition;
		EventSystem.current.RaycastAll( _pointerEventData, _mouserRaycastResults);

		for ( int i = 0; i < _scenes.Count; i++)
		{
			if ( _scenes[i].Active)
				_scenes[i].UpdateScene();
		}
		
		// Toggles fullscreen relative to its current state, so each key press flips it once.
		if ( GInputs.fullscreen.IsKeyDown())
		{
			Debug.Log( "- Set fullscreen=" + !Screen.fullScreen);
			Screen.fullScreen = !Screen.fullScreen;
		}
		// Cancel passes false and escape passes true; both checks run, so both can fire in the
		// same frame.
		if ( GInputs.cancel.IsKeyDown_OrMouseShortPressed())
		{
			TryCancelCurrentFocus(false);
		}
		if ( GInputs.escape.IsKeyDown())
		{
			TryCancelCurrentFocus(true);
		}
		SDebug.FPS_End();
	}
	
	public void LateUpdateAllScenes()
	{
		SDebug.FPS_Start("- SScenesManager.LateUpdateAllScenes()");
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].LateUpdateScene();
		SDebug.FPS_End();
	}
	
	public void SaveAllScenes(CBinaryWriter w)
	{
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].Save(w);
	}
	
	public void LoadAllScenes(CBinaryReader r)
	{
		for ( int i = 0; i < _scenes.Count; i++)
			_scenes[i].Load(r);
	}


	//========================================================================   
	
	bool TryCancelCurrentFocus(bool isEscape)
	{
		// Goes from the last registered scene back to the first; the first active scene whose
		// TryCancel returns true consumes the input, so later scenes take precedence.
		for ( int i = _scenes.Count - 1; i >= 0; i--)
		{
			if ( _scenes[i].Active && _scenes[i].TryCancel(isEscape))
				return(true);
		}
		return(false);
	}
}

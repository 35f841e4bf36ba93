/*
 * Base for a UI scene that the engine drives through explicit calls, besides Unity's Awake.
 * FinalizeLoading runs first: it records the scene, may strip lights and cameras, collects and
 * hides the root canvases, then localizes texts. Activate and Deactivate show or hide those
 * canvases around the virtual hooks. UpdateScene advances one shared slide value in 0..1, and the
 * sliding helpers turn it into pivots of each canvas's direct children so that edge-anchored
 * panels move in or out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CAudio))]
public class SScene : MonoBehaviour
{
    public bool fpsInfos = true;
    protected Scene _scene;
    protected List<Canvas> _canvas = new List<Canvas>();
    bool _isActive = false;
    string _nameProfiler = null;

    public bool Active { get { return _isActive; } }
    public string NameProfier { get { return _nameProfiler; } }
    bool _isSliding = false;
    float _slideSpeed = 1.0f;
    /// <summary>
    /// Slide progress, 0 fully out and 1 fully in, changed by _slideSpeed per unscaled second.
    /// </summary>
    protected float _slideInT = 0.0f;

    protected virtual void Awake() {
        // Turns off navigation events and any first selection on the current EventSystem, if one
        // exists yet.
        if(EventSystem.current != null) {
            EventSystem.current.firstSelectedGameObject = null;
            EventSystem.current.sendNavigationEvents = false;
        }
    }

    // Called by engine once the scene has been loaded, before anything else has been done
    public void FinalizeLoading(Scene scene, GameObject[] rootObjs, bool removeLightAndCamera) {
        _scene = scene;
        for (int j = 0; j < rootObjs.Length; j++) {
            GameObject rootObj = rootObjs[j];
            // remove lights and camera in every scene except the 3D scene
            if (removeLightAndCamera == true && scene.name != "Scene3D") {
                if (rootObj.GetComponent<Light>() != null || rootObj.GetComponent<Camera>() != null) {
                    Destroy(rootObj);
                }
            }

            Canvas c = rootObj.GetComponent<Canvas>();
            if (c != null) {
                // Offsets sorting by build index so later scenes draw above earlier ones: build
                // index 3 and sortingOrder 2 give 32. Scenes stay apart only while orders are
                // below 10.
                c.sortingOrder += scene.buildIndex * 10;
                _canvas.Add(c);
                // Canvases start hidden; Activate shows them.
                rootObj.SetActive(false);    // deactivate the canvas
            }

			CanvasScaler cs = rootObj.GetComponent<CanvasScaler>();
			if (cs != null) {
				// SSceneTrailer is exempt from the constant-pixel-size check.
				if (cs.uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize && !((object)this is SSceneTrailer)) {
					Debug.LogWarning("CanvasScaler not in constant pixel mode in scene " + scene.name);
				}
			}
		}
        RefreshTexts(true);
    }

    public virtual void RefreshTexts(bool firstTime = false) {
        // Needs _scene, so FinalizeLoading must have run first.
        foreach (GameObject rootObj in _scene.GetRootGameObjects()) {
            Text[] texts = rootObj.GetComponentsInChildren<Text>();
            for (int i = 0; i < texts.Length; i++) {
                texts[i].text = SLoc.Inst.ReplaceAutoTexts(texts[i], texts[i].text, firstTime);
            }
            CTooltipTarget[] tooltips = rootObj.GetComponentsInChildren<CTooltipTarget>();
            for (int i = 0; i < tooltips.Length; i++) {
                tooltips[i].text = SLoc.Inst.ReplaceAutoTexts(tooltips[i], tooltips[i].text, firstTime);
                tooltips[i].textDesc = SLoc.Inst.ReplaceAutoTexts(tooltips[i].gameObject.transform, tooltips[i].textDesc, firstTime);
			}
        }
    }

    public void SetUiScaling(float scale) {
        for (int i = 0; i < _canvas.Count; i++) {
            // Affects only the canvases collected in FinalizeLoading.
            _canvas[i].scaleFactor = scale;
        }
    }

    public void Init() {
        _nameProfiler = "- " + this.name;
        Debug.Log(SDebug.Tabs + "\t- Init scene " + this.name);
        OnInit();
    }

    public virtual void Reset() { }

    public virtual void Save(CBinaryWriter w) { }

    public virtual void Load(CBinaryReader r) { }

    // main function called by the engine to activate this scene
    public void Activate() {
        for (int i = 0; i < _canvas.Count; i++) {
            _canvas[i].gameObject.SetActive(true);
            if(_canvas[i].pixelPerfect == false) {
                Debug.LogWarning("- Canvas in scene " + this.name + " is not set to pixelperfect (check result before activating it)");
            }
            foreach (Text t in _canvas[i].GetComponentsInChildren<Text>()) {
                // Marks each text dirty so it rebuilds now that its canvas is active again.
                t.SetAllDirty();
            }
        }
        // OnActivate runs before _isActive is set, so the hook still sees Active as false;
        // OnDeactivate likewise still sees true.
        OnActivate();
        _isActive = true;
    }

    public void ActivateWithSlideIn(bool forceResetSlidePosition = false) {
        // With the flag, the slide restarts from fully out and panels jump there at once;
        // otherwise it continues from the current value.
        if(forceResetSlidePosition) SlideReset(false);
        Slide(true);
        Activate();
    }

    // Slides in or out the panels depending on their anchors
    public void Slide(bool slideIn = true, float slideDuration = 0.5f) {
        // Speed is change in t per second: duration 0.5 gives 2 in and -2 out. The 0.0001 floor
        // avoids dividing by zero, so a zero duration finishes within one frame.
        _slideSpeed = (slideIn ? 1 : -1) / Mathf.Max(0.0001f, slideDuration);
        _isSliding = true;
    }

    public void SlideReset(bool isIn = true) {
        _slideInT = isIn ? 1 : 0;
        // Zero speed holds t at the chosen end, and panels are placed there immediately.
        _slideSpeed = 0;
        OnUpdateCanvasSliding();
    }

    public float GetSlideInT() {
        return _slideInT;
    }

    public void ActivateToggle() {
        if (_isActive == true) {
            Deactivate();
            return;
        }
        Activate();
    }

    public void SetActive(bool active) {
        if(active == true) { Activate(); return; }
        Deactivate();
    }

    // main function called by the engine to deactivate this scene
    public void Deactivate() {
        // Hides the game objects, unlike ShowCanvas, which only toggles the Canvas components and
        // leaves Active unchanged.
        _canvas.ForEach(delegate (Canvas x) { x.gameObject.SetActive(false); });
        OnDeactivate();
        _isActive = false;
    }

    // main function called by the engine to update this scene
    public void UpdateScene() {
        // t moves every frame, sliding or not, and is clamped: at speed 2, t = 0.9 and a 0.1 s
        // frame give 1.1, clamped to 1, which ends the slide.
        _slideInT = Mathf.Clamp01(_slideInT + Time.unscaledDeltaTime * _slideSpeed);
        if (_isSliding == true) {
            OnUpdateCanvasSliding(); 
        }
        OnUpdate();
    }

    public void ShowCanvas(bool show) {
        _canvas.ForEach(delegate (Canvas x) { x.enabled = show; });
    }

    public virtual bool TryCancel(bool isEscape = false) {
        return false;
    }

    public virtual void LateUpdateScene() { }

    protected virtual void OnInit() { }

    protected virtual void OnActivate() { }

    protected virtual void OnDeactivate() { }

    protected virtual void OnUpdate() { }



    // Helping functions --------------------------------
    public void UpdateOneCanvasSliding(RectTransform rt, float t) {
        // Children without a RectTransform arrive as null from the cast and are skipped.
        if (rt == null) return;

        // A panel anchored at the top-right corner slides sideways when anchoredPosition.x is
        // zero, otherwise vertically; anchors matching no case are left untouched.
        if (rt.anchorMin.x == 1.0f && rt.anchorMin.y == 1.0f && rt.anchorMax.x == 1.0f && rt.anchorMax.y == 1.0f) {
            // top right panel
            if (rt.anchoredPosition.x == 0.0f) {
                rt.pivot = new Vector2(t, rt.pivot.y);
            }
            else {
                // On the top edge, pivot y = t moves the panel from resting above the anchor (t =
                // 0) to hanging below it (t = 1); the bottom and left cases use 1 - t for the
                // mirrored direction.
                rt.pivot = new Vector2(rt.pivot.x, t);
            }
        }
        else if (rt.anchorMin.y == 1.0f && rt.anchorMax.y == 1.0f) {
            // top panel
            rt.pivot = new Vector2(rt.pivot.x, t);
        }
        else if (rt.anchorMin.y == 0.0f && rt.anchorMax.y == 0.0f) {
            // bottom panel
            rt.pivot = new Vector2(rt.pivot.x, 1.0f - t);
        }
        else if (rt.anchorMin.x == 1.0f && rt.anchorMax.x == 1.0f) {
            // right panel
            rt.pivot = new Vector2(t, rt.pivot.y);
        }
        else if (rt.anchorMin.x == 0.0f && rt.anchorMax.x == 0.0f) {
            // left panel
            rt.pivot = new Vector2(1.0f - t, rt.pivot.y);
        }
    }

    /// <summary>
    /// Every direct child of every canvas gets the same t.
    /// </summary>
    void OnUpdateCanvasSliding() {
        for (int i = 0; i < _canvas.Count; i++) {
            for (int j = 0; j < _canvas[i].transform.childCount; j++) {
                UpdateOneCanvasSliding(_canvas[i].transform.GetChild(j) as RectTransform, _slideInT);
            }
        }

        // stop sliding once a limit is reached
        if (_slideInT >= 1.0f || _slideInT <= 0.0f) {
            // _slideSpeed is left as is, so UpdateScene keeps clamping t at that end.
            _isSliding = false;
        }
    }
}

/*
 * Holds the one running cinematic and passes camera, sun and cancel queries to it, answering false
 * when none runs. ChangeCurrentCinematic is the single switch: a non-null cinematic activates the
 * scene and shows the canvas, and null deactivates and hides it. Its Update must be driven from
 * outside through UpdateJustBeforeCamera so cinematic moves land before the camera reads them.
 */
using UnityEngine;
using UnityEngine.UI;

public class SSceneCinematic : SSceneSingleton<SSceneCinematic>
{
    [System.Serializable]
    public struct CinematicBlackBar
    {
        public GameObject  barsParent;
        public RectTransform upperBar;
        public RectTransform lowerBar;
    }

    //attributes
    public Canvas       canvas;

    public GameObject   fadeImage_Parent;
    public CanvasGroup  fadeImage_CanvaGroup;

    public GameObject   textsParent;

    public CinematicBlackBar cinematicBlackBar;

    public IntroCinematicCamera     introCamera;
    public IntroCinematicText       introText;
    public CinematicCameraMovement  cameraMovement;
    public CinematicCameraFollow    cameraFollow;
    public CinematicCityBombing     cityBombing;
    public CinematicAnimalControl   animalControl;
    public CinematicCameraTraveling cameraTraveling;

    Cinematic _current;

    public Cinematic Current => _current;

    //cinematic overrides
    public bool CameraFullControlTaken()
    {
        // With no cinematic running, nothing overrides the camera.
        if (_current == null) return false;
        return _current.CameraFullControlTaken();
    }

    public bool IsCameraOverrided()
    {
        if (_current == null) return false;
        return _current.IsCameraOverrided();
    }

    public bool IsCameraAngleOverrided()
    {
        if (_current == null) return false;
        return _current.IsCameraAngleOverrided();
    }

    public bool IsSunOverrided()
    {
        if (_current == null) return false;
        return _current.IsSunOverrided();
    }

    //input system
    public override bool TryCancel(bool isEscape = false)
    {
        // Cancel stops the running cinematic and counts as handled; with none running it falls
        // through to other handlers.
        if (_current != null)
        {
            _current.Stop();
            return true;
        }
        return false;
    }

    //general function
    public void ChangeCurrentCinematic(Cinematic c)
    {
        // Activation happens only on a change from inactive, so switching straight from one
        // cinematic to another leaves the scene active.
        if (c != null && !Active) SSceneCinematic.Inst.Activate();
        else if(c == null)        SSceneCinematic.Inst.Deactivate();

        _current       = c;
        canvas.enabled = c != null;
    }

    public void UpdateJustBeforeCamera()
    {
        _current?.Update();
    }
}

/*
 * Plays a named cinematic after a dialog. OnDialogNext resolves the name and clears the flags,
 * OnUpdate starts playback once the HUD slide-in value is zero, and IsFinished reports the end.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CDialogAnimation
{
    public string cinematic;

    Cinematic _cinematic;
    bool _started;
    bool _finished;

    public void OnDialogNext()
    {
        _started = false;
        _finished = false;
        _cinematic = null;
        // Picks the public SSceneCinematic field whose type name equals cinematic and derives from
        // Cinematic, then reads it from the scene instance.
        foreach (var field in typeof(SSceneCinematic).GetFields())
            if (field.FieldType.Name == cinematic && typeof(Cinematic).IsAssignableFrom(field.FieldType))
                _cinematic = (Cinematic)field.GetValue(SSceneSingleton<SSceneCinematic>.Inst);
        if (_cinematic == null)
        {
            UnityEngine.Debug.LogError("- Dialogs: unknown cinematic '" + cinematic + "'");
            // Counts as finished at once, so OnUpdate never plays the null cinematic.
            _finished = true;
        }
    }

    public void OnUpdate()
    {
        if (_started || _finished || SSceneSingleton<SSceneHud>.Inst.GetSlideInT() != 0f)
            return;
        _started = true;
        _cinematic.Play();
    }

    public bool IsFinished()
    {
        return _finished || (_started && !_cinematic.IsPlaying());
    }

    public void ForceFinish()
    {
        if (_started && _cinematic.IsPlaying())
            _cinematic.Stop();
        _finished = true;
    }

    public void OnFinishAnimation()
    {
        if (_started && _cinematic.IsPlaying())
            _cinematic.Stop();
        _started = false;
        _finished = false;
    }
}

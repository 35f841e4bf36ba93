/*
 * Plays one-shot and looped sounds through AudioSources parented under one root GameObject.
 * One-shots use a pool of up to 32 sources, and each source has an end time kept in the parallel
 * _poolEndTime list. A source whose end time has passed is reused. Looped sounds get their own
 * source at registration, and _looped and _loopedLevel stay index-aligned. Each Update fades every
 * loop in or out depending on whether callers requested it this frame. It also plays a deferred
 * unselect sound when nothing else was played.
 */
using System.Collections.Generic;
using UnityEngine;

public class SSounds : SSingleton<SSounds>
{
    const int poolSize = 32;
    const float loopFadeSpeed = 2f;     // PlayingFade per second

    GameObject _root;
    readonly List<AudioSource> _pool = new List<AudioSource>();
    readonly List<float> _poolEndTime = new List<float>();
    readonly List<CAssetSoundLooped> _looped = new List<CAssetSoundLooped>();
    readonly List<float> _loopedLevel = new List<float>();
    /// <summary>
    /// Frame of the last PlayInstant, used to cancel a pending unselect sound.
    /// </summary>
    int _lastPlayFrame = -1;
    int _unselectRequestFrame = -1;

    // ==================================================================================================================

    public void Reset()
    {
        // Destroying the root also destroys every pooled and looped source, so the lists are
        // cleared to match.
        if (_root != null)
            Object.Destroy(_root);
        _root = null;
        _pool.Clear();
        _poolEndTime.Clear();
        _looped.Clear();
        _loopedLevel.Clear();
        _unselectRequestFrame = -1;
    }

    public void RegisterSoundLooped(CAssetSoundLooped sound)
    {
        sound.audioSource = NewSource("SoundLooped");
        sound.audioSource.loop = true;
        _looped.Add(sound);
        _loopedLevel.Add(0f);
    }

    public void PlayInstant(CAssetSound sound, Vector3 pos, AudioRolloffMode rolloffMode)
    {
        if (sound.clips == null || sound.clips.Count == 0)
            return;
        if (!sound.playableInIntro && IsIntroPlaying())
            return;
        AudioClip clip = sound.clips[Random.Range(0, sound.clips.Count)]?.Asset;
        if (clip == null)
            return;

        // The first slot whose sound has finished, judged by unscaled time so pauses and time
        // scale do not matter.
        int i = _poolEndTime.FindIndex(t => t <= Time.unscaledTime);
        if (i < 0)
        {
            if (_pool.Count >= poolSize)
                return;         // too many sounds at once
            _pool.Add(NewSource("Sound"));
            _poolEndTime.Add(0f);
            i = _pool.Count - 1;
        }

        AudioSource source = _pool[i];
        source.transform.position = pos;
        source.spatialBlend = pos == Vector3.zero ? 0f : 1f;     // no position = UI sound, heard the same everywhere
        source.rolloffMode = rolloffMode;
        source.clip = clip;
        source.volume = sound.volume * GOptions.soundVolume.value;
        source.pitch = 1f + Random.Range(-sound.pitchVariation, sound.pitchVariation);
        source.Play();
        // Playback length depends on pitch; for example, a 2 s clip at pitch 0.8 ends 2.5 s later.
        // The 0.01 floor avoids dividing by zero or a negative pitch.
        _poolEndTime[i] = Time.unscaledTime + clip.length / Mathf.Max(source.pitch, 0.01f);
        _lastPlayFrame = Time.frameCount;
    }

    // Unselect sound, unless another sound (e.g. selecting something else) is played meanwhile.
    public void PlayUnselectNextFrame()
    {
        _unselectRequestFrame = Time.frameCount;
    }

    public void Update()
    {
        // Waits at least one frame after the request. Any sound played from the request frame on
        // cancels the unselect sound.
        if (_unselectRequestFrame >= 0 && Time.frameCount > _unselectRequestFrame)
        {
            if (_lastPlayFrame < _unselectRequestFrame)
                GAudio.uiUnselect?.Play();
            _unselectRequestFrame = -1;
        }

        for (int i = 0; i < _looped.Count; i++)
            UpdateLooped(i);
    }

    // ==================================================================================================================

    void UpdateLooped(int index)
    {
        CAssetSoundLooped sound = _looped[index];

        float level = 0f;
        Vector3 pos = Vector3.zero;
        // Callers add sources every frame; they are cleared below, so a loop is heard only while
        // it keeps being requested. Position is weighted by volume times count; for example, two
        // sources each weighing 1 put the sound at their midpoint with level 2.
        foreach (var s in sound.sources)
        {
            level += s.volume * s.nb;
            pos += s.pos * (s.volume * s.nb);
        }
        bool requested = level > 0f;
        sound.sources.Clear();

        // With a speed of 2 per second, a full fade in or out takes half a second.
        sound.PlayingFade = Mathf.MoveTowards(sound.PlayingFade, requested ? 1f : 0f, loopFadeSpeed * Time.unscaledDeltaTime);
        // The level is kept while not requested so the fade-out uses the last heard level.
        if (requested)
            _loopedLevel[index] = Mathf.Clamp01(level);

        AudioSource source = sound.audioSource;
        if (source == null)
            return;

        // Position is only updated while requested, because level is 0 otherwise and pos / level
        // would be undefined.
        if (requested)
        {
            source.transform.position = pos / level;
            source.spatialBlend = sound.playFromSpace ? 0f : 1f;
            source.rolloffMode = sound.rolloffMode;
            source.minDistance = sound.minDistance;
            source.maxDistance = sound.maxDistance;
            source.spread = sound.spread;
        }
        // Clamps the camera's zoom level into the array's range.
        float zoomVolume = sound.zoomLevelVolume[Mathf.Clamp(GCamera.zoomLevelTarget, 0, sound.zoomLevelVolume.Length - 1)];
        source.volume = sound.volume * _loopedLevel[index] * zoomVolume * sound.PlayingFade * GOptions.soundVolume.value;

        // Starts playback as soon as the fade rises above 0 and stops it only once the fade
        // reaches 0.
        if (sound.PlayingFade > 0f && !source.isPlaying)
        {
            source.clip = sound.Asset;
            if (source.clip != null)
                source.Play();
        }
        else if (sound.PlayingFade <= 0f && source.isPlaying)
            source.Stop();
    }

    AudioSource NewSource(string name)
    {
        if (_root == null)
            _root = new GameObject("SSounds");
        var go = new GameObject(name);
        go.transform.SetParent(_root.transform, false);
        return go.AddComponent<AudioSource>();
    }

    bool IsIntroPlaying()
    {
        return GGame.isPlaying && SSceneSingleton<SSceneCinematic>.Inst.Current is IntroCinematicText or IntroCinematicCamera;
    }
}

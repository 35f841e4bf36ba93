/*
 * Picks and fades music tracks on the music AudioSource for the menu or game ambiance. Each frame
 * Update does one of three things: fade the current track in, fade it out and stop it after an
 * ambiance change, or count down the silence after a track ends. When no track is current and the
 * silence has run out, PlayNext plays the highest-scoring track. The silence is the music delay
 * option in game and none in the menu. Nothing happens until SetAmbiance has been called once.
 */
using System.Collections.Generic;
using UnityEngine;

public class SMusics : SSingleton<SMusics>
{
    public enum Ambiance
    {
        Menu,
        Game,
    }

    const float fadeDuration = 2f;

    /// <summary>
    /// This is null until the first SetAmbiance. _currentAmbiance is the ambiance the playing track
    /// was chosen for.
    /// </summary>
    Ambiance? _ambiance;
    Ambiance _currentAmbiance;
    CAssetMusic _current;
    CAssetMusic _last;
    float _fade;
    float _silenceTimer;
    int _playedSinceChange;
    bool _levelUpPending;
    CLevel _levelLast;
    readonly Dictionary<CAssetMusic, int> _playCount = new Dictionary<CAssetMusic, int>();

    // ==================================================================================================================

    public void SetAmbiance(Ambiance ambiance)
    {
        if (_ambiance == ambiance)
            return;
        _ambiance = ambiance;
        _playedSinceChange = 0;
        _silenceTimer = 0;
        _levelLast = GGame.level;
    }

    public void Update()
    {
        AudioSource source = GAudio.audioSourceMusic;
        if (source == null || _ambiance == null)
            return;

        // level up: next music is a level-up one, no silence before it
        if (_ambiance == Ambiance.Game && GGame.level != _levelLast)
        {
            // Only a rise in level number counts as a level up. The first level seen, or a lower
            // one, just updates _levelLast.
            if (_levelLast != null && GGame.level != null && GGame.level.levelNumber > _levelLast.levelNumber)
            {
                _levelUpPending = true;
                _playedSinceChange = 0;
                _silenceTimer = 0;
            }
            _levelLast = GGame.level;
        }

        float dt = Time.unscaledDeltaTime;
        if (_current != null && _currentAmbiance != _ambiance)
        {
            // The fade moves by dt/2 per frame, so a full fade takes 2 s of unscaled time,
            // whatever the time scale.
            _fade = Mathf.MoveTowards(_fade, 0f, dt / fadeDuration);
            if (_fade <= 0f)
            {
                source.Stop();
                _current = null;
            }
        }
        else if (_current != null)
        {
            _fade = Mathf.MoveTowards(_fade, 1f, dt / fadeDuration);
            if (!source.isPlaying)
            {
                _current = null;
                _silenceTimer = _ambiance == Ambiance.Game ? GOptions.musicDelay.GetValueInSeconds() : 0f;
            }
        }
        else
        {
            _silenceTimer -= dt;
            if (_silenceTimer <= 0f)
                PlayNext(source);
        }

        source.volume = GOptions.musicVolume.value * _fade;
    }

    // ==================================================================================================================

    void PlayNext(AudioSource source)
    {
        // k picks the bonus for the first track after an ambiance change or level up (0) or for
        // later tracks (1).
        int k = _playedSinceChange > 0 ? 1 : 0;
        CAssetMusic best = null;
        float bestScore = float.MinValue;
        foreach (CAssetMusic music in GAudio.musics)
        {
            // The last track is skipped while the list has more than one entry, so it does not
            // play twice in a row.
            if (music == null || (music.only_v10 && !GGame.isV1_0) || (music == _last && GAudio.musics.Count > 1))
                continue;
            float score = music.bonus + music.bonusRandom;
            if (_ambiance == Ambiance.Menu)
                score += music.bonusMenu[k];
            if (_levelUpPending)
                score += music.bonusLevelUp[k];
            _playCount.TryGetValue(music, out int played);
            // Each earlier play costs one point, so a track with bonus 3 already played twice
            // scores 1.
            score -= played;
            if (score > bestScore)
            {
                bestScore = score;
                best = music;
            }
        }
        // If nothing qualifies, no state changes, and with _current null and the timer at or below
        // zero PlayNext is tried again next frame.
        if (best == null || best.Asset == null)
            return;

        _current = _last = best;
        _currentAmbiance = _ambiance.Value;
        _playCount[best] = _playCount.GetValueOrDefault(best) + 1;
        _playedSinceChange++;
        _levelUpPending = false;
        _fade = 0f;
        source.clip = best.Asset;
        source.loop = false;
        source.Play();
        Debug.Log("- Music: " + best.fileName + " (" + _currentAmbiance + ")");
    }
}

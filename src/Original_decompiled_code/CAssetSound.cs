/*
 * Sound effect asset with a clip list and playback settings; Play passes it to SSounds with a
 * world position, rate-limited by minDelay.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Networking;

	[MoonSharpUserData]
	public class CAssetSound : CAssetBase
	{
		public List<CAssetAudio> clips;
		public float volume;
		public float pitchVariation; // .3f = 1 +- .3f by default
		public float minDelay = .05f;
		public bool playableInIntro;
		private float m_timeLastPlay;
		
		public CAssetSound() : base( true) {}
		
		public void Play( int2 coords = default(int2))
		{
			Vector3 pos;
			// Negative or default coordinates play at Vector3.zero instead of a hex position.
			if( coords.Negative == false && coords != default(int2))
			     pos = GHexes.Pos( coords);
			else pos = Vector3.zero;
			
			Play( pos);
		}
		
		public void Play( Vector3 pos, AudioRolloffMode rolloffMode = AudioRolloffMode.Linear)
		{
			// Unscaled time keeps the limit working while paused; with minDelay 0.05, a play at
			// 1.00 s blocks another at 1.03 s.
			if( Time.unscaledTime - m_timeLastPlay > minDelay)
			{
				SSingleton<SSounds>.Inst.PlayInstant( this, pos, rolloffMode);
				m_timeLastPlay = Time.unscaledTime;
			}
		}
	}

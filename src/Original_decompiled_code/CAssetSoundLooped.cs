/*
 * Looped audio asset that registers itself with SSounds on construction and appends, on each Play
 * call, a source holding position, volume and count to sources. Sources from playFromSpace sit at
 * the origin with count 1, while others are faded by their distance from the camera focus and
 * dropped when out of range.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Networking;

	[MoonSharpUserData]
	public class CAssetSoundLooped : CAssetAudio
	{
		public AudioSource audioSource;
		public float minDistance = 5f;
		public float maxDistance = 100f;
		public float volume;
		public float spread;
		public float PlayingFade { get; set; }
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;
		public List<Source> sources = new List<Source>();
		public float[] zoomLevelVolume = new float[8] {1,1,1,1,1,1,1,1};
		public bool playFromSpace;
		
		public CAssetSoundLooped() : base()
		{
			SSingleton<SSounds>.Inst.RegisterSoundLooped( this);
		}
		
		public void PlayLooped( int2 coords, float volume = 1f, int nbSounds = 1)
		{
			Play( GHexes.Pos( coords), volume, nbSounds);
		}
		
		public void Play( Vector3 pos, float volume = 1f, int nbSounds = 1)
		{
			if( playFromSpace)
			{
				sources.Add( new Source( Vector3.zero, volume, 1));
			}
			else
			{
				// Volume stays full up to half of maxDist, then falls linearly to zero: with
				// camDistance 120, maxDist is 20, and dist 15 gives a factor of 2 - 1.5 = 0.5.
				float maxDist = 8f + GCamera.camDistance / 10f;
				float dist = (pos - GCamera.focusPositionVector3).magnitude;
				if( GGame.isAnimalMode)
				{
					// In animal mode the range follows the drone distance, and distance is
					// measured from the camera itself.
					maxDist = SSceneSingleton<SSceneCinematic>.Inst.animalControl.distanceFromDrone.z * 2;
					dist = (pos - GCamera.camTransform.position).magnitude;
				}
				if( dist < maxDist) // then volume == 0
					sources.Add( new Source( pos, volume * Mathf.Clamp01( 2f - 2f * dist / maxDist), nbSounds));
			}
		}
		
		public struct Source
		{
			public Vector3 pos;
			public float nb;
			public float volume;
			public Source( Vector3 pos_, float volume_, int nb_)
			{
				this.pos = pos_;
				this.volume = volume_;
				this.nb = nb_;
			}
		}
	}

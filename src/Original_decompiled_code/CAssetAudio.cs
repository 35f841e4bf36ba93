/*
 * Loads an AudioClip asynchronously, first from the mod folder captured at construction through a
 * Unity web request, then from Resources under the same fileName. _Load sets the loading flag,
 * polls the request every 5 ms, and calls OnFinishedAsyncLoading at the end, so IsLoaded stays
 * false until the clip is found or given up on. CAssetMusic is an audio asset built with
 * waitForLoad false plus music weighting fields.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Networking;

	[MoonSharpUserData]
	public class CAssetAudio : CAssetFile<AudioClip>
	{
		public CAssetAudio() : base( true) {}
		public CAssetAudio( bool waitForLoad_) : base( waitForLoad_) {}
		
		protected override async void _Load()
		{
			_isLoadingAsync = true;
			
			if( _modPath != null)
			{
				string url = Path.Join( _modPath, fileName);
				// When the file is absent from the mod folder, fileName itself is used as the
				// request path.
				if( File.Exists( url) == false)
					url = fileName;
				
				AudioType type = 0;
				switch( Path.GetExtension( url))
				{
					case ".mp3":
					case ".mp2":
					case ".mp4":
						type = AudioType.MPEG; break;
					case ".ogg":
						type = AudioType.OGGVORBIS; break;
					case ".wav":
						type = AudioType.WAV; break;
					// An unrecognised extension is logged, type stays 0 and the request is still
					// sent.
					default:
						Debug.LogError( url + ": File format not supported"); break;
				}
				
				using( var uwr = UnityWebRequestMultimedia.GetAudioClip( url, type))
				{
					uwr.SendWebRequest();
					try
					{ while( uwr.isDone == false) await Task.Delay(5);
						
						if( uwr.result != UnityWebRequest.Result.Success)
						{	Debug.Log( uwr.error ?? "");
						}
						else
						{	_asset = DownloadHandlerAudioClip.GetContent( uwr);
						}
					}
					catch( Exception e)
					{	Debug.Log( e.Message + ", " + e.StackTrace);
					}
				}
			}
			
			// The Resources fallback runs after a failed request and whenever no mod path was
			// captured.
			if( _asset == null)
			{
				_asset = Resources.Load< AudioClip>( fileName);
			}
			
			if( _modPath != null)
				Debug.Log( SDebug.Tabs + "\t- Load resources audio '" + fileName + "'");
			
			if( _asset == null)
				Debug.LogError( "Audio clip not found");
			OnFinishedAsyncLoading();
		}
	}
	
	[MoonSharpUserData]
	public class CAssetMusic : CAssetAudio
	{
		public float bonus;
		public float[] bonusMenu = new float[2];
		public float[] bonusLevelUp = new float[2];
		/// <summary>
		/// Each instance draws its own small random value once, at construction.
		/// </summary>
		public float bonusRandom = UnityEngine.Random.Range( 0.001f, 0.009f);
		public bool only_v10;
		
		public CAssetMusic() : base( false) {}
	}

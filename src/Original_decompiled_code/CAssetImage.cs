/*
 * Wraps game assets and loads each one from a mod folder on disk when `_modPath` is set and the
 * file exists there, otherwise from Unity `Resources`, logging when neither source yields it.
 * Images are decoded from raw file bytes into textures, and sprites are built from them. Models
 * load through TriLib in an async method that polls until a callback fires, then apply `scale` and
 * call `OnFinishedAsyncLoading`. `CAssetModels` picks one of its models by index, either wrapping
 * around or through weighted probabilities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MoonSharp.Interpreter;
using TriLibCore;
using UnityEngine;
using UnityEngine.Networking;

	[MoonSharpUserData]
	public class CAssetImage<T> : CAssetFile<T>
	{
		public CAssetImage() : base() {}
		
		protected Texture2D LoadTexture2D( string folderPath, string spriteName)
		{
			var rawData = File.ReadAllBytes( Path.Join( folderPath, spriteName));
			var texture = new Texture2D(2,2); // 2,2 needed for LoadImage note really used to define widths
			texture.LoadImage( rawData);
			return texture;
		}
	}
	
	[MoonSharpUserData]
	public class CAssetTexture2D : CAssetImage<Texture2D>
	{
		public CAssetTexture2D() : base() {}
		
		protected override void _Load()
		{
			// The mod file takes priority over `Resources`, and the null check keeps an asset that
			// is already set.
			if( _asset == null && _modPath != null && File.Exists( Path.Join( _modPath, fileName)))
				_asset = LoadTexture2D( _modPath, fileName);
			if( _asset == null)
				_asset = Resources.Load<Texture2D>( fileName);
			if( _asset == null)
				Debug.LogError( "Impossible to load texture2D '" + fileName + "'");
		}
	}
	
	
	
	[MoonSharpUserData]
	public class CAssetSprite : CAssetImage<Sprite>
	{
		public string spriteName;
		
		public CAssetSprite() : base() {}
		
		protected override void _Load()
		{
			if( _asset == null && _modPath != null)
			{
				var url = Path.Join( _modPath, fileName);
				if( File.Exists( url))
				{
					var texture = LoadTexture2D( _modPath, fileName);
					// A pivot of `Vector2.zero` puts the sprite's origin at the bottom-left corner
					// of the full texture, and `spriteName` plays no part for mod files.
					_asset = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height), Vector2.zero);
				}
			}
			if( _asset == null)
			{
				// `LoadAll` returns every sprite stored under the path, such as the slices of one
				// sheet, and only the one whose name equals `spriteName` is kept.
				_asset = Array.Find( Resources.LoadAll< Sprite>( fileName), x => x.name == spriteName); // Check de sprite existence faite au chargement
			}
			if( _asset == null)
				Debug.LogWarning( "Impossible to load sprite '" + fileName + "/" + spriteName + "'");
		}
	}
	
	[MoonSharpUserData]
	public class CAssetMaterial : CAssetFile<Material>
	{
		public CAssetMaterial() : base() {}
		
		protected override void _Load()
		{
			_asset = Resources.Load< Material>( fileName);
			if( _asset == null)
			{	Debug.LogWarning( "Material '" + fileName + "' impossible to load");
			}
		}
	}
	
	[MoonSharpUserData]
	public class CAssetModel : CAssetFile<GameObject>
	{
		public Vector3 scale = Vector3.one;
		
		public CAssetModel() : base(true) {}
		public CAssetModel( GameObject model) : base(true) { _asset = model; }
		
		/// <summary>
		/// Callers are not awaited, so completion is signalled only through
		/// `OnFinishedAsyncLoading` at the end.
		/// </summary>
		protected override async void _Load()
		{
			_isLoadingAsync = true;
			
			if( _modPath != null)
			{
				var url = Path.Join( _modPath, fileName).Replace( '\\', '/');
				
				if( File.Exists( url))
				using( var stream = File.OpenRead( url))
				{
				Debug.Log( url);
					var options = AssetLoader.CreateDefaultLoaderOptions( false, false);
					options.AutomaticallyPlayLegacyAnimations = true;
					
					// `_asset` becomes non-null here before TriLib runs, so for an existing mod
					// file the `Resources` fallback below is skipped even if loading reports an
					// error.
					_asset = new GameObject( url);
					// Either callback clears this flag, and the loop below checks it every 5 ms.
					var isLoading = true;
					AssetLoader.LoadModelFromStream
					(	stream
					,	url, Path.GetExtension( url)
					,	onLoad: ( AssetLoaderContext a) => { isLoading = false; }
					,	onError: ( IContextualizedError c) => { Debug.LogError( c); isLoading = false; }
					,	wrapperGameObject: _asset
					,	assetLoaderOptions: options
					);
					
					while( isLoading) await Task.Delay(5);
				}
			}
			
			if( _asset == null)
			{
				_asset = Resources.Load< GameObject>( fileName);
			}
			
			if( _asset == null)
			{
				if( _modPath != null)
				{
				// The popup's QUIT action calls `CancelLoading`.
				SSceneSingleton<SSceneUIOverlay>.Inst.popup.Show( SLoc.Get( "MODS_LOADING_ERROR", Path.GetFileName( _modPath), fileName), "QUIT", null, SSingleton<SLoad>.Inst.CancelLoading);
				}
				Debug.LogError( "Impossible to load model '" + fileName + "' '" + _modPath + "'");
			}
			else
			{
				if( _asset.transform.localScale != Vector3.one)
				{
					Debug.LogWarning( $"CASSET SCALE: {fileName} {_asset.transform.localScale}");
				}
				// The scale is applied component-wise, so a local scale of (1,1,1) with `scale`
				// (2,1,2) becomes (2,1,2).
				_asset.transform.localScale = Vector3.Scale( _asset.transform.localScale, scale);
			}
			OnFinishedAsyncLoading();
		}
	}
	
	[MoonSharpUserData]
	public class CAssetModels : CAssetBase
	{
		public List<CAssetModel> models;
		public List<int> probas;
		
		public CAssetModels() : base( true) {}
		
		public GameObject GetAt( int index)
		{
			// Without `probas`, the index wraps around the list, so index 5 over 3 models picks
			// model 2.
			if( probas != null)
				return models[ SMisc.GetRandomIndexFromProbas( probas, index)].Asset;
			return models[index % models.Count].Asset;
		}
	}

/*
 * Typed asset holder that loads lazily: reading Asset triggers Load once when nothing is held, and
 * success also requires a non-null asset.
 */
using MoonSharp.Interpreter;
using UnityEngine;

	[MoonSharpUserData]
	public class CAsset<T> : CAssetBase
	{
		protected T _asset;
		
		public CAsset( bool waitForLoad_ = true) : base( waitForLoad_) {}
		
		public T Asset
		{
			get
			{
				// Because _loadCalled is set right after _Load returns, an async load still in
				// progress returns null here and does not start a second load.
				if( _asset == null && _loadCalled == false)
					Load();
				return _asset;
			}
			set { _asset = value; }
		}
		
		public override bool IsSuccessfullyLoaded()
		{
			return base.IsSuccessfullyLoaded() && _asset != null;
		}
	}

/*
 * Shared load state for assets: each instance registers itself with SAssets on construction, and
 * Load runs _Load then sets _loadCalled. Async loaders keep IsLoaded false until
 * OnFinishedAsyncLoading clears _isLoadingAsync and resets the SAssets loading timeout.
 */
using MoonSharp.Interpreter;
using UnityEngine;

	[MoonSharpUserData]
	public class CAssetBase : CLuaEntity
	{
		public bool waitForLoad = true;
		protected bool _isLoadingAsync;
		protected bool _loadCalled;
		
		public CAssetBase( bool waitForLoad_ = true)
		{
			this.waitForLoad = waitForLoad_;
			SSingleton<SAssets>.Inst.assets.Add( this);
		}
		
		public void Load()
		{
			_Load();
			_loadCalled = true;
		}
		protected virtual void _Load()
		{
		}
		public virtual bool IsSuccessfullyLoaded()
		{
			return IsLoaded();
		}
		public bool IsLoaded()
		{
			return _loadCalled && _isLoadingAsync == false;
		}
		protected void OnFinishedAsyncLoading()
		{
			_isLoadingAsync = false;
			SSingleton<SAssets>.Inst.ResetLoadingTimeout();
		}
	}

/*
 * Adds a file name and captures the path of the mod being loaded at construction, null when none
 * is loading.
 */
using MoonSharp.Interpreter;
using UnityEngine;

	[MoonSharpUserData]
	public class CAssetFile<T> : CAsset<T>
	{
		public string fileName;
		protected string _modPath; // Mod URL = Folder path
		
		public CAssetFile( bool waitForLoad_ = true) : base( waitForLoad_)
		{
			_modPath = GMods.currentLoadingMod?.path;
		}
		
		public override string ToString()
		{
			return $"({GetType().Name}, {fileName}, {_modPath})";
		}
	}

using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;

[GlobalData]
[MoonSharp.Interpreter.MoonSharpUserData]
public static class GItems
{
	public static string defaultIconsFilename;
	public static List<CItem> items;

	public static List<CAssetModelsContainers> containersModels;

	public static CItem_Ground[] itemsMountain;     // Used a lot for meshing data
	public static int normalMountainCount;
	public static int mountainVolcanoIndex;
	public static CItem_GroundMountain itemMountainDynamite;
	public static CAssetModels[] decoModelsPerMountain;         // Used to count mountains

	public static int depotMovePeriod = 13;     // Max range is 14. Higher number means less driving. This is designed to be: planet rotates 2 times faster and truck moves as if it is 45 hexes

	public static int stockSingleStackMax = 5;

	public static CItem_Ground itemDirt;
	public static CItem_GroundGrass itemGrass;
	public static CItem itemSF6;
	public static CItem itemNF3;
	public static CItem itemO2;
	public static CItem itemFactoryRecycle;
	public static CItem_ContentDump itemDump;
	public static CItem_ContentNei itemNei;
	public static CItem_ContentFlattenTerrain itemTerrainLevel;
	public static CItem_ContentFlattenTerrain itemTerrainSmooth;
	public static CItem_ContentDynamite itemDynamite;
	public static CItem_ContentPileOfDirt itemPileOfDirt;
	public static CItem_ContentConstructionSite spaceliftBase;
	public static CItem itemMultiSelectionDifferent;
	public static CItem_ContentCity[] itemsCities;
	public static CItem_ContentCityDead[] itemsCitiesDead;

	public static Vector3 containersSpacing = new Vector3(0.1f, 0.1f, 0.3f);
	public static CAssetMaterial referenceMaterial;
	public static CAssetMaterial containerStructureMaterial;
	public static CAssetMaterial containerContentMaterial;


	public static float itemsMineralsLowLimit = 0.1f;
	public static float itemsMineralsMediumLimit = 0.3f;
	public static bool refundItemsOnDestroy = true;

	public static object[] initialItems;


	public static List<int2> itemsDynamicCoords = new List<int2>();
	public static List<int2> itemsDynamicCoordsShuffled = new List<int2>();

	public static int dynamicUpdatesCount = 0;

	public static CItemDll[] itemsDll;
	public static double simuPlanetTime_LastUpdate01s;      // Need a separate time for simulation
	public static double simuPlanetTime_CurrentUpdate01s;   // Need a separate time for simulation
}

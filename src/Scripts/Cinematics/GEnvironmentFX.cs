using System.Collections.Generic;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public static class GEnvironmentFX
{
	public static List<AnimalInfos> animals = new List<AnimalInfos>();
	public static int animalsMax = 10;				// walking animals around the camera at once
	public static float animalsSpawnPeriod = 1f;	// seconds between two spawn attempts

	public static CAssetModel tractorModel;			// null = no tractors
	public static float tractorSpeed = 0.5f;		// hexes per second

	public static CAssetModels vehiclesModels;		// null = no city cars
	public static int vehiclesPerCityMax = 5;
	public static float vehiclesSpeed = 1f;			// hexes per second
}

/*
 * Chooses which face sprite set a character shows from the in-game year. Faces are grouped in
 * threes as aging stages of one face type. ComputeFaceIndex keeps its progress in currentFaceType
 * and yearOfFirstApparition between calls.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CCharacter : CLuaEntity
{
	public List<FaceElements> faceTypeElements;
	public CAssetSprite eyeClosed;
	public CAssetSprite mouthClosed;
	public bool animate;

	[MoonSharpHidden] public int yearOfFirstApparition = -1;
	[MoonSharpHidden] public int currentFaceType = -1;
	public int yearsBeforeAging = 25;

	public int ComputeFaceIndex(int dialogId)
	{
		int year = SSingleton<SPlanet>.Inst.GetYear();
		if (currentFaceType < 0)
		{
			// On the first call, the face type comes from a seeded random value for dialogId,
			// modulo the number of groups of three.
			currentFaceType = SMisc.RandomInt(GWorld.randomSeed, dialogId, 0) % (faceTypeElements.Count / 3);
			yearOfFirstApparition = year;
		}
		// After three aging steps, the character moves on to the next face type and the clock
		// restarts.
		if (year - yearOfFirstApparition >= yearsBeforeAging * 3)
		{
			yearOfFirstApparition = year;
			currentFaceType = (currentFaceType + 1) % (faceTypeElements.Count / 3);
		}
		// Example: with yearsBeforeAging = 25, 30 years elapsed and type 1, the result is 30 / 25
		// + 1 * 3 = 4.
		return (year - yearOfFirstApparition) / yearsBeforeAging + currentFaceType * 3;
	}

	public string NameLocalized => SLoc.Get("CHARACTER_" + codeName, GPlanet.name);

	[MoonSharpUserData]
	public struct FaceElements
	{
		public CAssetSprite face;
		public CAssetSprite mouth;
		public CAssetSprite eyes;
	}
}

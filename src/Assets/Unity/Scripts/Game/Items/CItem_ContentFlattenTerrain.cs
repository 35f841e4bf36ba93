/// <summary>
/// Holds only state: a leveling flag, a float count, a seven-slot int2 buffer and a start
/// coordinate.
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentFlattenTerrain : CItem_Content {

  public bool isLevelingTerrain = false;
  float  nbOwnedFloating   = 0;
  int2[] _neis             = new int2[7];

  int2   _coordsFlattenStart = int2.negative;
}

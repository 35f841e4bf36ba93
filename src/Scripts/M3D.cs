/// <summary>
/// Float constants for a full turn and a quarter turn, in radians.
/// </summary>
public static class M3D
{
  public const float TWO_PI = 2f * (float)System.Math.PI;
  public const float HALF_PI = 0.5f * (float)System.Math.PI;
}

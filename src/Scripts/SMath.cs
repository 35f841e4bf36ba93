/*
 * Defines angles, a spherical position with azimuth alpha in the xz plane, polar beta measured
 * from -Y, and radius. It converts to and from Unity Vector3 and supports equality, a
 * culture-fixed string and interpolation.
 */
using UnityEngine;
using System;
using MoonSharp.Interpreter;
using System.Globalization;

[Serializable]
[MoonSharpUserData]
public struct angles//Spherical coordinates
{
  public static bool operator ==(angles a, angles b) => a.alpha == b.alpha && a.beta == b.beta && a.radius == b.radius;
  public static bool operator !=(angles a, angles b) => !(a.alpha == b.alpha && a.beta == b.beta && a.radius == b.radius);
  public override bool Equals(object obj) => alpha == ((angles)obj).alpha && beta == ((angles)obj).beta && radius == ((angles)obj).radius;
  public override int GetHashCode() => 0;
  /// <summary>
  /// en-US keeps '.' as the decimal separator in every locale.
  /// </summary>
  public override string ToString() => "(" + alpha.ToString(new CultureInfo("en-US")) + ", " + beta.ToString(new CultureInfo("en-US"))
    + ", " + radius.ToString(new CultureInfo("en-US")) + ")";

  public angles(float alpha_, float beta_, float radius_) { alpha = alpha_; beta = beta_; radius = radius_; }
  public angles(Vector3 pos)
  {
    // With Atan2() : span [-pi,pi]
    // With Asin()  : span [0,pi] + ([-3pi/2,-pi] OR [3pi/2,2pi])
    radius = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y + pos.z * pos.z); // sqrt of dot product because of dot(x,x) == x*x
    alpha = Mathf.Atan2(pos.z, pos.x);
    // Maps the Atan2 range [-pi, pi] to [0, 2pi), e.g. -pi/2 becomes 3pi/2.
    alpha = (alpha + M3D.TWO_PI) % M3D.TWO_PI;
    // Float rounding can make the modulo yield exactly 2pi.
    if (alpha >= M3D.TWO_PI) alpha -= M3D.TWO_PI;
    // beta is 0 at -Y and pi at +Y, matching the -cos term in GetPos.
    beta = M3D.HALF_PI + Mathf.Asin(pos.y / radius);
  }
  /// <summary>
  /// Takes the radius as given instead of measuring it, so beta uses that radius.
  /// </summary>
  public angles(Vector3 pos, float radius_)
  {
    radius = radius_;
    alpha = Mathf.Atan2(pos.z, pos.x);
    alpha = (alpha + M3D.TWO_PI) % M3D.TWO_PI;
    beta = M3D.HALF_PI + Mathf.Asin(pos.y / radius);
  }
  public Vector3 GetPos() => new Vector3(radius * Mathf.Sin(beta) * Mathf.Cos(alpha), -radius * Mathf.Cos(beta), radius * Mathf.Sin(beta) * Mathf.Sin(alpha));
  public Vector3 GetPosNormalized() => new Vector3(Mathf.Sin(beta) * Mathf.Cos(alpha), -Mathf.Cos(beta), Mathf.Sin(beta) * Mathf.Sin(alpha));

  /// <summary>
  /// LerpAngle works in degrees and takes the short way around the wrap, so radians are converted
  /// on the way in and out.
  /// </summary>
  public static angles Lerp(angles lhs, angles rhs, float t) => new angles(Mathf.LerpAngle(lhs.alpha * Mathf.Rad2Deg, rhs.alpha * Mathf.Rad2Deg, t) * Mathf.Deg2Rad, Mathf.LerpAngle(lhs.beta * Mathf.Rad2Deg, rhs.beta * Mathf.Rad2Deg, t) * Mathf.Deg2Rad, Mathf.Lerp(lhs.radius, rhs.radius, t));

  public float alpha;
  public float beta;
  public float radius;
}

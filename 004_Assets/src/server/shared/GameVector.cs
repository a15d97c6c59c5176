/*
 * A fixed-point 2D vector built on Fix64, with arithmetic operators, length, dot product,
 * interpolation and value equality. It is used for positions and directions.
 */
using System;
using FixMath.NET;

namespace DalleNia.State
{
  // Represents 2D vector, or complex number if you prefer that view
  [Serializable]
  public struct Fix64Vec2 : IEquatable<Fix64Vec2>
  {
    public static Fix64Vec2 Zero = new Fix64Vec2(Fix64.Zero, Fix64.Zero);

    public Fix64 x;
    public Fix64 y;

    public Fix64Vec2(Fix64 x, Fix64 y)
    {
      this.x = x;
      this.y = y;
    }

    /// <summary>
    /// Uses the checked Fix64 operators, so x * x + y * y must stay within Fix64 range.
    /// </summary>
    public Fix64 length() => Fix64.Sqrt(x * x + y * y);

    /// <summary>
    /// Uses FixMath's Fast variants, which skip the overflow saturation that the normal operators
    /// apply.
    /// </summary>
    public Fix64 dot(Fix64Vec2 other) => Fix64.FastAdd(Fix64.FastMul(this.x, other.x), Fix64.FastMul(this.y, other.y));

    public static Fix64Vec2 operator +(Fix64Vec2 a, Fix64Vec2 b)
    {
      Fix64Vec2 ret;
      ret.x = a.x + b.x;
      ret.y = a.y + b.y;
      return ret;
    }

    public static Fix64Vec2 operator -(Fix64Vec2 a, Fix64Vec2 b)
    {
      Fix64Vec2 ret;
      ret.x = a.x - b.x;
      ret.y = a.y - b.y;
      return ret;
    }

    public static Fix64Vec2 operator *(Fix64Vec2 a, Fix64 b)
    {
      Fix64Vec2 ret;
      ret.x = a.x * b;
      ret.y = a.y * b;
      return ret;
    }

    public static Fix64Vec2 operator *(Fix64 a, Fix64Vec2 b) => b * a;

    /// <summary>
    /// Exact component-wise comparison, with no tolerance. This matches Equals.
    /// </summary>
    public static bool operator ==(Fix64Vec2 a, Fix64Vec2 b) => a.x == b.x && a.y == b.y;

    public static bool operator !=(Fix64Vec2 a, Fix64Vec2 b) => a.x != b.x || a.y != b.y;

    public static Fix64Vec2 Lerp(Fix64Vec2 a, Fix64Vec2 b, Fix64 t)
    {
      // Adhering to UnityEngine.Vector*.Lerp convention, "Interpolates between a and b by t (clamped between 0 and 1)"
      return new Fix64Vec2(Fix64.Lerp(a.x, b.x, t), Fix64.Lerp(a.y, b.y, t));
    }

    public bool Equals(Fix64Vec2 other)
    {
      return other.x == this.x && other.y == this.y;
    }

    public override string ToString()
    {
      // Produces "(x,y)" with no space, using Fix64's own formatting for each component.
      return $"({this.x},{this.y})";
    }
  }
}

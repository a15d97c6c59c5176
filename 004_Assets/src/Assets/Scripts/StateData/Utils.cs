using System.Collections.Generic;
using FixMath.NET;

namespace DalleNia.State
{
	public static class Utils
	{
		public static bool CheckAABB(Fix64Vec2 minA, Fix64Vec2 maxA, Fix64Vec2 minB, Fix64Vec2 maxB)
		{
			return minA.x <= maxB.x && maxA.x >= minB.x && minA.y <= maxB.y && maxA.y >= minB.y;
		}

		public static bool DoCirclesCollide(Fix64Vec2 centerA, Fix64 radiusA, Fix64Vec2 centerB, Fix64 radiusB)
		{
			Fix64Vec2 diff = centerB - centerA;
			Fix64 radius = radiusA + radiusB;
			return diff.dot(diff) <= radius * radius;
		}

		// Points where the segment start-end enters and leaves the circle, nearest to start first.
		public static Fix64Vec2[] CircleLineIntersection(Fix64Vec2 start, Fix64Vec2 end, Fix64Vec2 center, Fix64 radius)
		{
			List<Fix64Vec2> points = new List<Fix64Vec2>(2);
			Fix64Vec2 d = end - start;
			Fix64Vec2 f = start - center;
			Fix64 a = d.dot(d);
			if (a == Fix64.Zero)
			{
				return points.ToArray();
			}
			Fix64 b = 2 * f.dot(d);
			Fix64 c = f.dot(f) - radius * radius;
			Fix64 disc = b * b - 4 * a * c;
			if (disc < Fix64.Zero)
			{
				return points.ToArray();
			}
			Fix64 root = Fix64.Sqrt(disc);
			Fix64 t1 = (-b - root) / (2 * a);
			Fix64 t2 = (-b + root) / (2 * a);
			if (t1 >= Fix64.Zero && t1 <= Fix64.One)
			{
				points.Add(start + d * t1);
			}
			if (disc > Fix64.Zero && t2 >= Fix64.Zero && t2 <= Fix64.One)
			{
				points.Add(start + d * t2);
			}
			return points.ToArray();
		}

		// Returns how many points the two circles share (0, 1 or 2) and writes them into intersections.
		public static int CircleCircleIntersection(Fix64Vec2 center0, Fix64 radius0, Fix64Vec2 center1, Fix64 radius1, ref Fix64Vec2[] intersections)
		{
			Fix64Vec2 diff = center1 - center0;
			Fix64 dist = diff.length();
			if (dist == Fix64.Zero || dist > radius0 + radius1 || dist < Fix64.Abs(radius0 - radius1))
			{
				return 0;
			}
			if (intersections == null || intersections.Length < 2)
			{
				intersections = new Fix64Vec2[2];
			}
			Fix64 a = (radius0 * radius0 - radius1 * radius1 + dist * dist) / (2 * dist);
			Fix64 h2 = radius0 * radius0 - a * a;
			Fix64Vec2 mid = center0 + diff * (a / dist);
			if (h2 <= Fix64.Zero)
			{
				intersections[0] = mid;
				return 1;
			}
			Fix64Vec2 offset = new Fix64Vec2(-diff.y, diff.x) * (Fix64.Sqrt(h2) / dist);
			intersections[0] = mid + offset;
			intersections[1] = mid - offset;
			return 2;
		}
	}
}

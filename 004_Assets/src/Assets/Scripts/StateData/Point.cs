using System;

namespace PathFinder
{
	[Serializable]
	public struct Point : IEquatable<Point>
	{
		public int x;
		public int y;

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public bool Equals(Point other)
		{
			return x == other.x && y == other.y;
		}

		public override bool Equals(object obj)
		{
			return obj is Point && Equals((Point)obj);
		}

		public override int GetHashCode()
		{
			return x * 397 ^ y;
		}
	}
}

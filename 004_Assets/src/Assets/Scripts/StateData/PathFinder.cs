using System.Collections.Generic;
using FixMath.NET;
using DalleNia.Shared;
using DalleNia.State;
using PathFinder;

namespace DalleNia
{
	public class PathFinder
	{
		public ILogger Logger;

		GameUnit unit;
		GameState gameState;
		Point start, goal;
		int minX, maxX, minY, maxY;
		bool done;
		List<Point> open = new List<Point>();
		HashSet<Point> closed = new HashSet<Point>();
		Dictionary<Point, int> cost = new Dictionary<Point, int>();
		Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();

		public void Initialize(GameUnit unit, GameState gameState)
		{
			this.unit = unit;
			this.gameState = gameState;
			start = ToPoint(unit.position);
			goal = ToPoint(unit.targetPosition);
			int margin = (int)GameConstants.LEVEL_WIDTH / 2;
			minX = System.Math.Min(start.x, goal.x) - margin;
			maxX = System.Math.Max(start.x, goal.x) + margin;
			minY = System.Math.Min(start.y, goal.y) - margin;
			maxY = System.Math.Max(start.y, goal.y) + margin;
			open.Clear();
			closed.Clear();
			cost.Clear();
			cameFrom.Clear();
			open.Add(start);
			cost[start] = 0;
			unit.path = null;
			done = false;
		}

		public bool isDone()
		{
			return done;
		}

		public void Step()
		{
			if (done)
			{
				return;
			}
			if (open.Count == 0)
			{
				done = true;
				return;
			}
			int best = 0;
			for (int i = 1; i < open.Count; ++i)
			{
				if (cost[open[i]] + Distance(open[i], goal) < cost[open[best]] + Distance(open[best], goal))
				{
					best = i;
				}
			}
			Point current = open[best];
			open.RemoveAt(best);
			if (current.Equals(goal))
			{
				List<Point> path = new List<Point> { current };
				while (cameFrom.TryGetValue(current, out current))
				{
					path.Insert(0, current);
				}
				unit.path = path;
				done = true;
				return;
			}
			closed.Add(current);
			for (int dx = -1; dx <= 1; ++dx)
			{
				for (int dy = -1; dy <= 1; ++dy)
				{
					Point next = new Point(current.x + dx, current.y + dy);
					if ((dx == 0 && dy == 0) || closed.Contains(next) || next.x < minX || next.x > maxX || next.y < minY || next.y > maxY || (!next.Equals(goal) && IsBlocked(next)))
					{
						continue;
					}
					int nextCost = cost[current] + (dx != 0 && dy != 0 ? 14 : 10);
					int known;
					if (!cost.TryGetValue(next, out known))
					{
						open.Add(next);
					}
					else if (nextCost >= known)
					{
						continue;
					}
					cost[next] = nextCost;
					cameFrom[next] = current;
				}
			}
		}

		bool IsBlocked(Point point)
		{
			Fix64Vec2 center = new Fix64Vec2(point.x, point.y);
			foreach (GameUnit other in gameState.units.Values)
			{
				if (other.id != unit.id && other.id != unit.targetId && other.unitData.Targetable() && other.state != GameUnit.State.DEATH &&
					Utils.DoCirclesCollide(center, unit.unitData.bodyRadius, other.position, other.unitData.bodyRadius))
				{
					return true;
				}
			}
			return false;
		}

		static Point ToPoint(Fix64Vec2 position)
		{
			return new Point((int)System.Math.Round((double)position.x), (int)System.Math.Round((double)position.y));
		}

		static int Distance(Point a, Point b)
		{
			int dx = System.Math.Abs(a.x - b.x);
			int dy = System.Math.Abs(a.y - b.y);
			return 10 * System.Math.Max(dx, dy) + 4 * System.Math.Min(dx, dy);
		}
	}
}

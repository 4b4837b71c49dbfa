/*
 * Tests of the A* search on a small grid built from strings, where '#' is a wall and row 0 is on
 * top. The search works on cell IDs, which the helper turns into positions and back. One test
 * checks a shortest path around a wall, the other a target cut off by walls.
 */
using System.Collections.Generic;
using UnityEngine;
using XPathfinding;
using Xunit;

namespace Tests
{
    public class XPathfindingTests
    {
        /// <summary>The caller's grid: '#' is a wall, row 0 on top.</summary>
        class Grid : BaseGridMap
        {
            readonly string[] _rows;

            public Grid(params string[] rows) : base(rows[0].Length, rows.Length)
            {
                _rows = rows;
            }

            public override bool CanWalk(Vector2Int position)
            {
                // Rows are indexed by y and characters by x, so (2, 0) is the '#' in the top row.
                return _rows[position.y][position.x] != '#';
            }
        }

        static List<Vector2Int> FindPath(Grid grid, Vector2Int from, Vector2Int to, out bool found)
        {
            var ids = new List<int>();
            // The returned value says whether the target was reached. ids is filled from the start
            // cell to the target cell.
            found = AStar.Create(grid).FindPath(grid.PositionToID(from), grid.PositionToID(to), ids);
            return ids.ConvertAll(grid.IDToPosition);
        }

        [Fact]
        public void FindsTheShortestPathAroundWallsFromStartToTarget()
        {
            var grid = new Grid(
                "..#..",
                "..#..",
                ".....");

            var path = FindPath(grid, new Vector2Int(0, 0), new Vector2Int(4, 0), out var found);

            Assert.True(found);
            // Column 2 is walled in rows 0 and 1, so the path goes down 2, across 4 and up 2. That
            // is 8 steps, or 9 cells counting the start.
            Assert.Equal(9, path.Count);
            Assert.Equal(new Vector2Int(0, 0), path[0]);
            Assert.Equal(new Vector2Int(4, 0), path[8]);
            Assert.Contains(new Vector2Int(2, 2), path);
            for (int i = 1; i < path.Count; i++)
            {
                Assert.Equal(1, Mathf.Abs(path[i].x - path[i - 1].x) + Mathf.Abs(path[i].y - path[i - 1].y));
                Assert.True(grid.CanWalk(path[i]));
            }
        }

        [Fact]
        public void AWalledOffTargetGivesFalseAndAnEmptyPath()
        {
            var grid = new Grid(
                "..#..",
                "..#..");

            var path = FindPath(grid, new Vector2Int(0, 0), new Vector2Int(4, 1), out var found);

            // The two-row wall splits the grid in two. The search returns false and adds no IDs.
            Assert.False(found);
            Assert.Empty(path);
        }
    }
}

/*
 * Reads each map file into a TextGridMap and asks AStar for a path from the 'S' cell to the 'T'
 * cell. It prints whether one was found, the path's cells as positions, and the map with the path
 * drawn in. TextGridMap supplies the grid size and walkability from the rows, and its cell IDs
 * come from PositionToID and IDToPosition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using XPathfinding;

namespace Examples
{
    /// <summary>
    /// `pathfinding [map.txt...]`: the caller's grid map, read from text ('#' wall, 'S' start, 'T'
    /// target, row 0 on top), and AStar.FindPath from start to target.
    /// </summary>
    static class Pathfinding
    {
        public class TextGridMap : BaseGridMap
        {
            readonly string[] _rows;

            /// <summary>
            /// Width is the first row's length and height the number of rows.
            /// </summary>
            public TextGridMap(string[] rows) : base(rows[0].Length, rows.Length)
            {
                _rows = rows;
            }

            public override bool CanWalk(Vector2Int position)
            {
                // Rows are indexed [y][x] with row 0 on top; every character but '#' is walkable,
                // 'S' and 'T' included.
                return _rows[position.y][position.x] != '#';
            }

            public int Find(char c)
            {
                // Takes the first row holding c: 'S' at column 3 of row 1 gives position (3, 1). A
                // map without c makes y -1, and the row lookup throws.
                var y = Array.FindIndex(_rows, row => row.Contains(c));
                return PositionToID(new Vector2Int(_rows[y].IndexOf(c), y));
            }
        }

        public static void Run(string[] args)
        {
            var files = args.Length > 0 ? args : new[] { Program.Data("map.txt"), Program.Data("walled.txt") };
            foreach (var file in files)
            {
                // Empty lines are dropped, so a trailing blank line adds no row.
                var rows = File.ReadAllLines(file).Where(row => row.Length > 0).ToArray();
                var map = new TextGridMap(rows);
                var path = new List<int>();
                var found = AStar.Create(map).FindPath(map.Find('S'), map.Find('T'), path);
                Console.WriteLine("map {0}: FindPath = {1}, {2} cells", Path.GetFileName(file), found, path.Count);
                Console.WriteLine("  " + string.Join(" ", path.Select(id => map.IDToPosition(id))));
                for (int y = 0; y < rows.Length; y++)
                {
                    var row = rows[y].ToCharArray();
                    foreach (var id in path)
                    {
                        var p = map.IDToPosition(id);
                        // Only '.' cells become '*', so 'S' and 'T' keep their letters.
                        if (p.y == y && row[p.x] == '.')
                        {
                            row[p.x] = '*';
                        }
                    }
                    Console.WriteLine("  " + new string(row));
                }
            }
        }
    }
}

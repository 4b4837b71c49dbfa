/*
 * Adapts a width-by-height grid to AStar.IMap by numbering each cell row by row as y * width + x
 * and converting back. The integer overloads that AStar calls turn IDs into cells and delegate to
 * the Vector2Int overloads. Subclasses decide walkability per cell and may override neighbour
 * generation and the heuristic. Cells outside the grid are dropped from neighbour lists and
 * reported as not walkable.
 */
using UnityEngine;
using System.Collections.Generic;

namespace XPathfinding
{
    public abstract class BaseGridMap : AStar.IMap
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public BaseGridMap(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// With width 10, cell (3,2) gets ID 2 * 10 + 3 = 23.
        /// </summary>
        public int PositionToID(Vector2Int position)
        {
            return position.y * width + position.x;
        }

        /// <summary>
        /// Reverses PositionToID: with width 10, ID 23 gives y = 23 / 10 = 2 by integer division
        /// and x = 23 % 10 = 3.
        /// </summary>
        public Vector2Int IDToPosition(int positionID)
        {
            var y = Mathf.FloorToInt(positionID / width);
            return new Vector2Int(positionID % width, y);
        }

        /// <summary>
        /// Valid cells have x from 0 to width - 1 and y from 0 to height - 1.
        /// </summary>
        public bool IsOutOfMap(Vector2Int position)
        {
            return position.x < 0 || position.x > width - 1 || position.y < 0 || position.y > height - 1;
        }

        public abstract bool CanWalk(Vector2Int position);

        /// <summary>
        /// The bounds check runs first, so the abstract overload is only asked about cells inside
        /// the grid.
        /// </summary>
        public bool CanWalk(int positionID)
        {
            var position = IDToPosition(positionID);
            if (IsOutOfMap(position))
            {
                return false;
            }
            return CanWalk(position);
        }

        /// <summary>
        /// Default four-way neighbours; results may lie outside the grid, which the ID overload
        /// filters out.
        /// </summary>
        public virtual void GetAdjacentPositions(Vector2Int position, List<Vector2Int> adjacentPositions)
        {
            adjacentPositions.Add(position + Vector2Int.up);
            adjacentPositions.Add(position + Vector2Int.down);
            adjacentPositions.Add(position + Vector2Int.left);
            adjacentPositions.Add(position + Vector2Int.right);
        }

        private List<Vector2Int> _adjacentPositions = new List<Vector2Int>();
        /// <summary>
        /// Appends to the caller's list without clearing it; AStar clears its buffer before each
        /// call.
        /// </summary>
        public void GetAdjacentPositions(int positionID, List<int> adjacentPositions)
        {
            var position = IDToPosition(positionID);

            _adjacentPositions.Clear();
            GetAdjacentPositions(position, _adjacentPositions);

            foreach (var item in _adjacentPositions)
            {
                if (IsOutOfMap(item))
                {
                    continue;
                }
                adjacentPositions.Add(PositionToID(item));
            }
        }

        /// <summary>
        /// Manhattan distance: from (1,1) to (4,3) it gives 3 + 2 = 5, which matches the unit step
        /// cost of four-way moves.
        /// </summary>
        public virtual float CalculateH(Vector2Int fromPosition, Vector2Int toPosition)
        {
            return Mathf.Abs(fromPosition.x - toPosition.x) + Mathf.Abs(fromPosition.y - toPosition.y);
        }

        public float CalculateH(int fromPositionID, int toPositionID)
        {
            return CalculateH(IDToPosition(fromPositionID), IDToPosition(toPositionID));
        }
    }
}

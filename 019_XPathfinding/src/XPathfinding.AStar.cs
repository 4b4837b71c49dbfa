/*
 * Runs an A* search over positions identified by integer IDs, with walkability, neighbours and the
 * heuristic supplied by an IMap. FindPath puts the start node in the open list, then repeatedly
 * moves the lowest-f node into the close map and adds or updates its walkable, unclosed
 * neighbours, each step costing 1. The search continues until the open list is empty. It then
 * looks the target up in the close map and walks its preNode chain back into outPath. The open
 * list, open map, close map and node pool are instance state shared across calls, and ReleaseAll
 * empties them before FindPath returns.
 */
using MS.CommonUtils;
using System.Collections.Generic;

namespace XPathfinding
{
    public class AStar
    {
        /// <summary>
        /// Supplies the grid knowledge the search needs: the heuristic estimate between two IDs,
        /// whether an ID is passable, and the IDs next to a given one, appended to the list passed
        /// in.
        /// </summary>
        public interface IMap
        {
            float CalculateH(int fromPositionID, int toPositionID);
            bool CanWalk(int positionID);
            void GetAdjacentPositions(int positionID, List<int> adjacentPositions);
        }

        /// <summary>
        /// One search entry: g is the step count from the start, h is the map's estimate to the
        /// target, and preNode links back toward the start for path reconstruction.
        /// </summary>
        public class Node
        {
            public int position;

            public float h;
            public float g;
            public float f { get => h + g; }

            public Node preNode;
        }

        private IMap _map;

        /// <summary>
        /// Nodes are recycled here between searches instead of being reallocated.
        /// </summary>
        private ObjectPool<Node> _nodePool = new ObjectPool<Node>();

        /// <summary>
        /// Kept sorted by ascending f; _openMap indexes the same nodes by position so lookups avoid
        /// scanning the list.
        /// </summary>
        private List<Node> _openList = new List<Node>();
        private Dictionary<int, Node> _openMap = new Dictionary<int, Node>();

        private Dictionary<int, Node> _closeMap = new Dictionary<int, Node>();

        /// <summary>
        /// Scratch buffer reused for every expansion and cleared before each GetAdjacentPositions
        /// call.
        /// </summary>
        private List<int> _adjacentsPositions = new List<int>();

        private AStar(IMap map)
        {
            _map = map;
        }

        /// <summary>
        /// Takes a pooled node when one is available, otherwise allocates, and fills it for
        /// positionID; g is one more than the parent's, so a child of a node with g 3 gets g 4.
        /// </summary>
        private Node RequestNode(int positionID, Node parent, int targetPositionID)
        {

            Node node;
            if (_nodePool.Count == 0)
            {
                node = new Node();
            }
            else
            {
                node = _nodePool.Request();
            }

            if (parent != null)
            {
                node.g = parent.g + 1;    // 起点到该节点的距离
            }

            node.h = _map.CalculateH(positionID, targetPositionID);   //该节点到终点的距离

            node.preNode = parent;

            node.position = positionID;
            return node;
        }

        /// <summary>
        /// preNode is cleared so a pooled node keeps no chain of other nodes alive.
        /// </summary>
        private void ReleaseNode(Node node)
        {
            node.preNode = null;
            _nodePool.Release(node);
        }

        /// <summary>
        /// Returns every open and closed node to the pool and clears all three collections, leaving
        /// the instance ready for the next FindPath.
        /// </summary>
        private void ReleaseAll()
        {
            foreach (var node in _openList)
            {
                ReleaseNode(node);
            }
            _openList.Clear();
            _openMap.Clear();

            foreach (var kvp in _closeMap)
            {
                ReleaseNode(kvp.Value);
            }

            _closeMap.Clear();
        }

        /// <summary>
        /// An already-open node is first taken out of the list so it can be re-placed after its g
        /// changed. It is inserted before the first node with a strictly greater f, so ties keep
        /// earlier entries first: f values [3,5,5,7] plus a new 5 insert it at index 3.
        /// </summary>
        private void AddNodeToOpenList(Node node)
        {
            if (_openMap.ContainsKey(node.position))
            {
                _openList.Remove(node);
            }
            else
            {
                _openMap.Add(node.position, node);
            }

            bool found = false;
            for (int i = 0; i < _openList.Count; i++)
            {
                var curNode = _openList[i];
                if (node.f < curNode.f)
                {
                    _openList.Insert(i, node);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                _openList.Add(node);
            }
        }

        /// <summary>
        /// Returns null when nothing is left open, which ends the FindPath loop.
        /// </summary>
        private Node PopNodeFromOpenList()
        {
            if (_openList.Count == 0)
            {
                return null;
            }
            var item = _openList[0];
            _openList.RemoveAt(0);
            _openMap.Remove(item.position);
            return item;
        }

        /// <summary>
        /// Each position is closed at most once, because the open map holds one node per position
        /// and closed positions are skipped during expansion.
        /// </summary>
        private void AddNodeToClose(Node node)
        {
            _closeMap.Add(node.position, node);
        }

        /// <summary>
        /// On success outPath holds the positions from start to target, both included.
        /// </summary>
        public bool FindPath(int fromPositionID, int toPositionID, List<int> outPath)
        {

            outPath.Clear();

            // Nothing is pooled or opened here, so no release is needed and outPath stays empty.
            if (fromPositionID == toPositionID)
            {
                // 起点就是终点
                return true;
            }

            var startNode = RequestNode(fromPositionID, null, toPositionID);
            AddNodeToOpenList(startNode);

            // No early exit on reaching the target: every node reachable from the start is
            // eventually closed.
            while (true)
            {
                var curNode = PopNodeFromOpenList();
                if (curNode == null)
                {
                    break;
                }

                AddNodeToClose(curNode);

                _adjacentsPositions.Clear();
                _map.GetAdjacentPositions(curNode.position, _adjacentsPositions);
                for (int i = 0; i < _adjacentsPositions.Count; i++)
                {
                    var adjPosition = _adjacentsPositions[i];
                    if (_map.CanWalk(adjPosition) == false)
                    {
                        // 该位置是墙
                        continue;
                    }
                    if (_closeMap.ContainsKey(adjPosition))
                    {
                        //已经存在于close表
                        continue;
                    }

                    Node adjNode;
                    // Open neighbours are relinked only when the route through curNode is shorter:
                    // with adjNode.g 5 and curNode.g 3, g becomes 4 and preNode becomes curNode.
                    if (_openMap.TryGetValue(adjPosition, out adjNode))
                    {
                        if (adjNode.g > curNode.g + 1)
                        {
                            // 计算一下,如果我途中经过了 curNode 那么从起点到curNode再到 adjNode 花费的总距离是否有之前从起点到 adjNode 的距离要短
                            // 如果有的话,设置 adjNode 的父节点为curNode 同时 g = curNode.g + 1;
                            adjNode.preNode = curNode;
                            adjNode.g = curNode.g + 1;
                        }
                    }
                    else
                    {
                        adjNode = RequestNode(adjPosition, curNode, toPositionID);
                    }

                    // Re-placing also covers the unchanged case, where the node ends up in a
                    // position consistent with its f.
                    AddNodeToOpenList(adjNode);
                }
            }

            // Inserting each position at index 0 while walking preNode back from the target turns
            // the chain into start-to-target order.
            if (_closeMap.TryGetValue(toPositionID, out var endNode))
            {
                for (; endNode != null; endNode = endNode.preNode)
                {
                    outPath.Insert(0, endNode.position);
                }

                ReleaseAll();
                return true;
            }

            // The target was never reached; outPath is left empty.
            ReleaseAll();
            return false;
        }

        public static AStar Create(IMap map)
        {
            return new AStar(map);
        }
    }
}

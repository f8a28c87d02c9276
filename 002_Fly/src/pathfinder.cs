/*
 * Finds paths with A* over a uniform grid whose cells are twice gridRadius wide. InitGrid builds
 * the cells, RefreshGrid marks them passable or blocked a few at a time from terrain coverage, and
 * FindPath searches between the cells under two world positions and fills a waypoint list. Search
 * state lives on the shared node objects and in the shared openSet, so FindPath clears it at the
 * start of each call. RefreshGrid does nothing before InitGrid, while the other methods index
 * pathGrid directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Fly
{
    public class Pathfinder
    {
        /// <summary>
        /// One grid cell. G is the accumulated route cost, H the estimate to the end cell, and F
        /// their sum, which picks the next cell from the open list. ExtraCost is added to the step
        /// cost when the cell joins the open list.
        /// </summary>
        public class Node
        {
            public Vector2 position;
            public bool passable;
            public bool inOpenList;
            public int x;
            public int y;
            public bool visited;
            public Node parent;
            public int G;
            public int H;
            public int F;
            public int ExtraCost;
        }
        float gridRadius;

        Node[,] pathGrid;
        int numCellsAcross, numCellsDown;
        bool gridInit = false;

        /// <summary>
        /// Where RefreshGrid resumes. It advances across a row, then down, and keeps its place
        /// between calls.
        /// </summary>
        int currRefreshX = 0, currRefreshY = 0;

        void UpdateGrid()
        {
        }

        public void DebugDisplay()
        {
            for (int i = 0; i < numCellsAcross; i++)
            {
                for (int j = 0; j < numCellsDown; j++)
                {
                    Node n = pathGrid[i, j];
                }
            }
        }

        public void InitGrid(float gr, float width, float height)
        {
            gridInit = true;
            gridRadius = gr;
            // Cell counts are truncated: a 1000-wide area with radius 16 gives 31 columns (1000 /
            // 32 = 31.25), and the remaining strip gets no cells.
            numCellsAcross = (int)(width / (gridRadius * 2));
            numCellsDown = (int)(height / (gridRadius * 2));
            pathGrid = new Node[numCellsAcross, numCellsDown];
            for (int i = 0; i < numCellsAcross; i++)
            {
                for (int j = 0; j < numCellsDown; j++)
                {
                    pathGrid[i, j] = new Node();
                    // Node positions sit half a radius in from each cell's corner rather than at
                    // its center. With radius 16, cell (0,0) is at (8,8) and cell (1,0) at (40,8).
                    pathGrid[i, j].position = new Vector2((gridRadius * .5f) + i * (gridRadius * 2), (gridRadius * .5f) + j * (gridRadius * 2)); 
                    pathGrid[i, j].x = i;
                    pathGrid[i, j].y = j;
                }
            }
        }

        public void StopPathThread()
        {
        }

        public void StartPathThread()
        {
        }

        void UpdatePassable(ref Node n)
        {
            // Cells on the outer ring are always impassable. An inner cell is blocked when any
            // terrain covers the square reaching 0.9 radius around its node position.
            float bbCheck = gridRadius * .9f;
            n.passable = true;

            if (n.x == 0 || n.x == numCellsAcross - 1)
            {
                n.passable = false;
                return;
            }

            if (n.y == 0 || n.y == numCellsDown - 1)
            {
                n.passable = false;
                return;
            }

            if (Terrain.GetCoverage(new BoundingBox(new Vector3(n.position - new Vector2(bbCheck), 0), new Vector3(n.position + new Vector2(bbCheck), 0))) > 0)
            {
                n.passable = false;
                return;
            }
            n.passable = true;
        }

        /// <summary>
        /// Refreshes the passable flag of count cells, going on from the cell where the last call
        /// stopped and wrapping round the grid, so terrain changes reach the grid a few cells at a
        /// time.
        /// </summary>
        public void RefreshGrid(int count)
        {
            if (!gridInit)
                return;
            // Walks the grid row by row and wraps around: after the last column the row advances,
            // and after the last row it returns to row 0. Starting from (0,0) with 31 columns, a
            // count of 40 finishes row 0 and stops at column 9 of row 1.
            for (int i = 0; i < count; i++)
            {
                Node n = pathGrid[currRefreshX, currRefreshY];
                // Node is a class, so the flag is written into the grid cell itself.
                UpdatePassable(ref n);
                currRefreshX++;
                if (currRefreshX >= numCellsAcross)
                {
                    currRefreshX = 0;
                    currRefreshY = (currRefreshY + 1) % numCellsDown;
                }
            }
        }

        public static void Dispose()
        {
        }

        public Node GetNodeFor(Vector2 pos)
        {
            // A position maps to a cell by dividing by the cell size, then clamps into the grid.
            // Points outside the area snap to an edge cell, and UpdatePassable marks edge cells
            // impassable.
            int x = (int)(pos.X / (gridRadius * 2));
            int y = (int)(pos.Y / (gridRadius * 2));
            x = MoreMath.Clamp(x, 0, numCellsAcross - 1);
            y = MoreMath.Clamp(y, 0, numCellsDown - 1);
            return pathGrid[x, y];
        }

        List<Node> openSet = new List<Node>(); //ugly allocation source.
                int endX, endY;
        public bool FindPath(Vector2 startPos, Vector2 endPos, ref List<Vector2> path)
        {
            Node startNode, endNode;
            startNode = GetNodeFor(startPos);
            endNode = GetNodeFor(endPos);
            Vector2 dir = startPos - endPos;
            // If the end cell is blocked, the target steps toward the start one radius at a time,
            // up to ten times. When start and end are equal this is skipped, since a zero
            // direction cannot be normalized.
            if (dir.LengthSquared() > 0)
            {
                int count = 10;
                dir.Normalize();
                while (!endNode.passable && count > 0)
                {
                    endPos += dir * gridRadius;
                    endNode = GetNodeFor(endPos);
                    count--;
                }
            }
            endX = endNode.x;
            endY = endNode.y;
            // Parent links, open-list flags, visited flags and G are cleared over the whole grid,
            // since earlier searches leave them on the shared nodes.
            for (int i = 0; i < numCellsAcross; i++)
            {
                for (int j = 0; j < numCellsDown; j++)
                {
                    pathGrid[i, j].parent = null;
                    pathGrid[i,j].inOpenList = false;
                    pathGrid[i, j].visited = false;
                    pathGrid[i, j].G = 0;
                }
            }

            DebugDraw.DrawCircle(startNode.position, 2, Color.Yellow);
            DebugDraw.DrawCircle(startNode.position, 5, Color.Yellow);
            DebugDraw.DrawCircle(endNode.position, 5, Color.Yellow);
            DebugDraw.DrawCircle(endNode.position, 7, Color.Yellow);
            openSet.Clear();
            openSet.Add(startNode);
            // The search makes at most 1000 expansions. Each one scans the open list for the
            // lowest F, and the earliest entry wins ties.
            for (int a = 1000; a > 0 && openSet.Count > 0; a--)
            {
                int selection = -1;
                int minF = int.MaxValue;

                for (int i = 0; i < openSet.Count; i++)
                {
                    if (openSet[i].F < minF)
                    {
                        minF = openSet[i].F;
                        selection = i;
                    }
                }

                Node n = openSet[selection];

                openSet.RemoveAt(selection);
                n.inOpenList = false;
                n.visited = true;
                // Reaching the end cell stops the search, and the route is then read back through
                // parent links.
                if (n == pathGrid[endX, endY])
                {
                    break;
                }

                // Tries the eight neighbours: four straight, then four diagonal.
                AddToOpenSet(n.x + 1, n.y, n, endPos);
                AddToOpenSet(n.x - 1, n.y, n, endPos);
                AddToOpenSet(n.x, n.y + 1, n, endPos);
                AddToOpenSet(n.x, n.y - 1, n, endPos);

                AddToOpenSet(n.x + 1, n.y + 1, n, endPos);
                AddToOpenSet(n.x - 1, n.y + 1, n, endPos);
                AddToOpenSet(n.x + 1, n.y - 1, n, endPos);
                AddToOpenSet(n.x - 1, n.y - 1, n, endPos);
                if (openSet.Count == 0)
                {
                    break;
                }
            }

            //build the path from the parents
            path.Clear();
            // Follows parents from the end cell back to the start, inserting each at the front so
            // the list runs start to end. The start and end cells themselves are left out. If the
            // end cell never joined the open list, its parent is null and nothing is added.
            for (Node n = endNode; n != startNode && n != null; n = n.parent)
            {
                if (n != endNode)
                {
                    path.Insert(0, n.position);
                }
            }
            // The path counts as complete when it has intermediate waypoints or the two cells are
            // within 4·radius, compared squared; with radius 16 that is up to 64 units apart. The
            // end cell's position is appended in every case, so the list always holds at least one
            // point.
            bool pathComplete = false;
            float div = gridRadius * 4;
            float dist = Vector2.DistanceSquared(startNode.position, endNode.position);
            if (path.Count > 0 || dist <= div * div)
            {
                pathComplete = true;
            }
            path.Add(endNode.position);

            return pathComplete;
        }

        void AddToOpenSet(int x, int y, Node parent, Vector2 endPos)
        {
            Node n;
            // Cells outside the grid, blocked cells and cells already expanded are skipped.
            if (x >= numCellsAcross || y >= numCellsDown || x < 0 || y < 0)
            {
                return;
            }
            else
            {
                n = pathGrid[x, y];
            }
            if (!n.passable || n.visited)
            {
                return;
            }
            int nextG = 10;
            if (x != 0 && y != 0)
            {
                nextG = 14;
            }
            // A cell's costs are computed only when it first joins the open list. A later route to
            // it through another parent leaves its G and parent as they are.
            if (n.inOpenList == false)
            {
                openSet.Add(n);
                n.parent = parent;
                n.inOpenList = true;
                n.G = nextG + n.ExtraCost;
                // Each of four 100-unit rays that hits terrain adds 50 minus the squared hit
                // distance over 50, clamped to 0..50. A hit 30 away adds 50 - 900/50 = 32, and
                // hits 50 or more away add nothing, since 2500/50 = 50.
                float lineLen = 100;
                Vector2 castPoint;
                if (Terrain.LinearCast(n.position, n.position + new Vector2(0, lineLen), out castPoint))
                {
                    int val = (int)(50 - Vector2.DistanceSquared(n.position, castPoint) / 50);
                    val = MoreMath.Clamp(val, 0, 50);
                    n.G += val;
                }
                if (Terrain.LinearCast(n.position, n.position + new Vector2(lineLen, 0), out castPoint))
                {
                    int val = (int)(50 - Vector2.DistanceSquared(n.position, castPoint) / 50);
                    n.G += MoreMath.Clamp(val, 0, 50);
                }

                if (Terrain.LinearCast(n.position, n.position + new Vector2(0, -lineLen), out castPoint))
                {
                    int val = (int)(50 - Vector2.DistanceSquared(n.position, castPoint) / 50);
                    n.G += MoreMath.Clamp(val, 0, 50);
                }
                if (Terrain.LinearCast(n.position, n.position + new Vector2(-lineLen, 0), out castPoint))
                {
                    int val = (int)(50 - Vector2.DistanceSquared(n.position, castPoint) / 50);
                    n.G += MoreMath.Clamp(val, 0, 50);
                }
                // Adding the parent's G makes G the total along the chosen route rather than the
                // cost of one step.
                if (n.parent != null)
                {
                    n.G += n.parent.G;
                }
                // The estimate is the Manhattan grid distance at 20 per cell. For example, 3
                // columns and 4 rows away gives 140.
                n.H = Math.Abs(n.x - endX) * 20 + Math.Abs(n.y - endY) * 20;
                n.F = (int)(n.G + n.H);
            }
        }
    }
}

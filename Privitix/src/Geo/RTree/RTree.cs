using System;
using System.Collections.Generic;

namespace Privitix.Geo
{
    /// <summary>
    /// In-memory R-tree (Guttman, quadratic split) of items keyed by a longitude/latitude box.
    /// Searches take a WGS-84 position and a distance in metres. Not thread safe: callers lock.
    /// </summary>
    /// <typeparam name="T">Item type; items are matched with Equals on delete.</typeparam>
    public class RTree<T>
    {
        private const int MaxEntries = 10;
        private const int MinEntries = 4;

        private Node m_root = new Node(true);
        private int m_iCount = 0;

        /// <summary>
        /// Number of items in the tree.
        /// </summary>
        public int Count
        {
            get { return m_iCount; }
        }

        /// <summary>
        /// Adds an item under the longitude/latitude extent of the box.
        /// </summary>
        public void Add(BoundingBox box, T item)
        {
            Entry entry = new Entry(Rect.FromBoundingBox(box), item, null);
            Node leaf = m_ChooseLeaf(m_root, entry.Rect);
            leaf.Add(entry);
            m_AdjustTree(leaf);
            m_iCount++;
        }

        /// <summary>
        /// Removes the item stored under the box. Returns false when it is not found.
        /// </summary>
        public bool Delete(BoundingBox box, T item)
        {
            Rect rect = Rect.FromBoundingBox(box);
            Node leaf = null;
            int iIndex = -1;
            m_FindLeaf(m_root, rect, item, ref leaf, ref iIndex);
            if (leaf == null)
            {
                return false;
            }
            leaf.Entries.RemoveAt(iIndex);
            m_CondenseTree(leaf);
            m_iCount--;

            // A root with a single child node is replaced by that child.
            if (!m_root.IsLeaf && m_root.Entries.Count == 1)
            {
                m_root = m_root.Entries[0].Child;
                m_root.Parent = null;
            }
            return true;
        }

        /// <summary>
        /// Items whose box comes within about dblDistance metres of the position (boxes holding
        /// the position included). The test is on boxes only and may let a few more through.
        /// </summary>
        public List<T> Within(Position pos, double dblDistance)
        {
            List<T> lstResult = new List<T>();
            m_Within(m_root, pos, dblDistance, Rect.Around(pos, dblDistance), lstResult);
            return lstResult;
        }

        /// <summary>
        /// The item(s) whose box is nearest to the position, if not further than dblDistance
        /// metres; all items at that least distance are returned (e.g. every box holding the
        /// position). Empty when none is close enough.
        /// </summary>
        public List<T> Nearest(Position pos, double dblDistance)
        {
            List<T> lstResult = new List<T>();
            double dblBest = dblDistance;
            m_Nearest(m_root, pos, ref dblBest, lstResult);
            return lstResult;
        }

        #region Search

        private void m_Within(Node node, Position pos, double dblDistance, Rect rectSearch, List<T> lstResult)
        {
            foreach (Entry entry in node.Entries)
            {
                // Either test may let a box through: the search box is made with moves along
                // the axes, the distance from the clamped nearest corner.
                if (!entry.Rect.Intersects(rectSearch) && entry.Rect.Distance(pos) > dblDistance)
                {
                    continue;
                }
                if (node.IsLeaf)
                {
                    lstResult.Add(entry.Item);
                }
                else
                {
                    m_Within(entry.Child, pos, dblDistance, rectSearch, lstResult);
                }
            }
        }

        private void m_Nearest(Node node, Position pos, ref double dblBest, List<T> lstResult)
        {
            foreach (Entry entry in node.Entries)
            {
                double dblDist = entry.Rect.Distance(pos);
                if (dblDist > dblBest)
                {
                    continue;
                }
                if (node.IsLeaf)
                {
                    if (dblDist < dblBest)
                    {
                        // A strictly nearer item drops the ones found so far.
                        lstResult.Clear();
                        dblBest = dblDist;
                    }
                    lstResult.Add(entry.Item);
                }
                else
                {
                    m_Nearest(entry.Child, pos, ref dblBest, lstResult);
                }
            }
        }

        #endregion

        #region Insert

        private Node m_ChooseLeaf(Node node, Rect rect)
        {
            while (!node.IsLeaf)
            {
                Entry best = null;
                double dblBestEnlargement = double.MaxValue;
                double dblBestArea = double.MaxValue;
                foreach (Entry entry in node.Entries)
                {
                    double dblArea = entry.Rect.Area;
                    double dblEnlargement = entry.Rect.Union(rect).Area - dblArea;
                    if (dblEnlargement < dblBestEnlargement || (dblEnlargement == dblBestEnlargement && dblArea < dblBestArea))
                    {
                        best = entry;
                        dblBestEnlargement = dblEnlargement;
                        dblBestArea = dblArea;
                    }
                }
                node = best.Child;
            }
            return node;
        }

        /// <summary>
        /// Walks from the node to the root, refreshing the parents' rectangles and splitting
        /// overfull nodes.
        /// </summary>
        private void m_AdjustTree(Node node)
        {
            while (node != null)
            {
                Node nodeSplit = null;
                if (node.Entries.Count > MaxEntries)
                {
                    nodeSplit = m_Split(node);
                }

                if (node.Parent == null)
                {
                    if (nodeSplit != null)
                    {
                        // The root split: a new root holds both halves.
                        Node root = new Node(false);
                        root.Add(new Entry(node.Bounds(), default(T), node));
                        root.Add(new Entry(nodeSplit.Bounds(), default(T), nodeSplit));
                        m_root = root;
                    }
                    return;
                }

                Node parent = node.Parent;
                parent.EntryOf(node).Rect = node.Bounds();
                if (nodeSplit != null)
                {
                    parent.Add(new Entry(nodeSplit.Bounds(), default(T), nodeSplit));
                }
                node = parent;
            }
        }

        /// <summary>
        /// Quadratic split: the node keeps one group and the returned new node gets the other.
        /// </summary>
        private Node m_Split(Node node)
        {
            List<Entry> lstEntries = new List<Entry>(node.Entries);
            node.Entries.Clear();
            Node nodeNew = new Node(node.IsLeaf);

            // Pick the two seeds that would waste the most area together.
            int iSeed1 = 0, iSeed2 = 1;
            double dblWorst = double.MinValue;
            for (int i = 0; i < lstEntries.Count; i++)
            {
                for (int j = i + 1; j < lstEntries.Count; j++)
                {
                    double dblWaste = lstEntries[i].Rect.Union(lstEntries[j].Rect).Area - lstEntries[i].Rect.Area - lstEntries[j].Rect.Area;
                    if (dblWaste > dblWorst)
                    {
                        dblWorst = dblWaste;
                        iSeed1 = i;
                        iSeed2 = j;
                    }
                }
            }
            Entry seed1 = lstEntries[iSeed1];
            Entry seed2 = lstEntries[iSeed2];
            lstEntries.Remove(seed1);
            lstEntries.Remove(seed2);
            node.Add(seed1);
            nodeNew.Add(seed2);
            Rect rect1 = seed1.Rect;
            Rect rect2 = seed2.Rect;

            while (lstEntries.Count > 0)
            {
                // A group that needs all the rest to reach the minimum takes them.
                if (node.Entries.Count + lstEntries.Count == MinEntries)
                {
                    foreach (Entry entry in lstEntries) node.Add(entry);
                    break;
                }
                if (nodeNew.Entries.Count + lstEntries.Count == MinEntries)
                {
                    foreach (Entry entry in lstEntries) nodeNew.Add(entry);
                    break;
                }

                // Next the entry with the strongest preference for one group.
                Entry next = null;
                double dblMaxDiff = double.MinValue;
                double dblGrow1 = 0, dblGrow2 = 0;
                foreach (Entry entry in lstEntries)
                {
                    double d1 = rect1.Union(entry.Rect).Area - rect1.Area;
                    double d2 = rect2.Union(entry.Rect).Area - rect2.Area;
                    if (Math.Abs(d1 - d2) > dblMaxDiff)
                    {
                        dblMaxDiff = Math.Abs(d1 - d2);
                        next = entry;
                        dblGrow1 = d1;
                        dblGrow2 = d2;
                    }
                }
                lstEntries.Remove(next);

                bool bFirst;
                if (dblGrow1 != dblGrow2)
                    bFirst = dblGrow1 < dblGrow2;
                else if (rect1.Area != rect2.Area)
                    bFirst = rect1.Area < rect2.Area;
                else
                    bFirst = node.Entries.Count <= nodeNew.Entries.Count;

                if (bFirst)
                {
                    node.Add(next);
                    rect1 = rect1.Union(next.Rect);
                }
                else
                {
                    nodeNew.Add(next);
                    rect2 = rect2.Union(next.Rect);
                }
            }
            return nodeNew;
        }

        #endregion

        #region Delete

        private void m_FindLeaf(Node node, Rect rect, T item, ref Node leaf, ref int iIndex)
        {
            for (int i = 0; i < node.Entries.Count && leaf == null; i++)
            {
                Entry entry = node.Entries[i];
                if (node.IsLeaf)
                {
                    if (entry.Rect.Equals(rect) && object.Equals(entry.Item, item))
                    {
                        leaf = node;
                        iIndex = i;
                    }
                }
                else if (entry.Rect.Contains(rect))
                {
                    m_FindLeaf(entry.Child, rect, item, ref leaf, ref iIndex);
                }
            }
        }

        /// <summary>
        /// Removes underfull nodes on the way to the root and inserts their items again.
        /// </summary>
        private void m_CondenseTree(Node node)
        {
            List<Node> lstEliminated = new List<Node>();
            while (node.Parent != null)
            {
                Node parent = node.Parent;
                if (node.Entries.Count < MinEntries)
                {
                    parent.Entries.Remove(parent.EntryOf(node));
                    lstEliminated.Add(node);
                }
                else
                {
                    parent.EntryOf(node).Rect = node.Bounds();
                }
                node = parent;
            }

            // A root left without children starts over as an empty leaf.
            if (!m_root.IsLeaf && m_root.Entries.Count == 0)
            {
                m_root = new Node(true);
            }
            foreach (Node nodeEliminated in lstEliminated)
            {
                m_Reinsert(nodeEliminated);
            }
        }

        private void m_Reinsert(Node node)
        {
            foreach (Entry entry in node.Entries)
            {
                if (node.IsLeaf)
                {
                    Node leaf = m_ChooseLeaf(m_root, entry.Rect);
                    leaf.Add(entry);
                    m_AdjustTree(leaf);
                }
                else
                {
                    m_Reinsert(entry.Child);
                }
            }
        }

        #endregion

        #region Node, Entry, Rect

        private class Node
        {
            public readonly bool IsLeaf;
            public readonly List<Entry> Entries = new List<Entry>(MaxEntries + 1);
            public Node Parent;

            public Node(bool bLeaf)
            {
                IsLeaf = bLeaf;
            }

            public void Add(Entry entry)
            {
                Entries.Add(entry);
                if (entry.Child != null)
                {
                    entry.Child.Parent = this;
                }
            }

            public Entry EntryOf(Node child)
            {
                foreach (Entry entry in Entries)
                {
                    if (entry.Child == child)
                        return entry;
                }
                return null;
            }

            public Rect Bounds()
            {
                Rect rect = Entries[0].Rect;
                for (int i = 1; i < Entries.Count; i++)
                {
                    rect = rect.Union(Entries[i].Rect);
                }
                return rect;
            }
        }

        private class Entry
        {
            public Rect Rect;
            public readonly T Item;
            public readonly Node Child;

            public Entry(Rect rect, T item, Node child)
            {
                Rect = rect;
                Item = item;
                Child = child;
            }
        }

        /// <summary>
        /// Longitude (X) and latitude (Y) extent.
        /// </summary>
        private struct Rect
        {
            public readonly double MinX, MinY, MaxX, MaxY;

            public Rect(double dblMinX, double dblMinY, double dblMaxX, double dblMaxY)
            {
                MinX = dblMinX;
                MinY = dblMinY;
                MaxX = dblMaxX;
                MaxY = dblMaxY;
            }

            public static Rect FromBoundingBox(BoundingBox box)
            {
                return new Rect(box.MinX, box.MinY, box.MaxX, box.MaxY);
            }

            /// <summary>
            /// The box reaching dblDistance metres north, south, east and west of the position.
            /// </summary>
            public static Rect Around(Position pos, double dblDistance)
            {
                if (dblDistance <= 0)
                {
                    return new Rect(pos.Longitude, pos.Latitude, pos.Longitude, pos.Latitude);
                }
                double dblNorth = pos.Move(dblDistance, 0).Latitude;
                double dblSouth = pos.Move(dblDistance, 180).Latitude;
                double dblEast = pos.Move(dblDistance, 90).Longitude;
                double dblWest = pos.Move(dblDistance, 270).Longitude;
                // Near the date line the moved longitudes wrap; the whole band is taken then.
                if (dblWest > pos.Longitude || dblEast < pos.Longitude)
                {
                    dblWest = -180.0;
                    dblEast = 180.0;
                }
                return new Rect(dblWest, dblSouth, dblEast, dblNorth);
            }

            public double Area
            {
                get { return (MaxX - MinX) * (MaxY - MinY); }
            }

            public Rect Union(Rect other)
            {
                return new Rect(Math.Min(MinX, other.MinX), Math.Min(MinY, other.MinY), Math.Max(MaxX, other.MaxX), Math.Max(MaxY, other.MaxY));
            }

            public bool Intersects(Rect other)
            {
                return MinX <= other.MaxX && MaxX >= other.MinX && MinY <= other.MaxY && MaxY >= other.MinY;
            }

            public bool Contains(Rect other)
            {
                return MinX <= other.MinX && MaxX >= other.MaxX && MinY <= other.MinY && MaxY >= other.MaxY;
            }

            /// <summary>
            /// Metres from the position to the nearest point of the rectangle; 0 when inside.
            /// </summary>
            public double Distance(Position pos)
            {
                double dblX = Math.Max(MinX, Math.Min(MaxX, pos.Longitude));
                double dblY = Math.Max(MinY, Math.Min(MaxY, pos.Latitude));
                if (dblX == pos.Longitude && dblY == pos.Latitude)
                {
                    return 0;
                }
                return pos.Distance(new Position(dblX, dblY));
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;


namespace Privitix.Geo.QuadTree
{
    /// <summary>
    /// Region tree over longitude/latitude: X is longitude and Y is latitude. Items that fit wholly
    /// in one quadrant go down to that child, and items that straddle a midline stay in the node
    /// that holds both sides.
    /// </summary>
    public class QuadTree<T> where T : IQuadTreeStorable
    {
        //MAX_OBJECTS: the number of objects that can be contained in a node
        static readonly int MAX_OBJECTS = 20;
        //MAX_LEVELS: the maximum level of subdivision
        static readonly int MAX_LEVELS = 10;

        private int _level;
        private Rectangle _root;
        private QuadTree<T>[] _quads;
        private List<ItemWrapper> _items;

        /// <summary>
        /// Defaults to the whole globe: X from -180 to 180 and Y from -90 to 90.
        /// </summary>
        public QuadTree() : this(new BoundingBox(-180.0, 180.0, -90.0, 90.0)) { }

        public QuadTree(BoundingBox bounds) : this(0, Rectangle.FromBoundingBox(bounds)) { }
        
        /// <summary>
        /// Level 0 is the root. Each subdivision adds one, and splitting stops at MAX_LEVELS.
        /// </summary>
        protected QuadTree(int level, Rectangle bounds)
        {
            _level = level;
            _items = new List<ItemWrapper>();
            _root = bounds;
            _quads = new QuadTree<T>[4];
        }

        public void Insert(T item)
        {
            Rectangle rect = Rectangle.FromBoundingBox(item.BoundingBox);

            //make a wrapper
            ItemWrapper wrapper = new ItemWrapper { Item = item, Rectangle = rect };
            insert(wrapper);
        }

        private void insert(ItemWrapper item)
        {
            // Children exist only as a full set of four, so checking slot 0 tells whether this
            // node is split.
            if (_quads[0] != null)
            {
                //try to insert in a quad
                int index = getQuadIndex(item.Rectangle);
                if (index != -1)
                {
                    _quads[index].insert(item);
                    return;
                }
            }

            //can't fit in any quad, store locally
            _items.Add(item);

            //check if we need to split this node and relocate any objects that
            //now fit in one of the quads
            if (_items.Count > MAX_OBJECTS && _level < MAX_LEVELS)
            {
                //split in 4 nodes if not already done
                if (_quads[0] == null)
                    subDivide();

                // The index only advances when an item stays, because RemoveAt shifts the next
                // item into slot i.
                int i = 0;
                while (i < _items.Count)
                {
                    // A node can hold more than MAX_OBJECTS items when they straddle the midlines
                    // or it sits at MAX_LEVELS.
                    int index = getQuadIndex(_items[i].Rectangle);
                    if (index != -1)
                    {
                        ItemWrapper wrapper = _items[i];
                        _items.RemoveAt(i);
                        _quads[index].insert(wrapper);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }
        }

        public List<T> Query(Position position)
        {
            // Starts as a zero-size box at the point, then widens toward two positions on opposite
            // diagonals so the coarse search covers an area around the point.
            Rectangle rect = new Rectangle(position.Longitude, position.Latitude, 0, 0);

            //we should also include a heuristic scale of how much to search beyond the nominal bounds.
            Position tmp = position.Move(10, 45);
            // The coarse search may return items that do not contain the point. The Inside filter
            // below keeps only those whose edges include it.
            rect = Rectangle.Expand(rect, tmp.Longitude, tmp.Latitude);

            tmp = position.Move(10, 225);
            rect = Rectangle.Expand(rect, tmp.Longitude, tmp.Latitude);


            //all those that contain the point should be in here.
            return query(rect).FindAll(delegate(ItemWrapper _wrapper) { return Rectangle.Inside(_wrapper.Rectangle, position.Longitude, position.Latitude); }).ConvertAll<T>(delegate(ItemWrapper _wrapper) { return _wrapper.Item; });
        }

        /// <summary>
        /// Returns items whose rectangles overlap the box with strict comparisons, so items that
        /// only touch its edge are left out.
        /// </summary>
        public List<T> Query(BoundingBox box)
        {
            Rectangle rect = Rectangle.FromBoundingBox(box);

            return query(rect).ConvertAll<T>(delegate(ItemWrapper _wrapper) { return _wrapper.Item; });
        }

        /// <summary>
        /// internal query using rectangles
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        private List<ItemWrapper> query(Rectangle rectangle)
        {
            // The tree walk gathers candidates from every visited node. This filter keeps only the
            // real overlaps.
            return query(new List<ItemWrapper>(), rectangle).FindAll(delegate(ItemWrapper _wrapper) { return Rectangle.Overlaps(_wrapper.Rectangle, rectangle); });
        }

        /// <summary>
        /// uses the quad tree to get a list of objects that may overlap with the given range
        /// </summary>
        /// <param name="foundItems">object that will be populated with result objects</param>
        /// <param name="rectangle">range in which to check for overlap</param>
        /// <returns>a list with possibly overlapping objects</returns>
        private List<ItemWrapper> query(List<ItemWrapper> foundItems, Rectangle rectangle)
        {
            //quad index of the object pertaining to the given rectangle
            int index = getQuadIndex(rectangle);
            // A search area that fits one quadrant only descends into that child. One that
            // straddles a midline visits all four children.
            if (_quads[0] != null)
            {
                if (index != -1)
                {
                    //its within a quad, search further down the tree
                    _quads[index].query(foundItems, rectangle);
                }
                else
                {
                    //spans several quads, search all of them
                    for (int i = 0; i < _quads.Length; i++)
                        _quads[i].query(foundItems, rectangle);
                }
            }

            //no matter what, add the current items as they might be partially overlapping
            foundItems.AddRange(_items);
            // Items stored in this node are always added, because straddling items live here
            // whatever the search area is.
            return foundItems;
        }

        /// <summary>
        /// Splits the node into four child nodes.
        /// </summary>
        private void subDivide()
        {
            // The four children split this node's rectangle in half along each axis. For example,
            // the default root splits at X 0 and Y 0 into four 180 by 90 cells.
            double subWidth = (double)(_root.Width / 2);
            double subHeight = (double)(_root.Height / 2);
            double x = (double)_root.X;
            double y = (double)_root.Y;

            //top right node
            _quads[0] = new QuadTree<T>(_level + 1, new Rectangle(x + subWidth, y, subWidth, subHeight));
            //top left node
            _quads[1] = new QuadTree<T>(_level + 1, new Rectangle(x, y, subWidth, subHeight));
            //bottom left node
            _quads[2] = new QuadTree<T>(_level + 1, new Rectangle(x, y + subHeight, subWidth, subHeight));
            //bottom right node
            _quads[3] = new QuadTree<T>(_level + 1, new Rectangle(x + subWidth, y + subHeight, subWidth, subHeight));
        }

        /// <summary>
        /// calculate the quadrant of the given entity fits in
        /// </summary>
        /// <param name="rectangle">The rectangle that will be determine placement</param>
        /// <returns>-1 if it doesn't fit; 0-3 if it does</returns>
        private int getQuadIndex(Rectangle rectangle)
        {
            //midpoints
            double midpointX = _root.X + _root.Width / 2;
            // For example, the root gives midpoints X 0 and Y 0. An item from X 10 to 20 and Y -30
            // to -5 returns 0.
            double midpointY = _root.Y + _root.Height / 2;

            //object can completely fit in the top quadrants
            bool topHalf = rectangle.Y < midpointY && rectangle.Y + rectangle.Height < midpointY;

            //object can completely fit in the bottom quadrants
            bool bottomHalf = rectangle.Y > midpointY;

            //object can completely fit in the left quadrants
            if (rectangle.X < midpointX && rectangle.X + rectangle.Width < midpointX)
            {
                // The quadrant numbers must match the child order set up in subDivide.
                if (topHalf)        //top half
                    return 1;
                else if (bottomHalf)//bottom half
                    return 2;
            }
            else if (rectangle.X > midpointX)//object can completely fit on the right quadrants
            {
                if (topHalf)        //top half
                    return 0;
                else if (bottomHalf)//bottom half
                    return 3;
            }

            //Object not withing any of the quadrants
            return -1;
        }

        /// <summary>
        /// Drops all children, so the next insert rebuilds the tree from this node down.
        /// </summary>
        public void Clear()
        {
            _items.Clear();

            for (int i = 0; i < _quads.Length; i++)
            {
                if (_quads[i] != null)
                {
                    _quads[i].Clear();
                    _quads[i] = null;
                }
            }
        }

        protected int LocalCount
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Walks the whole subtree on every call.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                for (int i = 0; i < _quads.Length; i++)
                {
                    if (_quads[i] != null)
                        count += _quads[i].Count;
                }
                return count + LocalCount;
            }
        }



        public override string ToString()
        {
            return string.Format("Root: {0} Items: {1}", _root, _items.Count);
        }


        /// <summary>
        /// Stores the minimum corner plus width and height, unlike BoundingBox, which stores min
        /// and max per axis.
        /// </summary>
        protected class Rectangle
        {
            public Rectangle(double x, double y, double width, double height)
            {
                this.X = x;
                this.Y = y;
                this.Width = width;
                this.Height = height;
            }

            /// <summary>
            /// The X coord of the rectangle.
            /// </summary>
            public double X { get; set; }
            /// <summary>
            /// The Y coord of the rectangle.
            /// </summary>
            public double Y { get; set; }
            /// <summary>
            /// The width of the rectangle.
            /// </summary>
            public double Width { get; set; }
            /// <summary>
            /// The height of the rectangle.
            /// </summary>
            public double Height { get; set; }

            public override string ToString()
            {
                return string.Format("x:{0} y:{1} w:{2}, h:{3}", X, Y, Width, Height);
            }

            public static BoundingBox ToBoundingBox(Rectangle rectangle)
            {
                return new BoundingBox(rectangle.X, rectangle.X + rectangle.Width, rectangle.Y, rectangle.Y + rectangle.Height);
            }

            public static Rectangle FromBoundingBox(BoundingBox box)
            {
                // BoundingBox arguments go in the order MinX, MaxX, MinY, MaxY, as ToBoundingBox
                // shows.
                return new Rectangle(box.MinX, box.MinY, box.MaxX - box.MinX, box.MaxY - box.MinY);
            }

            public static bool Overlaps(Rectangle first, Rectangle second)
            {
                // Strict comparisons mean rectangles that only share an edge do not overlap.
                return (first.X < second.X + second.Width && first.X + first.Width > second.X && first.Y < second.Y + second.Height && first.Y + first.Height > second.Y);
            }

            public static Rectangle Expand(Rectangle rectangle, double x, double y)
            {
                double minx = Math.Min(rectangle.X, x);
                double miny = Math.Min(rectangle.Y, y);
                double maxx = Math.Max(rectangle.X + rectangle.Width, x + rectangle.Width);
                double maxy = Math.Max(rectangle.Y + rectangle.Height, y + rectangle.Height);

                double width = Math.Abs(maxx - minx);
                double height = Math.Abs(maxy - miny);

                return new Rectangle(minx, miny, width, height);
            }

            public static bool Inside(Rectangle rectangle, double x, double y)
            {
                // Inclusive on every edge, so a point on the border counts as inside.
                return x <= (rectangle.X + rectangle.Width) && x >= (rectangle.X) && y <= rectangle.Y + rectangle.Height && y >= rectangle.Y;
            }
        }

        /// <summary>
        /// A struct is enough because it only holds a reference to the rectangle and the item.
        /// Copies made when it is added to lists or passed around share the same rectangle.
        /// </summary>
        private struct ItemWrapper
        {
            public T Item { get; set; }
            public Rectangle Rectangle { get; set; }

        }



    }
}

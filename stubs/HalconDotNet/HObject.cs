// Stand-in for HALCON's HObject (HALCON is not served by any registry here): an image (byte
// planes, one or three channels, with an optional domain) or a tuple of regions (pixel sets).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace HalconDotNet
{
    public class HObject : IDisposable
    {
        internal int Width;
        internal int Height;
        /// <summary>Image channels, row by row; null for regions.</summary>
        internal byte[][] Planes;
        /// <summary>The image's reduced domain (X = column, Y = row); null for the full image.</summary>
        internal HashSet<Point> Domain;
        /// <summary>The regions of a region tuple; null for images.</summary>
        internal List<HashSet<Point>> Regions;

        internal static HObject Image(int width, int height, byte[][] planes)
        {
            return new HObject { Width = width, Height = height, Planes = planes };
        }

        internal static HObject Region(IEnumerable<HashSet<Point>> regions)
        {
            return new HObject { Regions = regions.ToList() };
        }

        public HObject Clone()
        {
            return new HObject
            {
                Width = Width,
                Height = Height,
                Planes = Planes?.Select(p => (byte[])p.Clone()).ToArray(),
                Domain = Domain == null ? null : new HashSet<Point>(Domain),
                Regions = Regions?.Select(r => new HashSet<Point>(r)).ToList()
            };
        }

        public int CountObj()
        {
            return Regions != null ? Regions.Count : Planes != null ? 1 : 0;
        }

        /// <summary>
        /// The index-th region, counted from 1.
        /// </summary>
        public HObject this[int index]
        {
            get { return Region(new[] { Regions[index - 1] }); }
        }

        public bool IsInitialized()
        {
            return Planes != null || Regions != null;
        }

        public void Dispose()
        {
            Planes = null;
            Domain = null;
            Regions = null;
        }
    }
}

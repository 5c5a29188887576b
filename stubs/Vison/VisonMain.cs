// Stand-in for the recipe vision engine (JALRAVIO.Vison), which cannot run here: it measures the
// image itself. RunAction adds the colour detection (channel means) and one dark-spot detection
// (pixels darker than the recipe parameter DarkThreshold), and marks a uniform image empty and a
// failed run as an error. SilkScreenBrokenCheck finds a break as a fully white row.
using HalconDotNet;
using JALRAVIO.Core;
using JALRAVIO.EditVison.Core;
using JALRAVIO.Entity;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace JALRAVIO.Vison
{
    public class VisonMain
    {
        protected List<ConfigItemEntity> Parameters = new List<ConfigItemEntity>();

        public OperatorRecipe OperatorRecipe { get; set; }

        public HalconProcedures Halcon { get; } = new HalconProcedures();

        /// <summary>
        /// Nothing to load from the recipe's parameter folders and file: the parameters come
        /// through SetParamDef.
        /// </summary>
        public void Load(HTuple[] paths)
        {
        }

        public void SetParamDef(List<ConfigItemEntity> parameters)
        {
            Parameters = parameters;
        }
    }

    public class VisonRun : VisonMain
    {
        const int EmptyGrayRange = 5;

        public void LoadRecipeDll(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("配方文件不存在 " + path, path);
            }
        }

        /// <summary>
        /// Nothing to apply: the parameters are read on each run.
        /// </summary>
        public void SetRecipParameter()
        {
        }

        /// <summary>
        /// Nothing to warm up here.
        /// </summary>
        public void PretreatmentImage(HObject image)
        {
        }

        public void DisposeVision()
        {
        }

        public void RunAction(Cell cell, int timeOut, bool flag)
        {
            try
            {
                HObject image = cell.Image;
                int count = image.Width * image.Height;
                byte[][] p = image.Planes;
                double[] sums = new double[6];
                int min = 255, max = 0;
                int threshold = Convert.ToInt32(Parameters.Find(a => a.Label == "DarkThreshold")?.Value ?? "50");
                HashSet<Point> dark = new HashSet<Point>();
                for (int i = 0; i < count; i++)
                {
                    int r = p[0][i], g = p[Math.Min(1, p.Length - 1)][i], b = p[Math.Min(2, p.Length - 1)][i];
                    int high = Math.Max(r, Math.Max(g, b)), low = Math.Min(r, Math.Min(g, b));
                    double hue = high == low ? 0 : high == r ? 60.0 * (g - b) / (high - low) : high == g ? 120 + 60.0 * (b - r) / (high - low) : 240 + 60.0 * (r - g) / (high - low);
                    sums[0] += (hue < 0 ? hue + 360 : hue) * 255 / 360;
                    sums[1] += high == 0 ? 0 : (high - low) * 255.0 / high;
                    sums[2] += high;
                    sums[3] += r;
                    sums[4] += g;
                    sums[5] += b;
                    int gray = (r + g + b) / 3;
                    min = Math.Min(min, gray);
                    max = Math.Max(max, gray);
                    if (gray < threshold)
                    {
                        dark.Add(new Point(i % image.Width, i / image.Width));
                    }
                }
                CellDetection color = new CellDetection { Name = "颜色检测" };
                string[] names = { "H值", "S值", "V值", "R值", "G值", "B值" };
                for (int i = 0; i < names.Length; i++)
                {
                    color.Items.Add(new CellDetectionItem { Name = names[i], Value = new HTuple(sums[i] / count) });
                }
                cell.Detections.Add(color);
                cell.IsEmpty = max - min <= EmptyGrayRange;
                if (!cell.IsEmpty)
                {
                    CellDetection spot = new CellDetection { Name = "黑斑" };
                    spot.Items.Add(new CellDetectionItem { Name = "面积", Value = new HTuple(dark.Count) });
                    if (dark.Count > 0)
                    {
                        cell.SmallImage = HObject.Region(new[] { dark });
                        spot.Items.Add(new CellDetectionItem { Name = "区域", Value = cell.SmallImage });
                    }
                    cell.Detections.Add(spot);
                }
            }
            catch (Exception)
            {
                cell.IsErr = true;
            }
        }
    }

    public class HalconProcedures
    {
        public HalconExport Export { get; } = new HalconExport();
    }

    public class HalconExport
    {
        /// <summary>
        /// Sets result to the first fully white row, the sign of a break; leaves it as it is when
        /// there is none.
        /// </summary>
        public void SilkScreenBrokenCheck(HObject image, ref HObject result)
        {
            for (int y = 0; y < image.Height; y++)
            {
                int row = y;
                if (Enumerable.Range(0, image.Width).All(x => image.Planes.All(plane => plane[row * image.Width + x] == 255)))
                {
                    result = HObject.Region(new[] { new HashSet<Point>(Enumerable.Range(0, image.Width).Select(x => new Point(x, row))) });
                    return;
                }
            }
        }
    }
}

// Stand-in for HALCON's HOperatorSet (HALCON is not served by any registry here): the operators
// this program calls, done for real on the pixels of HObject. png and jpg go through
// System.Drawing; hobj is this replacement's own raw format.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public static class HOperatorSet
    {
        const string HobjMagic = "HOBJ";

        public static void GenImageConst(out HObject image, HTuple type, HTuple width, HTuple height)
        {
            // The type argument is ignored and the image is always one byte channel of zeros,
            // whereas HALCON makes the pixel type it names.
            image = HObject.Image(width.I, height.I, new[] { new byte[width.I * height.I] });
        }

        public static void ReadImage(out HObject image, HTuple fileName)
        {
            string file = fileName.Values[0].ToString();
            if (file.EndsWith(".hobj", StringComparison.OrdinalIgnoreCase))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
                {
                    if (reader.ReadString() != HobjMagic)
                    {
                        throw new IOException("not an hobj image: " + file);
                    }
                    int width = reader.ReadInt32(), height = reader.ReadInt32(), channels = reader.ReadInt32();
                    image = HObject.Image(width, height, Enumerable.Range(0, channels).Select(c => reader.ReadBytes(width * height)).ToArray());
                }
                return;
            }
            using (Bitmap bitmap = new Bitmap(file))
            {
                int width = bitmap.Width, height = bitmap.Height;
                // Every file other than hobj gives three channels here, even a grey one, where
                // HALCON reads a grey image as one channel.
                byte[][] planes = { new byte[width * height], new byte[width * height], new byte[width * height] };
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[data.Stride];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        // 24bpp rows hold blue, green, red.
                        planes[0][y * width + x] = row[x * 3 + 2];
                        planes[1][y * width + x] = row[x * 3 + 1];
                        planes[2][y * width + x] = row[x * 3];
                    }
                }
                bitmap.UnlockBits(data);
                image = HObject.Image(width, height, planes);
            }
        }

        /// <summary>
        /// Writes png, jpg (jpeg) or hobj; the format's extension is appended to a bare name.
        /// </summary>
        public static void WriteImage(HObject image, HTuple format, HTuple fillColor, HTuple fileName)
        {
            string type = format.Values[0].ToString().ToLowerInvariant();
            string file = fileName.Values[0].ToString();
            if (!file.EndsWith("." + type, StringComparison.OrdinalIgnoreCase))
            {
                file += "." + type;
            }
            if (type == "hobj")
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
                {
                    writer.Write(HobjMagic);
                    writer.Write(image.Width);
                    writer.Write(image.Height);
                    writer.Write(image.Planes.Length);
                    foreach (byte[] plane in image.Planes)
                    {
                        writer.Write(plane);
                    }
                }
                return;
            }
            using (Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                byte[] row = new byte[data.Stride];
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            // The domain and fillColor are ignored and every pixel is written,
                            // whereas HALCON fills pixels outside the domain with fillColor.
                            row[x * 3 + 2 - c] = image.Planes[Math.Min(c, image.Planes.Length - 1)][y * image.Width + x];
                        }
                    }
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, data.Stride);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(file, type == "png" ? ImageFormat.Png : ImageFormat.Jpeg);
            }
        }

        public static void GetImageSize(HObject image, out HTuple width, out HTuple height)
        {
            width = image.Width;
            height = image.Height;
        }

        /// <summary>
        /// Resizes by the factors, taking the nearest source pixel.
        /// </summary>
        public static void ZoomImageFactor(HObject image, out HObject imageZoomed, HTuple scaleWidth, HTuple scaleHeight, HTuple interpolation)
        {
            int width = Math.Max(1, (int)Math.Round(image.Width * scaleWidth.D));
            int height = Math.Max(1, (int)Math.Round(image.Height * scaleHeight.D));
            // The interpolation argument is ignored, so the result is always nearest-neighbour,
            // unlike HALCON, which applies the interpolation it is given.
            imageZoomed = HObject.Image(width, height, image.Planes.Select(plane =>
            {
                byte[] zoomed = new byte[width * height];
                for (int i = 0; i < zoomed.Length; i++)
                {
                    int x = Math.Min(image.Width - 1, (int)(i % width / scaleWidth.D));
                    int y = Math.Min(image.Height - 1, (int)(i / width / scaleHeight.D));
                    zoomed[i] = plane[y * image.Width + x];
                }
                return zoomed;
            }).ToArray());
        }

        /// <summary>
        /// Grey value * mult + add, clamped to a byte.
        /// </summary>
        public static void ScaleImage(HObject image, out HObject imageScaled, HTuple mult, HTuple add)
        {
            imageScaled = HObject.Image(image.Width, image.Height, image.Planes.Select(plane =>
                plane.Select(g => (byte)Math.Max(0, Math.Min(255, Math.Round(g * mult.D + add.D)))).ToArray()).ToArray());
        }

        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            HashSet<Point> points = new HashSet<Point>();
            for (int y = (int)Math.Round(row1.D); y <= (int)Math.Round(row2.D); y++)
            {
                for (int x = (int)Math.Round(column1.D); x <= (int)Math.Round(column2.D); x++)
                {
                    points.Add(new Point(x, y));
                }
            }
            rectangle = HObject.Region(new[] { points });
        }

        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            imageReduced = HObject.Image(image.Width, image.Height, image.Planes);
            // The new domain is the region alone and any earlier domain is dropped, whereas HALCON
            // intersects the region with the image's old domain.
            imageReduced.Domain = new HashSet<Point>(region.Regions.SelectMany(r => r));
        }

        /// <summary>
        /// Cuts the image down to its domain's bounding box, kept inside the image.
        /// </summary>
        public static void CropDomain(HObject image, out HObject imagePart)
        {
            HashSet<Point> domain = image.Domain ?? new HashSet<Point> { new Point(0, 0), new Point(image.Width - 1, image.Height - 1) };
            int left = Math.Max(0, domain.Min(p => p.X)), top = Math.Max(0, domain.Min(p => p.Y));
            int right = Math.Min(image.Width - 1, domain.Max(p => p.X)), bottom = Math.Min(image.Height - 1, domain.Max(p => p.Y));
            int width = right - left + 1, height = bottom - top + 1;
            imagePart = HObject.Image(width, height, image.Planes.Select(plane =>
            {
                byte[] part = new byte[width * height];
                for (int y = 0; y < height; y++)
                {
                    Array.Copy(plane, (top + y) * image.Width + left, part, y * width, width);
                }
                return part;
            }).ToArray());
        }

        /// <summary>
        /// For each region a circle holding all its pixels, centred on its bounding box.
        /// </summary>
        public static void SmallestCircle(HObject regions, out HTuple row, out HTuple column, out HTuple radius)
        {
            row = new HTuple();
            column = new HTuple();
            radius = new HTuple();
            foreach (HashSet<Point> region in regions.Regions)
            {
                // The bounding-box centre can give a larger circle than HALCON's smallest
                // enclosing circle.
                double y = (region.Min(p => p.Y) + region.Max(p => p.Y)) / 2.0;
                double x = (region.Min(p => p.X) + region.Max(p => p.X)) / 2.0;
                row.Append(y);
                column.Append(x);
                radius.Append(region.Max(p => Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y))));
            }
        }

        public static void DilationRectangle1(HObject region, out HObject regionDilation, HTuple width, HTuple height)
        {
            int w = width.I, h = height.I;
            regionDilation = HObject.Region(region.Regions.Select(r => new HashSet<Point>(
                r.SelectMany(p => Enumerable.Range(0, w * h).Select(i => new Point(p.X + i % w - w / 2, p.Y + i / w - h / 2))))));
        }

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            HashSet<Point> removed = new HashSet<Point>(sub.Regions.SelectMany(r => r));
            regionDifference = HObject.Region(region.Regions.Select(r => new HashSet<Point>(r.Where(p => !removed.Contains(p)))));
        }

        /// <summary>
        /// Paints the regions' pixels into the image in place, one grey value per channel.
        /// </summary>
        public static void OverpaintRegion(HObject image, HObject region, HTuple grayval, HTuple type)
        {
            // The type argument is ignored and the whole region is always filled, whereas HALCON
            // paints only the border when it is 'margin'.
            foreach (Point p in region.Regions.SelectMany(r => r))
            {
                if (p.X >= 0 && p.Y >= 0 && p.X < image.Width && p.Y < image.Height)
                {
                    for (int c = 0; c < image.Planes.Length; c++)
                    {
                        image.Planes[c][p.Y * image.Width + p.X] = Convert.ToByte(grayval.Values[Math.Min(c, grayval.Length - 1)]);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the tuple as text, one value a line.
        /// </summary>
        public static void WriteTuple(HTuple tuple, HTuple fileName)
        {
            File.WriteAllLines(fileName.Values[0].ToString(), tuple.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }
    }
}

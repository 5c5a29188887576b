using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace JALRAVIO.Entity
{
    /// <summary>
    /// One solar cell on its way through the station: its images, what vision found, its grade
    /// and the signals sent for it.
    /// </summary>
    public class Cell
    {
        public string ID { get; set; }

        /// <summary>
        /// Index of the cell's colour in the cell config.
        /// </summary>
        public int Color { get; set; }

        public double ColorValue { get; set; }

        public int ColorSignel { get; set; }

        public int QualitySignel { get; set; }

        public string QualityName { get; set; }

        /// <summary>
        /// The defect that set the grade; null for a good cell.
        /// </summary>
        public string DefectType { get; set; }

        public double defectSize { get; set; }

        /// <summary>
        /// Every defect type found.
        /// </summary>
        public List<string> DetectedDef { get; set; } = new List<string>();

        public bool IsMix { get; set; }

        public bool IsEmpty { get; set; }

        public bool IsErr { get; set; }

        public bool IsBurstBoard { get; set; }

        public string AOI_ID { get; set; }

        public CellFilePath SavePath { get; set; } = new CellFilePath();

        public List<CellDetection> Detections { get; set; } = new List<CellDetection>();

        /// <summary>
        /// The image vision works on.
        /// </summary>
        public HObject Image { get; set; }

        /// <summary>
        /// The image as the camera took it.
        /// </summary>
        public HObject RealImage { get; set; }

        /// <summary>
        /// The defect region after vision, its crop after post-processing.
        /// </summary>
        public HObject SmallImage { get; set; }

        public TimeSpan TwoTrgTimeSpan { get; set; }

        public TimeSpan GetImageTime { get; set; }

        public TimeSpan VisionTime { get; set; }

        public TimeSpan ScreenTime { get; set; }

        public Stopwatch Stopwatch { get; } = new Stopwatch();
    }

    /// <summary>
    /// The result of one detection of the recipe.
    /// </summary>
    public class CellDetection
    {
        public string Name { get; set; }

        public List<CellDetectionItem> Items { get; set; } = new List<CellDetectionItem>();
    }

    /// <summary>
    /// One measured item; Value is an HTuple number or an HObject region.
    /// </summary>
    public class CellDetectionItem
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Where a cell's data and images are saved.
    /// </summary>
    public class CellFilePath
    {
        public string Folder { get; set; }

        public string DataFloder { get; set; }

        public string ImageName { get; set; }

        /// <summary>
        /// Compressed image, without extension; null when none is saved.
        /// </summary>
        public string ZipImagePath { get; set; }

        /// <summary>
        /// Small defect image, without extension; null when none is saved.
        /// </summary>
        public string SmallImagePath { get; set; }
    }
}

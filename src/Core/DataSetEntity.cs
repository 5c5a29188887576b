/*
 * Keeps shift statistics in memory for display and saving. Add counts a cell by grade and by
 * defect type and rebuilds a single data row from it. The Get methods report the counts in the
 * order of the labels in Config.XMLConfig.CellConfig. AddCellInfo parses the controller's text
 * into key and value lists that the named getters read. Each read and write of the counters and
 * lists locks this instance, which LoadConfigFile.SaveDataSet also locks while binary-serializing
 * it; only strings and ints are held, so no image data is written.
 */
using HalconDotNet;
using JALRAVIO.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace JALRAVIO.Core
{
    /// <summary>
    /// Statistics of the current shift: counts per grade and per defect type, the data row of the
    /// last cell added, and the latest cell information from the line controller.
    /// </summary>
    [Serializable]
    public class DataSetEntity
    {
        /// <summary>
        /// Counts every cell added, including those without a grade, so it can exceed the sum of
        /// the grade counts and is the divisor for percentages.
        /// </summary>
        private int total;
        /// <summary>
        /// Keyed by label text; null or empty labels are never counted.
        /// </summary>
        private readonly Dictionary<string, int> qualityCounts = new Dictionary<string, int>();
        private readonly Dictionary<string, int> defectCounts = new Dictionary<string, int>();
        /// <summary>
        /// defectHeads and defectValues are parallel, entry for entry, and hold only the last cell
        /// added.
        /// </summary>
        private readonly List<string> defectHeads = new List<string>();
        private readonly List<string> defectValues = new List<string>();
        /// <summary>
        /// Parallel lists filled by AddCellInfo; index i of each forms one pair.
        /// </summary>
        private readonly List<string> infoKeys = new List<string>();
        private readonly List<string> infoValues = new List<string>();

        public void Add(Cell cell)
        {
            lock (this)
            {
                total++;
                Count(qualityCounts, cell.QualityName);
                Count(defectCounts, cell.DefectType);
                defectHeads.Clear();
                defectValues.Clear();
                // Each row starts with the three fixed heads, matched by ID, grade and defect type
                // in the values.
                defectHeads.AddRange(new[] { "ID", "质量等级", "降级类型" });
                defectValues.AddRange(new[] { cell.ID, cell.QualityName, cell.DefectType });
                foreach (CellDetection detection in cell.Detections)
                {
                    // Only numeric HTuple items become columns; HObject regions are skipped. A
                    // detection "Crack" with item "Area" gives the head "CrackArea".
                    foreach (CellDetectionItem item in detection.Items.Where(a => a.Value is HTuple))
                    {
                        defectHeads.Add(detection.Name + item.Name);
                        // The invariant culture keeps the decimal point a dot whatever the
                        // machine's locale.
                        defectValues.Add(((HTuple)item.Value).D.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// A good cell has a null DefectType, so it raises total but no defect count.
        /// </summary>
        private static void Count(Dictionary<string, int> counts, string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                // CountOf gives 0 for a missing key, so the first occurrence stores 1.
                counts[key] = CountOf(counts, key) + 1;
            }
        }

        public void Clear()
        {
            // Cell info from the controller is left as it is; only the counts and the last row are
            // reset.
            lock (this)
            {
                total = 0;
                qualityCounts.Clear();
                defectCounts.Clear();
                defectHeads.Clear();
                defectValues.Clear();
            }
        }

        private static List<string> QualityLabels()
        {
            // Labels are read on each call, so a config change shows at the next read; counts
            // under labels no longer in the config stay stored but are not reported.
            return Config.XMLConfig.CellConfig.Qualitys.Select(a => a.Label).ToList();
        }

        /// <summary>
        /// "总数", then each quality label of the cell config.
        /// </summary>
        public List<string> GetTotalHeads()
        {
            return new[] { "总数" }.Concat(QualityLabels()).ToList();
        }

        public List<string> GetTotalValues()
        {
            lock (this)
            {
                return new[] { total.ToString() }.Concat(QualityLabels().Select(a => CountOf(qualityCounts, a).ToString())).ToList();
            }
        }

        public List<string> GetTotalPercentValues()
        {
            lock (this)
            {
                // With total 8 and a grade count of 3 the entry is "37.50%"; with total 0 every
                // entry is "0.00%".
                return new[] { total.ToString() }.Concat(QualityLabels().Select(a =>
                    (total == 0 ? 0 : CountOf(qualityCounts, a) * 100.0 / total).ToString("0.00", CultureInfo.InvariantCulture) + "%")).ToList();
            }
        }

        private static int CountOf(Dictionary<string, int> counts, string key)
        {
            int count;
            counts.TryGetValue(key, out count);
            return count;
        }

        /// <summary>
        /// The defect types in use in the cell config.
        /// </summary>
        public List<string> GetDefectPointHeads()
        {
            // Needs no lock, as it reads only the config; only defect types marked Used appear.
            return Config.XMLConfig.CellConfig.Defects.Where(a => a.Used).Select(a => a.TypeLabel).ToList();
        }

        public List<string> GetDefectPointValues()
        {
            lock (this)
            {
                return GetDefectPointHeads().Select(a => CountOf(defectCounts, a).ToString()).ToList();
            }
        }

        /// <summary>
        /// Heads of the last cell's row: ID, grade, defect, then its numeric detection items.
        /// </summary>
        public List<string> GetDefectValuesHead()
        {
            lock (this)
            {
                // A copy is returned so the caller's list is not changed by a later Add.
                return defectHeads.ToList();
            }
        }

        public List<string> GetDefectValues()
        {
            lock (this)
            {
                return defectValues.ToList();
            }
        }

        /// <summary>
        /// Takes the controller's cell information, key=value pairs joined by commas, in place of
        /// the last.
        /// </summary>
        public void AddCellInfo(string info)
        {
            lock (this)
            {
                infoKeys.Clear();
                infoValues.Clear();
                // Splitting at the first '=' only keeps later ones in the value: "Guan=1,
                // X=3=4,bad" gives Guan→1 and X→3=4, and "bad" is dropped. Text with no pair
                // leaves HasInfo false.
                foreach (string[] pair in info.Split(',').Select(a => a.Split(new[] { '=' }, 2)).Where(a => a.Length == 2))
                {
                    infoKeys.Add(pair[0].Trim());
                    infoValues.Add(pair[1].Trim());
                }
            }
        }

        public bool HasInfo
        {
            get
            {
                lock (this)
                {
                    return infoKeys.Count > 0;
                }
            }
        }

        public List<string> GetCellInfoHeads()
        {
            lock (this)
            {
                return infoKeys.ToList();
            }
        }

        public List<string> GetCellInfoValues()
        {
            lock (this)
            {
                return infoValues.ToList();
            }
        }

        private string GetInfo(string key)
        {
            lock (this)
            {
                // Keys match case-sensitively; with a repeated key the first pair wins, and a
                // missing key gives an empty string.
                int index = infoKeys.IndexOf(key);
                return index < 0 ? string.Empty : infoValues[index];
            }
        }

        /// <summary>
        /// These getters read fixed keys of the controller's info and return an empty string when
        /// that key was not sent.
        /// </summary>
        public string GetGuan()
        {
            return GetInfo("Guan");
        }

        public string GetZhou()
        {
            return GetInfo("Zhou");
        }

        public string GetX()
        {
            return GetInfo("X");
        }

        public string GetY()
        {
            return GetInfo("Y");
        }

        public string GetWaferID()
        {
            return GetInfo("WaferID");
        }
    }
}

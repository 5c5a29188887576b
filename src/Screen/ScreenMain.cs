using HalconDotNet;
using JALRAVIO.Core;
using JALRAVIO.Entity;
using System;
using System.Linq;

namespace JALRAVIO.Screen
{
    /// <summary>
    /// Grades a cell from its detections against the cell config.
    /// </summary>
    public class ScreenMain
    {
        /// <summary>
        /// Each defect type in use, in config order, is found when its detection has an item that
        /// reaches the type's threshold. The first found sets the defect and the grade: the
        /// quality labelled like the defect, else the last quality. The colour is the first whose
        /// Value is not below the V value, else the last.
        /// </summary>
        public void ScreenAll(Cell cell)
        {
            CellConfigEntity cellConfig = Config.XMLConfig.CellConfig;
            foreach (DefectConfigEntity defect in cellConfig.Defects.Where(a => a.Used))
            {
                CellDetection detection = cell.Detections.Find(a => a.Name == defect.TypeLabel);
                HTuple value = detection == null ? null : defect.Items
                    .Select(limit => detection.Items.Find(a => a.Name == limit.Label && a.Value is HTuple && ((HTuple)a.Value).D >= Convert.ToDouble(limit.Value)))
                    .FirstOrDefault(a => a != null)?.Value as HTuple;
                if (value == null)
                {
                    continue;
                }
                cell.DetectedDef.Add(defect.TypeLabel);
                if (cell.DefectType == null)
                {
                    cell.DefectType = defect.TypeLabel;
                    cell.defectSize = value.D;
                    cell.QualityName = (cellConfig.Qualitys.Find(a => a.Label == defect.TypeLabel) ?? cellConfig.Qualitys.Last()).Label;
                }
            }
            CellDetectionItem colorValue = cell.Detections.Find(a => a.Name == "颜色检测")?.Items.Find(a => a.Name.Contains("V"));
            if (colorValue != null && cellConfig.Colors.Count > 0)
            {
                cell.ColorValue = ((HTuple)colorValue.Value).D;
                int index = cellConfig.Colors.FindIndex(a => Convert.ToDouble(a.Value) >= cell.ColorValue);
                cell.Color = index < 0 ? cellConfig.Colors.Count - 1 : index;
            }
        }
    }
}

using JALRAVIO.EditVison.Core;
using JALRAVIO.Entity;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JALRAVIO.Core
{
    /// <summary>
    /// The station's configuration, read from Config/XMLConfig.xml. CellConfig and WarnConfig are
    /// also reached under their older names cellConfigEntity and warningConfig: one object each.
    /// </summary>
    public class XMLConfig
    {
        public string CurrentRecipe { get; set; }

        public OperatorRecipe OperatorRecipe { get; set; } = new OperatorRecipe();

        public CellConfigEntity CellConfig { get; set; } = new CellConfigEntity();

        [XmlIgnore]
        public CellConfigEntity cellConfigEntity
        {
            get { return CellConfig; }
        }

        public WarningConfig WarnConfig { get; set; } = new WarningConfig();

        [XmlIgnore]
        public WarningConfig warningConfig
        {
            get { return WarnConfig; }
        }

        public DataConfigs DataConfigs { get; set; } = new DataConfigs();

        /// <summary>
        /// Recipe extras; null when the recipe has none.
        /// </summary>
        public ReicpeExtendConfigs ReicpeExtendConfigs { get; set; }

        /// <summary>
        /// Statistics of the current shift, kept in their own file (LoadConfigFile.SaveDataSet).
        /// </summary>
        [XmlIgnore]
        public DataSetEntity DataSetEntity { get; set; } = new DataSetEntity();

        [XmlIgnore]
        public CellBuffer CellBuffer { get; } = new CellBuffer();
    }

    /// <summary>
    /// A labelled value; for qualities and colours BigGroup is the signal number sent to the
    /// controller, and a colour's Value is the highest V value it takes.
    /// </summary>
    public class ConfigItemEntity
    {
        [XmlAttribute]
        public string Label { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public string BigGroup { get; set; }
    }

    public class CellConfigEntity
    {
        public List<ConfigItemEntity> Qualitys { get; set; } = new List<ConfigItemEntity>();

        public List<ConfigItemEntity> Colors { get; set; } = new List<ConfigItemEntity>();

        public List<DefectConfigEntity> Defects { get; set; } = new List<DefectConfigEntity>();
    }

    /// <summary>
    /// One defect type; each item's Label names a detection item and its Value is the threshold
    /// at which the defect is found.
    /// </summary>
    public class DefectConfigEntity
    {
        [XmlAttribute]
        public string TypeLabel { get; set; }

        [XmlAttribute]
        public string Group { get; set; }

        [XmlAttribute]
        public bool Used { get; set; }

        public List<ConfigItemEntity> Items { get; set; } = new List<ConfigItemEntity>();
    }

    /// <summary>
    /// Which grades empty, mixed and failed cells get, and whether they join the statistics.
    /// </summary>
    public class DataConfigs
    {
        public string EmptyCellAs { get; set; }

        public string MixCellAs { get; set; }

        public string ErrCellAs { get; set; }

        public bool IsContentEmpty { get; set; }

        public bool IsContentErr { get; set; }

        public bool IsContentMix { get; set; }
    }

    public class ReicpeExtendConfigs
    {
        public bool UseBurstBoard { get; set; }
    }

    public class WarningConfig
    {
        public bool IsUse { get; set; }

        public bool IsSoftStop { get; set; }

        /// <summary>
        /// Number of recent cells kept for the rules.
        /// </summary>
        public int MaxCount { get; set; } = 100;

        public bool IsAutoResetErrSingle { get; set; }

        /// <summary>
        /// Milliseconds before a stop is lifted again.
        /// </summary>
        public int AutoResetErrSingleDTime { get; set; }

        public bool SingleWarn { get; set; }

        public List<WarningWays> Defects { get; set; } = new List<WarningWays>();
    }

    /// <summary>
    /// One alarm rule.
    /// </summary>
    public class WarningWays
    {
        [XmlAttribute]
        public bool IsUse { get; set; }

        /// <summary>
        /// "挡位类型" counts a grade, "缺陷类型" a defect type, anything else every defective cell.
        /// </summary>
        [XmlAttribute]
        public string WayType { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public bool IsUseTimeControl { get; set; }

        [XmlAttribute]
        public int TotolTime { get; set; }

        /// <summary>
        /// A TimeType name; text that does not parse counts as minutes.
        /// </summary>
        [XmlAttribute]
        public string TimeType { get; set; }

        [XmlAttribute]
        public bool IsUseMaxControl { get; set; }

        [XmlAttribute]
        public int MaxCount { get; set; }

        [XmlAttribute]
        public bool IsContainMix { get; set; }

        /// <summary>
        /// Count at which the rule fires.
        /// </summary>
        [XmlAttribute]
        public int DefCount { get; set; }

        [XmlIgnore]
        public int CurrCount { get; set; }

        /// <summary>
        /// "是" shows a message box when the rule fires.
        /// </summary>
        [XmlAttribute]
        public string IsShow { get; set; }

        /// <summary>
        /// "报警信号", "停机信号" or "同时发送".
        /// </summary>
        [XmlAttribute]
        public string WarningType { get; set; }

        /// <summary>
        /// A UserGroup name: the group that may acknowledge the message box.
        /// </summary>
        [XmlAttribute]
        public string UserGroup { get; set; }

        [XmlAttribute]
        public bool IsSingelWarning { get; set; }
    }

    /// <summary>
    /// Units of WarningWays.TotolTime. No member is 0, so a text that does not parse falls to the
    /// default of minutes.
    /// </summary>
    public enum TimeType
    {
        小时 = 1,
        分钟,
        秒
    }

    /// <summary>
    /// What the alarm rules remember of a cell.
    /// </summary>
    public class HistoryCellData
    {
        public string ID { get; set; }

        public int Color { get; set; }

        public string DefectType { get; set; }

        public List<string> DetectedDefect { get; set; }

        public bool IsMix { get; set; }

        public string QualityName { get; set; }

        /// <summary>
        /// When the cell was recorded: the moment this object is created.
        /// </summary>
        public DateTime Time { get; set; } = DateTime.Now;
    }

    /// <summary>
    /// Look-back buffer of the latest cells; the oldest is dropped past MaxCount.
    /// </summary>
    public class CellBuffer
    {
        const int MaxCount = 20;
        private readonly Queue<Cell> cells = new Queue<Cell>();

        public void Enqueue(Cell cell)
        {
            lock (cells)
            {
                cells.Enqueue(cell);
                if (cells.Count > MaxCount)
                {
                    cells.Dequeue();
                }
            }
        }
    }
}

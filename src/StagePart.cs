/*
 * Runs one inspection station. Trigger signals from the comm control become cells, and each cell
 * passes through four worker threads joined by blocking queues: acquire, vision, screening, then
 * post-processing. Post-processing saves statistics, CSV files and images, updates warning rules
 * and raises the UI events. Shared state is touched from several threads. This includes the
 * per-shift data set in Config, the colour-mean tuples, the warning history and counters, the
 * plugin result slot and the last image size. A timer prunes old image folders every ten minutes,
 * and shift changes clear the statistics through CheckShifts.
 */
using JALRAVIO.Core;
using JALRAVIO.Cameras;
using JALRAVIO.Cpp;
using JALRAVIO.Screen;
using JALRAVIO.Tools;
using JALRAVIO.EditVison.Core;
using JALRAVIO.Entity;
using JALRAVIO.Entity.Cameras;
using JALRAVIO.Vison;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using JALRAVIO.Plugs;
using log4net;
using JALRAVIO.Parts;
using JALRAVIO.Authorization;
using UserPrivilege = JALRAVIO.Core.UserPrivilege;

namespace JALRAVIO.AOIStagePart
{
    /// <summary>
    /// Owns the camera, the comm control, the vision runner and the screener. The public members
    /// let the UI start and stop the line, request extra images and drive simulated runs.
    /// </summary>
    public class StagePart
    {
        private AOIStagePartSetting _stagePartSetting;
        private static ILog Logger;
        private Msg Mess;
        /// <summary>
        /// Folder where the six colour-mean tuples are written. It is the recipe's grid parameter
        /// path followed by "/Means/", so each recipe keeps its own means.
        /// </summary>
        string CellTypeMeanFolder;

        /// <summary>
        /// Construction order matters. The recipe must load first, because FirstRun warms up the
        /// loaded vision. The worker threads start only after the devices are wired. InitRecipe
        /// throws when no recipe is set or it fails to load, so the object is never created in that
        /// case.
        /// </summary>
        public StagePart()
        {
            Mess = Config.Messages;
            // Uses the recipe name already held in Config. InitRecipe runs later and may then
            // overwrite that name.
            CellTypeMeanFolder = FilePath.GetVisonDllGridParamPath(Config.OperatorRecipt.Name) + "/Means/";
            TextLogWriterSetting logSetting = new TextLogWriterSetting("stage", "stage", "stage.log");
            // The stage log may grow to five times the default file size before it rolls.
            logSetting.MaxFileSize = logSetting.MaxFileSize * 5;
            Logger = TextLogHelper.Create(logSetting);
            InitRecipe();
            if (InitDevices())
            {
                FirstRun();
                InitTask();
            }
            // Each Means slot starts as an empty tuple, which SaveColorMeans then appends to. The
            // slots are filled after the worker threads have started.
            for (int i = 0; i < Means.Length; i++)
            {
                Means[i] = new HTuple();
            }
            // Every pipeline queue reports its log text through ShowAndLog, so queue messages
            // reach both the log file and the message list.
            waitGetImageList.OutLogEvent += ShowAndLog;
            waitPretreatmentImageList.OutLogEvent += ShowAndLog;
            waitVisionList.OutLogEvent += ShowAndLog;
            waitScreenList.OutLogEvent += ShowAndLog;
            waitOtherList.OutLogEvent += ShowAndLog;
            if (Config.PlugHelp.Plug != null)
            {
                // The plugin pushes its latest result into PlugsResult. The screening thread later
                // takes it once through SetPlugValue.
                Config.PlugHelp.Plug.NewResultEvent += (o) =>
                {
                    PlugsResult = o;
                };
            }
            // Fires every 600000 ms, which is ten minutes. AutoReset makes it repeat until the
            // process ends. The timer is not stored anywhere.
            System.Timers.Timer deleteTimer = new System.Timers.Timer() { Interval = 600000, AutoReset = true };
            deleteTimer.Elapsed += (sender, e) =>
            {
                DeleteImage();
            };
            deleteTimer.Start();
        }

        /// <summary>
        /// Appends the H, S, V, R, G and B channel values of the cell's colour detection to Means,
        /// then rewrites the tuple files. Item names are compared after the channel suffix text is
        /// removed. A cell without that detection changes nothing.
        /// </summary>
        private void SaveColorMeans(Cell cell)
        {
            List<CellDetectionItem> items = new List<CellDetectionItem>();
            CellDetection cellDetection = cell.Detections.Where(a => a.Name == "颜色检测").FirstOrDefault();

            if (cellDetection != null)
            {
                items.Add(cellDetection.Items.Where(a => a.Name.Replace("通道平均", "") == "H值").FirstOrDefault());
                items.Add(cellDetection.Items.Where(a => a.Name.Replace("通道平均", "") == "S值").FirstOrDefault());
                items.Add(cellDetection.Items.Where(a => a.Name.Replace("通道平均", "") == "V值").FirstOrDefault());
                items.Add(cellDetection.Items.Where(a => a.Name.Replace("通道平均", "") == "R值").FirstOrDefault());
                items.Add(cellDetection.Items.Where(a => a.Name.Replace("通道平均", "") == "G值").FirstOrDefault());
                items.Add(cellDetection.Items.Where(a => a.Name.Replace("通道平均", "") == "B值").FirstOrDefault());

                // i moves forward for every channel, so each keeps its own slot when another is
                // missing.
                int i = 0;
                foreach (CellDetectionItem item in items)
                {
                    // The 500 limit is checked only on the first tuple. Once H holds 500 values,
                    // no channel grows any more, and SaveMeanFile stops rewriting the files.
                    if (item != null && Means[0].Length < 500 && i < Means.Length)
                    {
                        // The item value is read as an HTuple and its first double is taken. A
                        // value of another type throws out of this method.
                        Means[i].Append(((HTuple)item.Value).D);
                    }
                    i++;
                }
                SaveMeanFile();
            }
        }

        /// <summary>
        /// Six running tuples of per-cell colour means, in the order H, S, V, R, G, B.
        /// </summary>
        private HTuple[] Means = new HTuple[6];

        /// <summary>
        /// Rolling history of recent cells that the warning rules examine. Its length is capped at
        /// WarnConfig.MaxCount.
        /// </summary>
        private Queue<HistoryCellData> historyCellDatas { get; } = new Queue<HistoryCellData>();
        /// <summary>
        /// Per-rule count of cells seen since that rule last fired. It limits each rule to cells
        /// recorded after its previous alarm.
        /// </summary>
        private Dictionary<WarningWays, int> DicWarnCounts = new Dictionary<WarningWays, int>();

        /// <summary>
        /// Records the cell in the history, then checks every enabled warning rule against the
        /// recent cells. When rules fire, it sends the alarm signal, the error signal and the
        /// message box they require. The per-rule flags are ORed together, so one rule asking for a
        /// signal is enough.
        /// </summary>
        private void Warning(Cell cell)
        {
            HistoryCellData historyCellData = new HistoryCellData();
            historyCellData.ID = cell.ID;
            historyCellData.Color = cell.Color;
            historyCellData.DefectType = cell.DefectType;
            historyCellData.DetectedDefect = cell.DetectedDef;
            historyCellData.IsMix = cell.IsMix;
            historyCellData.QualityName = cell.QualityName;
            historyCellDatas.Enqueue(historyCellData);
            if (historyCellDatas.Count > Config.XMLConfig.WarnConfig.MaxCount)
            {
                historyCellDatas.Dequeue();
            }
            bool warn = false;
            bool singleWarn = false;
            string warnContent = "";
            bool IsShow = false;
            bool SignalWarn = false;
            bool SignErr = false;
            int WarnUser = 0;

            if (Config.XMLConfig.warningConfig.IsUse)
            {
                foreach (WarningWays warningWay in Config.XMLConfig.warningConfig.Defects)
                {
                    if (warningWay.IsUse)
                    {
                        #region MyRegion
                        if (DicWarnCounts.ContainsKey(warningWay))
                        {
                            DicWarnCounts[warningWay] += 1;
                        }
                        else
                        {
                            DicWarnCounts.Add(warningWay, 1);
                            
                        }
                        // A rule only looks back as far as the cells counted since it last fired.
                        // For example, with 40 cells in history and a counter of 3, only the
                        // newest 3 cells are checked.
                        int count = Math.Min(DicWarnCounts[warningWay], historyCellDatas.Count);

                        int countR = 0;
                        string controlReason = "";
                        List<HistoryCellData> historyCellDatasTemp = historyCellDatas.Skip(historyCellDatas.Count - count).Take(count).ToList();
                        if (warningWay.IsUseTimeControl)
                        {
                            // Minutes is the default unit. If TimeType does not parse, TryParse
                            // leaves the enum at its zero value. The default branch then keeps
                            // TotolTime × 60 seconds.
                            int totalTime = warningWay.TotolTime * 60;
                            TimeType timeType;
                            Enum.TryParse<TimeType>(warningWay.TimeType, out timeType);
                            switch (timeType)
                            {
                                case TimeType.小时:
                                        totalTime = warningWay.TotolTime * 60 * 60;
                                        break;
                                case TimeType.分钟:
                                        totalTime = warningWay.TotolTime * 60;
                                        break;
                                case TimeType.秒:
                                        totalTime = warningWay.TotolTime;
                                        break;
                                default:
                                    break;
                            }

                            // Keeps only cells recorded within totalTime seconds of now. For
                            // example, 5 minutes gives 300 s.
                            historyCellDatasTemp = historyCellDatasTemp.Where(o => (DateTime.Now - o.Time).TotalSeconds <= (totalTime)).ToList();
                            controlReason = string.Format("{0}{1}内,", warningWay.TotolTime, warningWay.TimeType);

                        }
                        if (warningWay.IsUseMaxControl)
                        {
                            controlReason += string.Format("连续{0}片中", warningWay.MaxCount);
                            // Keeps only the newest MaxCount cells. When fewer are available, all
                            // of them stay. For example, MaxCount 10 with 25 candidates leaves the
                            // last 10.
                            if (historyCellDatasTemp.Count >= warningWay.MaxCount)
                            {
                                historyCellDatasTemp = historyCellDatasTemp.Skip(historyCellDatasTemp.Count - warningWay.MaxCount).Take(warningWay.MaxCount).ToList();
                            }
                        }
                        // The rule kind selects what is counted. One kind matches the quality name
                        // and another matches a detected defect name. Any other kind counts cells
                        // that have a defect type, and it can also count mix cells.
                        switch (warningWay.WayType)
                        {
                            case "挡位类型":
                                countR = historyCellDatasTemp.Where(a => a.QualityName == warningWay.Type).Count();
                                controlReason += "档位[" + warningWay.Type + "]";
                                break;
                            case "缺陷类型":
                                countR = historyCellDatasTemp.Where(a => a.DetectedDefect.Contains(warningWay.Type)).Count();
                                controlReason += "缺陷[" + warningWay.Type + "]";
                                break;
                            default:
                                controlReason += "异常";
                                if (warningWay.IsContainMix)
                                {
                                    countR = historyCellDatasTemp.Where(a => (a.DefectType != null || a.IsMix)).Count();
                                    controlReason += "(含混片)";
                                }
                                else
                                {
                                    countR = historyCellDatasTemp.Where(a => (a.DefectType != null)).Count();
                                }
                                break;
                        }
                        controlReason += string.Format("数量达到{0}片", countR);
                        warningWay.CurrCount = countR;
                        // A rule fires when its count reaches DefCount. Its counter then restarts
                        // at zero, its reason line is added to the message, and the highest user
                        // group among the firing rules is kept.
                        if (countR >= warningWay.DefCount)
                        {
                            DicWarnCounts[warningWay]=0;
                            warn = true;
                            warnContent += "\t" + controlReason + "\r";
                            IsShow |= warningWay.IsShow == "是";
                            SignalWarn |= (warningWay.WarningType == "报警信号" || warningWay.WarningType == "同时发送");
                            SignErr |= (warningWay.WarningType == "停机信号" || warningWay.WarningType == "同时发送");
                            WarnUser = CheckUserGroup(warningWay.UserGroup, WarnUser);
                        }
                        
                        #endregion
                    }
                }
            }
            // With SingleWarn on, any cell that has a defect type raises the alarm signal, even
            // when no rule fires.
            if (!string.IsNullOrEmpty(cell.DefectType) && Config.XMLConfig.warningConfig.SingleWarn)
            {
                singleWarn = true;
            }
            if (warn)
            {
                // After any rule fires, the counters of all rules not marked IsSingelWarning are
                // reset too. Those rules then start counting afresh from the next cell.
                List<WarningWays> keys = DicWarnCounts.Keys.ToList();
                for (int j = 0; j < keys.Count; j++)
                {
                    if (!keys[j].IsSingelWarning)
                    {
                        DicWarnCounts[keys[j]] = 0;
                    }
                }
            }
            if (warn | singleWarn)
            {
                ShowAndLog("发送报警信号");
                OutAlarm();
            }
            if (SignErr)
            {
                // Leaves a 20 ms gap between the alarm output and the error output.
                Thread.Sleep(20);
                ShowAndLog("发送报错信号");
                OutErr();
                // The comm control is restarted after AutoResetErrSingleDTime milliseconds when
                // auto-reset is configured or when no message box is shown. Otherwise the line
                // stays stopped until restarted elsewhere.
                if (Config.XMLConfig.WarnConfig.IsAutoResetErrSingle || IsShow == false)
                {
                    Task.Factory.StartNew(()=> 
                    {
                        Thread.Sleep(Config.XMLConfig.WarnConfig.AutoResetErrSingleDTime);
                        StarCpp();
                    });
                }
            }
            if (IsShow)
            {
                // The message carries the user group in its UG field, together with all firing
                // reasons.
                ShowAndLog(string.Format("[MsgBox][Stop][UG:{0}][LGC][警告]\r{1}", WarnUser, warnContent));
            }
        }

        /// <summary>
        /// Returns whichever of the two user groups is higher in enum order. A name that does not
        /// parse becomes the enum's zero value. For example, a rule group that ranks above the
        /// current group replaces it, and a lower one leaves it unchanged.
        /// </summary>
        private int CheckUserGroup(string userGroup1, int userGroup2)
        {
            UserPrivilege.UserGroup userGroup1Enum;
            Enum.TryParse<UserPrivilege.UserGroup>(userGroup1, out userGroup1Enum);
            UserPrivilege.UserGroup userGroup2Enum = (UserPrivilege.UserGroup)userGroup2;
            if (userGroup1Enum <= userGroup2Enum)
            {
                return (int)userGroup2Enum;
            }
            else
            {
                return (int)userGroup1Enum;
            }
        }

        /// <summary>
        /// True until the first round of statistics files is written after start. While true,
        /// headers are appended even to files that already exist.
        /// </summary>
        bool isFirst = true;
        /// <summary>
        /// Writes the six Means tuples to Mean1.tup through Mean6.tup, creating the folder first.
        /// Nothing is written while the tuples are empty or once the first one reaches 500 values.
        /// </summary>
        private void SaveMeanFile()
        {
            if (Means[0].Length < 500 && Means[0].Length > 0)
            {
                if (!Directory.Exists(CellTypeMeanFolder))
                {
                    Directory.CreateDirectory(CellTypeMeanFolder);
                }
                HOperatorSet.WriteTuple(Means[0], CellTypeMeanFolder + "Mean1.tup");
                HOperatorSet.WriteTuple(Means[1], CellTypeMeanFolder + "Mean2.tup");
                HOperatorSet.WriteTuple(Means[2], CellTypeMeanFolder + "Mean3.tup");
                HOperatorSet.WriteTuple(Means[3], CellTypeMeanFolder + "Mean4.tup");
                HOperatorSet.WriteTuple(Means[4], CellTypeMeanFolder + "Mean5.tup");
                HOperatorSet.WriteTuple(Means[5], CellTypeMeanFolder + "Mean6.tup");
            }
          
        }

        [HandleProcessCorruptedStateExceptions]
        public void  GetSmallImage(Cell cell)
        {
            try
            {
                if (cell.SmallImage != null)
                {
                    HTuple row, columns, radius;
                    HOperatorSet.SmallestCircle(cell.SmallImage, out row, out columns, out radius);
                    // The circle is widened by SmallImageBigPixel before the square is built. For
                    // example, a centre of (100, 200) with radius 40 and a margin of 10 gives rows
                    // 50 to 150 and columns 150 to 250.
                    radius += _setting.SmallImageBigPixel;
                    HObject ho_Rectangle;
                    HOperatorSet.GenRectangle1(out ho_Rectangle, row - radius, columns - radius, row + radius, columns + radius);
                    HObject ho_ReduceImage;
                    HOperatorSet.ReduceDomain(cell.Image, ho_Rectangle, out ho_ReduceImage);
                    HObject ho_CropImage;
                    HOperatorSet.CropDomain(ho_ReduceImage, out ho_CropImage);
                    cell.SmallImage = ho_CropImage;
                    var defectConfig = Config.XMLConfig.cellConfigEntity.Defects.Where(a => a.TypeLabel == cell.DefectType).FirstOrDefault();
                    HObject ho_CompleteImage = new HObject();
                    if (cell.DefectType != null && defectConfig?.Group == "底纹类")
                    {
                        if (_setting.smallImageStrong != 1)
                        {
                            var colorConfig = Config.XMLConfig.cellConfigEntity.Defects.Where(a => a.TypeLabel == "颜色检测").FirstOrDefault();
                            if (colorConfig != null)
                            {
                                ConfigItemEntity colorConfigV = colorConfig.Items.Where(a => a.Label.Contains("V")).FirstOrDefault();
                                if (colorConfigV != null && colorConfigV.Value != "0")
                                {
                                    // The gain is smallImageStrong divided by the configured V
                                    // value, with no offset. For example, a strength of 120 and V
                                    // of 100 scales grey values by 1.2. A V of "0", or a strength
                                    // of 1, leaves the crop unscaled.
                                    double value = _setting.smallImageStrong / (Convert.ToDouble(colorConfigV.Value));
                                    HOperatorSet.ScaleImage(ho_CropImage, out ho_CompleteImage, value, 0);
                                    cell.SmallImage = ho_CompleteImage;
                                }
                            }
                        }
                    }
                    SmallImageChange?.Invoke(cell);
                }
                else if (cell.DefectType != null)
                {
                    // A defective cell without a small image still raises the event, so listeners
                    // see every defect.
                    SmallImageChange?.Invoke(cell);
                }
            }
            catch(Exception)
            {
                Logger.InfoFormat("[报警]获取小图失败");
            }
           
        }

        //删除多余的图片
        public void AnalysisDataFolder(string dataFolderPath)
        {
            // An ImgSaveDays of 0 turns pruning off, although the directory listing still runs. A
            // null or empty path is skipped.
            int max = _stagePartSetting.ImgSaveDays;

            DateTime bdt = DateTime.Now;
            // Folders and files created up to midnight ImgSaveDays ago are deleted.
            bdt = bdt.AddDays(-max);
            DateTime deleteUntil = DateTime.ParseExact(bdt.ToString("yyyyMMdd-00:00:00"), "yyyyMMdd-HH:mm:ss", null);

            if (!string.IsNullOrEmpty(dataFolderPath))
            {
                string[] dirNames = Directory.GetDirectories(dataFolderPath);
                if (max != 0)
                {
                    foreach (string dirName in dirNames)
                    {
                        // Only the creation time of each top-level subfolder is checked here. Old
                        // files inside newer folders are handled by the recursive file search that
                        // follows.
                        if (IsValidDirectory(dirName, DateTime.MinValue, deleteUntil))
                        {
                            try
                            {
                                Directory.Delete(dirName, true);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // For a folder that was just deleted, the search finds nothing because
                        // FindValidFiles returns an empty list for a missing directory. Delete
                        // failures are ignored, so locked files simply remain for the next run.
                        List<string> dicList = FindValidFiles(dirName, DateTime.MinValue, deleteUntil);
                        foreach (string fileName in dicList)
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Timer callback. It reads the current settings each time, prunes the image root, and
        /// prunes the compressed-image root when that is enabled. Any exception becomes a single
        /// log line.
        /// </summary>
        private void DeleteImage()
        {
            try
            {
                AOIStagePartSetting setting = SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>();
                AnalysisDataFolder(setting.SaveImagePath);
                if (setting.SaveZipImage)
                {
                    AnalysisDataFolder(setting.SaveZipImagePath);
                }
                Logger.InfoFormat("删除多余图片");
            }
            catch (Exception)
            {
                ShowAndLog("[流程]删除多余图片失败 ");
            }
        }

        /// <summary>
        /// True when the folder's creation time lies between the dates of start and end, inclusive.
        /// If the creation time cannot be read, the folder also counts as due for deletion.
        /// </summary>
        private static bool IsValidDirectory(string dirName, DateTime start, DateTime end)
        {
            var dirInfo = new DirectoryInfo(dirName);
            try
            {
                DateTime creationTime = dirInfo.CreationTime;
                if (creationTime >= start.Date && creationTime <= end.Date)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Lists every file under the folder, recursively, whose creation time falls between the
        /// two dates inclusive. A missing folder yields an empty list.
        /// </summary>
        private static List<string> FindValidFiles(string dirName, DateTime start, DateTime end)
        {
            List<string> s = new List<string>();
            var dirInfo = new DirectoryInfo(dirName);
            if (!dirInfo.Exists)
            {
                return s;
            }
            foreach (FileInfo fileInfo in dirInfo.GetFiles("*.*", SearchOption.AllDirectories))
            {
                DateTime creationTime = fileInfo.CreationTime;
                if (creationTime >= start.Date && creationTime <= end.Date)
                {
                    s.Add(fileInfo.FullName);
                }
            }
            return s;
        }


        [HandleProcessCorruptedStateExceptions]
        private void DeleteFirstFile(string path, int max, bool next = true)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(path);
                    FileInfo[] files = directory.GetFiles("*.*", SearchOption.AllDirectories);
                    if (files.Length > max)
                    {
                        FileInfo file = files.OrderBy(r => r.LastWriteTime).First();
                        if (file != null)
                        {
                            file.Delete();
                        }
                    }
                    // The excess is taken from the listing made before the delete. The recursive
                    // call lists the folder again.
                    if ((files.Length - max > 2) & next)
                    {
                        DeleteFirstFile(path, max, false);
                    }
                }
                catch (Exception)
                {
                    Logger.InfoFormat("[报警]删除多余图片失败");
                }
            }
        }
        /// <summary>
        /// Static because GetSmallImage and other members read the AOI setting through it.
        /// InitDevices assigns it.
        /// </summary>
        private VisonRun _vison;
        private static AOISetting _setting;
        private CameraControl _mainCamera;
        private CommControl _cpp;
        public bool isRun = false;
        /// <summary>
        /// Number of upcoming cells whose image is saved by SaveExtraImage. BeginSave5Image sets
        /// it, and post-processing counts it down by one per cell.
        /// </summary>
        private int SaveAllImageByCount;
        /// <summary>
        /// Latest plugin result, written by the plugin event. The screening thread swaps it out
        /// with Interlocked.Exchange, so each result is used for at most one cell.
        /// </summary>
        private object PlugsResult;
        /// <summary>
        /// Set when a cell shows the missed-piece defect, so that the next cell is downgraded.
        /// </summary>
        private bool isNextCatch;
        private ScreenMain _screen;

        private List<Cell> cells = new List<Cell>();
        /// <summary>
        /// Pipeline stages in order: waiting for image, waiting for pretreatment, waiting for
        /// vision, waiting for screening, waiting for post-processing. The pretreatment queue is
        /// not fed by the threads started in InitTask.
        /// </summary>
        private BlockingQueue<Cell> waitGetImageList = new BlockingQueue<Cell>(2, "WaitImage", true);
        private BlockingQueue<Cell> waitPretreatmentImageList = new BlockingQueue<Cell>(3, "WaitPretreatment", true);
        private BlockingQueue<Cell> waitVisionList = new BlockingQueue<Cell>(3, "WaitVision", true);
        private BlockingQueue<Cell> waitScreenList = new BlockingQueue<Cell>(3, "WaitScreen", true);
        private BlockingQueue<Cell> waitOtherList = new BlockingQueue<Cell>(5, "WaitOther", true);
        private DataFileOperate mesFileOperate = new DataFileOperate();
        private DataFileOperate dataFileOperate = new DataFileOperate();
        private DataFileOperate sumFileOperate = new DataFileOperate();
        private DataFileOperate percentFileOperate = new DataFileOperate();
        private DataFileOperate infoFileOperate = new DataFileOperate();
        private DataFileOperate pointFileOperate = new DataFileOperate();
        private DataFileOperate cellInfoFileOperate = new DataFileOperate();
        private Dictionary<string, string> CellInfos = new Dictionary<string, string>();
        /// <summary>
        /// Size of the most recent image. It is shared with the UI event raised from
        /// GetImageSuccess.
        /// </summary>
        private HTuple ImageWidth = 0;
        private HTuple ImageHeight = 0;

        /// <summary>
        /// Counter used for IDs of cells with no trigger ID and in offline mode. It moves on as
        /// each such cell takes its ID.
        /// </summary>
        private int cellId = 1000000;

        /// <summary>
        /// Number of the current offline chain; a chain left from before a restart ends.
        /// </summary>
        private int offLineChain;

        private List<Thread> Threads = new List<Thread>();

        public event ImageChangeEventHandle ImageChange;
        public event ResultChangeEventHandle ResultChange;
        public event SmallImageChangeHandle SmallImageChange;

        /// <summary>
        /// Turns screening results into output signals. The empty, mix, error and burst flags each
        /// map a cell to a configured quality label, and later flags override earlier ones. Then
        /// colour and quality are mapped to their signal groups. The finally block always sends the
        /// cell to the comm control unless the cell is null.
        /// </summary>
        public void Screen_Complete(Cell cell)
        {
            try
            {
                List<ConfigItemEntity> qualitys = Config.XMLConfig.CellConfig.Qualitys;
                DataConfigs dataConfigs = Config.XMLConfig.DataConfigs;
                if (cell != null)
                {
                    ShowAndLog(string.Format("[流程]{0}筛选完成,队列中剩余{1}", cell.ID, waitScreenList.Count));
                    if (cell.IsEmpty)
                    {
                        ConfigItemEntity emptyQuality = qualitys.Find(a => a.Label == dataConfigs.EmptyCellAs);
                        if (emptyQuality == null)
                        {
                            // Every missing label falls back to the last configured quality, here
                            // and in the branches below. An empty quality list makes Last throw,
                            // and the outer catch only logs that.
                            emptyQuality = qualitys.Last();
                        }
                        cell.QualityName = emptyQuality.Label;
                        ShowAndLog("[流程]" + cell.ID + "检测结果为" + emptyQuality.Label);
                    }
                    if (cell.IsMix)
                    {
                        ConfigItemEntity mixQuality = qualitys.Find(a => a.Label == dataConfigs.MixCellAs);
                        if (mixQuality == null)
                        {
                            mixQuality = qualitys.Last();
                        }
                        cell.QualityName = mixQuality.Label;
                        ShowAndLog("[流程]" + cell.ID + "检测结果为" + mixQuality.Label);
                    }
                    if (cell.IsErr)
                    {
                        ConfigItemEntity errQuality = qualitys.Find(a => a.Label == dataConfigs.ErrCellAs);
                        if (errQuality == null)
                        {
                            errQuality = qualitys.Last();
                        }
                        cell.QualityName = errQuality.Label;
                        ShowAndLog("[警告][流程]" + cell.ID + "检测错误,结果归为" + errQuality.Label);
                    }
                    if (cell.IsBurstBoard)
                    {
                        ConfigItemEntity burstQuality = qualitys.Find(a => a.Label == "C" | a.Label == "爆板");
                        if (burstQuality == null)
                        {
                            burstQuality = qualitys.Last();
                        }
                        cell.QualityName = burstQuality.Label;
                        ShowAndLog(string.Format("[流程]{0}检测结果为爆板", cell.ID));
                    }
                    if (_stagePartSetting.IsCatchTwitch)
                    {
                        // A cell with the missed-piece defect arms isNextCatch. The following cell
                        // without that defect is then forced to grade "B", or to the last quality,
                        // and takes the same defect type.
                        if (cell.DefectType == "掉片未补" | cell.DetectedDef.Contains("掉片未补"))
                        {
                            ShowAndLog("[报警][Logic]检测到掉片未补，下一片降级");
                            isNextCatch = true;
                        }
                        else if (isNextCatch)
                        {
                            cell.QualityName = (qualitys.Where(a => a.Label == "B").FirstOrDefault() ?? qualitys.Last()).Label;
                            cell.DefectType = "掉片未补";
                            ShowAndLog("[报警][Logic]检测到上一片为掉片未补");
                            isNextCatch = false;
                        }
                    }
                    try
                    {
                        ShowAndLog(string.Format("[流程][End]{0}绑定颜色信号", cell.ID));
                        var colors = Config.XMLConfig.CellConfig.Colors;
                        if (colors.Count > 0)
                        {
                            // The colour index is clamped to the last configured colour. For
                            // example, colour 7 with 5 colours uses entry 4.
                            ConfigItemEntity colorItem = colors[Math.Min(colors.Count - 1, cell.Color)];
                            cell.ColorSignel = int.Parse(colorItem.BigGroup);
                        }
                        ShowAndLog(string.Format("[流程][End]{0}绑定质量信号", cell.ID));
                        ConfigItemEntity quality = qualitys.Find(b => b.Label == cell.QualityName);
                        if (quality == null)
                        {
                            quality = qualitys.Last();
                        }
                        cell.QualitySignel = Convert.ToInt32(quality.BigGroup);
                        // A quality whose signal group is 0 is remapped to the group of the
                        // "Other" label. If that label is missing or not a number, the exception
                        // path sets the same value, and that path can throw again.
                        if (cell.ID != null && cell.QualitySignel == 0)
                        {
                            cell.QualitySignel = int.Parse(qualitys.Find(a => a.Label == "Other")?.BigGroup);
                        }
                    }
                    catch (Exception ex)
                    {
                        cell.QualitySignel = int.Parse(qualitys.Find(a => a.Label == "Other")?.BigGroup);
                        cell.ColorSignel = 0;
                        ShowAndLog(string.Format("[流程][End]{0}信号绑定异常,请检查质量挡位及信号绑定，质量为{1},颜色为{2}", cell.ID, cell.QualitySignel, cell.ColorSignel));
                        Logger.Warn(ex);
                    }
                    // The device ID from the AOI setting is stamped on every cell before it is
                    // sent.
                    cell.AOI_ID = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().DeviceID;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }
            finally
            {
                if (cell == null)
                {
                    ShowAndLog("[流程]筛选失败");
                }
                else
                {
                    ShowAndLog(string.Format("[流程]{0}准备发送信号", cell.ID));
                    _cpp.Data(cell);
                    ShowAndLog(string.Format("[流程]发送信号质量：{0}，颜色：{1},ID：{2}", cell.QualitySignel, cell.ColorSignel, cell.ID));
                    ShowAndLog(string.Format("[流程][End]{0}检测结束", cell.ID));
                }
            }
        }

        /// <summary>
        /// Post-processing on the last worker thread. It adds the cell to the statistics, raises
        /// ResultChange, crops the small image, stores colour means, buffers the cell, runs the
        /// warning rules, then appends the shift CSV files and saves images. Each stage has its own
        /// try block, so a failed save does not stop the later ones.
        /// </summary>
        private void CPP_Completed(Cell cell)
        {
            if (cell != null)
            {
                try
                {
                    Logger.InfoFormat("开始执行后处理 " + cell.ID);
                    DataConfigs dataConfigs = Config.XMLConfig.DataConfigs;
                    // Empty, error and mix cells enter the statistics only when the matching
                    // IsContent switch is on. Normal cells always do.
                    if ((dataConfigs.IsContentEmpty | !cell.IsEmpty) & (dataConfigs.IsContentErr | !cell.IsErr) & (dataConfigs.IsContentMix | !cell.IsMix))
                    {
                        Config.XMLConfig.DataSetEntity.Add(cell);
                        LoadConfigFile.SaveDataSet();
                    }
                    Logger.InfoFormat("保存统计数据 " + cell.ID);
                    ResultChange?.Invoke(cell);
                    try
                    {
                        GetSmallImage(cell);
                    }
                    catch (Exception)
                    {
                        ShowAndLog(string.Format("[流程]{0}小图截取失败", cell.ID));
                    }
                    SaveColorMeans(cell);
                    Logger.InfoFormat("保存Means " + cell.ID);
                    // With look-back on, the full cell, images included, is buffered. Otherwise
                    // only colour, quality and ID are kept.
                    if (SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().IsUseLookBack)
                    {
                        Config.XMLConfig.CellBuffer.Enqueue(cell);
                    }
                    else
                    {
                        Cell bufferCell = new Cell();
                        bufferCell.Color = cell.Color;
                        bufferCell.QualityName = cell.QualityName;
                        bufferCell.ID = cell.ID;
                        Config.XMLConfig.CellBuffer.Enqueue(bufferCell);
                    }
                    Logger.InfoFormat("刷新界面 " + cell.ID);
                    Warning(cell);
                    Logger.InfoFormat("报警监控 " + cell.ID);
                    // The shift folder comes from CheckShifts, so the first cell after a shift
                    // change also clears the data set before these rows are written.
                    string shiftFolder = CheckShifts();
                    try
                    {
                        string mesFile = shiftFolder + "Mes" + Global.CurrentFurmulaName + ".csv";
                        if (!File.Exists(mesFile))
                        {
                            mesFileOperate.Add(string.Join(",", new string[] { "时间", "机台号", "ID", "降级类型", "图片路径", "质量等级", "颜色等级", "颜色值", "WaferID" }), mesFile);
                        }
                        string zipImageFile = string.IsNullOrEmpty(cell.SavePath.ZipImagePath) ? string.Empty : cell.SavePath.ZipImagePath + ".jpg";
                        mesFileOperate.Add(string.Join(",", new string[] { DateTime.Now.ToString(), cell.AOI_ID, cell.ID, cell.DefectType, zipImageFile, cell.QualitySignel.ToString(), cell.ColorSignel.ToString(), cell.ColorValue.ToString(), Config.XMLConfig.DataSetEntity.GetWaferID() }), mesFile);
                        Logger.InfoFormat("保存MES文件完成 " + cell.ID);

                        string dataFile = shiftFolder + "Data" + Global.CurrentFurmulaName + ".csv";
                        List<string> heads = Config.XMLConfig.DataSetEntity.GetDefectValuesHead().Where(o => !string.IsNullOrEmpty(o)).ToList();
                        int headCount = heads.Count;
                        // Data, Sum, Points and Percent get a header row when the file is missing
                        // or on the first write since start. MES and CellInfo get one only when
                        // the file is missing.
                        if (!File.Exists(dataFile) || isFirst)
                        {
                            dataFileOperate.Add(Tool.ListToString(heads, ',') + ",图片路径", dataFile);
                        }
                        List<string> values = Config.XMLConfig.DataSetEntity.GetDefectValues();
                        dataFileOperate.Add(Tool.ListToString(values, ',') + "," + cell.SavePath.ZipImagePath, dataFile);
                        // A row whose value count differs from the header count is still written.
                        // Only the log line differs.
                        if (values.Count == headCount)
                        {
                            Logger.InfoFormat("保存Data文件完成 " + cell.ID);
                        }
                        else
                        {
                            Logger.InfoFormat("保存Data异常,数据个数对不上 {0},[标题数:{1},数据数{2}]", cell.ID, headCount, values.Count);
                        }

                        string sumFile = shiftFolder + "Sum" + Global.CurrentFurmulaName + ".csv";
                        if (!File.Exists(sumFile) || isFirst)
                        {
                            sumFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetTotalHeads(), ','), sumFile);
                        }
                        sumFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetTotalValues(), ','), sumFile);
                        Logger.InfoFormat("保存Sum文件完成 " + cell.ID);

                        string pointFile = shiftFolder + "Points" + Global.CurrentFurmulaName + ".csv";
                        if (!File.Exists(pointFile) || isFirst)
                        {
                            pointFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetDefectPointHeads(), ','), pointFile);
                        }
                        pointFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetDefectPointValues(), ','), pointFile);
                        Logger.InfoFormat("保存Point文件完成 " + cell.ID);

                        string percentFile = shiftFolder + "Percent" + Global.CurrentFurmulaName + ".csv";
                        if (!File.Exists(percentFile) || isFirst)
                        {
                            percentFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetTotalHeads(), ','), percentFile);
                        }
                        percentFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetTotalPercentValues(), ','), percentFile);
                        Logger.InfoFormat("保存Percent文件完成 " + cell.ID);

                        string cellInfoFile = shiftFolder + "CellInfo" + Global.CurrentFurmulaName + ".csv";
                        if (!File.Exists(cellInfoFile) && Config.XMLConfig.DataSetEntity.GetCellInfoHeads().Count > 0)
                        {
                            cellInfoFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetCellInfoHeads(), ','), cellInfoFile);
                        }
                        if (Config.XMLConfig.DataSetEntity.GetCellInfoHeads().Count > 0)
                        {
                            cellInfoFileOperate.Add(Tool.ListToString(Config.XMLConfig.DataSetEntity.GetCellInfoValues(), ','), cellInfoFile);
                            Logger.InfoFormat("保存CellInfo文件完成 " + cell.ID);
                        }
                        isFirst = false;
                        Logger.InfoFormat("保存数据统计文件 " + cell.ID);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex);
                    }
                    if (SaveAllImageByCount > 0)
                    {
                        SaveExtraImage(cell);
                        SaveAllImageByCount--;
                        Logger.InfoFormat("保存手动存图 " + cell.ID);
                    }
                    Logger.InfoFormat("保存特殊图片 " + cell.ID);
                    // Empty, mix, error and burst cells each also get a copy under their own
                    // subfolder of the shift folder. One cell can land in several of them.
                    if (cell.IsEmpty)
                    {
                        SaveImageAndFile(cell, shiftFolder + "Empty/");
                    }
                    if (cell.IsMix)
                    {
                        SaveImageAndFile(cell, shiftFolder + "Mix/");
                    }
                    if (cell.IsErr)
                    {
                        SaveImageAndFile(cell, shiftFolder + "Err/");
                    }
                    if (cell.IsBurstBoard)
                    {
                        SaveImageAndFile(cell, shiftFolder + "BurstBoard/");
                    }
                    try
                    {
                        Logger.InfoFormat("保存异常图片 " + cell.ID);
                        AOIStagePartSetting setting = SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>();
                        // Empty cells are never saved here. With IsSaveBadCell on, only cells that
                        // have a defect type and whose grade is not "A" are saved. Otherwise every
                        // non-empty cell is saved.
                        if (!cell.IsEmpty && setting.BeginSaveImage)
                        {
                            if (setting.IsSaveBadCell)
                            {
                                if (!string.IsNullOrEmpty(cell.DefectType))
                                {
                                    if (cell.QualityName.Trim().ToUpper() == "A")
                                    {
                                        ShowAndLog("[流程]" + cell.ID + "的档位是A,不保存原图");
                                    }
                                    else
                                    {
                                        SaveImageAndFile(cell, setting.SaveImagePath + "/");
                                    }
                                }
                            }
                            else
                            {
                                SaveImageAndFile(cell, setting.SaveImagePath + "/");
                            }
                            Logger.InfoFormat("保存图片 " + cell.ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowAndLog(string.Format("[流程]{0}保存图片失败 ", cell.ID));
                        Logger.Warn(ex);
                    }
                    try
                    {
                        if (cell.SavePath.SmallImagePath != null)
                        {
                            Logger.InfoFormat("保存小图 " + cell.ID);
                            SaveSmallImageAndFile(cell);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowAndLog(string.Format("[流程]{0}保存小图失败 ", cell.ID));
                        Logger.Warn(ex);
                    }
                    try
                    {
                        if (cell.SavePath.ZipImagePath != null)
                        {
                            SaveZipImageAndFile(cell);
                            Logger.InfoFormat("保存压缩图 " + cell.ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowAndLog(string.Format("[流程]{0}保存压缩图失败 ", cell.ID));
                        Logger.Warn(ex);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex);
                }
            }
        }

        /// <summary>
        /// Builds the cell's save names and folders. The image folder mirrors the shift data folder
        /// under the image root, with optional hour and defect-group subfolders. Compressed and
        /// small-image paths are derived from it, and each is set to null when its output is not
        /// wanted for this cell.
        /// </summary>
        private void SetSaveImagePath(Cell cell)
        {
            AOIStagePartSetting setting = SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>();
            // The default image name is the time to the millisecond. Settings may replace it with
            // the cell ID, and info fields such as the row and coordinates may be put in front of
            // it.
            string imageName = DateTime.Now.ToString("HHmmssfff");
            string dataFolder = CheckShifts();
            // Relies on the data folder starting with SaveDataPath. For example, "<data
            // root>/<day>/<shift>/" becomes "<image root>/<day>/<shift>/".
            string imageFolder = dataFolder.Replace(setting.SaveDataPath, setting.SaveImagePath);
            CellFilePath savePath = cell.SavePath;
            savePath.Folder = dataFolder;
            savePath.DataFloder = dataFolder;
            imageFolder += "\\";
            if (setting.IsSaveTimeFolder)
            {
                imageFolder += DateTime.Now.Hour.ToString() + "\\";
            }
            if (setting.IsSaveWithDefType)
            {
                if (cell.DefectType != null)
                {
                    // The folder name is the group of the first used defect whose label matches
                    // the cell's defect type. When none matches, the group is null, which appends
                    // nothing.
                    string group = Config.XMLConfig.cellConfigEntity?.Defects.Where(a => a.Used).Where(a => a.TypeLabel == cell.DefectType).FirstOrDefault()?.Group;
                    if (setting.IsSaveDefFolder)
                    {
                        imageFolder += group + "\\";
                    }
                    else
                    {
                        imageFolder += group;
                    }
                }
                else
                {
                    imageFolder += "\\OK\\";
                }
            }
            if (setting.IsSaveImageNameUseID)
            {
                imageName = cell.ID;
            }
            if (Config.XMLConfig.DataSetEntity.HasInfo)
            {
                imageName = Config.XMLConfig.DataSetEntity.GetGuan() + "_" + Config.XMLConfig.DataSetEntity.GetZhou() + "_" + Config.XMLConfig.DataSetEntity.GetX() + Config.XMLConfig.DataSetEntity.GetY() + "_" + imageName;
            }
            savePath.ImageName = TrimChars(imageName, Path.GetInvalidFileNameChars());
            imageFolder = TrimChars(imageFolder, Path.GetInvalidPathChars());
            // The defect-type prefix is added after invalid characters are removed, so characters
            // in the defect type are not filtered.
            if (setting.IsSaveBadCell && !string.IsNullOrEmpty(cell.DefectType))
            {
                savePath.ImageName = cell.DefectType + savePath.ImageName;
            }
            savePath.ZipImagePath = null;
            if (!cell.IsEmpty && setting.SaveZipImage)
            {
                // The compressed path swaps the image root for the compressed root. The file
                // extension is added later by the writers.
                savePath.ZipImagePath = imageFolder.Replace(setting.SaveImagePath, setting.SaveZipImagePath) + savePath.ImageName;
                Logger.InfoFormat("压缩图: " + savePath.ZipImagePath);
            }
            savePath.SmallImagePath = null;
            if (!cell.IsEmpty && setting.SaveSmallImage)
            {
                savePath.SmallImagePath = imageFolder + savePath.ImageName + "_s";
                Logger.InfoFormat("小图: " + savePath.SmallImagePath);
            }
            // With IsSaveBadCell on, cells without a defect get no small image. With
            // SaveDropZipImage on, they also get no compressed image.
            if (setting.IsSaveBadCell && string.IsNullOrEmpty(cell.DefectType))
            {
                savePath.SmallImagePath = null;
            }
            if (setting.SaveDropZipImage && string.IsNullOrEmpty(cell.DefectType))
            {
                savePath.ZipImagePath = null;
            }
        }

        /// <summary>
        /// Removes every occurrence of each listed character, not just those at the ends. For
        /// example, a name holding a colon loses the colon when the invalid file-name set is
        /// passed.
        /// </summary>
        private string TrimChars(string obj, char[] toTrims)
        {
            foreach (char toTrim in toTrims)
            {
                obj = obj.Replace(toTrim.ToString(), string.Empty);
            }
            return obj;
        }

        public void Action_Completed(Cell cell)
        {
            if (cell == null)
            {
                ShowAndLog("[流程]算法执行失败");
                return;
            }
            ShowAndLog(string.Format("[流程]{0}算法执行完成,队列中剩余{1}", cell.ID, waitVisionList.Count));
        }

        public void Pretreatment_Completed(Cell cell)
        {
            if (cell == null)
            {
                ShowAndLog("[流程]算法预处理失败");
                return;
            }
            ShowAndLog(string.Format("[流程]{0}预处理完成", cell.ID));
        }

        /// <summary>
        /// Camera-driven path used in the single and continuous trigger modes. The image arrives
        /// from the camera event and the cell goes straight to the vision queue, bypassing the
        /// acquisition thread.
        /// </summary>
        public void OutTrgImageSuccess(Cell cell)
        {
            if (isRun)
            {
                GetImageSuccess(cell);
                ShowAndLog("[流程]1");
                waitVisionList.Enqueue(cell);
                ShowAndLog("[流程]2");
            }
        }

        /// <summary>
        /// Reads the size from cell.Image but shows cell.RealImage. The UI event is raised on a
        /// pool thread so acquisition is not held up by drawing.
        /// </summary>
        public void GetImageSuccess(Cell cell)
        {
            ShowAndLog(string.Format("[流程]{0}图像采集完成,队列中剩余{1}", cell.ID, waitGetImageList.Count));
            if (cell.RealImage != null)
            {
                HOperatorSet.GetImageSize(cell.Image, out ImageWidth, out ImageHeight);
                Task.Factory.StartNew(() =>
                {
                    ImageChange?.Invoke(cell.RealImage, ImageWidth.I, ImageHeight.I);
                });
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public void SaveImageAndFile(Cell cell, string path)
        {
            string saveName = cell.SavePath.ImageName;
            path += "/Image/";
            Directory.CreateDirectory(path);
            DeleteFirstFile(path, _stagePartSetting.MaxSaveCount);
            Task saveTask = new Task(() =>
            {
                if (cell.RealImage != null)
                {
                    try
                    {
                        string imageType = _stagePartSetting.SaveImageType.ToString();
                        string fileName = path + saveName + "." + imageType;
                        // Deletes the target name with its extension. WriteImage is given the name
                        // without one.
                        File.Delete(fileName);
                        if (!Directory.Exists(path))
                        {
                            Logger.InfoFormat("[流程]创建路径{0}", path);
                            Directory.CreateDirectory(path);
                        }
                        Logger.InfoFormat("[流程]保存图片{0}", fileName);
                        if (cell.RealImage != null && cell.RealImage.IsInitialized())
                        {
                            HOperatorSet.WriteImage(cell.RealImage, imageType, 0, path + saveName);
                        }
                        else
                        {
                            Logger.Info("[提醒]图片为空");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.InfoFormat("[提醒]保存图片失败\n{0}", ex.ToString());
                    }
                }
            });
            saveTask.Start();
            saveTask.Wait();
        }

        [HandleProcessCorruptedStateExceptions]
        public void SaveExtraImage(Cell cell)
        {
            // Extra images go to the image root itself, not to a dated or shift folder. The caller
            // decrements SaveAllImageByCount.
            string path = _stagePartSetting.SaveImagePath;
            Directory.CreateDirectory(path);
            Task saveTask = new Task(() =>
            {
                if (cell.RealImage != null)
                {
                    try
                    {
                        string imageType = _stagePartSetting.SaveImageType.ToString();
                        // Named by the time to the millisecond, so images of cells in the same
                        // second keep apart.
                        string fileName = path + "/" + DateTime.Now.ToString("HHmmssfff");
                        string fullName = fileName + "." + imageType;
                        if (File.Exists(fullName))
                        {
                            File.Delete(fullName);
                        }
                        if (!Directory.Exists(path))
                        {
                            Logger.InfoFormat("[流程]创建路径{0}", path);
                            Directory.CreateDirectory(path);
                        }
                        Logger.InfoFormat("[流程]保存额外图片{0}", fullName);
                        HOperatorSet.WriteImage(cell.RealImage, imageType, 0, fileName);
                    }
                    catch (Exception ex)
                    {
                        Logger.InfoFormat("[提醒]保存图片失败\n{0}", ex.ToString());
                    }
                }
            });
            saveTask.Start();
            saveTask.Wait();
        }

        [HandleProcessCorruptedStateExceptions]
        public void SaveSmallImageAndFile(Cell cell)
        {
            string path = cell.SavePath.SmallImagePath;
            string folder = Path.GetDirectoryName(path);
            Task saveTask = new Task(() =>
            {
                if (cell.SmallImage != null)
                {
                    try
                    {
                        if (!Directory.Exists(folder))
                        {
                            Logger.InfoFormat("[流程]创建路径{0}", folder);
                            Directory.CreateDirectory(folder);
                        }
                        HOperatorSet.WriteImage(cell.SmallImage, "jpg", 0, path);
                    }
                    catch (Exception ex)
                    {
                        Logger.InfoFormat("[提醒]保存小图失败\n{0}", ex.ToString());
                    }
                    cell.SmallImage.Dispose();
                }
            });
            saveTask.Start();
            saveTask.Wait();
        }

        [HandleProcessCorruptedStateExceptions]
        public void SaveZipImageAndFile(Cell cell)
        {
            string path = cell.SavePath.ZipImagePath;
            string folder = Path.GetDirectoryName(path);
            Task.Factory.StartNew(() =>
            {
                if (cell.RealImage != null)
                {
                    HObject zoomImage = new HObject();
                    HObject markedImage = new HObject();
                    try
                    {
                        markedImage = cell.RealImage.Clone();
                        HTuple width, height;
                        if (cell.Detections != null)
                        {
                            HObject innerRegion = new HObject();
                            HObject outerRegion = new HObject();
                            foreach (CellDetection detection in cell.Detections)
                            {
                                foreach (CellDetectionItem item in detection.Items)
                                {
                                    if (item.Value is HObject)
                                    {
                                        HObject regions = (HObject)item.Value;
                                        // HALCON object indices start at 1, hence i + 1. The ring
                                        // is the 21×21 dilation minus the 15×15 one, a band about
                                        // three pixels wide around each region, painted with RGB
                                        // (255, 0, 0).
                                        for (int i = 0; i < regions.CountObj(); i++)
                                        {
                                            HOperatorSet.DilationRectangle1(regions[i + 1], out innerRegion, 15, 15);
                                            HOperatorSet.DilationRectangle1(regions[i + 1], out outerRegion, 21, 21);
                                            HOperatorSet.Difference(outerRegion, innerRegion, out outerRegion);
                                            HOperatorSet.OverpaintRegion(markedImage, outerRegion, new HTuple(255).TupleConcat(0).TupleConcat(0), "fill");
                                        }
                                    }
                                }
                            }
                            if (innerRegion != null)
                            {
                                innerRegion.Dispose();
                            }
                            if (outerRegion != null)
                            {
                                outerRegion.Dispose();
                            }
                        }
                        HOperatorSet.ZoomImageFactor(markedImage, out zoomImage, 0.5, 0.5, "constant");
                        HOperatorSet.GetImageSize(zoomImage, out width, out height);
                        if (!Directory.Exists(folder))
                        {
                            Logger.InfoFormat("[流程]创建路径{0}", folder);
                            Directory.CreateDirectory(folder);
                        }
                        // A half-size image still wider or taller than 1000 pixels is halved
                        // again. For example, 4096×3000 becomes 2048×1500 and then 1024×750.
                        if (width > 1000 || height > 1000)
                        {
                            HObject smallerImage;
                            HOperatorSet.ZoomImageFactor(zoomImage, out smallerImage, 0.5, 0.5, "constant");
                            HOperatorSet.WriteImage(smallerImage, "jpg", 0, path);
                            smallerImage.Dispose();
                        }
                        else
                        {
                            HOperatorSet.WriteImage(zoomImage, "jpg", 0, path);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.InfoFormat("[提醒]保存压缩图失败\n{0}", ex.ToString());
                    }
                    finally
                    {
                        zoomImage.Dispose();
                        markedImage.Dispose();
                    }
                }
            }, TaskCreationOptions.LongRunning).Wait();
        }

        /// <summary>
        /// Entry point for each trigger. It records the time since the previous trigger, which is
        /// zero for the first one, and queues the cell for acquisition while running. When not
        /// running, the cell is only logged and dropped. It always returns an empty string.
        /// </summary>
        public string AddNewCell(Cell cell)
        {
            if (TrgBeginTime == default(DateTime))
            {
                cell.TwoTrgTimeSpan = default(TimeSpan);
            }
            else
            {
                cell.TwoTrgTimeSpan = DateTime.Now - TrgBeginTime;
            }
            TrgBeginTime = DateTime.Now;
            ShowAndLog(string.Format("[流程]{0}开始", cell.ID));
            if (isRun)
            {
                ShowAndLog(string.Format("[流程]{0}等待采集完成", cell.ID));
                waitGetImageList.Enqueue(cell);
            }
            else
            {
                ShowAndLog("[信息]接收到TRG" + cell.ID + "信号，但是程序未运行");
            }
            return "";
        }

        /// <summary>
        /// Loads the current recipe: the vision DLL, the screener, the parameter paths and the
        /// default parameters. It then checks the recipe against the authorization entity. Load
        /// failures caused by a mismatched HALCON assembly get their own message. No recipe name
        /// also throws.
        /// </summary>
        private void InitRecipe()
        {
            LoadConfigFile.LoadRecipeType();
            HTuple visonDefPath = new HTuple();
            if (!string.IsNullOrEmpty(Global.CurrentFurmulaName))
            {
                _vison = new VisonRun();
                try
                {
                    _vison.LoadRecipeDll(FilePath.GetVisionRecipeDllPath(Global.CurrentFurmulaName));
                    _screen = new ScreenMain();
                    visonDefPath.Append(FilePath.GetVisonDllParamPath(Config.OperatorRecipt.DllParamPath));
                    visonDefPath.Append(FilePath.GetVisonDllGridParamPath(Global.CurrentFurmulaName));
                    _vison.Load(new HTuple[] { visonDefPath, FilePath.GetVisonDllFilePath(Config.OperatorRecipt) });
                    Config.OperatorRecipt.Name = Global.CurrentFurmulaName;
                    _vison.SetParamDef(Config.OperatorRecipt.GetVsionDefParm());
                    _vison.OperatorRecipe = Config.OperatorRecipt;

                }
                catch (Exception ex)
                {
                    if (ex.InnerException != null && ex.InnerException.ToString().Contains("halcondotnet, Version="))
                    {
                        throw new Exception("配方加载失败,配方版本与当前软件不配套，需要H20版配方");
                    }
                    else
                    {
                        throw new Exception("配方加载失败," + ex.Message);
                    }
                }
                Authorization.Entity Entity = Authorization.Authorization.ThisEntity;
                Entity.UID = Configs.Uid;
                Entity.Ver = Configs.Version;
                Entity.Size = Configs.Size;
                if (!Authorization.Authorization.CheckRecipe())
                {
                    throw new Exception("当前配方非法,请联系管理员");
                }
            }
            else
            {
                throw new Exception("当前未设置当前配方,请设置配方") { Source = "RecipeErr" };
            }
        }

        /// <summary>
        /// Warms up the vision by running pretreatment once. It uses the first file under the saved
        /// image folder when one can be read, and otherwise a blank 5120×5120 byte image.
        /// </summary>
        private void FirstRun()
        {
            HObject ho_Test;
            HOperatorSet.GenImageConst(out ho_Test, "byte", 5120, 5120);
            if (Directory.Exists(_stagePartSetting.SaveImagePath + "/Image/"))
            {
                string[] list = Directory.GetFiles(_stagePartSetting.SaveImagePath + "/Image/");
                if (list.Length > 0)
                {
                    try
                    {
                        HObject ho_Image;
                        HOperatorSet.ReadImage(out ho_Image, list[0]);
                        _vison.PretreatmentImage(ho_Image);
                    }
                    catch (Exception)
                    {
                        _vison.PretreatmentImage(ho_Test);
                    }
                }
                else
                {
                    _vison.PretreatmentImage(ho_Test);
                    return;
                }
            }
            else
            {
                _vison.PretreatmentImage(ho_Test);
            }


        }
        DateTime TrgBeginTime;
        /// <summary>
        /// Wires the camera and comm control events and loads both settings. It always returns
        /// true, so FirstRun and InitTask always follow.
        /// </summary>
        private bool InitDevices()
        {

            _stagePartSetting = new AOIStagePartSetting();
            _mainCamera = CameraControl.Instance;
            _setting = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>();
            _cpp = new CommControl();
            _stagePartSetting = SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>();
            if (_setting.CameraTrigMode == CameraTrgMode.单张拍摄 || _setting.CameraTrigMode == CameraTrgMode.连续拍摄)
            {
                _mainCamera.GetImageSuccess += OutTrgImageSuccess;
            }

            _cpp.TrgEvent = (cell) =>
            {
                // A trigger without a cell gets a new cell numbered from cellId. A trigger with a
                // cell keeps the cell's own ID.
                if (cell == null)
                {
                    AddNewCell(new Cell() { ID = (cellId++).ToString() });
                }
                else
                {
                    ShowAndLog("[流程]收到触发信号ID：" + cell.ID);
                    AddNewCell(cell);
                }
            };

            _cpp.NewCellInfo = (info) =>
            {
                ShowAndLog("[流程]" + info);
                Config.XMLConfig.DataSetEntity.AddCellInfo(info);
            };
            return true;
        }
        private int CameraErrCount = 0;
        /// <summary>
        /// Sends the TOK signal after acquisition, only while running.
        /// </summary>
        public void TokSuccess(Cell cell)
        {
            if (isRun)
            {
                ShowAndLog(string.Format("[流程]{0}采图成功发送TOK信号", cell.ID));
                _cpp.TOK();
            }
        }
        /// <summary>
        /// Starts the four endless pipeline threads. Each cell's stopwatch is restarted between
        /// stages, so GetImageTime, VisionTime and ScreenTime each time one stage. GetImageTime
        /// includes the TOK signal.
        /// </summary>
        private void InitTask()
        {
            Thread visionThread = CreateThread(
                () =>
                {
                    var cell = waitGetImageList.Dequeue();
                    cell.Stopwatch.Start();
                    GetImage(cell);
                    TokSuccess(cell);
                    cell.GetImageTime = new TimeSpan(cell.Stopwatch.ElapsedTicks);
                    cell.Stopwatch.Restart();
                    GetImageSuccess(cell);
                    waitVisionList.Enqueue(cell);
                }, ThreadPriority.Highest);
            Thread actionThread = CreateThread(
                () =>
                {
                    var cell = waitVisionList.Dequeue();
                    Logger.InfoFormat("[算法]{0}开始执行算法", cell.ID);
                    RunAction(cell);
                    cell.VisionTime = new TimeSpan(cell.Stopwatch.ElapsedTicks);
                    cell.Stopwatch.Restart();
                    Action_Completed(cell);
                    waitScreenList.Enqueue(cell);


                }, ThreadPriority.Highest);
            Thread screenThread = CreateThread(
                () =>
                {
                    var cell = waitScreenList.Dequeue();
                    RunScreen(cell);
                    try
                    {
                        SetPlugValue(cell);
                    }
                    catch (Exception e)
                    {
                        Logger.InfoFormat("[设置]插件使用错误" + e.ToString());
                    }
                    cell.ScreenTime = new TimeSpan(cell.Stopwatch.ElapsedTicks);
                    Logger.InfoFormat("[筛选]{0}筛选完成,耗时{1}", cell.ID, cell.ScreenTime.TotalMilliseconds.ToString("0.00"));
                    cell.Stopwatch.Restart();
                    try
                    {
                        // The save path is set before Screen_Complete sends the signal, because
                        // post-processing reads SavePath and the MES row needs the compressed
                        // path.
                        SetSaveImagePath(cell);
                    }
                    catch (Exception e)
                    {
                        Logger.InfoFormat("[设置]设置图片路径错误" + e.ToString());
                    }
                    Screen_Complete(cell);
                    waitOtherList.Enqueue(cell);

                   

                }, ThreadPriority.Highest);
            Thread otherThread = CreateThread(
                () =>
                {
                    var cell = waitOtherList.Dequeue();
                    cell.Stopwatch.Restart();
                    CPP_Completed(cell);
                    Logger.InfoFormat("[流程]{0}后处理,耗时{1}", cell.ID, cell.Stopwatch.ElapsedMilliseconds);
                    // When CameraErrCount exceeds 3, a recovery message is shown and the line
                    // stops.
                    if (CameraErrCount > 3)
                    {
                        ShowAndLog(string.Format("[MsgBox][警报][CamErr+{1}]{0}", "相机采集连续异常,按以下方式恢复 \r 1:关闭软件 \r 2:断开相机电源1分钟 \r 3:插上相机电源, \r 4:启动软件测试", CameraErrCount));
                        Stop();
                    };
                    // A full collection runs after every cell on the low-priority thread,
                    // reclaiming image objects between cells.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }, ThreadPriority.BelowNormal);
            Threads.Add(visionThread);
            Threads.Add(actionThread);
            Threads.Add(screenThread);
            Threads.Add(otherThread);
            foreach (var item in Threads)
            {
                item.Start();
            }
        }

        /// <summary>
        /// A string result of the form "name:value" overrides the cell's defect. A numeric value
        /// sets the defect type to the name and the size to the number; for example, "X:1.5" gives
        /// type X and size 1.5. A non-numeric value becomes the defect type itself. Quality is then
        /// forced to the label matching the defect type, or to the last quality.
        /// </summary>
        private void SetPlugValue(Cell cell)
        {
            object plugsResult = Interlocked.Exchange(ref PlugsResult, null);
            if (plugsResult != null && typeof(string) == plugsResult.GetType())
            {
                string[] sr = plugsResult.ToString().Split(':');
                if (sr.Length == 2 && !string.IsNullOrEmpty(sr[1]))
                {
                    double v;
                    if (double.TryParse(sr[1], out v))
                    {
                        cell.DefectType = sr[0].Trim();
                        cell.defectSize = v;
                    }
                    else
                    {
                        cell.DefectType = sr[1].Trim();
                    }
                    try
                    {
                        var qs = Config.XMLConfig.CellConfig.Qualitys;
                        var qe = Config.XMLConfig.CellConfig.Qualitys.Find(o => o.Label == cell.DefectType);
                        if (qe == null)
                        {
                            qe = qs.Last();
                        }
                        cell.QualityName = qe.Label;
                    }
                    catch (Exception)
                    {

                    }
                    Logger.InfoFormat($"[流程]{cell.ID},插件{sr[0]}检测到结果{sr[1]},质量档位强制设为{cell.QualityName}");
                }
            }
        }

        private void GetImage(Cell cell)
        {
            ShowAndLog(string.Format("[流程]{0}开始采集图片", cell.ID));
            _mainCamera.GetOneFrame(cell);
        }

        private void RunAction(Cell cell)
        {
            // With vision disabled, nothing runs here, and RunScreen later grades the cell "B".
            if (_stagePartSetting.IsUseVision)
            {
                ShowAndLog(string.Format("[流程]{0}开始执行算法", cell.ID));
               
                if (Config.XMLConfig.ReicpeExtendConfigs?.UseBurstBoard == true)
                {
                    HObject brokenRegion = null;
                    try
                    {
                        _vison.Halcon.Export.SilkScreenBrokenCheck(cell.Image, ref brokenRegion);
                    }
                    catch (Exception)
                    {
                        ShowAndLog("[流程]爆板检测失败");
                    }

                    // When the broken-board check throws, the region stays null and normal vision
                    // runs. When a region is found, vision is skipped, the cell is flagged, and an
                    // error signal is sent before the line stops.
                    if (brokenRegion == null)
                    {
                        _vison.RunAction(cell, SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>().RunVisionTimeOut, false);

                    }
                    else
                    {
                        cell.IsBurstBoard = true;
                        ShowAndLog("[MsgBox][Stop][警报]检测到爆板");
                        OutErr();
                        Stop();
                    }
                }
                else
                {
                    _vison.RunAction(cell, SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>().RunVisionTimeOut, false);
                   
                }
            }
        }
        /// <summary>
        /// Logs the count of running threads, CPU time and free memory. The CPU figure is total
        /// processor time since process start divided by 1000 ms and by the core count, times 100.
        /// For example, 5000 ms on 4 cores logs 125.
        /// </summary>
        private void GetComInfo(Cell cell)
        {
            int NumberOfThreads = 0;
            foreach (ProcessThread t in Process.GetCurrentProcess().Threads)
            {
                if (t.ThreadState == System.Diagnostics.ThreadState.Running)
                {
                    NumberOfThreads++;
                }
            }
            Logger.InfoFormat("[流程]{0}当前程序线程总数{1}", cell.ID, NumberOfThreads.ToString());

            var TotalMsUsedInAll = 1000;
            var _lastProcessorTime = TimeSpan.Zero;
            var Processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (Processes.Count() > 0)
            {
                double percentage = (Processes[0].TotalProcessorTime - _lastProcessorTime).TotalMilliseconds
                                                / TotalMsUsedInAll / Environment.ProcessorCount * 100d;
                _lastProcessorTime = Processes[0].TotalProcessorTime;
                Logger.InfoFormat("[流程]{0}当前CPU占用率{1}%", cell.ID, percentage.ToString());
            }
            PerformanceCounter PerfCounter = new PerformanceCounter("Memory", "Available MBytes");
            Logger.InfoFormat("[流程]{0}当前可用内存{1}MB", cell.ID, PerfCounter.NextValue());
        }

        public void DisposeVision()
        {
            _vison.DisposeVision();
        }



        /// <summary>
        /// Starts each vision cell at grade "A" before the screener adjusts it.
        /// </summary>
        private void RunScreen(Cell cell)
        {
           
            if (cell != null)
            {
                ShowAndLog(string.Format("[流程]{0}开始筛选", cell.ID));
                if (_stagePartSetting.IsUseVision)
                {
                    cell.QualityName = "A";
                    _screen.ScreenAll(cell);
                }
                else
                {
                    cell.QualityName = "B";
                }
            }
        }

        


        /// <summary>
        /// Wraps one pipeline step in an endless background loop. An exception is logged and the
        /// next iteration starts at once. Because the threads are background threads, they do not
        /// keep the process alive.
        /// </summary>
        private Thread CreateThread(Action action, ThreadPriority priority = ThreadPriority.AboveNormal)
        {
            return new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        action?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex);
                    }
                }

            })
            { IsBackground = true, Priority = priority };
        }

        /// <summary>
        /// Arms SaveExtraImage for the next ExtraImageCount cells.
        /// </summary>
        public void BeginSave5Image()
        {
            SaveAllImageByCount = _stagePartSetting.ExtraImageCount;
        }



        /// <summary>
        /// Sets running and applies the recipe parameters. In simulated mode it starts a new
        /// offline chain with one cell, plus auto-continue when enabled. On hardware it sets output
        /// state 1 only when both camera and comm control report idle.
        /// </summary>
        public void Star()
        {
            isRun = true;
            _vison.SetRecipParameter();
            SystemSettingProvider.Provider.GetSystemSetting<AOISetting>().ImageDirs = null;
            ShowAndLog("[流程]等待TRG");
            if (SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>().IsSimulated)
            {
                offLineChain++;
                AddNewCell(new Cell() { ID = (cellId++).ToString() });
                if (isRun && _stagePartSetting.IsAutoContinue)
                {
                    RunOffLine();
                }
            }
            else
            {
                if (_mainCamera.CheckStatus() == Status.空闲中 && _cpp.CheckStatus() == Status.空闲中)
                {
                    OutState(1);
                }
            }
        }

        /// <summary>
        /// Each fed cell schedules the next one, and the chain ends once isRun goes false or Star
        /// begins a new chain.
        /// </summary>
        public void RunOffLine()
        {
            if (isRun && _stagePartSetting.IsAutoContinue)
            {
                int chain = offLineChain;
                Task.Factory.StartNew(() => 
                {
                    Thread.Sleep(_stagePartSetting.WaitTime);
                    // A Star call during the wait bumps offLineChain, so this older chain ends.
                    // After Stop, the chain still adds one cell, which AddNewCell only logs as not
                    // running.
                    if (chain != offLineChain)
                    {
                        return;
                    }
                    AddNewCell(new Cell() { ID = (cellId++).ToString() });
                    RunOffLine();
                });
            }
        }

        /// <summary>
        /// Clears running and sets output state 2. Cells already queued keep moving through the
        /// threads.
        /// </summary>
        public void Stop()
        {
            isRun = false;
            OutState(2);
        }
        /// <summary>
        /// Returns the data folder for the current shift, of the form "&lt;data
        /// root&gt;/&lt;date&gt;/&lt;shift start&gt;/". It picks the latest shift start not after
        /// now, in decimal hours; for example, 14:30 is 14.5. With shifts at 8 and 20, 14.5 picks
        /// 8. At 3:00 no shift has started, so the previous date and the last listed shift are
        /// used.
        /// </summary>
        public String CheckShifts()
        {
            //读取当前值班记录
            //把时间字符串以:分割
            //如果能找到对应班次，则使用该班次
            //如果未找到，则使用上一天班次

            string FilePathPre;
            AOIStagePartSetting aOIStagePartSetting = SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>();
            FilePathPre = aOIStagePartSetting.SaveDataPath + "/";

            DateTime nowDate = DateTime.Now;
            string[] timeParts = nowDate.ToString("HH:mm").Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            double workTime = Convert.ToInt32(timeParts[0]) + (Convert.ToInt32(timeParts[1]) / 60.0);

            List<double> workTimes = _setting.Shifts.Where(a => Convert.ToDouble(a.Time) <= workTime).Select(a => Convert.ToDouble(a.Time)).ToList();

            string dateFormat = string.IsNullOrEmpty(aOIStagePartSetting.DateFormat) ? "yyyy-MM-dd" : aOIStagePartSetting.DateFormat;
            if (workTimes.Count > 0)
            {
                FilePathPre += DateTime.Now.ToString(dateFormat) + "/" + workTimes.Max().ToString() + "/";
            }
            else
            {
                FilePathPre += DateTime.Now.AddDays(-1).ToString(dateFormat) + "/" + _setting.Shifts.Last().Time + "/";
            }
            // Path.GetDirectoryName drops the trailing slash and normalizes separators, and the
            // slash is then appended again. The result is what is compared with WorkShift.
            FilePathPre = Path.GetDirectoryName(FilePathPre) + "/";
            // A new folder, or a missing one, counts as a shift change. The folder is then stored,
            // the per-shift data set is cleared and saved, and the system settings are saved too.
            if (string.IsNullOrEmpty(_setting.WorkShift) || _setting.WorkShift != FilePathPre || !Directory.Exists(FilePathPre))
            {
                _setting.WorkShift = FilePathPre;
                ShowAndLog("[流程]换班，清空数据");
                if (!Directory.Exists(FilePathPre))
                {
                    Directory.CreateDirectory(FilePathPre);
                }
                Config.XMLConfig.DataSetEntity.Clear();
                LoadConfigFile.SaveDataSet();
                SystemSettingProvider.Provider.SaveSystemSetting();
            }
            return FilePathPre;
        }


        /// <summary>
        /// The text is passed as a format string, so braces in a message are read as format items.
        /// </summary>
        private void ShowAndLog(string info)
        {
            Logger.InfoFormat(info);
            Config.Messages.Add(info);
        }


        /// <summary>
        /// Forwards the state byte to the comm control. Star sends 1 and Stop sends 2.
        /// </summary>
        public void OutState(byte s)
        {
            _cpp.SetState(s);
        }

        public void OutErr()
        {
            _cpp.Err();
        }

        public void OutAlarm()
        {
            _cpp.Alarm();
        }

        /// <summary>
        /// Sets running before restarting the comm control. The delayed auto-reset in Warning uses
        /// this path.
        /// </summary>
        public void StarCpp()
        {
            isRun = true;
            _cpp.Star();
        }
        /// <summary>
        /// Stops only when warning control and soft stop are both on. Otherwise the call does
        /// nothing.
        /// </summary>
        public void StopCpp()
        {
            if (Config.XMLConfig.WarnConfig.IsUse && Config.XMLConfig.WarnConfig.IsSoftStop)
            {
                ShowAndLog("发送停止信号");
                isRun = false;
                _cpp.Stop();
            }
        }

        public delegate void ImageChangeEventHandle(HObject Image, int width, int height);

        public delegate void ResultChangeEventHandle(Cell cell);

        public delegate void SmallImageChangeHandle(Cell cell);
    }
}

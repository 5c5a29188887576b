/*
 * Builds one StagePart test station by reflection and gives tests helpers to drive it. The
 * constructor wipes the output folders, resets the shared static configuration and settings, and
 * writes a recipe file. It then runs the StagePart constructor on an unconstructed instance until
 * the licence check throws, and finishes initialisation itself by calling private set-up methods.
 * After that it hooks the queue logs and the plug result into the part. Tests reach private
 * members through Call, Get and Set and build images and cells. Inspect runs the pipeline steps in
 * order on the test thread, and WaitFor/WaitDone poll for work done by the station's own threads.
 */
using HalconDotNet;
using JALRAVIO.AOIStagePart;
using JALRAVIO.Core;
using JALRAVIO.Cpp;
using JALRAVIO.Entity;
using JALRAVIO.Entity.Cameras;
using JALRAVIO.Plugs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALRAVIO.AOIStagePart.Tests
{
    /// <summary>
    /// Every test class in the "station" collection shares one Station, created once. Parallel runs
    /// are disabled because that instance and the static Config are shared.
    /// </summary>
    [CollectionDefinition("station")]
    public class StationCollection : ICollectionFixture<Station>
    {
    }

    /// <summary>
    /// A plug-in as one in Plugs/ would be.
    /// </summary>
    public class TestPlug : IPlug
    {
        public event Action<object> NewResultEvent;

        /// <summary>
        /// Lets a test push a result as if the plug had produced one; the station's handler stores
        /// it in the part's PlugsResult field.
        /// </summary>
        public void Raise(object result)
        {
            NewResultEvent?.Invoke(result);
        }
    }

    /// <summary>
    /// One station, built behind the licence check: the constructor runs until the licence
    /// refuses, then its remaining steps run in its own order.
    /// </summary>
    public class Station
    {
        /// <summary>
        /// Paths are built by string concatenation, so Root always ends in '/'.
        /// </summary>
        public static readonly string Root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        public const string Recipe = "TestRecipe";
        /// <summary>
        /// Includes NonPublic so private fields and methods of StagePart can be reached; Get adds
        /// Static for static fields.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly StagePart Part;
        public readonly CommControl Cpp;
        public readonly TestPlug Plug = new TestPlug();
        /// <summary>
        /// The same setting instances live for the whole run; Reset clears their stored values
        /// instead of replacing them.
        /// </summary>
        public readonly AOIStagePartSetting Setting = SystemSettingProvider.Provider.GetSystemSetting<AOIStagePartSetting>();
        public readonly AOISetting Aoi = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>();

        public Station()
        {
            foreach (string folder in new[] { "Config", "Log", "Images", "Recipe", "out" })
            {
                if (Directory.Exists(Root + folder))
                {
                    Directory.Delete(Root + folder, true);
                }
            }
            // Part is still null here, so Reset skips Stop and only installs the configuration.
            Reset();
            // Reset has just created the XMLConfig, so its operator recipe exists to copy.
            Config.OperatorRecipt = Config.XMLConfig.OperatorRecipe;
            Directory.CreateDirectory(Root + "Recipe/" + Recipe);
            File.WriteAllText(FilePath.GetVisionRecipeDllPath(Recipe), "recipe");
            Aoi.CameraTrigMode = CameraTrgMode.单张拍摄;
            Config.PlugHelp.Plug = Plug;

            // GetUninitializedObject allocates the object without running any constructor.
            // ConstructorInfo.Invoke(Part, null) then runs the constructor body on that same
            // instance. Fields assigned before the throw stay set, and the inner exception arrives
            // wrapped in TargetInvocationException.
            Part = (StagePart)FormatterServices.GetUninitializedObject(typeof(StagePart));
            TargetInvocationException refused = Assert.Throws<TargetInvocationException>(() => typeof(StagePart).GetConstructor(Type.EmptyTypes).Invoke(Part, null));
            // Checking the exact message ensures the constructor stopped at the licence refusal
            // and not at some other failure.
            Assert.Equal("当前配方非法,请联系管理员", refused.InnerException.Message);
            // These three steps follow the refusal point in the constructor and must run in this
            // order.
            Call("InitDevices");
            Call("FirstRun");
            Call("InitTask");
            // Get returns the array itself, so replacing its entries with empty tuples changes the
            // part's own state.
            HTuple[] means = Get<HTuple[]>("Means");
            for (int i = 0; i < means.Length; i++)
            {
                means[i] = new HTuple();
            }
            MethodInfo showAndLog = typeof(StagePart).GetMethod("ShowAndLog", Members);
            foreach (string queue in new[] { "waitGetImageList", "waitPretreatmentImageList", "waitVisionList", "waitScreenList", "waitOtherList" })
            {
                // Binds the private ShowAndLog to Part as each queue's log handler. CreateDelegate
                // throws if its signature does not fit NewMessageHandle.
                Get<BlockingQueue<Cell>>(queue).OutLogEvent += (NewMessageHandle)Delegate.CreateDelegate(typeof(NewMessageHandle), Part, showAndLog);
            }
            if (Config.PlugHelp.Plug != null)
            {
                Config.PlugHelp.Plug.NewResultEvent += (o) => { Set("PlugsResult", o); };
            }
            // Read last, after the init steps have run.
            Cpp = Get<CommControl>("_cpp");
        }

        /// <summary>
        /// Stops the station, and gives it the test configuration, default settings and fresh
        /// output folders.
        /// </summary>
        public void Reset()
        {
            // Stops the running station on every call after the first, so its threads do not act
            // on the configuration being swapped in.
            Part?.Stop();
            // A new XMLConfig on each call discards any edits an earlier test made to the shared
            // static configuration.
            Config.XMLConfig = new XMLConfig
            {
                CurrentRecipe = Recipe,
                OperatorRecipe = new EditVison.Core.OperatorRecipe { Name = Recipe, DllParamPath = Recipe + "/Param", Params = { Item("DarkThreshold", "50") } },
                CellConfig = new CellConfigEntity
                {
                    Qualitys = { Item("A", "", "1"), Item("B", "", "2"), Item("C", "", "3"), Item("划痕", "", "5"), Item("E", "", "6"), Item("D", "", "0"), Item("Other", "", "9") },
                    Colors = { Item("深", "100", "1"), Item("浅", "200", "2") },
                    Defects =
                    {
                        new DefectConfigEntity { TypeLabel = "黑斑", Group = "脏污类", Used = true, Items = { Item("面积", "20") } },
                        new DefectConfigEntity { TypeLabel = "划痕", Group = "底纹类", Used = true, Items = { Item("长度", "10") } },
                        new DefectConfigEntity { TypeLabel = "颜色检测", Group = "颜色类", Items = { Item("V值", "128") } }
                    }
                },
                DataConfigs = new DataConfigs { EmptyCellAs = "B", MixCellAs = "E", ErrCellAs = "D", IsContentEmpty = true, IsContentErr = true, IsContentMix = true }
            };
            foreach (SystemSettingBase setting in new SystemSettingBase[] { Setting, Aoi })
            {
                ((Dictionary<string, object>)typeof(SystemSettingBase).GetField("Values", Members).GetValue(setting)).Clear();
            }
            // Format "N" gives 32 hex digits without hyphens, so each reset writes to its own new
            // output folder.
            string output = Root + "out/" + Guid.NewGuid().ToString("N") + "/";
            Setting.SaveDataPath = output + "data";
            Setting.SaveImagePath = output + "images";
            Setting.SaveZipImagePath = output + "zip";
        }

        public static ConfigItemEntity Item(string label, string value, string bigGroup = null)
        {
            return new ConfigItemEntity { Label = label, Value = value, BigGroup = bigGroup };
        }

        public object Call(string method, params object[] args)
        {
            // Looks up an instance method by name only. A missing name gives null and a
            // NullReferenceException, and overloads make GetMethod throw. Exceptions from the
            // method arrive wrapped in TargetInvocationException.
            return typeof(StagePart).GetMethod(method, Members).Invoke(Part, args);
        }

        public T Get<T>(string name)
        {
            FieldInfo field = typeof(StagePart).GetField(name, Members | BindingFlags.Static);
            // Fields take priority over properties; for a static field, GetValue ignores Part.
            return (T)(field != null ? field.GetValue(Part) : typeof(StagePart).GetProperty(name, Members).GetValue(Part));
        }

        public void Set(string field, object value)
        {
            typeof(StagePart).GetField(field, Members).SetValue(Part, value);
        }

        public string[] SignalsSince(int mark)
        {
            // A test records the signal count before acting and passes it as mark; with mark 3 and
            // five signals, the last two are returned.
            return Cpp.Signals.Skip(mark).ToArray();
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            // Polls every 20 ms for up to 15 s by default.
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(20);
            }
            // The condition is checked once more, so a condition that turns true right at the
            // deadline still passes.
            Assert.True(condition());
        }

        /// <summary>
        /// Waits until the post-processing thread has logged the cell as done.
        /// </summary>
        public static void WaitDone(string id)
        {
            WaitFor(() =>
            {
                // Sharing ReadWrite and Delete lets the stage logger keep the file open while it
                // is read. FileMode.Open throws if the log does not exist yet.
                using (FileStream log = new FileStream(Root + "Log/stage/stage.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    return new StreamReader(log).ReadToEnd().Contains("[流程]" + id + "后处理");
                }
            });
        }

        /// <summary>
        /// A blue cell picture with a light stripe; optionally a dark 6x6 spot at (20, 20), a white
        /// row, or nothing but the blue.
        /// </summary>
        public static string MakeImage(string file, int width = 64, int height = 64, bool spot = false, bool whiteRow = false, bool uniform = false)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.FromArgb(70, 100, 160));
                if (!uniform)
                {
                    // With the default 64x64 size, the stripe covers rows 40 to 43 across the full
                    // width.
                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(120, 150, 200)), 0, 40, width, 4);
                }
                if (spot)
                {
                    // Fills pixels 20 to 25 in both directions.
                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(10, 10, 10)), 20, 20, 6, 6);
                }
                if (whiteRow)
                {
                    graphics.FillRectangle(Brushes.White, 0, 50, width, 1);
                }
                bitmap.Save(file);
            }
            return file;
        }

        /// <summary>
        /// Gives the camera this one picture.
        /// </summary>
        public void CameraShows(bool spot = false, bool whiteRow = false)
        {
            // Deleting the folder leaves exactly one picture for the camera to find.
            if (Directory.Exists(Root + "Images"))
            {
                Directory.Delete(Root + "Images", true);
            }
            MakeImage(Root + "Images/cell.png", spot: spot, whiteRow: whiteRow);
            Aoi.ImageDirs = null;
        }

        public static Cell CellOf(string id, string imageFile)
        {
            HObject image;
            HOperatorSet.ReadImage(out image, imageFile);
            // Image and RealImage refer to the same HObject.
            return new Cell { ID = id, Image = image, RealImage = image };
        }

        public static Cell CellWith(string id, string detection, string item, double value)
        {
            // The cell has no image, so Inspect skips RunAction and only the detections given here
            // reach screening.
            Cell cell = new Cell { ID = id };
            cell.Detections.Add(new CellDetection { Name = detection, Items = { new CellDetectionItem { Name = item, Value = new HTuple(value) } } });
            return cell;
        }

        /// <summary>
        /// Vision, then the screening and post-processing steps in the order of the station's
        /// threads, on this thread.
        /// </summary>
        public Cell Inspect(Cell cell)
        {
            // Vision runs only when there is an image; cells from CellWith go straight to
            // screening.
            if (cell.Image != null)
            {
                Call("RunAction", cell);
            }
            // The remaining calls follow the thread order, and each relies on what the previous
            // step set on the cell.
            Call("RunScreen", cell);
            Call("SetPlugValue", cell);
            Call("SetSaveImagePath", cell);
            Call("Screen_Complete", cell);
            Call("CPP_Completed", cell);
            return cell;
        }

        public string ShiftFolder()
        {
            // Returns the result of the private CheckShifts cast to a string.
            return (string)Call("CheckShifts");
        }
    }
}

using JALRAVIO.Cameras;
using JALRAVIO.Core;
using JALRAVIO.Entity;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace JALRAVIO.AOIStagePart.Tests
{
    [Collection("station")]
    public class StartAndRunTests
    {
        private readonly Station S;

        public StartAndRunTests(Station station)
        {
            S = station;
            S.Reset();
        }

        /// <summary>
        /// Builds a StagePart and gives the message it failed with, or null when it was built.
        /// </summary>
        private static string Construct()
        {
            try
            {
                new StagePart();
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        [Fact]
        public void StartEndsAtTheLicenceOrSaysWhyTheRecipeDidNotLoad()
        {
            // Each check gets one step further: no recipe, then a recipe that does not load, then
            // the loaded test recipe reaching the licence check.
            Config.XMLConfig.CurrentRecipe = "";
            Assert.Equal("当前未设置当前配方,请设置配方", Construct());
            Config.XMLConfig.CurrentRecipe = "NoSuchRecipe";
            Assert.StartsWith("配方加载失败,", Construct());
            Config.XMLConfig.CurrentRecipe = Station.Recipe;
            Assert.Equal("当前配方非法,请联系管理员", Construct());

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The entry point returns 1 and prints the same refusal to the console. The
                // console is put back even when the call fails.
                Assert.Equal(1, typeof(StagePart).Assembly.EntryPoint.Invoke(null, null));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal("当前配方非法,请联系管理员", output.ToString().Trim());
        }

        [Fact]
        public void StartAndStopSendTheStateAndASoftStopNeedsItsSwitches()
        {
            // Only signals sent after this mark belong to this test.
            int mark = S.Cpp.Signals.Length;
            S.Part.Star();
            S.Part.OutAlarm();
            S.Part.OutErr();
            S.Part.Stop();
            Config.XMLConfig.WarnConfig.IsUse = true;
            // With warnings in use but soft stop off, StopCpp sends nothing. Only the later call,
            // made after soft stop is on, sends Stop.
            S.Part.StopCpp();
            S.Part.StarCpp();
            Config.XMLConfig.WarnConfig.IsSoftStop = true;
            S.Part.StopCpp();

            Assert.Equal(new[] { "State:1", "Alarm", "Err", "State:2", "Star", "Stop" }, S.SignalsSince(mark));
            Assert.False(S.Part.isRun);
        }

        [Fact]
        public void OfflineRunFeedsCellsUntilStopped()
        {
            S.CameraShows();
            S.Setting.IsSimulated = true;
            S.Setting.IsAutoContinue = true;
            S.Setting.WaitTime = 100;
            int mark = S.Cpp.Signals.Length;
            // The first simulated cell takes the counter's current value.
            int firstId = S.Get<int>("cellId");

            S.Part.Star();
            Station.WaitFor(() => S.SignalsSince(mark).Count(a => a.StartsWith("Data:")) >= 3);
            S.Part.Stop();
            // Gives cells already in the pipeline time to report before the IDs are read.
            System.Threading.Thread.Sleep(500);
            // Data signals read "Data:<id>,<quality>,<colour>", and the ID is the part before the
            // first comma.
            int[] ids = S.SignalsSince(mark).Where(a => a.StartsWith("Data:")).Select(a => int.Parse(a.Substring(5).Split(',')[0])).ToArray();
            Station.WaitDone(ids.Last().ToString());

            Assert.Equal(firstId, ids[0]);
            Assert.Equal(ids.OrderBy(a => a), ids);
            // An offline run does not send the running state.
            Assert.DoesNotContain("State:1", S.SignalsSince(mark));
            System.Threading.Thread.Sleep(300);
            // No Data signal arrives after the stop.
            Assert.Equal(ids.Length, S.SignalsSince(mark).Count(a => a.StartsWith("Data:")));
        }

        [Fact]
        public void TriggeredCellIsTakenInspectedGradedAndReported()
        {
            S.CameraShows(spot: true);
            Station.MakeImage(Station.Root + "Images/cell2.png");
            int images = 0;
            Cell result = null;
            // Only pictures 64 pixels wide, the size of the test pictures, are counted.
            StagePart.ImageChangeEventHandle onImage = (image, width, height) => { if (width == 64) images++; };
            StagePart.ResultChangeEventHandle onResult = cell => result = cell;
            S.Part.ImageChange += onImage;
            S.Part.ResultChange += onResult;
            try
            {
                int mark = S.Cpp.Signals.Length;
                S.Part.Star();
                S.Cpp.Trigger(new Cell { ID = "triggered" });
                Station.WaitDone("triggered");
                string counterId = S.Get<int>("cellId").ToString();
                string nextId = (int.Parse(counterId) + 1).ToString();
                S.Cpp.Trigger();
                S.Cpp.Trigger();
                Station.WaitDone(nextId);
                S.Part.Stop();
                S.Cpp.Trigger(new Cell { ID = "lateTrigger" });

                // The pictures alternate: the spot grades a cell as the last quality (Other, 9),
                // the clean one as A (1); V ≈ 163 is colour 浅 (2). Two cells queued together
                // without IDs take one counter value each.
                string[] signals = S.SignalsSince(mark);
                Assert.Equal(new[] { "State:1", "Data:triggered,9,2", "Data:" + counterId + ",1,2", "Data:" + nextId + ",9,2", "State:2" }, signals.Where(a => a != "TOK"));
                // One TOK for each of the three cells inspected.
                Assert.Equal(3, signals.Count(a => a == "TOK"));
                Assert.Equal(nextId, result.ID);
                Assert.Equal("Other", result.QualityName);
                Station.WaitFor(() => images == 3);
                // A trigger after the stop is logged and not inspected.
                Assert.Contains("[信息]接收到TRGlateTrigger信号，但是程序未运行", Config.Messages.GetMessages());
            }
            finally
            {
                S.Part.ImageChange -= onImage;
                S.Part.ResultChange -= onResult;
            }
        }

        [Fact]
        public void PushedFrameGoesStraightToVisionWhileRunning()
        {
            S.CameraShows(spot: true);
            int mark = S.Cpp.Signals.Length;
            S.Part.Star();
            CameraControl.Instance.PushFrame(new Cell { ID = "pushed" });
            Station.WaitDone("pushed");
            S.Part.Stop();
            CameraControl.Instance.PushFrame(new Cell { ID = "latePush" });
            // Leaves time for the late frame to show up if it were still taken.
            System.Threading.Thread.Sleep(300);

            // A pushed frame is reported without a TOK.
            Assert.Equal(new[] { "State:1", "Data:pushed,9,2", "State:2" }, S.SignalsSince(mark));
        }

        [Fact]
        public void FailedVisionIsLoggedAndNotFollowed()
        {
            // A null vision result ends with the failure message as the last one logged.
            S.Part.Action_Completed(null);

            Assert.Equal("[流程]算法执行失败", Config.Messages.GetMessages().Last());
        }

        [Fact]
        public void BrokenCellIsMarkedBurstStopsProductionAndIsSavedApart()
        {
            Config.XMLConfig.ReicpeExtendConfigs = new ReicpeExtendConfigs { UseBurstBoard = true };
            S.CameraShows(whiteRow: true);
            int mark = S.Cpp.Signals.Length;
            S.Part.Star();
            S.Cpp.Trigger(new Cell { ID = "broken" });
            Station.WaitDone("broken");

            // The burst stops production before the cell is reported. Err and State:2 come ahead
            // of its Data, which is graded C (3) with colour 深 (1).
            Assert.Equal(new[] { "State:1", "TOK", "Err", "State:2", "Data:broken,3,1" }, S.SignalsSince(mark));
            Assert.False(S.Part.isRun);
            Assert.Contains("[MsgBox][Stop][警报]检测到爆板", Config.Messages.GetMessages());
            // The picture is saved under BurstBoard in the current shift folder.
            Assert.True(File.Exists(S.ShiftFolder() + "BurstBoard//Image/broken.hobj"));
        }

        [Fact]
        public void BurstCheckLeavesAnUnbrokenCellToVision()
        {
            Config.XMLConfig.ReicpeExtendConfigs = new ReicpeExtendConfigs { UseBurstBoard = true };
            // A spot without a white row: the burst check leaves the cell unbroken and vision
            // finds the spot. Everything runs on this thread, with no station run.
            Cell cell = S.Inspect(Station.CellOf("whole", Station.MakeImage(Station.Root + "out/whole.png", spot: true)));

            Assert.False(cell.IsBurstBoard);
            Assert.Equal("黑斑", cell.DefectType);
        }
    }
}

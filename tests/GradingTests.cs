using JALRAVIO.Entity;
using Xunit;

namespace JALRAVIO.AOIStagePart.Tests
{
    [Collection("station")]
    public class GradingTests
    {
        private readonly Station S;

        public GradingTests(Station station)
        {
            S = station;
            S.Reset();
        }

        private Cell Grade(Cell cell)
        {
            S.Call("RunScreen", cell);
            S.Call("SetPlugValue", cell);
            S.Call("Screen_Complete", cell);
            return cell;
        }

        [Fact]
        public void DefectOverItsThresholdSetsTypeAndGrade()
        {
            Cell spot = Station.CellOf("spot", Station.MakeImage(Station.Root + "out/spot.png", spot: true));
            S.Call("RunAction", spot);
            Grade(spot);

            Assert.Equal("黑斑", spot.DefectType);
            Assert.Equal(36, spot.defectSize);
            Assert.Equal("Other", spot.QualityName);
            Assert.Equal(9, spot.QualitySignel);
        }

        [Fact]
        public void DefectsAreTakenInConfigOrderAndGradedByTheirOwnQuality()
        {
            Cell scratch = Station.CellWith("scratch", "划痕", "长度", 12);
            scratch.Detections.Add(new CellDetection { Name = "黑斑", Items = { new CellDetectionItem { Name = "面积", Value = new HalconDotNet.HTuple(19) } } });
            Cell both = Station.CellWith("both", "划痕", "长度", 10);
            both.Detections.Add(new CellDetection { Name = "黑斑", Items = { new CellDetectionItem { Name = "面积", Value = new HalconDotNet.HTuple(20) } } });
            Cell clean = Station.CellWith("clean", "划痕", "长度", 9.9);

            Grade(scratch);
            Grade(both);
            Grade(clean);

            Assert.Equal(new[] { "划痕", "划痕", "5" }, new[] { scratch.DefectType, scratch.QualityName, scratch.QualitySignel.ToString() });
            Assert.Equal(new[] { "划痕" }, scratch.DetectedDef);
            Assert.Equal("黑斑", both.DefectType);
            Assert.Equal(new[] { "黑斑", "划痕" }, both.DetectedDef);
            Assert.Equal(new[] { null, "A", "1" }, new[] { clean.DefectType, clean.QualityName, clean.QualitySignel.ToString() });
        }

        [Fact]
        public void SpecialCellsTakeTheirGradesWithBurstOverErrOverMixOverEmpty()
        {
            Cell empty = Grade(new Cell { ID = "1", IsEmpty = true });
            Cell mix = Grade(new Cell { ID = "2", IsEmpty = true, IsMix = true });
            Cell err = Grade(new Cell { ID = "3", IsEmpty = true, IsMix = true, IsErr = true });
            Cell burst = Grade(new Cell { ID = "4", IsEmpty = true, IsMix = true, IsErr = true, IsBurstBoard = true });

            Assert.Equal(new[] { "B", "E", "D", "C" }, new[] { empty.QualityName, mix.QualityName, err.QualityName, burst.QualityName });
            // D's signal is 0, so the "Other" signal is sent for it.
            Assert.Equal(new[] { 2, 6, 9, 3 }, new[] { empty.QualitySignel, mix.QualitySignel, err.QualitySignel, burst.QualitySignel });
        }

        [Fact]
        public void ColourIsTheFirstWhoseValueIsNotBelowVAndIsClampedToTheLast()
        {
            Cell dark = Grade(Station.CellWith("dark", "颜色检测", "V值", 100));
            Cell light = Grade(Station.CellWith("light", "颜色检测", "V值", 100.5));
            Cell bright = Grade(Station.CellWith("bright", "颜色检测", "V值", 250));
            Cell beyond = new Cell { ID = "beyond" };
            S.Call("RunScreen", beyond);
            beyond.Color = 7;
            S.Call("Screen_Complete", beyond);

            Assert.Equal(new[] { 0, 1, 1 }, new[] { dark.Color, light.Color, bright.Color });
            Assert.Equal(new[] { 1, 2, 2, 2 }, new[] { dark.ColorSignel, light.ColorSignel, bright.ColorSignel, beyond.ColorSignel });
            Assert.Equal(100.5, light.ColorValue);
        }

        [Fact]
        public void CatchTwitchForcesTheNextCellToBOnceAndVisionOffGradesB()
        {
            S.Setting.IsCatchTwitch = true;
            Cell dropped = Grade(new Cell { ID = "1", DefectType = "掉片未补" });
            Cell next = Grade(new Cell { ID = "2" });
            Cell after = Grade(new Cell { ID = "3" });
            S.Setting.IsUseVision = false;
            Cell unseen = Grade(Station.CellWith("4", "黑斑", "面积", 99));

            Assert.Equal(new[] { "B", "掉片未补" }, new[] { next.QualityName, next.DefectType });
            Assert.Equal(new[] { "A", null }, new[] { after.QualityName, after.DefectType });
            Assert.Equal(new[] { "B", null }, new[] { unseen.QualityName, unseen.DefectType });
        }

        [Fact]
        public void PluginResultSetsTheDefectAndGradeOfTheNextCell()
        {
            S.Plug.Raise("划痕:2.5");
            Cell sized = Grade(new Cell { ID = "1" });
            S.Plug.Raise("检测:碎片");
            Cell named = Grade(new Cell { ID = "2" });
            Cell untouched = Grade(new Cell { ID = "3" });

            Assert.Equal(new[] { "划痕", "划痕", "2.5" }, new[] { sized.DefectType, sized.QualityName, sized.defectSize.ToString() });
            Assert.Equal(new[] { "碎片", "Other" }, new[] { named.DefectType, named.QualityName });
            Assert.Equal(new[] { null, "A" }, new[] { untouched.DefectType, untouched.QualityName });
        }
    }
}

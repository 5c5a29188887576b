using JALRAVIO.Core;
using JALRAVIO.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace JALRAVIO.AOIStagePart.Tests
{
    [Collection("station")]
    public class AlarmTests
    {
        private readonly Station S;

        public AlarmTests(Station station)
        {
            S = station;
            S.Reset();
            Config.XMLConfig.WarnConfig.IsUse = true;
            S.Get<Queue<HistoryCellData>>("historyCellDatas").Clear();
            S.Get<Dictionary<WarningWays, int>>("DicWarnCounts").Clear();
        }

        private static Cell Of(string quality, string defect = null, bool mix = false)
        {
            Cell cell = new Cell { ID = "w", QualityName = quality, DefectType = defect, IsMix = mix };
            if (defect != null)
            {
                cell.DetectedDef.Add(defect);
            }
            return cell;
        }

        private string[] Warn(params Cell[] cells)
        {
            int mark = S.Cpp.Signals.Length;
            foreach (Cell cell in cells)
            {
                S.Call("Warning", cell);
            }
            return S.SignalsSince(mark);
        }

        private static WarningWays Rule(string wayType, string type, int defCount, string warningType = "报警信号")
        {
            return new WarningWays { IsUse = true, WayType = wayType, Type = type, DefCount = defCount, WarningType = warningType, IsShow = "否" };
        }

        [Fact]
        public void EachRuleKindFiresWhenItsCountReachesDefCount()
        {
            WarningWays grade = Rule("挡位类型", "B", 2);
            grade.IsUseMaxControl = true;
            grade.MaxCount = 3;
            WarningWays mixToo = Rule("异常", null, 2);
            mixToo.IsContainMix = true;
            var cases = new[]
            {
                // Only the newest MaxCount cells count: the first B falls out of the window.
                new { Rule = grade, Quiet = new[] { Of("B"), Of("A"), Of("A"), Of("B") }, Fires = Of("B") },
                new { Rule = Rule("缺陷类型", "黑斑", 2), Quiet = new[] { Of("C", "黑斑"), Of("C", "划痕") }, Fires = Of("C", "黑斑") },
                new { Rule = Rule("异常", null, 2), Quiet = new[] { Of("E", null, true), Of("E", null, true), Of("C", "划痕") }, Fires = Of("C", "黑斑") },
                new { Rule = mixToo, Quiet = new[] { Of("E", null, true) }, Fires = Of("E", null, true) }
            };
            foreach (var rule in cases)
            {
                Config.XMLConfig.WarnConfig.Defects = new List<WarningWays> { rule.Rule };
                Assert.Empty(Warn(rule.Quiet));
                Assert.Equal(new[] { "Alarm" }, Warn(rule.Fires));
            }
        }

        [Fact]
        public void TimeWindowDropsOlderCellsAndAnUnknownUnitMeansMinutes()
        {
            WarningWays rule = Rule("异常", null, 2);
            rule.IsUseTimeControl = true;
            rule.TotolTime = 5;
            rule.TimeType = "刻";
            Config.XMLConfig.WarnConfig.Defects.Add(rule);
            Warn(Of("C", "黑斑"));
            S.Get<Queue<HistoryCellData>>("historyCellDatas").Peek().Time = DateTime.Now.AddMinutes(-10);

            Assert.Empty(Warn(Of("C", "黑斑")));
            rule.TimeType = "小时";
            Assert.Equal(new[] { "Alarm" }, Warn(Of("C", "黑斑")));
        }

        [Fact]
        public void StopRulesSendErrorShowTheHighestUserGroupAndResetWhenAsked()
        {
            WarningWays stop = Rule("异常", null, 1, "停机信号");
            stop.IsShow = "是";
            stop.UserGroup = "Engineer";
            WarningWays owner = Rule("挡位类型", "C", 1);
            owner.UserGroup = "Owner";
            Config.XMLConfig.WarnConfig.Defects = new List<WarningWays> { stop, owner };

            Assert.Equal(new[] { "Alarm", "Err" }, Warn(Of("C", "黑斑")));
            string box = Config.Messages.GetMessages().Last();
            Assert.StartsWith("[MsgBox][Stop][UG:3][LGC][警告]\r", box);
            Assert.Contains("异常", box);
            Assert.Contains("档位[C]", box);

            Config.XMLConfig.WarnConfig.IsAutoResetErrSingle = true;
            Config.XMLConfig.WarnConfig.AutoResetErrSingleDTime = 100;
            int mark = S.Cpp.Signals.Length;
            Warn(Of("C", "黑斑"));
            Station.WaitFor(() => S.SignalsSince(mark).Contains("Star"));
            Assert.True(S.Part.isRun);
        }

        [Fact]
        public void SingleWarnAlarmsOnEveryDefectiveCell()
        {
            Config.XMLConfig.WarnConfig.IsUse = false;
            Config.XMLConfig.WarnConfig.SingleWarn = true;

            Assert.Equal(new[] { "Alarm" }, Warn(Of("A"), Of("C", "黑斑")));
        }
    }
}

using JALRAVIO.Core;
using JALRAVIO.Core.UserPrivilege;
using JALRAVIO.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Threading;
using Xunit;

namespace JALRAVIO.AOIStagePart.Tests
{
    [Collection("station")]
    public class SettingsTests
    {
        private readonly Station S;

        public SettingsTests(Station station)
        {
            S = station;
            // The station is shared by every test in the collection, so each test starts from the
            // reset configuration and default settings.
            S.Reset();
        }

        [Fact]
        public void SettingsKeepDefaultsUntilSetAndTheirValuesAndTypesThroughSaveAndLoad()
        {
            // Read before anything is set, so these are the defaults: 30 days, bad cells saved,
            // hobj.
            Assert.Equal(new object[] { 30, true, ImageType.hobj }, new object[] { S.Setting.ImgSaveDays, S.Setting.IsSaveBadCell, S.Setting.SaveImageType });
            S.Setting.ImgSaveDays = 7;
            S.Setting.IsSaveBadCell = false;
            S.Setting.VisionRunWay = RunWay.parallel;
            S.Aoi.Shifts = new List<Shift> { new Shift { Time = "6" }, new Shift { Time = "18" } };
            S.Aoi.smallImageStrong = 2.5;
            SystemSettingProvider.Provider.SaveSystemSetting();

            // A second provider reads back what was saved, not the first provider's objects in
            // memory.
            SystemSettingProvider provider = new SystemSettingProvider();
            AOIStagePartSetting setting = provider.GetSystemSetting<AOIStagePartSetting>();
            AOISetting aoi = provider.GetSystemSetting<AOISetting>();
            Assert.Equal(new object[] { 7, false, RunWay.parallel, S.Setting.SaveImagePath }, new object[] { setting.ImgSaveDays, setting.IsSaveBadCell, setting.VisionRunWay, setting.SaveImagePath });
            Assert.Equal(new[] { "6", "18" }, aoi.Shifts.Select(a => a.Time));
            Assert.Equal(2.5, aoi.smallImageStrong);
            // The provider hands out the same setting object on every request for the type.
            Assert.Same(setting, provider.GetSystemSetting<AOIStagePartSetting>());
        }

        [Fact]
        public void OwnerSettingsAreHiddenFromLowerGroupsAndPathsOpenAFolderPicker()
        {
            // Filters the properties the way a property grid would for a user of the given group.
            Func<UserGroup, PropertyDescriptorCollection> grid = group => TypeDescriptor.GetProperties(S.Setting, new Attribute[] { BrowsableAttribute.Yes, new PrivilegeBrowsableAttribute(group) });

            Assert.Null(grid(UserGroup.Administrator)["VisionRunWay"]);
            Assert.NotNull(grid(UserGroup.Operator)["BeginSaveImage"]);
            Assert.NotNull(grid(UserGroup.Owner)["VisionRunWay"]);
            UITypeEditor editor = (UITypeEditor)grid(UserGroup.Operator)["SaveImagePath"].GetEditor(typeof(UITypeEditor));
            Assert.IsType<PropertyGridFileSelector>(editor);
            Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle(null));
        }

        [Fact]
        public void FullQueueWaitsAndSaysSoAndEmptyQueueWaits()
        {
            BlockingQueue<int> queue = new BlockingQueue<int>(1, "WaitTest", true);
            List<string> said = new List<string>();
            queue.OutLogEvent += said.Add;
            queue.Enqueue(1);
            Thread second = new Thread(() => queue.Enqueue(2));
            second.Start();

            // The first item already fills the capacity of 1, so the second enqueue counts as
            // waiting when it has not finished after 200 ms.
            Assert.False(second.Join(200));
            Assert.Contains("WaitTest", said.First());
            Assert.Equal(1, queue.Dequeue());
            // Taking the first item frees the slot, so the waiting enqueue completes.
            Assert.True(second.Join(5000));
            Assert.Equal(2, queue.Dequeue());
            int third = 0;
            Thread taker = new Thread(() => third = queue.Dequeue());
            taker.Start();
            // A dequeue on the empty queue waits until the next enqueue.
            Assert.False(taker.Join(200));
            queue.Enqueue(3);
            Assert.True(taker.Join(5000));
            Assert.Equal(3, third);
        }
    }
}

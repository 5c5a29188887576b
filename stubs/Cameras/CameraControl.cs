// Stand-in for the camera device (JALRAVIO.Cameras), which is not here: each frame is the next
// image file, in name order, of the Images folder beside the program, read again after
// AOISetting.ImageDirs is cleared. PushFrame stands for a frame the camera pushes by itself.
using HalconDotNet;
using JALRAVIO.AOIStagePart;
using JALRAVIO.Core;
using JALRAVIO.Entity;
using JALRAVIO.Parts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JALRAVIO.Cameras
{
    public class CameraControl
    {
        public static CameraControl Instance { get; } = new CameraControl();

        private readonly string imageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images");
        private int next;

        /// <summary>
        /// Raised with a cell that holds a frame the camera took by itself.
        /// </summary>
        public event DoHandler GetImageSuccess;

        public void GetOneFrame(Cell cell)
        {
            AOISetting setting = SystemSettingProvider.Provider.GetSystemSetting<AOISetting>();
            lock (this)
            {
                List<string> files = setting.ImageDirs;
                if (files == null)
                {
                    files = Directory.Exists(imageFolder) ? Directory.GetFiles(imageFolder).OrderBy(a => a, StringComparer.Ordinal).ToList() : new List<string>();
                    setting.ImageDirs = files;
                    next = 0;
                }
                if (files.Count > 0)
                {
                    HObject image;
                    HOperatorSet.ReadImage(out image, files[next++ % files.Count]);
                    cell.RealImage = image;
                    cell.Image = image;
                }
            }
        }

        public void PushFrame(Cell cell)
        {
            GetOneFrame(cell);
            GetImageSuccess?.Invoke(cell);
        }

        public Status CheckStatus()
        {
            return Status.空闲中;
        }
    }
}

using JALRAVIO.Entity.Cameras;
using System;
using System.Collections.Generic;

namespace JALRAVIO.Core
{
    /// <summary>
    /// Settings of the whole inspection machine, read and written under the key constants below
    /// like AOIStagePartSetting.
    /// </summary>
    public class AOISetting : SystemSettingBase, ISystemSetting
    {
        const string KEY_DEVICEID = "#deviceID";
        const string KEY_ISUSELOOKBACK = "#isUseLookBack";
        const string KEY_WORKSHIFT = "#workShift";
        const string KEY_SHIFTS = "#shifts";
        const string KEY_SMALLIMAGESTRONG = "#smallImageStrong";
        const string KEY_SMALLIMAGEBIGPIXEL = "#smallImageBigPixel";
        const string KEY_CAMERATRIGMODE = "#cameraTrigMode";
        const string KEY_IMAGEDIRS = "#imageDirs";

        /// <summary>
        /// Machine number, written into each cell and the MES file.
        /// </summary>
        public string DeviceID
        {
            get
            {
                return (string)this[KEY_DEVICEID, "01"];
            }
            set
            {
                this[KEY_DEVICEID] = value;
            }
        }

        /// <summary>
        /// Keeps whole cells, images included, in the look-back buffer.
        /// </summary>
        public bool IsUseLookBack
        {
            get
            {
                return (bool)this[KEY_ISUSELOOKBACK, false];
            }
            set
            {
                this[KEY_ISUSELOOKBACK] = value;
            }
        }

        /// <summary>
        /// The data folder of the current shift.
        /// </summary>
        public string WorkShift
        {
            get
            {
                return (string)this[KEY_WORKSHIFT, null];
            }
            set
            {
                this[KEY_WORKSHIFT] = value;
            }
        }

        /// <summary>
        /// Shift starts of a day, in time order.
        /// </summary>
        public List<Shift> Shifts
        {
            get
            {
                return (List<Shift>)this[KEY_SHIFTS, new List<Shift> { new Shift { Time = "8" }, new Shift { Time = "20" } }];
            }
            set
            {
                this[KEY_SHIFTS] = value;
            }
        }

        /// <summary>
        /// Brightness gain of small images of pattern defects; 1 leaves them unchanged.
        /// </summary>
        public double smallImageStrong
        {
            get
            {
                return (double)this[KEY_SMALLIMAGESTRONG, 1.0];
            }
            set
            {
                this[KEY_SMALLIMAGESTRONG] = value;
            }
        }

        /// <summary>
        /// Margin in pixels around a defect in its small image.
        /// </summary>
        public int SmallImageBigPixel
        {
            get
            {
                return (int)this[KEY_SMALLIMAGEBIGPIXEL, 20];
            }
            set
            {
                this[KEY_SMALLIMAGEBIGPIXEL] = value;
            }
        }

        public CameraTrgMode CameraTrigMode
        {
            get
            {
                return (CameraTrgMode)this[KEY_CAMERATRIGMODE, CameraTrgMode.软件触发];
            }
            set
            {
                this[KEY_CAMERATRIGMODE] = value;
            }
        }

        /// <summary>
        /// Image files an offline camera cycles through; null makes it list them again.
        /// </summary>
        public List<string> ImageDirs
        {
            get
            {
                return (List<string>)this[KEY_IMAGEDIRS, null];
            }
            set
            {
                this[KEY_IMAGEDIRS] = value;
            }
        }
    }

    /// <summary>
    /// One shift; Time is its start hour as text, e.g. "8" or "20".
    /// </summary>
    [Serializable]
    public class Shift
    {
        public string Time { get; set; }
    }
}

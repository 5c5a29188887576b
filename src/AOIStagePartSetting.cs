/*
 * Holds the machine's inspection-stage options (image saving, compressed images, timeouts, debug
 * triggering, and vision run mode) as typed properties over the string-keyed store inherited from
 * SystemSettingBase. Each property getter reads its key through the two-argument indexer, passing
 * a fallback value, and casts the result to the property's type. Each setter writes the value back
 * through the one-argument indexer under the same key. The System.ComponentModel attributes on
 * each property set the name, description, category and editor that a PropertyGrid shows, so this
 * class doubles as the editing surface for these settings.
 */
using JALRAVIO.Core;
using JALRAVIO.Tools;
using JALRAVIO.Core.UserPrivilege;
using System.Drawing.Design;
using System.ComponentModel;

namespace JALRAVIO.AOIStagePart
{
    /// <summary>
    /// The class has no fields of its own, so all of its state lives in the inherited keyed store.
    /// It also has no validation, so any value a setter receives is stored as is, including a
    /// negative count, a zero timeout or an empty path.
    /// </summary>
    public class AOIStagePartSetting:SystemSettingBase,IMachineSetting,ISystemSetting
    {
        /// <summary>
        /// These key strings are what stored settings are looked up by. Changing one means a getter
        /// no longer finds a value saved under the old string and falls back to its default
        /// instead.
        /// </summary>
        const string KEY_SAVEIMAGEPATH = "#saveImagePath";
        const string KEY_SAVEIMAGETYPE = "#saveImageType";
        const string KEY_ISAUTOCONTINUE = "#isAutoContinue";
        const string KEY_BEGINSAVEIMAGE = "#beginSaveImage";
        const string KEY_ISSIMULATED = "#isSimulated";
        const string KEY_ISVISION = "#isUseVision";
        const string KEY_IMAGEFOLDER = "#imageFolder";
        const string KEY_VISIONRUNWAY = "#visionRunWay";
        const string KEY_SAVEZIPIMAGE = "#saveZipImage";
        const string KEY_SAVESMALLIMAGE = "#saveSmallImage";
        const string KEY_ISSAVEEMPTYCELL = "#isSaveEmptyCell";
        const string KEY_ISSAVEMIXCELL = "#isSaveMixCell";
        const string KEY_ISSAVEBADCELL = "#isSaveBadCell";
        const string KEY_WAITTIME = "#waitTime";
        const string KEY_EXTRAIMAGECOUNT = "#extraImageCount";
        const string KEY_CANDUREMAXCOUNT = "#canDureMaxCount";
        const string KEY_MAXSAVECOUNT = "#maxSaveCount";
        const string KEY_IMGSAVEDAYS = "#imgSaveDays";
        const string KEY_VISIONTIMEOUT = "#visionTimeOut";
        const string KEY_RUNVISIONTIMEOUT = "#runVisionTimeOut";
        const string KEY_SAVEDATAPATH = "#saveDataPath";
        /// <summary>
        /// The stored key spelling differs from the constant's name. Keep the string as it is so
        /// existing saved values still match.
        /// </summary>
        const string KEY_ISCATCHTWICE = "#isCatchTwitch";
        const string KEY_CAMERATIMEOUT = "#cameraTimeOut";
        const string KEY_ISSAVETIMEFOLDER = "#isSaveTimeFolder";
        const string KEY_ISSAVEDEFFOLDER = "#isSaveDefFolder";
        const string KEY_ISSAVEWITHDEFTYPE = "#isSaveWithDefType";
        const string KEY_IsSaveImageNameByID = "#IsSaveImageNameByID";
        const string Key_DateFormate = "#DateFormate";
        const string Key_IsSaveDropZipImage = "#IsSaveDropZipImage";
        const string Key_SaveZipImagePath = "#SaveZipImagePath";

        /// <summary>
        /// Properties that carry PrivilegeBrowsable(UserGroup.Owner) are marked for the Owner
        /// group. Properties without it, such as BeginSaveImage, carry no such marker.
        /// </summary>
        [DisplayName("图像分时保存")]
        [Description("图像保存时，是否分小时保存，默认为2小时")]
        [Category("图像保存")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsSaveTimeFolder
        {
            get
            {
                // The (bool) cast is an unboxing conversion, so it throws InvalidCastException if
                // the stored object is not a boxed bool, for example the string "true".
                return (bool)this[KEY_ISSAVETIMEFOLDER, false];
            }
            set
            {
                // The setter boxes the bool into the store. A later getter call then unboxes the
                // same type without conversion.
                this[KEY_ISSAVETIMEFOLDER] = value;
            }
        }

        [DisplayName("图像分大类保存")]
        [Description("图像保存时，是否以大类保存")]
        [Category("图像保存")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsSaveDefFolder
        {
            get
            {
                return (bool)this[KEY_ISSAVEDEFFOLDER, false];
            }
            set
            {
                this[KEY_ISSAVEDEFFOLDER] = value;
            }
        }

        [DisplayName("图像路径包含降级类型")]
        [Description("图像保存时，是否图像路径包含降级类型")]
        [Category("图像保存")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsSaveWithDefType
        {
            get
            {
                return (bool)this[KEY_ISSAVEWITHDEFTYPE, false];
            }
            set
            {
                this[KEY_ISSAVEWITHDEFTYPE] = value;
            }
        }
        [DisplayName("连抓两片")]
        [Description("检测到掉片未补时，是否连抓两片")]
        [Category("流程控制")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsCatchTwitch
        {
            get
            {
                return (bool)this[KEY_ISCATCHTWICE, false];
            }
            set
            {
                this[KEY_ISCATCHTWICE] =value;
            }
        }
        /// <summary>
        /// RunVisionTimeOut and VisionTimeOut are separate keys with separate values. Setting one
        /// leaves the other unchanged, and both fall back to 0.
        /// </summary>
        [DisplayName("配方超时时间")]
        [Description("配方运行超时时间，达到时间配方未全部执行完成则该flow结果未空，为0则关闭,单位为毫秒")]
        [Category("流程控制")]
        [Browsable(true)]
        public int RunVisionTimeOut
        {
            get
            {
                // The (int) unboxing cast needs a boxed int exactly. A stored long or double, even
                // one holding a whole number like 5000, makes this getter throw.
                return (int)this[KEY_RUNVISIONTIMEOUT, 0];
            }
            set
            {
                this[KEY_RUNVISIONTIMEOUT] = value;
            }
        }
        /// <summary>
        /// The value is kept as a plain int of milliseconds. Nothing here converts it to a TimeSpan
        /// or limits its range.
        /// </summary>
        [DisplayName("算法超时时间")]
        [Description("算法运行超时时间，达到时间算法未运行完成则按混片处理，为0则关闭,单位为毫秒")]
        [Category("流程控制")]
        [Browsable(true)]
        public int VisionTimeOut
        {
            get
            {
                return (int)this[KEY_VISIONTIMEOUT, 0];
            }
            set
            {
                this[KEY_VISIONTIMEOUT] = value;
            }
        }

        /// <summary>
        /// Browsable(true) is stated explicitly on this group of properties, but it matches what
        /// PropertyGrid already assumes when the attribute is absent.
        /// </summary>
        [DisplayName("图像保存天数")]
        [Description("图片文件夹保存的天数，会删除超出天数的文件夹")]
        [Category("流程控制")]
        [Browsable(true)]
        public int ImgSaveDays
        {
            get
            {
                // When no value is stored, the fallback is 30. ImgSaveDays then reads as 30 until
                // a value is written.
                return (int)this[KEY_IMGSAVEDAYS, 30];
            }
            set
            {
                this[KEY_IMGSAVEDAYS] = value;
            }
        }
        [DisplayName("最大保存图片数")]
        [Description("同一文件夹内最大保存的图片的数量")]
        [Category("流程控制")]
        [Browsable(true)]
        public int MaxSaveCount
        {
            get
            {
                return (int)this[KEY_MAXSAVECOUNT, 200];
            }
            set
            {
                this[KEY_MAXSAVECOUNT] = value;
            }
        }
        /// <summary>
        /// When nothing is stored, the fallback is 2. No lower bound is enforced, so 0 or a
        /// negative number is stored and returned unchanged.
        /// </summary>
        [DisplayName("同时处理数量")]
        [Description("可同时处理的电池片数量")]
        [Category("流程控制")]
        [Browsable(true)]
        public int CanDureMaxCount
        {
            get
            {
                return (int)this[KEY_CANDUREMAXCOUNT, 2];
            }
            set
            {
                this[KEY_CANDUREMAXCOUNT] = value;
            }
        }

        /// <summary>
        /// The fallback of 1200 is in the same millisecond unit as the timeout properties above.
        /// </summary>
        [DisplayName("离线触发间隔")]
        [Description("离线连续运行时，两次触发的间隔时间，单位为毫秒")]
        [Category("调试设置")]
        [Browsable(true)]
        public int WaitTime
        {
            get
            {
                return (int)this[KEY_WAITTIME,1200];
            }
            set
            {
                this[KEY_WAITTIME] = value;
            }
        }



        /// <summary>
        /// This property is typed as the RunWay enum, so PropertyGrid shows its members as a
        /// drop-down list.
        /// </summary>
        [DisplayName("算法运行模式")]
        [Description("算法分类运行或者全部并行运行,secquence为顺序运行，parallel为并行运行")]
        [Category("调试设置")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public RunWay VisionRunWay
        {
            get
            {
                // The fallback is the enum member RunWay.secquence. The cast to RunWay unboxes, so
                // the stored object must be a boxed RunWay or a boxed value of RunWay's underlying
                // type. A stored string such as "parallel" would throw here.
                return (RunWay)this[KEY_VISIONRUNWAY,RunWay.secquence];
            }
            set
            {
                this[KEY_VISIONRUNWAY] = value;
            }
        }

        [DisplayName("是否使用算法")]
        [Description("是否使用算法检测")]
        [Category("调试设置")]
        [Browsable(true)]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsUseVision
        {
            get
            {
                return (bool)this[KEY_ISVISION,true];
            }
            set
            {
                this[KEY_ISVISION] = value;
            }
        }

        /// <summary>
        /// IsSimulated and IsAutoContinue are stored independently. This class never links them, so
        /// IsAutoContinue can be true while IsSimulated is false.
        /// </summary>
        [DisplayName("调试模式")]
        [Description("是否开启调试模式，此时不需要触发信号可进行触发")]
        [Category("调试设置")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsSimulated
        {
            get
            {
                return (bool)this[KEY_ISSIMULATED,false];
            }
            set
            {
                this[KEY_ISSIMULATED] = value;
            }
        }

        [DisplayName("是否连续运行")]
        [Description("调试模式下是否连续运行")]
        [Category("调试设置")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public bool IsAutoContinue
        {
            get
            {
                return (bool)this[KEY_ISAUTOCONTINUE,false];
            }
            set
            {
                this[KEY_ISAUTOCONTINUE] = value;
            }
        }

        /// <summary>
        /// The fallback count is 5. Like the other int settings, it is cast from the store with no
        /// range check.
        /// </summary>
        [DisplayName("快捷存图数量")]
        [Description("首页快捷存图存储原图的数量")]
        [Category("图像保存")]
        [PrivilegeBrowsable(UserGroup.Owner)]
        public int ExtraImageCount
        {
            get
            {
                return (int)this[KEY_EXTRAIMAGECOUNT, 5];
            }
            set
            {
                this[KEY_EXTRAIMAGECOUNT] = value;
            }
        }

        [DisplayName("开启存原图")]
        [Description("是否保存源图图片")]
        [Category("图像保存")]
        public bool BeginSaveImage
        {
            get
            {
                return (bool)this[KEY_BEGINSAVEIMAGE, false];
            }
            set
            {
                this[KEY_BEGINSAVEIMAGE] = value;
            }
        }

        /// <summary>
        /// The three compressed-image settings are grouped under their own category and stored
        /// under three separate keys. SaveDropZipImage and SaveZipImagePath are stored whether or
        /// not SaveZipImage is on.
        /// </summary>
        [DisplayName("开启存压缩图")]
        [Description("是否保存压缩图片")]
        [Category("压缩图像")]
        public bool SaveZipImage
        {
            get
            {
                return (bool)this[KEY_SAVEZIPIMAGE, false];
            }
            set
            {
                this[KEY_SAVEZIPIMAGE] = value;
            }
        }

        /// <summary>
        /// The Key_ prefixed constants follow the same key rules as the KEY_ ones. Only the C#
        /// identifier casing differs.
        /// </summary>
        [DisplayName("只保存降级")]
        [Description("是否只保存降级图片的压缩图")]
        [Category("压缩图像")]
        public bool SaveDropZipImage
        {
            get
            {
                return (bool)this[Key_IsSaveDropZipImage, false];
            }
            set
            {
                this[Key_IsSaveDropZipImage] = value;
            }
        }

        /// <summary>
        /// The Editor attribute makes PropertyGrid open PropertyGridFileSelector to edit this
        /// string instead of a plain text box.
        /// </summary>
        [DisplayName("压缩图目录")]
        [Description("保存压缩图片的文件夹")]
        [Category("压缩图像")]
        [Editor(typeof(PropertyGridFileSelector), typeof(UITypeEditor))] 
        public string SaveZipImagePath
        {
            get
            {
                // The cast to string is a reference conversion, so a stored null passes through as
                // null rather than throwing. A non-string stored object would throw.
                return (string)this[Key_SaveZipImagePath, @"D:\SaveZipImages"];
            }
            set
            {
                this[Key_SaveZipImagePath] = value;
            }
        }

        [DisplayName("开启存小图")]
        [Description("是否保存缺陷小图")]
        [Category("图像保存")]
        public bool SaveSmallImage
        {
            get
            {
                return (bool)this[KEY_SAVESMALLIMAGE, false];
            }
            set
            {
                this[KEY_SAVESMALLIMAGE] = value;
            }
        }
        
        [DisplayName("开启存混片")]
        [Description("是否保存混片图")]
        [Category("图像保存")]
        public bool IsSaveMixCell
        {
            get
            {
                return (bool)this[KEY_ISSAVEMIXCELL, false];
            }
            set
            {
                this[KEY_ISSAVEMIXCELL] = value;
            }
        }
        /// <summary>
        /// IsSaveBadCell is the only save flag in this group whose fallback is true. When unset, it
        /// reads as enabled while the mix, empty and small-image flags read as disabled.
        /// </summary>
        [DisplayName("仅保存降级图片")]
        [Description("是否仅保存降级图片")]
        [Category("图像保存")]
        public bool IsSaveBadCell
        {
            get
            {
                return (bool)this[KEY_ISSAVEBADCELL, true];
            }
            set
            {
                this[KEY_ISSAVEBADCELL] = value;
            }
        }
        
        [DisplayName("开启存空白片")]
        [Description("是否保存空白片图")]
        [Category("图像保存")]
        public bool IsSaveEmptyCell
        {
            get
            {
                return (bool)this[KEY_ISSAVEEMPTYCELL, false];
            }
            set
            {
                this[KEY_ISSAVEEMPTYCELL] = value;
            }
        }

        /// <summary>
        /// SaveImagePath, SaveDataPath and SaveZipImagePath each have their own key and their own
        /// fallback folder. Changing one does not move the others.
        /// </summary>
        [DisplayName("图片保存路径")]
        [Description("图片的保存路径")]
        [Category("图像保存")]
        [Editor(typeof(PropertyGridFileSelector), typeof(UITypeEditor))] 
        public string SaveImagePath
        {
            get
            {
                return (string)this[KEY_SAVEIMAGEPATH, @"D:\SaveImages"];
            }
            set
            {
                this[KEY_SAVEIMAGEPATH] = value;
            }
        }

        [DisplayName("导出数据保存路径")]
        [Description("数据的保存路径")]
        [Category("图像保存")]
        [Editor(typeof(PropertyGridFileSelector), typeof(UITypeEditor))] 
        public string SaveDataPath
        {
            get
            {
                return (string)this[KEY_SAVEDATAPATH, @"D:\SaveData"];
            }
            set
            {
                this[KEY_SAVEDATAPATH] = value;
            }
        }

        [DisplayName("图片保存格式")]
        [Description("图片保存的格式")]
        [Category("图像保存")]
        public ImageType SaveImageType
        {
            get
            {
                // The fallback is ImageType.hobj. As with VisionRunWay, the stored object must
                // unbox to ImageType or its underlying type.
                return (ImageType)this[KEY_SAVEIMAGETYPE, ImageType.hobj];
            }
            set
            {
                this[KEY_SAVEIMAGETYPE] = value;
            }
        }

        /// <summary>
        /// The property name differs from its key constant's name (IsSaveImageNameByID). It is the
        /// key string that decides which stored value is read.
        /// </summary>
        [DisplayName("图片保存名称")]
        [Description("图片保存的名称，True=ID,False=序列")]
        [Category("图像保存")]
        public bool IsSaveImageNameUseID
        {
            get
            {
                return (bool)this[KEY_IsSaveImageNameByID, true];
            }
            set
            {
                this[KEY_IsSaveImageNameByID] = value;
            }
        }

        [DisplayName("日期目录格式")]
        [Description("保存数据是日期目录名称格式:yyMMdd,yyyy-MM-dd")]
        [Category("图像保存")]
        public string DateFormat
        {
            get
            {
                // The fallback "yyyy-MM-dd" is a .NET custom date format pattern: a four-digit
                // year, then two-digit month and day, separated by hyphens. Any string is accepted
                // here, and no check is made that it forms a valid pattern or a valid folder name.
                return (string)this[Key_DateFormate, "yyyy-MM-dd"];
            }
            set
            {
                this[Key_DateFormate] = value;
            }
        }
    }
}

/*
 * Builds log4net text loggers without a config file. A setting names the logger and its file under
 * Log beside the program; Create adds a size-rolled file appender the first time a name is seen
 * and returns the logger.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;

namespace JALRAVIO.Core
{
    /// <summary>
    /// A text log: Log/&lt;folder&gt;/&lt;fileName&gt; beside the program, rolled past MaxFileSize bytes.
    /// </summary>
    public class TextLogWriterSetting
    {
        public TextLogWriterSetting(string name, string folder, string fileName)
        {
            Name = name;
            Folder = folder;
            FileName = fileName;
        }

        public string Name { get; }

        public string Folder { get; }

        public string FileName { get; }

        /// <summary>
        /// 10 MB by default.
        /// </summary>
        public long MaxFileSize { get; set; } = 10 * 1024 * 1024;
    }

    public static class TextLogHelper
    {
        /// <summary>
        /// The log4net logger of the setting's name, given its file the first time.
        /// </summary>
        public static ILog Create(TextLogWriterSetting setting)
        {
            // log4net returns the same logger for the same name, so the lock below serialises
            // concurrent first calls.
            ILog log = LogManager.GetLogger(typeof(TextLogHelper).Assembly, setting.Name);
            Logger logger = (Logger)log.Logger;
            lock (logger)
            {
                // Later calls find the appender and add no second one, so lines are not written
                // twice.
                if (logger.Appenders.Count == 0)
                {
                    PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                    RollingFileAppender appender = new RollingFileAppender
                    {
                        File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", setting.Folder, setting.FileName),
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxFileSize = setting.MaxFileSize,
                        MaxSizeRollBackups = 10,
                        StaticLogFileName = true,
                        Layout = layout
                    };
                    // The appender opens its file only after ActivateOptions.
                    appender.ActivateOptions();
                    logger.AddAppender(appender);
                    // Without this, messages would also reach the root logger's appenders.
                    logger.Additivity = false;
                    logger.Level = Level.All;
                    logger.Repository.Configured = true;
                }
            }
            return log;
        }
    }
}

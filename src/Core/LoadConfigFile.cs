using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace JALRAVIO.Core
{
    /// <summary>
    /// Reads and writes the files under Config/ beside the program.
    /// </summary>
    public static class LoadConfigFile
    {
        internal static readonly string ConfigFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config") + "/";
        private static readonly string DataSetFile = ConfigFolder + "DataSet.dat";

        /// <summary>
        /// Takes the current recipe and its vision recipe from the configuration.
        /// </summary>
        public static void LoadRecipeType()
        {
            Global.CurrentFurmulaName = Config.XMLConfig.CurrentRecipe;
            Config.OperatorRecipt = Config.XMLConfig.OperatorRecipe;
        }

        public static void SaveDataSet()
        {
            DataSetEntity dataSet = Config.XMLConfig.DataSetEntity;
            lock (dataSet)
            {
                Save(dataSet, DataSetFile);
            }
        }

        /// <summary>
        /// Config/XMLConfig.xml, or an empty configuration when there is none, with the saved
        /// statistics.
        /// </summary>
        internal static XMLConfig LoadXMLConfig()
        {
            XMLConfig config = new XMLConfig();
            string file = ConfigFolder + "XMLConfig.xml";
            if (File.Exists(file))
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    config = (XMLConfig)new XmlSerializer(typeof(XMLConfig)).Deserialize(stream);
                }
            }
            config.DataSetEntity = Load<DataSetEntity>(DataSetFile) ?? config.DataSetEntity;
            return config;
        }

        /// <summary>
        /// Writes an object graph with its exact types.
        /// </summary>
        internal static void Save(object value, string file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, value);
            }
        }

        internal static T Load<T>(string file) where T : class
        {
            if (!File.Exists(file))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}

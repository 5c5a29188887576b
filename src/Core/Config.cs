using JALRAVIO.EditVison.Core;
using JALRAVIO.Plugs;

namespace JALRAVIO.Core
{
    /// <summary>
    /// The station's shared configuration, loaded from Config/ on first use.
    /// </summary>
    public static class Config
    {
        public static XMLConfig XMLConfig { get; set; } = LoadConfigFile.LoadXMLConfig();

        public static Msg Messages { get; } = new Msg();

        public static OperatorRecipe OperatorRecipt { get; set; } = XMLConfig.OperatorRecipe;

        public static PlugHelp PlugHelp { get; } = new PlugHelp();
    }

    public static class Global
    {
        /// <summary>
        /// Name of the recipe in use; empty when none is set.
        /// </summary>
        public static string CurrentFurmulaName { get; set; }
    }
}

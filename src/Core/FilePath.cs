using JALRAVIO.EditVison.Core;
using System;
using System.IO;

namespace JALRAVIO.Core
{
    /// <summary>
    /// Where a recipe's files lie: Recipe/&lt;name&gt;/ beside the program.
    /// </summary>
    public static class FilePath
    {
        private static readonly string RecipeFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Recipe") + "/";

        /// <summary>
        /// The recipe file; a recipe loads only when it exists.
        /// </summary>
        public static string GetVisionRecipeDllPath(string name)
        {
            return RecipeFolder + name + "/" + name + ".dll";
        }

        public static string GetVisonDllGridParamPath(string name)
        {
            return RecipeFolder + name + "/GridParam";
        }

        public static string GetVisonDllParamPath(string dllParamPath)
        {
            return RecipeFolder + dllParamPath;
        }

        public static string GetVisonDllFilePath(OperatorRecipe recipe)
        {
            return RecipeFolder + recipe.Name + "/" + recipe.Name + ".vsn";
        }
    }
}

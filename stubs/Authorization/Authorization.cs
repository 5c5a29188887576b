// Stand-in for the licence check (JALRAVIO.Authorization), whose licence service is not here.
// It always refuses: no key exists and none is made.
namespace JALRAVIO.Authorization
{
    /// <summary>
    /// What a recipe is checked for.
    /// </summary>
    public class Entity
    {
        public string UID { get; set; }

        public string Ver { get; set; }

        public long Size { get; set; }
    }

    public static class Authorization
    {
        public static Entity ThisEntity { get; } = new Entity();

        public static bool CheckRecipe()
        {
            return false;
        }
    }
}

namespace JALRAVIO.EditVison.Core
{
    /// <summary>
    /// This installation's identity, as the licence check reads it.
    /// </summary>
    public static class Configs
    {
        public static string Uid { get; } = System.Environment.MachineName;

        public static string Version { get; } = typeof(Configs).Assembly.GetName().Version.ToString();

        public static long Size { get; }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace JALRAVIO.Plugs
{
    /// <summary>
    /// A plug-in: it hands in its latest result, e.g. "name:value", whenever it has one.
    /// </summary>
    public interface IPlug
    {
        event Action<object> NewResultEvent;
    }

    /// <summary>
    /// Finds the plug-in among the assemblies in Plugs/ beside the program.
    /// </summary>
    public class PlugHelp
    {
        public PlugHelp()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugs");
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type type = Assembly.LoadFrom(file).GetTypes().FirstOrDefault(t => typeof(IPlug).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
                if (type != null)
                {
                    Plug = (IPlug)Activator.CreateInstance(type);
                    return;
                }
            }
        }

        /// <summary>
        /// The first plug-in type found, made once; null when there is none.
        /// </summary>
        public IPlug Plug { get; set; }
    }
}

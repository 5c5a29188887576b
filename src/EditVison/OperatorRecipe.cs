using JALRAVIO.Core;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JALRAVIO.EditVison.Core
{
    /// <summary>
    /// The vision recipe in use and its default parameters.
    /// </summary>
    public class OperatorRecipe
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string DllParamPath { get; set; }

        public List<ConfigItemEntity> Params { get; set; } = new List<ConfigItemEntity>();

        public List<ConfigItemEntity> GetVsionDefParm()
        {
            return Params;
        }
    }
}

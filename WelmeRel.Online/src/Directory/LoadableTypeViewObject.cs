using System;
using System.Xml.Serialization;
using Privitix.Serialization;
using Privitix.Directory.DAO;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Represents a structure containing assembly and type names for a loadable dll
    /// </summary>
    [Serializable]
    [XmlType("LoadableType")]
    [SerializeAttribute("LoadableType")]
    public class LoadableTypeViewObject
    {
        /// <summary>
        /// Assembly name
        /// </summary>
        [SerializeAttribute]
        public string Assembly;
        /// <summary>
        /// Full type
        /// </summary>
        [SerializeAttribute]
        public string Type;

        /// <summary>
        /// The serializers need this parameterless constructor to create the object.
        /// </summary>
        public LoadableTypeViewObject()
        { 
        
        }

        /// <summary>
        /// Assembly and Type are stored exactly as given; they are not checked or loaded here.
        /// </summary>
        public LoadableTypeViewObject(string strAssembly, string strType)
        {
            Assembly = strAssembly;
            Type = strType;
        }
    }
}

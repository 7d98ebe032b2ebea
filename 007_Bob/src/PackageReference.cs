/*
 * Wraps one PackageReference element of a project file. Setting Version rewrites the attribute on
 * the shared XmlNode, which reaches disk only when the owning document is saved.
 */
using System.Xml;

namespace Bob
{
    public class PackageReference
    {
        /// <summary>
        /// Any AutoUpdate attribute, even AutoUpdate="false", marks the reference as auto.
        /// </summary>
        public PackageReference(XmlNode node)
        {
            Node = node;
            var attributes = node.Attributes;
            Name = attributes["Include"].Value;
            _Version = attributes["Version"].Value;
            // autoupdate
            AutoUpdate = attributes["AutoUpdate"]?.Value != null;
        }

        public string Name;
        public bool AutoUpdate;

        private string _Version;

        /// <summary>
        /// set version directly writes to xml file
        /// </summary>
        public string Version
        {
            get => _Version;
            set
            {
                _Version = value;
                Node.Attributes["Version"].Value = value;
            }
        }

        public XmlNode Node;
        public PackageInfo Package;

        public override string ToString() => Name + " " + Version + (AutoUpdate ? " auto" : null);
    }
}

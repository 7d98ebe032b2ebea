/*
 * Holds one flat key/value section of an XML configuration file in memory, tracks whether it has
 * changed since the last load or save, and writes it back. The constructor reads the named section
 * through the framework's name-value section handler, or starts empty when the file or section is
 * missing, then takes a snapshot. Save writes a new configuration document containing only that
 * section and takes a new snapshot, which Modified compares against. The first instance
 * constructed becomes the shared static Setting.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace ALBELOR.Sys
{
    public class AppSettings
    {
        /// <summary>
        /// Assigned by the first constructor call only; later instances leave it pointing at the
        /// first.
        /// </summary>
        public static AppSettings Setting;

        const string DefaultSection = "appSettings";

        /// <summary>
        /// Copy of Config taken after loading and after each save; Modified compares against it.
        /// </summary>
        NameValueCollection OriginalConfig;
        NameValueCollection Config;
        
        public override int GetHashCode()
        {
            return Config.GetHashCode();
        }

        public AppSettings(string configfile)
            : this(configfile, DefaultSection)
        {
        }

        public AppSettings(string configfile, string sectionname)
        {
            if (!File.Exists(configfile))
            {
                Config = new NameValueCollection();
            }
            else
            {
                Trace.WriteLine("load config " + configfile + " section " + sectionname);

                var doc = new XmlDocument();
                doc.Load(configfile);

                // Takes the first element with the section name anywhere in the document, not only
                // directly under the root.
                var node = doc.SelectSingleNode("//" + sectionname);
                var core = new NameValueSectionHandler();

                object section = node == null ? null : core.Create(null, null, node);
                // Copies the handler's result into a new collection, so later edits change that
                // copy and not the parsed section.
                Config = section == null ? new NameValueCollection() : new NameValueCollection(section as NameValueCollection);
            }

            SaveOriginal();
            
            if (Setting == null)
                Setting = this;
        }

        void SaveOriginal()
        {
            OriginalConfig = new NameValueCollection(Config);
        }

        public void Save(string configfile)
        {
            Save(configfile, DefaultSection);
        }

        /// <summary>
        /// Builds the document from scratch, so only this one section is written, under a
        /// configuration root.
        /// </summary>
        public void Save(string configfile, string sectionname)
        {
            var doc = new XmlDocument();

            XmlElement root = doc.CreateElement("configuration");
            doc.AppendChild(root);

            XmlElement section = doc.CreateElement(sectionname);
            root.AppendChild(section);

            foreach (string s in Config)
            {
                XmlElement prop = doc.CreateElement("add");

                AddAttribute(doc, prop, "key", s);
                AddAttribute(doc, prop, "value", Config[s]);
                section.AppendChild(prop);
            }

            doc.Save(configfile);

            // Resets the baseline, so Modified reads false until the next change.
            SaveOriginal();
        }

        void AddAttribute(XmlDocument doc, XmlElement elem, string name, string val)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = val;
            elem.Attributes.Append(attr);
        }

        public bool Modified
        {
            get
            {
                // A different count settles the answer early. Otherwise each current key's value
                // is compared as a string against the snapshot; a key missing from the snapshot
                // reads as null there, so it also counts as modified.
                if (Config.Count != OriginalConfig.Count)
                    return true;

                foreach (var key in Config.Keys)
                    if (Config[key as string] != OriginalConfig[key as string])
                        return true;

                return false;
            }
        }

        public string this[string key]
        {
            set
            {
                Config[key] = value;
            }
            get
            {
                return Config[key];
            }
        }

        /// <summary>
        /// Copies every key from the other settings into this one. Removing first makes each key
        /// end with the incoming value, rather than a comma-joined pair as Add would give. Keys
        /// found only here are kept.
        /// </summary>
        public void Merge(AppSettings settings)
        {
            foreach (string k in settings.Config)
            {
                Config.Remove(k);
                Config.Add(k, settings.Config[k]);
            }
        }
    }
}

/*
 * Holds LibraryObjects under integer keys assigned by its base dictionary, with a second index by
 * name. CreateLibrary builds a default object with one pitch and one rhythm bias sensor, stores
 * it, writes the returned key into its UniqueKey and registers its name. WriteXml emits the key
 * counter, every object and then the name pairs. ReadXml clears both indexes and restores them in
 * that order, because each name pair is resolved through the integer indexer against objects
 * already read.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using PrinoZa;
using System.Collections.Generic;
using MaestroLibrary.Sequencing;
using PrinoZa.Base;

namespace MaestroLibrary.MasterManagers
{
    public class LibraryManager : KeyIncrementDictionary<LibraryObject>, IXmlSerializable
    {
        #region PrivateManagers

        /// <summary>
        /// Filled only by CreateLibrary and ReadXml. Objects added through AddLibraryObject get no
        /// name and can be found only by key.
        /// </summary>
        Dictionary<string, LibraryObject> nameDictionary = new Dictionary<string, LibraryObject>();

        #endregion
        #region Initialization Methods

        public LibraryManager() { }

        /// <summary>
        /// -1 stands for "not given": DefaultLibraryObject() spans 0 to DefaultMillisecondEndTime,
        /// and DefaultLibraryObject(500) spans 500 to that default end. Each call creates two new
        /// bias sensors in the shared MaestroManager.
        /// </summary>
        public static LibraryObject DefaultLibraryObject(double start = -1, double end = -1)
        {
            MaestroManager Maestro = MaestroManager.SharedDataManager;
            int pnKey = Maestro.createBiasSensor(GenotypeNetworkType.Pitch);
            int rKey = Maestro.createBiasSensor(GenotypeNetworkType.Rhythm);

            IntList defaultList = new IntList();
            defaultList.Add(pnKey);
            defaultList.Add(rKey);

            return new LibraryObject(defaultList, (start == -1 ? 0 : start), (end == -1 ? MaestroManager.DefaultMillisecondEndTime : end));
        }

        public int CreateLibrary(string name = null, double start = -1, double end = -1)
        {
            // A null or empty name is built from NextKey as read before Add; for example, NextKey
            // 3 gives "LibraryObject3".
            if (name == null || name == "")
            {
                name = "LibraryObject" + NextKey;
            }
            LibraryObject newLibraryObject = DefaultLibraryObject(start, end);
            int libKey = Add(newLibraryObject);
            // The key from Add is written back so the object knows its own key, which
            // serialization relies on.
            newLibraryObject.UniqueKey = libKey;
            // A name already in use makes Dictionary.Add throw.
            nameDictionary.Add(name, newLibraryObject);
            return libKey;
        }

        #endregion
        #region XmlSerialization
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("LibraryManager");

            writer.WriteStartElement("LibraryObjects");
            // The key counter is saved so SetLastKey can restore it on reading.
            writer.WriteAttributeString("LastKey", NextKey.ToString());
            foreach (LibraryObject libObject in Values)
            {
                libObject.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("NameDictionary");
            foreach (KeyValuePair<string, LibraryObject> name in nameDictionary)
            {
                writer.WriteStartElement("StringLibraryPair");
                writer.WriteAttributeString("Name", name.Key);
                writer.WriteAttributeString("UniqueKey", name.Value.UniqueKey.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // Both indexes are emptied first, so reading replaces the current contents instead of
            // merging into them.
            Clear();
            nameDictionary.Clear();
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "LibraryObjects":
                            reader.MoveToAttribute("LastKey");
                            SetLastKey(reader.ReadContentAsInt());
                            break;
                        case "LibraryObject":
                            LibraryObject toAdd = new LibraryObject();
                            toAdd.ReadXml(reader);
                            // KeySafeAdd uses the UniqueKey read from XML, so objects keep the
                            // keys that saved name pairs and other references point to.
                            KeySafeAdd(toAdd.UniqueKey, toAdd);
                            break;
                        case "NameDictionary":
                            break;
                        case "StringLibraryPair":
                            reader.MoveToAttribute("Name");
                            string name = reader.ReadContentAsString();
                            reader.MoveToAttribute("UniqueKey");
                            int unqkey = reader.ReadContentAsInt();
                            // this[unqkey] returns null for an unknown key, so a name can end up
                            // mapped to null. Pairs resolve correctly because WriteXml emits them
                            // after all objects.
                            nameDictionary.Add(name, this[unqkey]);
                            break;
                    }
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LibraryManager")
                    return;
            }
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Returns null instead of throwing for an unknown name.
        /// </summary>
        public LibraryObject this[string name]
        {
            get
            {
                if (!nameDictionary.ContainsKey(name))
                    return null;
                else
                    return nameDictionary[name];
            }
        }

        /// <summary>
        /// Hides the base indexer so that a missing key yields null rather than an exception.
        /// </summary>
        public LibraryObject this[int lKey]
        {
            get
            {
                if (!ContainsKey(lKey))
                    return null;
                else
                    return base[lKey];
            }
        }

        #endregion

        internal int AddLibraryObject(LibraryObject sensorList)
        {
            sensorList.UniqueKey = Add(sensorList);
            return sensorList.UniqueKey;
        }
    }
}

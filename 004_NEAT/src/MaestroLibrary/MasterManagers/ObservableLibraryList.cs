/*
 * An observable collection of IntList key groups that carries its own UniqueKey and serializes to
 * XML. Removing keys strips them from every group, then drops any group left empty. Empty groups
 * are collected first because the collection cannot change while it is being enumerated. Clone
 * copies each group into a new IntList but leaves UniqueKey at 0. ReadXml restores the key and
 * appends groups to whatever the collection already holds.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

using PrinoZa.Base;
using PrinoZa;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MaestroLibrary.MasterManagers
{
    public class ObservableLibraryList : ObservableCollection<IntList>, iKeyObject, IXmlSerializable
    {
        private int uKey;
        
        public int UniqueKey { get { return uKey; } set { uKey = value; } }

        /// <summary>
        /// The incoming list is wrapped in a new IntList, so later changes to the caller's list do
        /// not reach this collection.
        /// </summary>
        public void Add(System.Collections.Generic.List<int> iList)
        {
            base.Add(new IntList(iList));
        }

        /// <summary>
        /// All arguments form one group: Add(3, 7) adds the single group [3, 7].
        /// </summary>
        public void Add(params int[] multiKeys)
        {
            IntList toAdd = new IntList();
            foreach (int i in multiKeys)
                toAdd.Add(i);
            this.Add(toAdd);
        }

        /// <summary>
        /// For example, with groups [1, 2] and [2], Remove(2) leaves only [1].
        /// </summary>
        public void Remove(params int[] keys)
        {
            List<IntList> removals = new List<IntList>();
            foreach (IntList ilist in this)
            {
                foreach (int i in keys)
                {
                    ilist.Remove(i);
                }
                if (ilist.Count == 0)
                    removals.Add(ilist);
            }
            foreach (IntList ilist in removals)
            {
                Remove(ilist);
            }
        }
           
        public ObservableLibraryList Clone()
        {
            ObservableLibraryList newObservable = new ObservableLibraryList();
            foreach (IList<int> ilist in this)
            {
                // Each group is copied, so editing a clone's groups leaves this collection
                // unchanged.
                newObservable.Add(new IntList(ilist));
            }
            return newObservable;
        }
            #region Serialization

            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return null;
            }

            public void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("ObservableLibraryList");
                // Each key is written as the Value attribute of an Int element nested in its
                // IntList.
                writer.WriteAttributeString("UniqueKey", uKey.ToString());
                writer.WriteStartElement("IntLists");
                foreach (IntList ilist in this)
                {
                    writer.WriteStartElement("IntList");
                    foreach (int i in ilist)
                    {
                        writer.WriteStartElement("Int");
                        writer.WriteAttributeString("Value", i.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }


            public void ReadXml(XmlReader reader)
            {
                // Read first, while the reader is on the ObservableLibraryList element.
                reader.MoveToAttribute("UniqueKey");
                uKey = reader.ReadContentAsInt();
                IntList toAdd = null;
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        switch (reader.Name)
                        {
                            case "IntLists":
                                break;
                            case "IntList":
                                // A new group starts at each IntList tag, and the Int tags that
                                // follow add to it.
                                toAdd = new IntList();
                                break;
                            case "Int":
                                reader.MoveToAttribute("Value");
                                toAdd.Add(reader.ReadContentAsInt());
                                break;
                        }
                    }
                    // A group is appended only at its closing tag. A group with no keys is written
                    // as a self-closing element, which produces no EndElement node, so it is not
                    // read back.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "IntList")
                    {
                        this.Add(toAdd);
                    }
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ObservableLibraryList")
                        return;
                }
            }

            #endregion
    } 
}

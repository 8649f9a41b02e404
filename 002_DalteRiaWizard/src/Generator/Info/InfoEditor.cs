/*
 * Wraps the root of an InfoNodeThick tree and writes its XML form itself. WriteXml puts the root
 * node's XML inside the InfoEditor element. ReadXml builds a fresh root from the first Node
 * descendant. Clone copies the tree through the root's own Clone.
 */
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace DalteRia.Wizard.Generator.Info
{
    public class InfoEditor : InfoBase, IXmlSerializable
    {
        public InfoNodeThick RootNodeInfo;

        public InfoEditor()
        {
            this.RootNodeInfo = null;
        }

        protected InfoEditor(InfoEditor source)
            : base(source)
        {
            // A null root stays null; otherwise the copy gets the root's Clone result, so the cast
            // requires that result to be an InfoNodeThick.
            this.RootNodeInfo = source.RootNodeInfo == null ? null : (InfoNodeThick) source.RootNodeInfo.Clone();
        }

        public override object Clone()
        {
            return new InfoEditor(this);
        }

        #region IXmlSerializable Interface

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads only when the current element is InfoEditor and it has a Node descendant;
        /// otherwise RootNodeInfo keeps its value. An empty InfoEditor element is read past.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "InfoEditor")
            {
                // WriteXml writes no content when RootNodeInfo is null, so an InfoEditor element
                // can come back empty. In that case the reader steps past it and the root keeps
                // its prior value.
                if (reader.IsEmptyElement)
                    reader.Read();
                else if (reader.ReadToDescendant("Node"))
                {
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName =="Node")
                        {
                        this.RootNodeInfo = new InfoNodeThick();
                        this.RootNodeInfo.ReadXml(reader);
                        // ReadEndElement needs the reader on an end tag once the node's ReadXml
                        // returns, and throws XmlException otherwise.
                        reader.ReadEndElement();
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // With no root nothing is written, so the element holds no Node and reading it back
            // creates no root.
            if (this.RootNodeInfo != null)
            {
                this.RootNodeInfo.WriteXml(writer);
            }
        }

        #endregion
    }
}

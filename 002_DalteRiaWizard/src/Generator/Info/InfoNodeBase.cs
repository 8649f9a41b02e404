/*
 * Holds a named tree of nodes and reads it from and writes it to XML. Each node has a name, a
 * present flag and an optional link to a node of a rowset tree definition. Passing a parent to the
 * constructor appends the new node to that parent's children. The copy constructor clones the
 * whole subtree and points each cloned child at the copy. ReadXml rebuilds a tree from a "Node"
 * element with nested "Nodes" and "Node" elements, and WriteXml writes the same shape back.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;
using DalteRia;

namespace DalteRia.Wizard.Generator.Info
{
	
	public class InfoNodeBase : InfoBase, IXmlSerializable
	{

		#region Properties

	    private string _Name;
	    public String Name
	    {
	        get { return _Name; }
	        protected set { _Name = value; }
	    }

		private InfoNodeBase _Parent;
		public InfoNodeBase Parent
		{
			get { return _Parent; }
			internal set { _Parent = value; }
		}

		private List<InfoNodeBase> _Children;
		public List<InfoNodeBase> Children
		{
			get { return _Children; }
			private set { _Children = value; }
		}

		private bool _IsPresent;
		public bool IsPresent
		{
			get { return _IsPresent; }
			set { _IsPresent = value; }
		}
        
		private RowsetTreeDefNode _TransactionNode;
		public RowsetTreeDefNode TransactionNode
		{
			get { return _TransactionNode; }
			set { _TransactionNode = value; }
		}

		#endregion

		#region Constructors / Destructors

		/// <summary>
		/// A null parent makes a root node. With a parent, the node is added to the parent's
		/// Children here, so no separate attach call is needed.
		/// </summary>
		public InfoNodeBase(InfoNodeBase parent, String strName)
		{
			Name = strName;
			Parent = parent;
			Children = new List<InfoNodeBase>();

			if (parent != null)
			{
				parent.Children.Add(this);
			}
		}
		
		/// <summary>
		/// Used by ReadXml to create child nodes. The name and parent start out null until they are
		/// read or assigned.
		/// </summary>
		private InfoNodeBase() : this(null, null)
        {
        }

        protected InfoNodeBase(InfoNodeBase source)
            : base(source)
        {
            Name = source.Name;
            Parent = source.Parent;
			IsPresent = source.IsPresent;
			TransactionNode = source.TransactionNode;
            Children = new List<InfoNodeBase>();

            InfoNodeBase cSourceChild;
            foreach (InfoNodeBase cChild in source.Children)
            {
                // Clone is virtual, so each child copies as its own runtime type. Resetting Parent
                // makes the copied children refer to the new node instead of the source.
                cSourceChild = (InfoNodeBase)cChild.Clone();
                cSourceChild.Parent = this;
                Children.Add(cSourceChild);
            }
        }
		#endregion

        #region Methods

        public override Object Clone()
        {
            return new InfoNodeBase(this);
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.MoveToContent() == XmlNodeType.Element &&
                reader.LocalName == "Node")
            {
                Name = reader.GetAttribute("Name");

				Boolean bIsPresent;
				// A missing or unparsable attribute leaves bIsPresent false.
				Boolean.TryParse(reader.GetAttribute("IsPresent"), out bIsPresent);

				String strTransactionRowsetTreeDef = reader.GetAttribute("TransactionRowsetTreeDef");
				String strTransactionNode = reader.GetAttribute("TransactionNode");
				IsPresent = bIsPresent;
                                                
                // The link is set only when an application exists and is not detached, and the
                // named definition is found and is not detached. Otherwise TransactionNode keeps
                // its current value.
                Application cApplication = Application.GetApplication();
                if (cApplication != null && !cApplication.IsDetached)
                {
					RowsetTreeDef cTransactionRowsetTreeDef = cApplication.RowsetTreeDefs[strTransactionRowsetTreeDef];
					if (cTransactionRowsetTreeDef != null && !cTransactionRowsetTreeDef.IsDetached)
					{
					    TransactionNode = cTransactionRowsetTreeDef.FindNode(strTransactionNode);
					}
                }

                // The "Nodes" wrapper is optional, matching WriteXml, which omits it for a node
                // with no children.
                if (reader.ReadToDescendant("Nodes")) /* Move to nested content. */
                {
                    if (reader.ReadToDescendant("Node")) /* Move to nested content. */
                    {
                        while (reader.MoveToContent() == XmlNodeType.Element &&
                               reader.LocalName == "Node")
                        {
                            // The subtree reader keeps the child's ReadXml inside the child's own
                            // element.
                            XmlReader cSubtreeReader = reader.ReadSubtree();

                            // Children are always read as plain InfoNodeBase instances, whatever
                            // type the parent is.
                            InfoNodeBase cSubInstruction = new InfoNodeBase();
                            cSubInstruction.ReadXml(cSubtreeReader);
                            cSubInstruction.Parent = this;
                            Children.Add(cSubInstruction);

                            // Advances the outer reader so the loop can check whether another
                            // sibling "Node" follows. The loop stops at the first content that is
                            // not a "Node" element.
                            reader.Read();
                        }
                    }
                    // Consumes the closing "Nodes" tag.
                    reader.ReadEndElement(); /* Read the end of the content. */
                }
                reader.Read();
            }
        }

        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Node");

            writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("IsPresent", IsPresent.ToString());
			
			// The definition name and node name are always written; an unset TransactionNode
			// is written as empty names.
			writer.WriteAttributeString("TransactionRowsetTreeDef", TransactionNode != null ? TransactionNode.RowsetTreeDef.Name : String.Empty);
			writer.WriteAttributeString("TransactionNode", TransactionNode != null ? TransactionNode.Name : String.Empty);
            
            if (Children.Count > 0)
            {
                writer.WriteStartElement("Nodes");
                foreach (InfoNodeBase cNode in Children)
                {
                    cNode.WriteXml(writer);
                }
                // WriteFullEndElement always writes an explicit closing tag, even for an empty
                // element.
                writer.WriteFullEndElement();
            }
            writer.WriteFullEndElement();
        }

        #endregion
        #endregion
	}
}

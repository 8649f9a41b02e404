using System;
using System.Collections.Generic;
using System.Xml;

namespace DalteRia.Wizard.Generator.Info
{
	/// <summary>
	/// Settings for one data node: how it is generated, shown and tabbed. Nodes form a tree through
	/// Parent and Children, and the tab queries below walk that tree.
	/// </summary>
	public class InfoNodeThick : InfoNodeBase
	{
        /// <summary>
        /// How the node is to be included in the generation
        /// </summary>
        public NodeInclusion Inclusion;
        /// <summary>
        /// Enum values are written to XML by name, so renaming a member breaks loading of saved
        /// settings.
        /// </summary>
        public enum NodeInclusion
        {
            InFather = 0,
            InNewForm = 1,
            NotGenerated = 2
        }

        /// <summary>
        /// How the node is to be represented
        /// </summary>
        public FormRepresentation Representation;
        /// <summary>
        /// Saved by name in XML; ListViewPopup also stops the tab and same-level searches from
        /// descending through the node.
        /// </summary>
        public enum FormRepresentation
        {
            Controls = 0,
            DynamicForm = 1,
            Grid = 2,
            ListViewInPlace = 3,
            ListViewPopup = 4
        }

        /// <summary>
        /// Create a Tab Control?
        /// </summary>
        public bool CreateTabControl;

        /// <summary>
        /// How to Tab the node
        /// </summary>
        public FormTabInclusion TabInclusion;
        /// <summary>
        /// Saved by name in XML. InParentTabControl needs an ancestor with CreateTabControl,
        /// reachable through InFather nodes; CleanTabOptions resets it to NoTab otherwise.
        /// </summary>
        public enum FormTabInclusion
        {
            NoTab = 0,
            InItsTabControl = 1,
            InParentTabControl = 2,
        }
		/// <summary>
		/// Only to be shown in ReadOnly mode
		/// </summary>
		public bool ReadOnly;

        /// <summary>
        /// Construct an InfoNodeThick with specific values for node and parent.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="transNode"></param>
		public InfoNodeThick(InfoNodeThick parent, RowsetTreeDefNode transNode, NodeInclusion eNodeInclusion, FormRepresentation eFormRepresentation, FormTabInclusion eFormTabInclusion, bool bCreateTabControl, bool bReadOnly) : 
			base(parent, transNode==null ? "" : transNode.Name)
		{
			// A null node gives an empty Name, which is the state the deserializer starts from
			// before ReadXml fills it.
			this.TransactionNode    = transNode;
			this.Inclusion			= eNodeInclusion;
			this.Representation		= eFormRepresentation;
			this.TabInclusion		= eFormTabInclusion;
			this.CreateTabControl	= bCreateTabControl;
			this.ReadOnly			= bReadOnly;
		}
		/// <summary>
		/// Defaults: kept in the parent's form, plain controls, no tabs, editable.
		/// </summary>
		public InfoNodeThick(InfoNodeThick parent, RowsetTreeDefNode transNode) : 
			this(parent, transNode, 
			NodeInclusion.InFather, 
			FormRepresentation.Controls, 
			FormTabInclusion.NoTab,  
			false, false)
		{
		}
		/// <summary>
		/// This constructor is provided for use by deserializers.
		/// </summary>
		internal InfoNodeThick() : this(null, null)
		{}

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source"></param>
		protected InfoNodeThick(InfoNodeThick source) : base(source)
		{
			// TransactionNode is not copied here, so a clone gets only what the base copy
			// constructor carries.
			this.Inclusion = source.Inclusion;
			this.Representation = source.Representation;
			this.TabInclusion = source.TabInclusion;
			this.CreateTabControl = source.CreateTabControl;
			this.ReadOnly = source.ReadOnly;
		}

        /// <summary>
        /// Create a clone of this node.
        /// </summary>
        /// <returns></returns>
		public override object Clone()
		{
			return new InfoNodeThick(this);
		}

		#region Serialization
		/// <summary>
		/// Generate an Xml representation of this object and write it to the supplied
		/// XmlWriter
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteXml(XmlWriter writer) 
		{
			writer.WriteStartElement("Node");
			writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("IsPresent", this.IsPresent.ToString());
			// Both the tree-def name and the node name are written so ReadXml can look the node up
			// again; a missing node writes empty strings.
			writer.WriteAttributeString("TransactionRowsetTreeDef", this.TransactionNode==null ? "" : this.TransactionNode.RowsetTreeDef.Name);
			writer.WriteAttributeString("TransactionNode", this.TransactionNode==null ? "" : this.TransactionNode.Name);
			writer.WriteAttributeString("Inclusion", Inclusion.ToString());
			writer.WriteAttributeString("Representation", Representation.ToString());
			writer.WriteAttributeString("TabInclusion", TabInclusion.ToString());
			writer.WriteAttributeString("CreateTabControl", CreateTabControl.ToString());
			writer.WriteAttributeString("ReadOnly", this.ReadOnly.ToString());
			// The Nodes wrapper is written only when there are children, and ReadXml treats it as
			// optional.
			if(this.Children.Count>0) 
			{
				writer.WriteStartElement("Nodes");
				foreach(InfoNodeThick node in this.Children)
				{
					node.WriteXml(writer);
				}
				writer.WriteFullEndElement();
			}
			writer.WriteFullEndElement();
		}

		/// <summary>
		/// The reverse of InfoNodeBase.WriteXml, this method creates this object from
		/// an Xml representation.
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadXml(XmlReader reader) 
		{
			// Scroll to the start of content.  (It should be at the start anyway)
			if(reader.MoveToContent()==System.Xml.XmlNodeType.Element
				&& reader.LocalName=="Node")
			{
				Name = reader.GetAttribute("Name");
				bool bIsPresent = false;
				// A missing or malformed value leaves IsPresent false instead of throwing.
				bool.TryParse(reader.GetAttribute("IsPresent"), out bIsPresent);
                    
				string sTransRowsetTreeDefName = reader.GetAttribute("TransactionRowsetTreeDef");
				string sTransNodeName = reader.GetAttribute("TransactionNode");
                    
				// Enum.Parse throws if the attribute is missing or holds an unknown name, so a
				// damaged file stops the load here.
				this.Inclusion = (NodeInclusion)Enum.Parse(typeof(NodeInclusion), reader.GetAttribute("Inclusion"));
				this.Representation = (FormRepresentation)Enum.Parse(typeof(FormRepresentation), reader.GetAttribute("Representation"));
				this.TabInclusion = (FormTabInclusion)Enum.Parse(typeof(FormTabInclusion), reader.GetAttribute("TabInclusion"));
				// A missing or malformed value sets the field to false.
				bool.TryParse(reader.GetAttribute("CreateTabControl"),out this.CreateTabControl);
					
				bool.TryParse(reader.GetAttribute("ReadOnly"), out this.ReadOnly);
				this.IsPresent = bIsPresent;
					
				// TransactionNode is resolved only when an attached application and rowset tree
				// def exist; otherwise it stays as the constructor left it (null).
				Application app = Application.GetApplication();
				if(app!=null && !app.IsDetached)
				{
					RowsetTreeDef rowsetTreeDef = app.RowsetTreeDefs[sTransRowsetTreeDefName];
					if(rowsetTreeDef!=null && !rowsetTreeDef.IsDetached)
					{
						TransactionNode = rowsetTreeDef.FindNode(sTransNodeName);
					}
				}
					
				// ReadToDescendant moves into the Nodes element; each child is read through its
				// own subtree reader so a child cannot consume its siblings.
				if(reader.ReadToDescendant("Nodes"))
				{
					if(reader.ReadToDescendant("Node"))
					{
						// read all the child nodes
						while(reader.MoveToContent()==System.Xml.XmlNodeType.Element 
							&& reader.LocalName=="Node")
						{
							XmlReader subReader = reader.ReadSubtree();
							InfoNodeThick child = new InfoNodeThick();
							child.ReadXml(subReader);
							// Parent is set after ReadXml, so during the child's load its Parent
							// is still null.
							child.Parent = this;
							this.Children.Add(child);
							// Steps past the end of the child subtree to the next sibling or the
							// closing Nodes tag.
							reader.Read();
						}
					}
					reader.ReadEndElement();
				}
				// Moves past this Node so the caller's reader lands on whatever follows.
				reader.Read();
			}
		}
		#endregion

        /// <summary>
        /// Get all first children with Inclusion==InFather or InNewForm, from the list lstNodes,
        /// descending into InFather nodes that are not ListViewPopup nodes
        /// </summary>
        /// <param name="lstNodes"></param>
        /// <returns></returns>
		protected virtual List<InfoNodeThick> GetAllChildrenInTheSameLevel(List<InfoNodeBase> lstNodes)
		{
			// Direct children come first, then descendants collected through InFather nodes. For
			// A(InFather) with child B(InNewForm) and sibling C(InNewForm), the order is A, C, B.
			List<InfoNodeThick> lstChildsInTheSameLevel = new List<InfoNodeThick>();
			List<InfoNodeThick> lstGrandChildrenInTheSameLevel = new List<InfoNodeThick>();
			
			// NotGenerated nodes are skipped together with their whole subtree.
			foreach(InfoNodeThick node in lstNodes)
			{
				if(node.Inclusion == NodeInclusion.InFather)
				{
					lstChildsInTheSameLevel.Add(node);
					if(node.Representation != FormRepresentation.ListViewPopup)
					{
						lstGrandChildrenInTheSameLevel.AddRange(GetAllChildrenInTheSameLevel(node.Children));
					}
				}
				else if(node.Inclusion == NodeInclusion.InNewForm)
				{
					lstChildsInTheSameLevel.Add(node);
				}
			}
            lstChildsInTheSameLevel.AddRange(lstGrandChildrenInTheSameLevel);
			return lstChildsInTheSameLevel;
		}

        /// <summary>
        /// Get all first children with Inclusion==InFather or InNewForm, from the node Children,
        /// descending into InFather nodes that are not ListViewPopup nodes
        /// </summary>
        /// <returns></returns>
        public List<InfoNodeThick> GetAllChildrenInTheSameLevel()
        {
            return GetAllChildrenInTheSameLevel(Children);
		}

        /// <summary>
        /// Find the first parent that creates a Tab control, not going past ListViewPopup nodes
        /// </summary>
        /// <returns></returns>
		public InfoNodeThick GetNodeOfParentTab()
		{
			InfoNodeThick nodeOfParentTab = null;
			// Only InFather nodes can sit in an ancestor's tab control; a node in a new form or a
			// non-InfoNodeThick parent returns null.
			if(this.Parent != null && this.Parent is InfoNodeThick && this.Inclusion==NodeInclusion.InFather)
			{
				InfoNodeThick nodeParent = this.Parent as InfoNodeThick;
				if(nodeParent.CreateTabControl)
				{
					nodeOfParentTab = nodeParent;
				}
				else
				{
                    // A ListViewPopup parent ends the upward search, because its children appear
                    // in a separate popup.
                    if (nodeParent.Representation != FormRepresentation.ListViewPopup)
                    {
                        nodeOfParentTab = nodeParent.GetNodeOfParentTab();
                    }
				}
			}
			return nodeOfParentTab;
		}

        /// <summary>
        /// Traverse the tree, skipping any nodes that branch, return the first node that has a Tab control to the parent.
        /// </summary>
        /// <returns></returns>
		public InfoNodeThick GetFirstNodeIncludedInParentTabControl()
		{
			InfoNodeThick foundNode = null;
			// Returns this node itself when it opens its own tab control, before looking at any
			// children.
			if(this.TabInclusion == FormTabInclusion.InItsTabControl)
			{
				foundNode = this;
			}
			else
			{
				foreach(InfoNodeThick node in this.Children)
				{
					if(node.Inclusion == NodeInclusion.InFather)
					{
						if(node.TabInclusion == FormTabInclusion.InParentTabControl)
						{
							foundNode = node;
						}
						else
						{
							//This node does not branch the tab control
							//Find the first inside
							if(!node.CreateTabControl)
							{
								foundNode = node.GetFirstNodeIncludedInParentTabControl();
							}
						}
						if(foundNode!=null)
						{
							break;
						}
					}
				}
			}
			return foundNode;
		}

        /// <summary>
        /// Is this the node that creates the TabControl for this group of siblings?
        /// </summary>
        /// <returns></returns>
		public bool IsFirstPageOfTabControl()
		{
			bool bIsFirst = false;
			// Only a node that both creates a control and sits in it counts as its first page.
			if(this.CreateTabControl && this.TabInclusion == FormTabInclusion.InItsTabControl)
			{
				bIsFirst = true;
			}
			else if(this.TabInclusion == FormTabInclusion.InParentTabControl)
			{
				InfoNodeThick nodeOfParentTab = this.GetNodeOfParentTab();
				if(nodeOfParentTab==null)
				{
					// Thrown when InParentTabControl is set with no reachable tab-creating
					// ancestor; CleanTabOptions prevents this case.
					throw new System.ApplicationException("No TabControl created by the parents of node: " + TransactionNode.Name);
				}
				InfoNodeThick firstNodeIncluded = nodeOfParentTab.GetFirstNodeIncludedInParentTabControl();
				if(firstNodeIncluded == null)
				{
					throw new System.ApplicationException("Programming error");
				}
				// Compared by reference; the first page is the first match in depth-first child
				// order.
				bIsFirst = (firstNodeIncluded==this);
			}
			else
			{
				// Reached for NoTab nodes; callers must check TabInclusion first.
				throw new System.ApplicationException("Programming error");
			}
			return bIsFirst;
		}

        /// <summary>
        /// Remove options for tabbing which result in not valid combination (i.e. only one tab page)
        /// </summary>
		public void CleanTabOptions()
		{
			// A tab control with no page that can enter it is switched off.
			if(this.CreateTabControl && this.GetFirstNodeIncludedInParentTabControl()==null)
			{
				this.CreateTabControl = false;
			}
			if(this.TabInclusion == FormTabInclusion.InParentTabControl && this.GetNodeOfParentTab()==null)
			{
				this.TabInclusion = FormTabInclusion.NoTab;
			}
            // A node with nothing generated below it cannot hold more than one page, so its own
            // tab settings are cleared.
            if (GetAllChildrenInTheSameLevel().Count == 0)
            {
                if (CreateTabControl)
                {
                    CreateTabControl = false;
                }
                if (TabInclusion == FormTabInclusion.InItsTabControl)
                {
                    TabInclusion = FormTabInclusion.NoTab;
                }
            }
			// Children are cleaned after the parent, so each child's parent-tab lookup sees the
			// parent's corrected CreateTabControl.
			foreach(InfoNodeThick node in Children)
			{
				node.CleanTabOptions();
			}
		}
        
        /// <summary>
        /// Get all chilren nodes (and children of children skipping over those nodes that branch) that are in the same tab control
        /// </summary>
        /// <returns></returns>
		protected virtual List<InfoNodeThick> GetAllChildNodesInTheSameParentTabControl()
		{
			List<InfoNodeThick> listOfNodesInTheSameTabControl = new List<InfoNodeThick>();
			List<InfoNodeThick> listOfGrandChildrenInTheSameTabControl = new List<InfoNodeThick>();
			foreach(InfoNodeThick node in Children)
			{
				if(node.TabInclusion == FormTabInclusion.InParentTabControl)
				{
					listOfNodesInTheSameTabControl.Add(node);
				}
				// Goes down only through nodes shown in this form that do not open their own tab
				// control, because those nodes' pages belong to a different control.
				if(node.Inclusion   == NodeInclusion.InFather 
					&& node.Representation != FormRepresentation.ListViewPopup 
					&& !node.CreateTabControl)
				{
					listOfGrandChildrenInTheSameTabControl.AddRange(node.GetAllChildNodesInTheSameParentTabControl());
				}
			}
			listOfNodesInTheSameTabControl.AddRange(listOfGrandChildrenInTheSameTabControl);
			return listOfNodesInTheSameTabControl;
		}

        /// <summary>
        /// Retrun a list of nodes that are in the same Tab Control, if this node does not have a Tab Control, the list is empty
        /// </summary>
        /// <returns></returns>
		public List<InfoNodeThick> GetAllNodesInTheSameTabControl()
		{
			List<InfoNodeThick> listOfNodesInTheSameTabControl = new List<InfoNodeThick>();
			InfoNodeThick tabControlNode = null;
			// NoTab, or InParentTabControl with no tab ancestor, gives an empty list.
			if(TabInclusion == FormTabInclusion.InItsTabControl)
			{
				tabControlNode = this;
			}
			else if(TabInclusion == FormTabInclusion.InParentTabControl)
			{
				tabControlNode = GetNodeOfParentTab();
			}
			if(tabControlNode!=null)
			{
				if(tabControlNode.TabInclusion == FormTabInclusion.InItsTabControl)
				{
					listOfNodesInTheSameTabControl.Add(tabControlNode);
				}
				// A popup node gets only itself, with no sibling pages, even when it sits in a tab
				// control.
				if(Representation != FormRepresentation.ListViewPopup)
				{
					listOfNodesInTheSameTabControl.AddRange(tabControlNode.GetAllChildNodesInTheSameParentTabControl());
				}
			}
			return listOfNodesInTheSameTabControl;
		}
	}
}

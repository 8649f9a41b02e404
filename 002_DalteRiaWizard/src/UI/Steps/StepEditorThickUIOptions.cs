/*
 * Lets the user set options for each node of a rowset tree: inclusion, form layout, tab placement
 * and read-only, kept in InfoNodeThick objects. ShowStep calls InitInfo to read the application,
 * transaction-generation info and editor info from the shared context dictionary, then
 * PopulateTree mirrors the chosen rowset subtree into tvNodes and tags each TreeNode with its
 * InfoNodeThick. The tree is rebuilt only when the saved info no longer matches the rowset
 * definition. Selecting a node loads its info into the controls under the m_bLoading guard, and
 * Validated and inclusion events write the controls back to the selected node's info. CommitStep
 * stores the root info in the editor info and cleans its tab options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalteRia.Wizard.UI.Steps
{
	using Info = DalteRia.Wizard.Generator.Info;

	/// <summary>
	/// This step shows a rowset tree and lets the user edit its options.
	/// </summary>
	public class StepEditorThickUIOptions : StepBase
	{
		#region Construction

		/// <summary>
		/// Filled by InitInfo from the context dictionary on every ShowStep, so they are null until
		/// the step is first shown.
		/// </summary>
		private Application m_app;
		private Info.InfoEditor m_editorInfo;
		private Info.InfoTransactionGeneration m_transGenInfo;
		/// <summary>
		/// True while LoadUIFromNodeInfo sets controls, so the CheckedChanged handlers skip their
		/// own save and enable logic for those changes.
		/// </summary>
		private bool m_bLoading = false;

		public StepEditorThickUIOptions()
			: base( "StepEditorThickUIOptionsConfig" )
		{
			InitializeComponent();
		}

		protected StepEditorThickUIOptions( Type typeConfig )
			: base( typeConfig )
		{
			InitializeComponent();
		}

		#endregion

		#region Overriden members

		/// <summary>
		/// Checks that the two context entries InitInfo later reads exist with the expected types,
		/// by passing paired name and type arrays to the engine.
		/// </summary>
		public override bool ValidatePrerequesite( out string strError )
		{
			// Assume success...
			bool bResult = true;

			// Delegate validation to the wizard engine.
			bResult = m_wizUIEngine.ValidatePrerequesite(
				new string[] { 
						Info.ContextDicEntryName.ApplicationEntry, 
						Info.ContextDicEntryName.TransactionGenerationInfoEntry 
				},
				new Type[] { 
						typeof( Application ), 
						typeof( Info.InfoTransactionGeneration ) 
				},
				out strError );

			return bResult;
		}

		/// <summary>
		/// Mirrors the rowset node and its descendants depth-first, keeping child order, because
		/// SetTreeNodesInfo later pairs tree children with rowset children by index.
		/// </summary>
		private void CreateTreeNodes( RowsetTreeDefNode rstNode, TreeNode nodeParent )
		{
			TreeNode node = null;

			// Create this node.
			node = new TreeNode( rstNode.Name );

			// If parent is null, we are the tree root...
			if ( nodeParent == null )
			{
				tvNodes.Nodes.Add( node );
			}
			else
			{
				// Add to the father...
				nodeParent.Nodes.Add( node );
			}

			// Create the children.
			foreach ( RowsetTreeDefNode childNode in rstNode.Nodes )
			{
				CreateTreeNodes( childNode, node );
			}
		}

		/// <summary>
		/// Walks the tree, the saved info and the rowset definition in parallel and tags each
		/// TreeNode with its info. The name test ignores case, so a saved "orders" still matches a
		/// tree node "Orders". On a mismatch or null info a new InfoNodeThick is built, and its
		/// parent is read from the parent TreeNode's Tag. That Tag is already set because the
		/// recursion runs top-down. bFoundChanges then passes null to every descendant, so the
		/// whole subtree is recreated.
		/// </summary>
		private void SetTreeNodesInfo( TreeNode nodeTree, Info.InfoNodeThick nodeInfo, RowsetTreeDefNode rstNode )
		{
			int cntNodeTreeChildren;
			bool bFoundChanges = false;

			if ( nodeInfo == null || string.Compare( nodeInfo.Name, nodeTree.Text, true ) != 0 )
			{
				nodeInfo = new Info.InfoNodeThick( ( nodeTree.Parent == null ) ? null : (Info.InfoNodeThick)nodeTree.Parent.Tag, rstNode );

				// We have to regenerate the node and its children...
				bFoundChanges = true;
			}
			else if ( nodeInfo.TransactionNode.IsDetached )
			{
				// Now we finally understand that info node was detached because it was deserialized, so we
				// assign the node again...
				nodeInfo.TransactionNode = rstNode;
			}

			// Associate the InfoNode with the TreeView node.
			nodeTree.Tag = nodeInfo;

			// When info is kept, its child count must equal the tree's, or the index pairing below
			// would attach infos to the wrong nodes.
			cntNodeTreeChildren = nodeTree.Nodes.Count;

			// If they run parallel, we are in the right track...
			if ( !bFoundChanges && nodeInfo.Children.Count != cntNodeTreeChildren )
			{
				throw new ApplicationException( "The number of tree nodes and node infos does not match." );
			}

			// Setup children...
			for ( int t = 0; t < cntNodeTreeChildren; t++ )
			{
				SetTreeNodesInfo( nodeTree.Nodes[ t ], ( bFoundChanges ) ? null : nodeInfo.Children[ t ] as Info.InfoNodeThick, rstNode.Nodes[ t ] );
			}
		}

		/// <summary>
		/// Recursive structural match that compares names case-sensitively and child counts at each
		/// level, stopping at the first difference. A rowset node "A" with children B and C matches
		/// info "A" with children B and C in that order. Info with only B fails on the count.
		/// </summary>
		private bool CheckIdenticalNode( RowsetTreeDefNode nodePhysical, Info.InfoNodeBase nodeLogical )
		{
			bool bAnswer;
			int cntNodeTreeChildren = nodePhysical.Nodes.Count;

			bAnswer = ( nodePhysical.Name == nodeLogical.Name && cntNodeTreeChildren == nodeLogical.Children.Count );
			if ( bAnswer && cntNodeTreeChildren > 0 )
			{
				int t = 0;
				// If they all run parallel, we are in the right track...
				do
				{
					bAnswer = CheckIdenticalNode( nodePhysical.Nodes[ t ], nodeLogical.Children[ t ] );
					t++;
				} while ( bAnswer && t < cntNodeTreeChildren );
			}
			return bAnswer;
		}

		/// <summary>
		/// Returns true, meaning a rebuild is needed, whenever the tree is empty, there is no saved
		/// root info, or the rowset tree or starting node cannot be found. Otherwise it rebuilds
		/// only if the saved info differs from the definition.
		/// </summary>
		private bool ChkRebuildTreeNecessary()
		{
			// Check if node info is compatible with tree definitions.
			RowsetTreeDef rstTree;
			RowsetTreeDefNode nodePhysical;
			Info.InfoNodeBase nodeLogical;
			string strRowsetName, strStartingNodeName;
			bool bResult = true;


			if ( tvNodes.Nodes.Count > 0 )
			{
				// Get node logical info.
				nodeLogical = m_editorInfo.RootNodeInfo;

				if ( nodeLogical != null )
				{
					// Starts checking...
					strRowsetName = m_transGenInfo.TransactionRowsetTreeName;

					// We need to find the starting node name...
					strStartingNodeName = m_transGenInfo.StartingNodeName;

					// We need to get the rowsetTreeDef...
					rstTree = m_app.RowsetTreeDefs[ strRowsetName ];

					if ( rstTree != null )
					{
						// Find the starting node in the rowset tree...
						nodePhysical = ( string.IsNullOrEmpty( strStartingNodeName ) ) ? rstTree.Nodes[ 0 ] : rstTree.FindNode( strStartingNodeName );

						// Check if ends up being the same...
						if ( nodePhysical != null )
						{
							// The starting node is the first root node when no starting node name
							// is set, the same choice PopulateTree makes, so both compare the same
							// subtree.
							bResult = !CheckIdenticalNode( nodePhysical, nodeLogical );
						}
					}
				}
			}

			return bResult;
		}

		private void PopulateTree()
		{
			RowsetTreeDef rstTree;
			RowsetTreeDefNode rstNodeStart;
			string strRowsetName;

			// Throws for a missing rowset tree, an empty one or an unknown starting node before
			// touching tvNodes, so the tree is left unchanged on those errors.
			strRowsetName = m_transGenInfo.TransactionRowsetTreeName;

			// We need to get the RowsetTree definition of the transaction...
			rstTree = m_app.RowsetTreeDefs.Find( strRowsetName );

			if ( rstTree == null )
			{
				throw new ApplicationException( "Cannot find rowset tree: " + strRowsetName );
			}

			if ( rstTree.Nodes.Count == 0 )
			{
				throw new ApplicationException( "There are no nodes in rowset tree: " + strRowsetName );
			}

			// Find node starting point.
			rstNodeStart = ( string.IsNullOrEmpty( m_transGenInfo.StartingNodeName ) ) ? rstTree.Nodes[ 0 ] : rstTree.FindNode( m_transGenInfo.StartingNodeName );

			if ( rstNodeStart == null )
			{
				throw new ApplicationException( "Cannot find root node" );
			}

			// To check if we need to re-build the tree, we need to check if the transaction definition - that the allow to calculate the information in the
			// tree panel - changed (node count, node names and so on) - also within the selection buffer override.

			if ( ChkRebuildTreeNecessary() )
			{
				// Populate the tree depending on configurable options...
				tvNodes.Nodes.Clear();
				// Passing null as parent adds the starting node as the only root, which is why
				// later code uses tvNodes.Nodes[0] as the root.
				CreateTreeNodes( rstNodeStart, null );
				tvNodes.ExpandAll();
			}

			// Let's keep the info in the most updated state, even if we don't clean the tree...
			SetTreeNodesInfo( tvNodes.Nodes[ 0 ], m_editorInfo.RootNodeInfo, rstNodeStart );

			// Setting SelectedNode raises AfterSelect, which loads the controls. When a node stays
			// selected no event fires, so the controls are loaded explicitly from its possibly
			// replaced info.
			if ( tvNodes.SelectedNode == null )
			{
				// We need to select the root node...
				tvNodes.SelectedNode = tvNodes.Nodes[ 0 ];
			}
			else
			{
				// Set the controls of the selected node info...
				LoadUIFromNodeInfo( GetNodeInfoFromTreeviewNode( tvNodes.SelectedNode ) );
			}
		}

		/// <summary>
		/// The editor info is created and added to the context only if absent, so later steps share
		/// the same object. The other two entries are cast with as, so a wrong type gives null
		/// rather than an exception.
		/// </summary>
		private void InitInfo()
		{
			// Get the Editor info - It should be already created...
			if ( m_dictContext.ContainsKey( Info.ContextDicEntryName.EditorInfoEntry ) )
			{
				m_editorInfo = m_dictContext[ Info.ContextDicEntryName.EditorInfoEntry ] as Info.InfoEditor;
			}
			else
			{
				m_editorInfo = new Info.InfoEditor();
				m_dictContext.Add( Info.ContextDicEntryName.EditorInfoEntry, m_editorInfo );
			}
			m_app = m_dictContext[ Info.ContextDicEntryName.ApplicationEntry ] as Application;
			m_transGenInfo = m_dictContext[ Info.ContextDicEntryName.TransactionGenerationInfoEntry ] as Info.InfoTransactionGeneration;
		}

		public override string Header
		{
			get { return Translations.ThickUIOptions_Header; }
		}

		public override string Description
		{
			get { return Translations.ThickUIOptions_Description; }
		}

		public override string[] DefaultTranslation
		{
			// CRLF is normalized to LF before splitting so each resource line becomes one entry
			// whatever line ending the resource uses.
			get { return Translations.ThickUIOptions_Controls.Replace( "\r\n", "\n" ).Split( '\n' ); }
		}

		public override void ShowStep( bool bFoward )
		{
			// InitInfo must run before IsVisibleStep, because the visibility test reads
			// m_transGenInfo.
			base.ShowStep( bFoward );

			// Need to get the context info from the previous wizard step.
			InitInfo();

			if ( IsVisibleStep )
			{
				// Populate the tree...
				PopulateTree();
			}
		}

		/// <summary>
		/// Find out if this step should be visible.
		/// </summary>
		public override bool IsVisibleStep
		{
			// The step is visible only when there is no transaction-generation info or its
			// RowsetName is empty, and the base class also reports it visible.
			get
			{
				// Only if we have a selected transaction...
				bool bResult = m_transGenInfo == null || string.IsNullOrEmpty( m_transGenInfo.RowsetName );
				if ( bResult )
				{
					bResult = base.IsVisibleStep;
				}
				return bResult;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies every control into nodeInfo. For the inclusion and tab radio groups, the last
		/// enum value is the fallback when neither of the first two buttons is checked.
		/// </summary>
		private void SaveNodeInfoFromUI( Info.InfoNodeThick nodeInfo )
		{
			if ( nodeInfo != null )
			{
				if ( rbIncInFather.Checked )
				{
					nodeInfo.Inclusion = Info.InfoNodeThick.NodeInclusion.InFather;
				}
				else if ( rbIncNewForm.Checked )
				{
					nodeInfo.Inclusion = Info.InfoNodeThick.NodeInclusion.InNewForm;
				}
				else
				{
					nodeInfo.Inclusion = Info.InfoNodeThick.NodeInclusion.NotGenerated;
				}

				// The combo index is cast straight to the enum, so the item order built by
				// SetAvailableLayouts must match the FormRepresentation order.
				nodeInfo.Representation = (Info.InfoNodeThick.FormRepresentation)cbFormLayout.SelectedIndex;

				if ( rbTabNo.Checked )
				{
					nodeInfo.TabInclusion = Info.InfoNodeThick.FormTabInclusion.NoTab;
				}
				else if ( rbInItsTabControl.Checked )
				{
					nodeInfo.TabInclusion = Info.InfoNodeThick.FormTabInclusion.InItsTabControl;
				}
				else
				{
					nodeInfo.TabInclusion = Info.InfoNodeThick.FormTabInclusion.InParentTabControl;
				}

				nodeInfo.CreateTabControl = cbCreateTabControl.Checked;
				nodeInfo.ReadOnly = cbReadOnly.Checked;
			}
		}

		/// <summary>
		/// The try/finally clears m_bLoading even if a setter throws, so later user changes are not
		/// silently ignored.
		/// </summary>
		private void LoadUIFromNodeInfo( Info.InfoNodeThick nodeInfo )
		{
			if ( nodeInfo != null )
			{
				try
				{
					m_bLoading = true;
					switch ( nodeInfo.Inclusion )
					{
						case Info.InfoNodeThick.NodeInclusion.InNewForm:
							rbIncNewForm.Checked = true;
							break;
						case Info.InfoNodeThick.NodeInclusion.NotGenerated:
							rbIncNotGenerated.Checked = true;
							break;
						default:
							rbIncInFather.Checked = true;
							break;
					}
					// Items are rebuilt before SelectedIndex is set. The stored Representation
					// must fall within the new item count: a root node has two or three items, and
					// any other node has five.
					SetAvailableLayouts( nodeInfo.Parent == null );
					cbFormLayout.SelectedIndex = (int)nodeInfo.Representation;
					rbIncNewForm.Enabled = true;
					// The root cannot be NotGenerated. A child's inclusion group is disabled while
					// its parent is NotGenerated, because its own choice would not apply.
					if ( nodeInfo.Parent != null )
					{
						rbIncNotGenerated.Enabled = true;
						grpNodeInclusion.Enabled = !( (Info.InfoNodeThick)nodeInfo.Parent ).Inclusion.Equals( Info.InfoNodeThick.NodeInclusion.NotGenerated );
					}
					else
					{
						rbIncNotGenerated.Enabled = false;
						grpNodeInclusion.Enabled = true;
					}
					grpTab.Enabled = !rbIncNotGenerated.Checked;
					grpFrmLayout.Enabled = !rbIncNotGenerated.Checked;
					cbReadOnly.Enabled = !rbIncNotGenerated.Checked;
					// A disabled read-only box is shown unchecked even if the info says read-only.
					cbReadOnly.Checked = ( cbReadOnly.Enabled ) ? nodeInfo.ReadOnly : false;

					switch ( nodeInfo.TabInclusion )
					{
						case Info.InfoNodeThick.FormTabInclusion.InItsTabControl:
							rbInItsTabControl.Checked = true;
							break;
						case Info.InfoNodeThick.FormTabInclusion.InParentTabControl:
							rbInTabControlOfX.Checked = true;
							break;
						default:
							rbTabNo.Checked = true;
							break;
					}
					LoadTabOptions( nodeInfo );
				}
				finally
				{
					m_bLoading = false;
				}
			}
		}

		/// <summary>
		/// Index order is Ctrl 0, DynamicForm 1, Grid 2, then LVInPlace 3 and LVPopup 4 for
		/// non-root nodes. A root gets Grid only when the selection buffer is off, giving it two or
		/// three items. This replaces the designer's placeholder items.
		/// </summary>
		private void SetAvailableLayouts( bool bRootNode )
		{
			Toolkit.ControlTextTranslatorBase translator = Translator;
			cbFormLayout.Items.Clear();
			cbFormLayout.Items.AddRange( new object[] { translator.GetItemText( "LayoutCtrl" ), translator.GetItemText( "LayoutDynamicForm" ) } );
			if ( !bRootNode ) // Not root
			{
				cbFormLayout.Items.AddRange( new object[] { translator.GetItemText( "LayoutGrid" ), translator.GetItemText( "LayoutLVInPlace" ), translator.GetItemText( "LayoutLVPopup" ) } );
			}
			else if ( !m_transGenInfo.UseSelectionBuffer )
			{
				// You can also use a grid on the root...
				cbFormLayout.Items.Add( translator.GetItemText( "LayoutGrid" ) );
			}
		}

		/// <summary>
		/// Placement in the parent's tab control is offered only if GetNodeOfParentTab finds such a
		/// node, and its name is shown in the button text. A check left on a disabled option falls
		/// back to "No TabPage".
		/// </summary>
		private void LoadTabOptions( Info.InfoNodeThick nodeInfo )
		{
			Info.InfoNodeThick nodeInfoParentTab = nodeInfo.GetNodeOfParentTab();

			// In any case, we can get the siblings of this node and fill proper options...
			rbInTabControlOfX.Enabled = ( nodeInfoParentTab != null );
			rbInTabControlOfX.Text = ( nodeInfoParentTab != null ) ? ( Translator.GetItemText( "InTabControlOf" ) + " " + nodeInfoParentTab.TransactionNode.Name ) : Translator.GetItemText( "NoTabControlAvailable" );
			if ( nodeInfoParentTab == null && rbInTabControlOfX.Checked )
			{
				rbTabNo.Checked = true;
			}

			if ( nodeInfo.GetAllChildrenInTheSameLevel().Count == 0 )
			{
				// Node is the only one, lets disable the control - then it should be _always_ in parent tab control...
				cbCreateTabControl.Enabled = false;

				rbInItsTabControl.Enabled = false;
				if ( rbInItsTabControl.Checked )
				{
					rbTabNo.Checked = true;
				}
			}
			else
			{
				cbCreateTabControl.Enabled = true;
				rbInItsTabControl.Enabled = true;
			}
			cbCreateTabControl.Checked = ( cbCreateTabControl.Enabled ) ? nodeInfo.CreateTabControl : false;
			// This final assignment decides whether "Its TabControl" is enabled: only when the
			// create-tab-control box ends up checked.
			rbInItsTabControl.Enabled = cbCreateTabControl.Checked;
		}

		/// <summary>
		/// Every handler goes through here, so they all depend on SetTreeNodesInfo having tagged
		/// every TreeNode. An untagged or null node throws instead of returning null.
		/// </summary>
		private Info.InfoNodeThick GetNodeInfoFromTreeviewNode( TreeNode node )
		{
			if ( node == null )
			{
				throw new Exception( "The treeview node cannot be null." );
			}
			Info.InfoNodeThick nodeInfo = node.Tag as Info.InfoNodeThick;
			if ( nodeInfo == null )
			{
				throw new Exception( "The treeview node not associated with a node info." );
			}
			return nodeInfo;
		}

		#endregion

		#region Hooks

		private void tvNodes_AfterSelect( object sender, TreeViewEventArgs e )
		{
			LoadUIFromNodeInfo( GetNodeInfoFromTreeviewNode( e.Node ) );
		}

		/// <summary>
		/// Hooked to the Validated events of the read-only box and the three option groups. Each
		/// time, it saves all controls to the currently selected node.
		/// </summary>
		private void ctrlValidated( object sender, EventArgs e )
		{
			SaveNodeInfoFromUI( GetNodeInfoFromTreeviewNode( tvNodes.SelectedNode ) );
		}

		/// <summary>
		/// Marks every descendant NotGenerated and sets its icon, recursing depth-first. Choosing
		/// another inclusion later does not restore the descendants.
		/// </summary>
		private void UpdateNotGeneratedChild( TreeNode nodeParent )
		{
			foreach ( TreeNode itemNode in nodeParent.Nodes )
			{
				Info.InfoNodeThick nodeInfo = GetNodeInfoFromTreeviewNode( itemNode );
				nodeInfo.Inclusion = Info.InfoNodeThick.NodeInclusion.NotGenerated;
				itemNode.ImageKey = "NotGenerated";
				itemNode.SelectedImageKey = "NotGenerated";
				if ( itemNode.Nodes.Count > 0 )
				{
					UpdateNotGeneratedChild( itemNode );
				}
			}
		}

		private void OnNodeInclusionChanged( object sender, EventArgs e )
		{
			// A radio switch raises CheckedChanged on both buttons, and the Checked test handles
			// only the newly checked one. Programmatic changes during loading are skipped.
			if ( !m_bLoading && ( (RadioButton)sender ).Checked )
			{
				TreeNode treeNode = tvNodes.SelectedNode;
				if ( treeNode != null )
				{
					if ( sender == rbIncNotGenerated )
					{
						grpTab.Enabled = false;
						grpFrmLayout.Enabled = false;
						cbReadOnly.Enabled = false;
						treeNode.ImageKey = "NotGenerated";
						treeNode.SelectedImageKey = "NotGenerated";

						// Update all children...
						UpdateNotGeneratedChild( treeNode );
					}
					else
					{
						grpTab.Enabled = true;
						grpFrmLayout.Enabled = true;
						cbReadOnly.Enabled = true;
						treeNode.ImageKey = "Included";
						treeNode.SelectedImageKey = "Included";
					}
					// Saving before LoadTabOptions lets the tab options reflect the new inclusion
					// stored in the info.
					Info.InfoNodeThick nodeInfo = GetNodeInfoFromTreeviewNode( treeNode );
					SaveNodeInfoFromUI( nodeInfo );
					LoadTabOptions( nodeInfo );
				}
			}
		}

		/// <summary>
		/// Commit the changes on this page.
		/// </summary>
		/// <param name="bFoward"></param>
		/// <returns></returns>
		public override bool CommitStep( bool bFoward )
		{
			// Assume success.
			if ( IsVisibleStep )
			{
				// The root info comes from the first tree node's Tag, so the tree must already
				// have been populated by ShowStep.
				m_editorInfo.RootNodeInfo = GetNodeInfoFromTreeviewNode( tvNodes.Nodes[ 0 ] );

				// CleanTabOptions is required for the generator to work (and also the XSL transformations).
				m_editorInfo.RootNodeInfo.CleanTabOptions();
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Keeps "Its TabControl" available only while a tab control is created, and moves a
		/// selection off it when it becomes disabled. During loading LoadTabOptions does this
		/// instead.
		/// </summary>
		private void cbCreateTabControl_CheckedChanged( object sender, EventArgs e )
		{
			if ( !m_bLoading )
			{
				rbInItsTabControl.Enabled = cbCreateTabControl.Checked;
				if ( !rbInItsTabControl.Enabled && rbInItsTabControl.Checked )
				{
					rbTabNo.Checked = true;
				}
			}
		}

		private System.Windows.Forms.CheckBox cbReadOnly;
		private System.Windows.Forms.GroupBox grpTab;
		private System.Windows.Forms.GroupBox grpFrmLayout;
		internal System.Windows.Forms.GroupBox grpNodeInclusion;
		internal System.Windows.Forms.RadioButton rbIncNotGenerated;
		internal System.Windows.Forms.RadioButton rbIncNewForm;
		internal System.Windows.Forms.RadioButton rbIncInFather;
		internal System.Windows.Forms.TreeView tvNodes;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.CheckBox cbCreateTabControl;
		private System.Windows.Forms.GroupBox grpNodeIn;
		internal System.Windows.Forms.RadioButton rbInItsTabControl;
		internal System.Windows.Forms.RadioButton rbInTabControlOfX;
		internal System.Windows.Forms.RadioButton rbTabNo;
		private System.Windows.Forms.ComboBox cbFormLayout;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// components owns the ImageList, so disposing it releases the tree icons.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The ImageList keys "Included" at index 0 and "NotGenerated" at index 1 are the strings
		/// the handlers assign to ImageKey. The tree's default image index 0 shows every node as
		/// included until changed.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof ( StepEditorThickUIOptions ) );
			this.imageList = new System.Windows.Forms.ImageList( this.components );
			this.cbReadOnly = new System.Windows.Forms.CheckBox();
			this.grpTab = new System.Windows.Forms.GroupBox();
			this.grpNodeIn = new System.Windows.Forms.GroupBox();
			this.rbInItsTabControl = new System.Windows.Forms.RadioButton();
			this.rbInTabControlOfX = new System.Windows.Forms.RadioButton();
			this.rbTabNo = new System.Windows.Forms.RadioButton();
			this.cbCreateTabControl = new System.Windows.Forms.CheckBox();
			this.grpFrmLayout = new System.Windows.Forms.GroupBox();
			this.cbFormLayout = new System.Windows.Forms.ComboBox();
			this.grpNodeInclusion = new System.Windows.Forms.GroupBox();
			this.rbIncNotGenerated = new System.Windows.Forms.RadioButton();
			this.rbIncNewForm = new System.Windows.Forms.RadioButton();
			this.rbIncInFather = new System.Windows.Forms.RadioButton();
			this.tvNodes = new System.Windows.Forms.TreeView();
			this.grpTab.SuspendLayout();
			this.grpNodeIn.SuspendLayout();
			this.grpFrmLayout.SuspendLayout();
			this.grpNodeInclusion.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "imageList.ImageStream" ) ) );
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName( 0, "Included" );
			this.imageList.Images.SetKeyName( 1, "NotGenerated" );
			// 
			// cbReadOnly
			// 
			this.cbReadOnly.AutoSize = true;
			this.cbReadOnly.Location = new System.Drawing.Point( 199, 233 );
			this.cbReadOnly.Name = "cbReadOnly";
			this.cbReadOnly.Size = new System.Drawing.Size( 115, 17 );
			this.cbReadOnly.TabIndex = 9;
			this.cbReadOnly.Text = "Read Only content";
			this.cbReadOnly.UseVisualStyleBackColor = true;
			this.cbReadOnly.Validated += new System.EventHandler( this.ctrlValidated );
			// 
			// grpTab
			// 
			this.grpTab.BackColor = System.Drawing.SystemColors.Control;
			this.grpTab.Controls.Add( this.grpNodeIn );
			this.grpTab.Controls.Add( this.cbCreateTabControl );
			this.grpTab.ForeColor = System.Drawing.SystemColors.ControlText;
			this.grpTab.Location = new System.Drawing.Point( 197, 117 );
			this.grpTab.Name = "grpTab";
			this.grpTab.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.grpTab.Size = new System.Drawing.Size( 283, 114 );
			this.grpTab.TabIndex = 8;
			this.grpTab.TabStop = false;
			this.grpTab.Text = "Tab";
			this.grpTab.Validated += new System.EventHandler( this.ctrlValidated );
			// 
			// grpNodeIn
			// 
			this.grpNodeIn.Controls.Add( this.rbInItsTabControl );
			this.grpNodeIn.Controls.Add( this.rbInTabControlOfX );
			this.grpNodeIn.Controls.Add( this.rbTabNo );
			this.grpNodeIn.Location = new System.Drawing.Point( 6, 34 );
			this.grpNodeIn.Name = "grpNodeIn";
			this.grpNodeIn.Size = new System.Drawing.Size( 271, 74 );
			this.grpNodeIn.TabIndex = 11;
			this.grpNodeIn.TabStop = false;
			this.grpNodeIn.Text = "Node in:";
			// 
			// rbInItsTabControl
			// 
			this.rbInItsTabControl.AutoSize = true;
			this.rbInItsTabControl.Location = new System.Drawing.Point( 6, 33 );
			this.rbInItsTabControl.Name = "rbInItsTabControl";
			this.rbInItsTabControl.Size = new System.Drawing.Size( 91, 17 );
			this.rbInItsTabControl.TabIndex = 4;
			this.rbInItsTabControl.Text = "Its TabControl";
			// 
			// rbInTabControlOfX
			// 
			this.rbInTabControlOfX.AutoSize = true;
			this.rbInTabControlOfX.BackColor = System.Drawing.SystemColors.Control;
			this.rbInTabControlOfX.Cursor = System.Windows.Forms.Cursors.Default;
			this.rbInTabControlOfX.ForeColor = System.Drawing.SystemColors.ControlText;
			this.rbInTabControlOfX.Location = new System.Drawing.Point( 6, 50 );
			this.rbInTabControlOfX.Name = "rbInTabControlOfX";
			this.rbInTabControlOfX.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.rbInTabControlOfX.Size = new System.Drawing.Size( 102, 17 );
			this.rbInTabControlOfX.TabIndex = 5;
			this.rbInTabControlOfX.TabStop = true;
			this.rbInTabControlOfX.Text = "TabControl of: X";
			this.rbInTabControlOfX.UseVisualStyleBackColor = false;
			// 
			// rbTabNo
			// 
			this.rbTabNo.AutoSize = true;
			this.rbTabNo.BackColor = System.Drawing.SystemColors.Control;
			this.rbTabNo.Checked = true;
			this.rbTabNo.Cursor = System.Windows.Forms.Cursors.Default;
			this.rbTabNo.ForeColor = System.Drawing.SystemColors.ControlText;
			this.rbTabNo.Location = new System.Drawing.Point( 6, 16 );
			this.rbTabNo.Name = "rbTabNo";
			this.rbTabNo.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.rbTabNo.Size = new System.Drawing.Size( 86, 17 );
			this.rbTabNo.TabIndex = 3;
			this.rbTabNo.TabStop = true;
			this.rbTabNo.Text = "No TabPage";
			this.rbTabNo.UseVisualStyleBackColor = false;
			// 
			// cbCreateTabControl
			// 
			this.cbCreateTabControl.AutoSize = true;
			this.cbCreateTabControl.Location = new System.Drawing.Point( 12, 14 );
			this.cbCreateTabControl.Name = "cbCreateTabControl";
			this.cbCreateTabControl.Size = new System.Drawing.Size( 126, 17 );
			this.cbCreateTabControl.TabIndex = 10;
			this.cbCreateTabControl.Text = "Creates a TabControl";
			this.cbCreateTabControl.UseVisualStyleBackColor = true;
			this.cbCreateTabControl.CheckedChanged += new System.EventHandler( this.cbCreateTabControl_CheckedChanged );
			// 
			// grpFrmLayout
			// 
			this.grpFrmLayout.BackColor = System.Drawing.SystemColors.Control;
			this.grpFrmLayout.Controls.Add( this.cbFormLayout );
			this.grpFrmLayout.ForeColor = System.Drawing.SystemColors.ControlText;
			this.grpFrmLayout.Location = new System.Drawing.Point( 197, 72 );
			this.grpFrmLayout.Name = "grpFrmLayout";
			this.grpFrmLayout.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.grpFrmLayout.Size = new System.Drawing.Size( 280, 43 );
			this.grpFrmLayout.TabIndex = 7;
			this.grpFrmLayout.TabStop = false;
			this.grpFrmLayout.Text = "Form Layout";
			this.grpFrmLayout.Validated += new System.EventHandler( this.ctrlValidated );
			// 
			// cbFormLayout
			// 
			this.cbFormLayout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFormLayout.FormattingEnabled = true;
			this.cbFormLayout.Items.AddRange( new object[] {
            "Popup",
            "In place"} );
			this.cbFormLayout.Location = new System.Drawing.Point( 3, 16 );
			this.cbFormLayout.Name = "cbFormLayout";
			this.cbFormLayout.Size = new System.Drawing.Size( 274, 21 );
			this.cbFormLayout.TabIndex = 5;
			// 
			// grpNodeInclusion
			// 
			this.grpNodeInclusion.BackColor = System.Drawing.SystemColors.Control;
			this.grpNodeInclusion.Controls.Add( this.rbIncNotGenerated );
			this.grpNodeInclusion.Controls.Add( this.rbIncNewForm );
			this.grpNodeInclusion.Controls.Add( this.rbIncInFather );
			this.grpNodeInclusion.ForeColor = System.Drawing.SystemColors.ControlText;
			this.grpNodeInclusion.Location = new System.Drawing.Point( 197, 0 );
			this.grpNodeInclusion.Name = "grpNodeInclusion";
			this.grpNodeInclusion.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.grpNodeInclusion.Size = new System.Drawing.Size( 280, 71 );
			this.grpNodeInclusion.TabIndex = 6;
			this.grpNodeInclusion.TabStop = false;
			this.grpNodeInclusion.Text = "Node Inclusion";
			this.grpNodeInclusion.Validated += new System.EventHandler( this.ctrlValidated );
			// 
			// rbIncNotGenerated
			// 
			this.rbIncNotGenerated.AutoSize = true;
			this.rbIncNotGenerated.BackColor = System.Drawing.SystemColors.Control;
			this.rbIncNotGenerated.Cursor = System.Windows.Forms.Cursors.Default;
			this.rbIncNotGenerated.ForeColor = System.Drawing.SystemColors.ControlText;
			this.rbIncNotGenerated.Location = new System.Drawing.Point( 6, 50 );
			this.rbIncNotGenerated.Name = "rbIncNotGenerated";
			this.rbIncNotGenerated.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.rbIncNotGenerated.Size = new System.Drawing.Size( 95, 17 );
			this.rbIncNotGenerated.TabIndex = 2;
			this.rbIncNotGenerated.TabStop = true;
			this.rbIncNotGenerated.Text = "Not Generated";
			this.rbIncNotGenerated.UseVisualStyleBackColor = false;
			this.rbIncNotGenerated.CheckedChanged += new System.EventHandler( this.OnNodeInclusionChanged );
			// 
			// rbIncNewForm
			// 
			this.rbIncNewForm.AutoSize = true;
			this.rbIncNewForm.BackColor = System.Drawing.SystemColors.Control;
			this.rbIncNewForm.Cursor = System.Windows.Forms.Cursors.Default;
			this.rbIncNewForm.ForeColor = System.Drawing.SystemColors.ControlText;
			this.rbIncNewForm.Location = new System.Drawing.Point( 6, 32 );
			this.rbIncNewForm.Name = "rbIncNewForm";
			this.rbIncNewForm.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.rbIncNewForm.Size = new System.Drawing.Size( 82, 17 );
			this.rbIncNewForm.TabIndex = 1;
			this.rbIncNewForm.TabStop = true;
			this.rbIncNewForm.Text = "In New form";
			this.rbIncNewForm.UseVisualStyleBackColor = false;
			this.rbIncNewForm.CheckedChanged += new System.EventHandler( this.OnNodeInclusionChanged );
			// 
			// rbIncInFather
			// 
			this.rbIncInFather.AutoSize = true;
			this.rbIncInFather.BackColor = System.Drawing.SystemColors.Control;
			this.rbIncInFather.Checked = true;
			this.rbIncInFather.Cursor = System.Windows.Forms.Cursors.Default;
			this.rbIncInFather.ForeColor = System.Drawing.SystemColors.ControlText;
			this.rbIncInFather.Location = new System.Drawing.Point( 6, 14 );
			this.rbIncInFather.Name = "rbIncInFather";
			this.rbIncInFather.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.rbIncInFather.Size = new System.Drawing.Size( 67, 17 );
			this.rbIncInFather.TabIndex = 0;
			this.rbIncInFather.TabStop = true;
			this.rbIncInFather.Text = "In Father";
			this.rbIncInFather.UseVisualStyleBackColor = false;
			this.rbIncInFather.CheckedChanged += new System.EventHandler( this.OnNodeInclusionChanged );
			// 
			// tvNodes
			// 
			this.tvNodes.Dock = System.Windows.Forms.DockStyle.Left;
			this.tvNodes.HideSelection = false;
			this.tvNodes.ImageIndex = 0;
			this.tvNodes.ImageList = this.imageList;
			this.tvNodes.Location = new System.Drawing.Point( 0, 0 );
			this.tvNodes.Name = "tvNodes";
			this.tvNodes.SelectedImageIndex = 0;
			this.tvNodes.Size = new System.Drawing.Size( 192, 320 );
			this.tvNodes.TabIndex = 5;
			this.tvNodes.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.tvNodes_AfterSelect );
			// 
			// StepEditorThickUIOptions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.cbReadOnly );
			this.Controls.Add( this.grpTab );
			this.Controls.Add( this.grpFrmLayout );
			this.Controls.Add( this.grpNodeInclusion );
			this.Controls.Add( this.tvNodes );
			this.ImeMode = System.Windows.Forms.ImeMode.Katakana;
			this.Name = "StepEditorThickUIOptions";
			this.grpTab.ResumeLayout( false );
			this.grpTab.PerformLayout();
			this.grpNodeIn.ResumeLayout( false );
			this.grpNodeIn.PerformLayout();
			this.grpFrmLayout.ResumeLayout( false );
			this.grpNodeInclusion.ResumeLayout( false );
			this.grpNodeInclusion.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
	}
}

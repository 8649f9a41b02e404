/*
 * Wizard page where the user picks rowset trees and rowsets from the Application held in the
 * shared context dictionary. ShowStep first runs InitInfo, which fetches or creates the InfoTI
 * record, and then InitStep, which refills both lists and re-checks the saved names. Checking a
 * tree marks each of its rowsets Indeterminate and counts it in m_hashAutocheckGroup, and
 * OnRowsetItemCheck keeps such rowsets locked. CommitStep writes the checked names back into
 * InfoTI, and the step may advance once either list has a checked item.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using EnvDTE;

using DalteRia.Wizard.UI.Engine;
using DalteRia.Wizard.Generator;
using DalteRia.Wizard.Generator.Info;

namespace DalteRia.Wizard.UI.Steps
{
  public class StepTypedInstanceSelect : StepBase
  {
    #region fields
    private Application m_app = null;
    private InfoTI m_tiInfo = null;

    /// <summary>
    /// Maps a rowset name to how many checked trees contain it. The first entry is the string "1"
    /// and later updates store ints, so reads go through ToString and int.Parse to accept both.
    /// Example: a rowset in two checked trees goes "1", then 2; unchecking one tree gives 1, and
    /// unchecking the other reaches 0, which removes the entry and unchecks the rowset.
    /// </summary>
    private Hashtable m_hashAutocheckGroup = new Hashtable();

    internal System.Windows.Forms.Button butNoneRowsets;
    internal System.Windows.Forms.Button butAllRowsets;
    internal System.Windows.Forms.CheckedListBox chkLstRowsets;
    internal System.Windows.Forms.Label lblRowsets;
    internal System.Windows.Forms.Button butNoneRowsetTrees;
    internal System.Windows.Forms.Button butAllRowsetTrees;
    internal System.Windows.Forms.CheckedListBox chkLstRowsetTrees;
    internal System.Windows.Forms.Label lblRowsetTrees;

    // Required designer variable.
    private System.ComponentModel.IContainer components = null;
    #endregion fields

    #region .ctor
    public StepTypedInstanceSelect() : base("StepTypedInstanceSelectConfig")
    {
      // This call is required by the Windows Form Designer.
      InitializeComponent();
    }

    protected StepTypedInstanceSelect(Type typeConfig)
      : base(typeConfig)
    {
      // This call is required by the Windows Form Designer.
      InitializeComponent();
    }
    #endregion .ctor

    #region IStep implementation
    public override string Header
    {
      get
      {
        return Translations.TISelect_Header;
      }
    }

    public override string Description
    {
      get
      {
        return Translations.TISelect_Description;
      }
    }

    public override string[] DefaultTranslation
    {
      get
      {
        // CRLF is turned into LF before splitting, so "a\r\nb" yields "a" and "b" with no trailing
        // carriage return.
        return Translations.TISelect_Controls.Replace("\r\n", "\n").Split('\n');
      }
    }

    public override bool IsReadyForNext
    {
      get
      {
        // CheckedIndices also counts Indeterminate items, so a rowset pulled in only by a tree is
        // enough to allow Next.
        bool bRet = (chkLstRowsetTrees.CheckedIndices.Count  > 0 ) ||
                    (chkLstRowsets.CheckedIndices.Count > 0 );

        return bRet;
      }
    }
    #endregion IStep implementation

    #region user event handlers
    /// <summary>
    /// Names not present in the list are skipped silently.
    /// </summary>
    private void CheckItemByName(CheckedListBox listBox, string strItemName)
    {
      int nIndex = listBox.Items.IndexOf(strItemName);
      if( nIndex != -1 )
      {
        listBox.SetItemChecked(nIndex, true);
      }
    }
    private void InitStep()
    {
      // reset checked groups
      m_hashAutocheckGroup.Clear();

      chkLstRowsetTrees.Items.Clear();
      chkLstRowsetTrees.Items.AddRange(Utility.GetRowsetTreeNameList(m_app));
      butAllRowsetTrees.Enabled = (chkLstRowsetTrees.Items.Count > 0);
      butNoneRowsetTrees.Enabled = butAllRowsetTrees.Enabled;

      chkLstRowsets.Items.Clear();
      chkLstRowsets.Items.AddRange(Utility.GetRowsetNameList(m_app));
      butAllRowsets.Enabled = (chkLstRowsets.Items.Count > 0);
      butNoneRowsets.Enabled = butAllRowsets.Enabled;

      foreach( string strRowset in m_tiInfo.RowsetDefList)
      {
        CheckItemByName(chkLstRowsets, strRowset);
      }

      foreach( string strRowset in m_tiInfo.RowsetTreeDefList )
      {
        CheckItemByName(chkLstRowsetTrees, strRowset);
      }
    }

    private void InitInfo()
    {
      // Reusing the context entry keeps selections when the user moves back and forth. Otherwise a
      // new record is created and registered for later steps.
      if( m_dictContext.ContainsKey(ContextDicEntryName.TypedInstanceGenInfoEntry))
      {
        m_tiInfo = (m_dictContext[ContextDicEntryName.TypedInstanceGenInfoEntry] as InfoTI);
      }
      else
      {
        // create one new instance
        m_tiInfo = new InfoTI(null);
        m_dictContext.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, m_tiInfo);
      }

      // ValidatePrerequesite checks that this entry exists with type Application.
      m_app = m_dictContext[ContextDicEntryName.ApplicationEntry] as Application; 
    }
    #endregion user event handlers

    #region override UIStepBase
    public override void ShowStep(bool bFoward)
    {
      base.ShowStep(bFoward);

      InitInfo();

      InitStep();
    }

    public override bool ValidatePrerequesite(out string strError)
    {
      bool bValidated = m_wizUIEngine.ValidatePrerequesite(new string[] { ContextDicEntryName.ApplicationEntry }, 
        new Type[] { typeof(Application) },
        out strError);

      return bValidated;
    }

    public override bool CommitStep(bool bFoward)
    {
      // Each list is cleared and refilled. CheckedItems includes Indeterminate items, so rowsets
      // selected through a tree are saved too.
      m_tiInfo.RowsetTreeDefList.Clear();
      foreach( String strItem in chkLstRowsetTrees.CheckedItems )
      {
        m_tiInfo.RowsetTreeDefList.Add(strItem);
      }

      m_tiInfo.RowsetDefList.Clear();
      foreach( String strItem in chkLstRowsets.CheckedItems )
      {
        m_tiInfo.RowsetDefList.Add(strItem);
      }

      bool bRet = this.IsReadyForNext;

      return bRet;
    }
    #endregion override UIStepBase

    #region private helper functions
    private void UpdateControlState()
    {
      m_wizUIEngine.UpdateValidationState();
    }
    #endregion private helper functions


    private void chkLst_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      UpdateControlState();
    }


    /// <summary>
    /// Each SetItemChecked raises ItemCheck, so tree counts and rowset locks still apply.
    /// Programmatic checks raise no SelectedIndexChanged, so validation is refreshed here.
    /// </summary>
    private void CheckAllListItems(CheckedListBox chkLst, bool bCheck)
    {
      for (int n = 0; n < chkLst.Items.Count; n++)
      {
        chkLst.SetItemChecked(n, bCheck);
      }

      UpdateControlState();
    }

    private void butAllRowsetTrees_Click(object sender, System.EventArgs e)
    {
      CheckAllListItems(chkLstRowsetTrees, true);
    }

    private void butNoneRowsetTrees_Click(object sender, System.EventArgs e)
    {
      CheckAllListItems(chkLstRowsetTrees, false);
    }

    private void butAllRowsets_Click(object sender, System.EventArgs e)
    {
      CheckAllListItems(chkLstRowsets, true);
    }

    private void butNoneRowsets_Click(object sender, System.EventArgs e)
    {
      CheckAllListItems(chkLstRowsets, false);
    }
    /// <summary>
    /// ItemCheck fires before the item changes, so the new state is read from e.NewValue. The
    /// tree's rowsets are looked up by its name in m_app.RowsetTreeDefs.
    /// </summary>
    private void OnRowsetTreeItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
    {
      bool bCheck = (e.NewValue == CheckState.Checked);
      int nIndex = -1;

      // Get all the rowset names (aka RowsetDef names)
      // in the rowsettree.
      string strSelectedRowsetTreeName = chkLstRowsetTrees.Items[e.Index].ToString();
      string[] rowsetArray = Utility.GetRowsetNameList(m_app.RowsetTreeDefs[strSelectedRowsetTreeName]);

      foreach (string strRowsetName in rowsetArray)
      {
        nIndex = chkLstRowsets.Items.IndexOf(strRowsetName);

        if (bCheck)
        {
          if( m_hashAutocheckGroup[strRowsetName] != null )
          {
            int nVal = (int.Parse(m_hashAutocheckGroup[strRowsetName].ToString())+1);
            m_hashAutocheckGroup[strRowsetName] = nVal;
          }
          else
          {
            // The entry is added before the state change, so OnRowsetItemCheck sees it and keeps
            // the rowset Indeterminate.
            m_hashAutocheckGroup.Add(strRowsetName, "1");
            chkLstRowsets.SetItemCheckState(nIndex, System.Windows.Forms.CheckState.Indeterminate );
          }
        }
        else
        {
          int nVal = (int.Parse(m_hashAutocheckGroup[strRowsetName].ToString())-1);
          if( nVal == 0 )
          {
            // Removing the entry first lets the uncheck below pass OnRowsetItemCheck without being
            // forced back to Indeterminate.
            m_hashAutocheckGroup.Remove(strRowsetName);
            chkLstRowsets.SetItemChecked(nIndex, false );
          }
          else
          {
            m_hashAutocheckGroup[strRowsetName] = nVal;
          }
        }
      }
    }
    /// <summary>
    /// While any checked tree holds this rowset, every requested change is replaced with
    /// Indeterminate, so the user cannot uncheck it directly.
    /// </summary>
    private void OnRowsetItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
    {
      string strRowsetName = chkLstRowsets.Items[e.Index].ToString();
      if( m_hashAutocheckGroup[strRowsetName] != null )
      {
        e.NewValue = System.Windows.Forms.CheckState.Indeterminate;
      }
    }



    #region Windows Form Designer generated code
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Only an explicit dispose releases the designer container. The finalizer path leaves
      // managed objects alone.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.butNoneRowsets = new System.Windows.Forms.Button();
      this.butAllRowsets = new System.Windows.Forms.Button();
      this.chkLstRowsets = new System.Windows.Forms.CheckedListBox();
      this.lblRowsets = new System.Windows.Forms.Label();
      this.butNoneRowsetTrees = new System.Windows.Forms.Button();
      this.butAllRowsetTrees = new System.Windows.Forms.Button();
      this.chkLstRowsetTrees = new System.Windows.Forms.CheckedListBox();
      this.lblRowsetTrees = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // butNoneRowsets
      // 
      this.butNoneRowsets.Location = new System.Drawing.Point(409, 6);
      this.butNoneRowsets.Name = "butNoneRowsets";
      this.butNoneRowsets.Size = new System.Drawing.Size(48, 24);
      this.butNoneRowsets.TabIndex = 5;
      this.butNoneRowsets.Text = "None";
      this.butNoneRowsets.Click += new System.EventHandler(this.butNoneRowsets_Click);
      // 
      // butAllRowsets
      // 
      this.butAllRowsets.Location = new System.Drawing.Point(355, 6);
      this.butAllRowsets.Name = "butAllRowsets";
      this.butAllRowsets.Size = new System.Drawing.Size(48, 24);
      this.butAllRowsets.TabIndex = 4;
      this.butAllRowsets.Text = "All";
      this.butAllRowsets.Click += new System.EventHandler(this.butAllRowsets_Click);
      // 
      // chkLstRowsets
      // 
      this.chkLstRowsets.CheckOnClick = true;
      this.chkLstRowsets.Location = new System.Drawing.Point(249, 32);
      this.chkLstRowsets.Name = "chkLstRowsets";
      this.chkLstRowsets.Size = new System.Drawing.Size(208, 214);
      this.chkLstRowsets.Sorted = true;
      this.chkLstRowsets.TabIndex = 7;
      this.chkLstRowsets.ItemCheck += new ItemCheckEventHandler(OnRowsetItemCheck);
      this.chkLstRowsets.SelectedIndexChanged += new System.EventHandler(this.chkLst_SelectedIndexChanged);

      // 
      // lblRowsets
      // 
      this.lblRowsets.Location = new System.Drawing.Point(249, 14);
      this.lblRowsets.Name = "lblRowsets";
      this.lblRowsets.Size = new System.Drawing.Size(100, 16);
      this.lblRowsets.TabIndex = 3;
      this.lblRowsets.Text = "Rowset:";
      // 
      // butNoneRowsetTrees
      // 
      this.butNoneRowsetTrees.Location = new System.Drawing.Point(183, 6);
      this.butNoneRowsetTrees.Name = "butNoneRowsetTrees";
      this.butNoneRowsetTrees.Size = new System.Drawing.Size(48, 24);
      this.butNoneRowsetTrees.TabIndex = 2;
      this.butNoneRowsetTrees.Text = "None";
      this.butNoneRowsetTrees.Click += new System.EventHandler(this.butNoneRowsetTrees_Click);
      // 
      // butAllRowsetTrees
      // 
      this.butAllRowsetTrees.Location = new System.Drawing.Point(129, 6);
      this.butAllRowsetTrees.Name = "butAllRowsetTrees";
      this.butAllRowsetTrees.Size = new System.Drawing.Size(48, 24);
      this.butAllRowsetTrees.TabIndex = 1;
      this.butAllRowsetTrees.Text = "All";
      this.butAllRowsetTrees.Click += new System.EventHandler(this.butAllRowsetTrees_Click);
      // 
      // chkLstRowsetTrees
      // 
      this.chkLstRowsetTrees.CheckOnClick = true;
      this.chkLstRowsetTrees.Location = new System.Drawing.Point(23, 32);
      this.chkLstRowsetTrees.Name = "chkLstRowsetTrees";
      this.chkLstRowsetTrees.Size = new System.Drawing.Size(208, 214);
      this.chkLstRowsetTrees.Sorted = true;
      this.chkLstRowsetTrees.TabIndex = 6;
      this.chkLstRowsetTrees.ItemCheck += new ItemCheckEventHandler(OnRowsetTreeItemCheck);
      this.chkLstRowsetTrees.SelectedIndexChanged += new System.EventHandler(this.chkLst_SelectedIndexChanged);

      // 
      // lblRowsetTrees
      // 
      this.lblRowsetTrees.Location = new System.Drawing.Point(23, 14);
      this.lblRowsetTrees.Name = "lblRowsetTrees";
      this.lblRowsetTrees.Size = new System.Drawing.Size(100, 16);
      this.lblRowsetTrees.TabIndex = 0;
      this.lblRowsetTrees.Text = "RowsetTree:";
      // 
      // StepTypedInstanceSelect
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.butNoneRowsets);
      this.Controls.Add(this.butAllRowsets);
      this.Controls.Add(this.chkLstRowsets);
      this.Controls.Add(this.lblRowsets);
      this.Controls.Add(this.butNoneRowsetTrees);
      this.Controls.Add(this.butAllRowsetTrees);
      this.Controls.Add(this.chkLstRowsetTrees);
      this.Controls.Add(this.lblRowsetTrees);
      this.Name = "StepTypedInstanceSelect";
      this.ResumeLayout(false);

    }
    #endregion
  }
}

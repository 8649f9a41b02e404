/*
 * Default IControlUtilHelper that answers through the owning ControlUtil's parent. The site comes
 * from the parent when it is an IComponent, and designer updates call the parent's DalteRiaReInit
 * when it is an IRepControl. Design mode is decided by the current process name, and the remaining
 * hooks do nothing. InitHelper must run before GetSite or UpdateControlInDesigner can reach a
 * parent.
 */
using System;

namespace DalteRia.Toolkit
{
    public class ControlUtilHelperBase : ControlUtil.IControlUtilHelper
    {
        #region Constructor / Destructor
        public ControlUtilHelperBase()
        {
            m_ctrlUtil = null;
        }

        public virtual void InitHelper(ControlUtil ctlUtilParent)
        {
            m_ctrlUtil = ctlUtilParent;
        }

        public virtual void Dispose()
        {
        }
        #endregion

        #region Methods
        public virtual System.ComponentModel.ISite GetSite()
        {
            System.ComponentModel.ISite site = null;

            if (m_ctrlUtil != null && m_ctrlUtil.Parent != null &&
                m_ctrlUtil.Parent is System.ComponentModel.IComponent)
            {
                site = ((System.ComponentModel.IComponent)m_ctrlUtil.Parent).Site;
            }

            return site;
        }

        public virtual bool IsDesignMode()
        {
            if (m_bIsDesignMode == null)
            {
                string s = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                // Case-insensitive match against two designer host process names; the result goes
                // in a static field, so it is computed once per process and shared by every
                // helper.
                m_bIsDesignMode = ((string.Compare(s, "devenv", true) == 0) ||
                                        (string.Compare(s, "XDesProc", true) == 0));
            }

            return (bool)m_bIsDesignMode;
        }

        public virtual bool IsSiteSupported
        {
            get
            {
                // Returns true, so ControlUtil waits for a site before fetching a design-time
                // application.
                return true;
            }
        }

        public virtual void UpdateControlInDesigner()
        {
            if (m_ctrlUtil != null && m_ctrlUtil.Parent != null &&
                m_ctrlUtil.Parent is ControlUtil.IRepControl)
            {
                ((ControlUtil.IRepControl)m_ctrlUtil.Parent).DalteRiaReInit();
            }
        }

        public virtual void OnComplexPropertyChanged(System.Type typeProp)
        {
        }

        public virtual void ControlCreated()
        {
        }

        #endregion

        #region Attributes 
        protected static bool? m_bIsDesignMode;
        protected ControlUtil m_ctrlUtil;

        #endregion
    }
}

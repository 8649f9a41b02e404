/*
 * Binds a control to one field, named by a rowset name and a field name, and resolves that name
 * against the Application when needed. The resolved FieldDef is cached outside design mode. The
 * cache is cleared when the definition becomes detached or the name changes, and a name change is
 * reported through OnComplexPropertyChanged. An explicit Rowset may be set and is moved up to the
 * ancestor matching the field's rowset definition. When no rowset is set and DefaultToActiveRowset
 * is true, the active rowset of that definition is used, and Field combines these to return the
 * bound Field.
 */
namespace DalteRia.Toolkit
{
    using System;
    using DalteRia;

    public partial class FldControlUtil : ControlUtil
    {
        public interface IFldControl : ControlUtil.IRepControl
        {
            Application Application{ get ; }
            FldFullName FieldFullName { get; set; }
        }

        public interface IUnboundFldAccess : IFldValueControl, IFldControl
        {
            string IntValue { get; set; }
            int ValidateValue(FieldValidationMode eValidationMode);
        }

        protected FieldDef m_fldDef;
        protected FldFullName m_fldFullName;
        protected bool m_bBindVisible;
        protected bool m_bBindSelectable;
        protected Rowset m_rowset;
        protected bool m_bDefaultToActiveRowset;
        /// <summary>
        /// Set while the FieldFullName setter runs, so a NameChanged raised from SetName does not
        /// report the change a second time.
        /// </summary>
        private bool m_bInitializing = false;

        public FldControlUtil(object parent, IControlUtilHelper ctrlHelper, bool bResDispenserOnly, bool bDefaultToActiveRowset, ApplicationLongevityMode eLongevityMode, InitRegistrationMode eRegistrationMode) :
            base(parent, ctrlHelper, bResDispenserOnly, eLongevityMode, eRegistrationMode)
        {
            m_fldDef = null;
            m_fldFullName = new FldFullName();
            // Edits made directly on the FldFullName object also clear the cached definition
            // through this handler.
            m_fldFullName.NameChanged += new EventHandler(this.OnFieldFullNameChanged);
            m_bBindVisible = true;
            m_bBindSelectable = true;
            m_rowset = null;
            m_bDefaultToActiveRowset = bDefaultToActiveRowset;
        }

        /// <summary>
        /// Example: for a field defined on a header rowset, assigning a detail rowset walks
        /// FatherRowset up to the header rowset and returns it. If no ancestor matches, it throws
        /// ArgumentException. A null rowset, or one given while no FieldDef is cached, is returned
        /// unchanged.
        /// </summary>
        protected virtual Rowset EnsureRowsetMatchesFieldDefinition(Rowset rs)
        {
            if (rs != null && m_fldDef != null && rs.RowsetDef != m_fldDef.RowsetDef)
            {
                Rowset parentRowset = rs.FatherRowset;
                while (parentRowset != null && parentRowset.RowsetDef != m_fldDef.RowsetDef)
                {
                    parentRowset = parentRowset.FatherRowset;
                }
                if (parentRowset == null)
                    throw new ArgumentException(string.Format("Cannot assign a \"{0}\" rowset to a field control that is bound to \"{1}\"", rs.RowsetDef.Name, m_fldFullName.ToString()));
                else
                    return parentRowset;
            }
            else
                return rs;
        }
        public Rowset Rowset
        {
            get
            {
                if (m_rowset != null && m_rowset.IsDetached)
                    m_rowset = null;
                // Detached rowsets are dropped first. With no explicit rowset and
                // DefaultToActiveRowset set, it returns the active rowset of the cached
                // definition, or null when no definition is cached yet.
                return (m_rowset == null && m_bDefaultToActiveRowset) ? ((m_fldDef == null) ? null: m_fldDef.RowsetDef.ActiveRowset) : m_rowset;
            }
            set
            {
                if (m_rowset != value)
                {
                    m_rowset = this.EnsureRowsetMatchesFieldDefinition(value);
                }
            }
        }

        private void OnFieldFullNameChanged(object sender, EventArgs e)
        {
            if (!m_bInitializing)
            {
                this.m_fldDef = null;
                this.OnComplexPropertyChanged(typeof(FldFullName));
            }
        }

        public FldFullName FieldFullName
        {
            get
            {
                return m_fldFullName;
            }
            set
            {
                if (!m_bInitializing)
                {
                    if (m_fldFullName != value)
                    {
                        m_bInitializing = true; try
                        {
                            m_fldFullName.SetName(value);
                            this.m_fldDef = null;
                            this.OnComplexPropertyChanged(typeof(FldFullName));
                        } finally { m_bInitializing = false; }
                    }
                }
            }
        }
        /// <summary>
        /// In design mode the definition is looked up on every read, since it is cached only
        /// outside design mode. When a new definition is cached, an explicit rowset from a
        /// different rowset definition is dropped.
        /// </summary>
        public FieldDef FieldDef
        {
            get
            {
                FieldDef fldDef = null;
                if (m_fldDef != null && m_fldDef.IsDetached)
                    m_fldDef = null;
                if (m_fldDef != null)
                    fldDef = m_fldDef;
                else
                {
                    Application app = this.Application;
                    fldDef = (app == null) ? null 
                        : app.FieldDef(this.FieldFullName.RowsetName, this.FieldFullName.FieldName);
                    if (!this.IsDesignMode)
                    {
                        m_fldDef = fldDef;
                        if (m_rowset != null)
                        {
                            if (m_fldDef == null || m_rowset.RowsetDef != m_fldDef.RowsetDef)
                                m_rowset = null;
                        }
                    }
                }

                return fldDef;
            }
        }
        /// <summary>
        /// Reads FieldDef first for its resolving side effect, then uses the cached m_fldDef, so in
        /// design mode, where nothing is cached, the result is null. The explicit rowset is used
        /// only while it is not detached and matches the field's rowset definition; otherwise the
        /// active rowset is used when DefaultToActiveRowset is true.
        /// </summary>
        public Field Field
        {
            get
            {
                Field fld = null;

                if (this.FieldDef != null)
                {
                    if (m_fldDef != null)
                    {
                        if (m_rowset != null && m_rowset.IsDetached)
                            m_rowset = null;

                        Rowset rs = (m_rowset != null && m_rowset.RowsetDef == m_fldDef.RowsetDef) ? m_rowset : null;
                        if (rs == null && m_bDefaultToActiveRowset)
                            rs = m_fldDef.RowsetDef.ActiveRowset;

                        if (rs != null)
                            fld = rs.Fields[m_fldDef.Name];
                    }
                }

                return fld;
            }
        }

        public bool BindVisible
        {
            get
            {
                return m_bBindVisible;
            }
            set
            {
                m_bBindVisible = value;
            }
        }

        public bool BindSelectable
        {
            get
            {
                return m_bBindSelectable;
            }
            set { m_bBindSelectable = value; }
        }

        public bool DefaultToActiveRowset
        {
            get
            {
                return m_bDefaultToActiveRowset;
            }
            set { m_bDefaultToActiveRowset = value; }
        }
    }
}

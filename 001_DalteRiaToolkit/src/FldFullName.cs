/*
 * Holds a rowset name and a field name, keeps both non-null by turning null into an empty string,
 * and raises NameChanged whenever either one is set. SetName copies both names from another
 * instance and raises the event once for the pair. ToString joins the two with a dot, so an empty
 * instance gives ".".
 */
using System;

namespace DalteRia.Toolkit
{
    /// <summary>
    /// The full name of a field, rowset and field name; written "Rowset.Field".
    /// </summary>
    public class FldFullName
    {
        #region Property / Event
        public event EventHandler NameChanged;

        #endregion

        public FldFullName(string strRowsetName, string strFieldName)
        {
            // Null becomes "" here and in both setters, so ToString and readers of the names never
            // meet null.
            m_strRowsetName = strRowsetName ?? "";
            m_strFieldName = strFieldName ?? "";
        }

        public FldFullName() : this("", "")
        {
        }

        public string RowsetName
        {
            get
            {
                return m_strRowsetName;
            }
            set
            {
                m_strRowsetName = value ?? "";
                OnNameChanged(EventArgs.Empty);
            }
        }

        public string FieldName
        {
            get
            {
                return m_strFieldName;
            }
            set
            {
                m_strFieldName = value ?? "";
                OnNameChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Takes both names of another full name and tells the change once.
        /// </summary>
        public void SetName(FldFullName fldFullName)
        {
            // Writes the fields directly rather than through the setters, so listeners get one
            // NameChanged instead of two; a null source clears both names.
            m_strRowsetName = fldFullName == null ? "" : fldFullName.RowsetName;
            m_strFieldName = fldFullName == null ? "" : fldFullName.FieldName;
            OnNameChanged(EventArgs.Empty);
        }

        public override string ToString()
        {
            return RowsetName + "." + FieldName;
        }

        #region Protected virtual methods
        /// <summary>
        /// Raises the event only when there are subscribers; subclasses can override this to react
        /// to every change.
        /// </summary>
        protected virtual void OnNameChanged(EventArgs e)
        {
            if (NameChanged != null)
                NameChanged(this, e);
        }
        #endregion

        #region Members
        private string m_strRowsetName;
        private string m_strFieldName;
        #endregion
    }
}

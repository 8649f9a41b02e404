using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalteRia.Toolkit
{
    /// <summary>
    /// Search method that reads the selection buffer through a filter clause. Only FilterClause is
    /// serialized; Application is restored from the streaming context.
    /// </summary>
    [Serializable]
    public class SBSearchMethodFilter
      : ISBSearchMethod,
        ISerializable
    {
        /// <summary>
        /// Constructor for SBSearchMethodFilter class
        /// </summary>
        /// <param name="app">Current application object used primarily to obtain a descriptive string representation of the type</param>
        /// <param name="filterClause">FilterClause used to perform filtering on selection buffer</param>
        public SBSearchMethodFilter(Application app, SBFilterClause filterClause)
        {
            Application = app;
            FilterClause = filterClause;

            // Get the default descriptive strings (only first time through)
            if (m_strNoFilterDescription == null && app != null && !app.IsDetached)
            {
                if (app.IsAtomExist("SBDesc_NoFilter", AtomType.RepfitString))
                {
                    m_strNoFilterDescription = app.GetAtomText("SBDesc_NoFilter", AtomType.RepfitString);
                }

                if (app.IsAtomExist("SBDesc_FilteredUsing", AtomType.RepfitString))
                {
                    m_strFilterDescription = app.GetAtomText("SBDesc_FilteredUsing", AtomType.RepfitString);
                }
            }
        }

        /// <summary>
        /// Constructor for SBSearchMethodFilter class
        /// </summary>
        /// <param name="app">Current application object used primarily to obtain a descriptive string representation of the type</param>
        public SBSearchMethodFilter(Application app) : this(app, new SBFilterClause()) { }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        protected SBSearchMethodFilter(SerializationInfo info,
                                    StreamingContext context)
        {
            // A context that carries an Application is used first. Otherwise the process-wide
            // application is used.
            Application = (context.Context != null && context.Context is Application) ?
                                    (Application)context.Context : Application.GetApplication();

            // Get data from serialization info
            FilterClause = (SBFilterClause)info.GetValue("FilterClause", typeof(SBFilterClause));
        }

        /// GetObjectData method following ISerializable pattern
        void ISerializable.GetObjectData(SerializationInfo info,
                                       StreamingContext context)
        {
            // Write all of the properties into the SerializationInfo object.
            info.AddValue("FilterClause", FilterClause);
        }

        /// <summary>
        /// Textual description of the search method.
        /// </summary>
        public string Description
        {
            get
            {
                string strDescription = string.Empty;
                List<string> listFilterFields = new List<string>();
                // A detached application or a null clause yields no field list, so the no-filter
                // text is used.
                if (FilterClause != null && Application != null && !Application.IsDetached)
                {
                    bool bFilterSelected;
                    FieldDef[] arFieldDefs = FilterClause.GetFieldDefArray(Application, out bFilterSelected);
                    foreach (FieldDef fieldDef in arFieldDefs)
                    {
                        // Null entries are skipped so they add no prompt to the list.
                        if (fieldDef != null)
                        {
                            listFilterFields.Add(fieldDef.Prompt);
                        }
                    }
                }

                // Use above strings as appropriate
                if (listFilterFields.Count == 0)
                {
                    // With no filter fields, the result is whatever no-filter string was loaded,
                    // and may be null.
                    strDescription = m_strNoFilterDescription;
                }
                else
                {
                    // The built-in text is used only when the localized atom was not found. For
                    // example, prompts "Name" and "Date" give "The selection buffer is filtered
                    // using the following fields: Name, Date".
                    strDescription = m_strFilterDescription ?? "The selection buffer is filtered using the following fields:";
                    strDescription = strDescription + " " + string.Join(", ", listFilterFields);
                }

                return strDescription;
            }
        }

        /// <summary>
        /// Application used 
        /// </summary>
        public Application Application { get; private set; }

        /// <summary>
        /// FilterClause used to filter the selection buffer. See the SBFilterClause class for details.
        /// </summary>
        public SBFilterClause FilterClause { get; private set; }

        /// <summary>
        /// Hook to implement callback logic used during the Execute method of the SBFunctionInvocation class
        /// </summary>
        /// <param name="rsTreeSB">Selection buffer</param>
        /// <param name="rsTreeDefTrans">RowsetTreeDef used when translating or filtering the selection buffer</param>
        /// <param name="filterClauseGlobal">Global filter clause used during the Execute method of the SBFunctionInvocation class.
        /// Usually, combining filterClauseGlobal with this search method filter's FilterClause yields the resulting filter.</param>
        /// <param name="sbDataAccess">Selection buffer access interface to use for data access.</param>
        public int Execute(RowsetTree rsTreeSB,
                            RowsetTreeDef rsTreeDefTrans,
                            SBFilterClause filterClauseGlobal,
                            ISBDataAccess sbDataAccess)
        {
            int intNumRows = 0;
            // Both the global clause and this method's clause go to the data access, which
            // combines them. sbDataAccess must not be null. The result is the row count it
            // reports.
            intNumRows = sbDataAccess.ReadUsingFilter(rsTreeSB, rsTreeDefTrans, filterClauseGlobal, FilterClause);
            return intNumRows;
        }

        /// <summary>
        /// Check for equal based upon filter clause
        /// </summary>
        /// <param name="obj">SBSearchMethodFilter being compared to check for equal</param>
        public override bool Equals(object obj)
        {
            SBSearchMethodFilter filter = obj as SBSearchMethodFilter;
            bool bRetVal = true;
            if (filter == null)
            {
                bRetVal = false;
            }
            else
            {
                // Two methods whose clauses are both null count as equal. If only one is null,
                // they are unequal.
                if (FilterClause == null)
                {
                    if (filter.FilterClause != null)
                    {
                        bRetVal = false;
                    }
                }
                else
                {
                    if (filter.FilterClause == null)
                    {
                        bRetVal = false;
                    }
                    else
                    {
                        bRetVal = FilterClause.Equals(filter.FilterClause);
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Override for GetHashCode.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            return FilterClause == null ? 0 : FilterClause.GetHashCode();
        }

        /// <summary>
        /// These are filled by the first constructor that finds the atoms in an attached
        /// application.
        /// </summary>
        private static string m_strNoFilterDescription = null;
        private static string m_strFilterDescription = null;
    } // end of public class SBSearchMethodFilter
}

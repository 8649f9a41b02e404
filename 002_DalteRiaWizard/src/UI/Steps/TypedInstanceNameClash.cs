/*
 * Checks whether the class and property names that code generation would produce from an
 * application's rowset and rowset tree definitions collide with each other or with members of the
 * chosen base types. Names are built from the definitions' alternate names plus prefixes held in
 * InfoTI. Property names are checked through a ClassNameClash built for each base type. Class
 * names are checked against three dictionaries that remember every name already produced in one
 * namespace. IsNameClash is the entry point: it resets that state, walks all listed rowset trees
 * and then all listed rowsets, and reports clashes through ErrorList.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalteRia.Wizard;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Toolkit.CodeGen;

namespace DalteRia.Wizard.UI.Steps
{
    public class TypedInstanceNameClash
    {
        /// <summary>
        /// One recorded clash. For class clashes SourceName is the generated name itself. For
        /// property clashes it is "Definition.Member", built from the definitions' real names
        /// rather than their alternate names. ClashObjectName is the base type name, a dot and the
        /// generated name.
        /// </summary>
        public class ErrorInfo
        {
            private string mSourceName;
            public string SourceName
            {
                get { return mSourceName; }
                private set { mSourceName = value; }
            }
            private SourceType mSourceType;
            public SourceType SourceType
            {
                get { return mSourceType; }
                private set { mSourceType = value; }
            }
            private string mClashObjectName;
            public string ClashObjectName
            {
                get { return mClashObjectName; }
                private set { mClashObjectName = value; }
            }
            private ClassNameClash.ClashObjectType mClashObjectType;
            public ClassNameClash.ClashObjectType ClashObjectType
            {
                get { return mClashObjectType; }
                private set { mClashObjectType = value; }
            }
            public ErrorInfo(string strSourceName, SourceType eSourceType, string strClashObjectName, ClassNameClash.ClashObjectType eClashObjectType)
            {
                SourceName = strSourceName;
                SourceType = eSourceType;
                ClashObjectName = strClashObjectName;
                ClashObjectType = eClashObjectType;
            }
        }

        /// <summary>
        /// One clash checker per generated base: rowset tree classes, rowset classes and POCO
        /// classes, each asked whether a property name is already a member of that type.
        /// </summary>
        private ClassNameClash m_nameClashRowsetTree;
        private ClassNameClash m_nameClashRowset;
        private ClassNameClash m_nameClashPoco;

        private DalteRia.Wizard.Generator.Info.InfoTI m_tiInfo;
        /// <summary>
        /// Holds the clashes from the most recent IsNameClash call only, because that method clears
        /// it before checking.
        /// </summary>
        private List<ErrorInfo> ei;
        public List<ErrorInfo> ErrorList
        {
            get { return ei; }
            private set { ei = value; }
        }

        /// <summary>
        /// Generated class names seen so far in the typed instance, internal ("Base" prefixed) and
        /// POCO namespaces. The first name registered wins, and a later duplicate is reported with
        /// the kind stored for the first one.
        /// </summary>
        private Dictionary<string, ClassNameClash.ClashObjectType> m_dicNSTypedInstances;
        private Dictionary<string, ClassNameClash.ClashObjectType> m_dicNSInternal;
        private Dictionary<string, ClassNameClash.ClashObjectType> m_dicNSRemoting;

        public TypedInstanceNameClash(Generator.Info.Language eLanguage, InfoTI tiInfo, Type typeRowsetTreeBase, Type typeRowsetBase, Type typePoco)
        {
            // Any language other than VBasic is treated as C# by the clash checkers.
            string strLanguage = eLanguage == Generator.Info.Language.VBasic ? "vb" : "c#";
            m_nameClashRowsetTree = new ClassNameClash(typeRowsetTreeBase, strLanguage);
            m_nameClashRowset = new ClassNameClash(typeRowsetBase, strLanguage);
            m_nameClashPoco = new ClassNameClash(typePoco, strLanguage);

            // VB identifiers ignore case, so with VBasic "Order" and "ORDER" count as the same
            // key, while C# keeps them apart. The 50 is only an initial capacity, not a limit.
            m_dicNSTypedInstances = new Dictionary<string, ClassNameClash.ClashObjectType>(50, eLanguage == Generator.Info.Language.VBasic ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            m_dicNSRemoting = new Dictionary<string, ClassNameClash.ClashObjectType>(50, eLanguage == Generator.Info.Language.VBasic ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            m_dicNSInternal = new Dictionary<string, ClassNameClash.ClashObjectType>(50, eLanguage == Generator.Info.Language.VBasic ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

            m_tiInfo = tiInfo;
            ErrorList = new List<ErrorInfo>();
        }
        /// <summary>
        /// Uses the library's typed rowset tree and rowset bases, and plain object as the POCO
        /// base, so POCO names are tested only against the members of object.
        /// </summary>
        public TypedInstanceNameClash(Generator.Info.Language eLanguage, InfoTI tiInfo)
            : this(eLanguage, tiInfo, typeof(DalteRia.TypedRowsetTreeBase), typeof(DalteRia.TypedRowsetBase), typeof(object))
        {
        }
        /// <summary>
        /// Dollar signs are dropped from alternate names before prefixes are added, e.g.
        /// "Order$Line" becomes "OrderLine"; the three getters below do the same for rowsets, tree
        /// nodes and trees.
        /// </summary>
        private string GetFieldName(FieldDef fldDef)
        {
            return fldDef.AlternateName.Replace("$", "");
        }
        private string GetRowsetName(RowsetDef rowsetDef)
        {
            return rowsetDef.AlternateName.Replace("$", "");
        }
        private string GetNodeRowsetName(RowsetTreeDefNode node)
        {
            return node.AlternateName.Replace("$", "");
        }
        private string GetRowsetTreeName(RowsetTreeDef rowsetTreeDef)
        {
            return rowsetTreeDef.AlternateName.Replace("$", "");
        }
        private string GetFieldPropName(FieldDef fldDef)
        {
            return m_tiInfo.FieldPropertyPrefix + GetFieldName(fldDef);
        }
        private string GetFieldStatePropName(FieldDef fldDef)
        {
            return m_tiInfo.POCOFieldStatePropertyPrefix + GetFieldName(fldDef);
        }
        private string GetRowsetClassName(RowsetDef rowsetDef)
        {
            return m_tiInfo.RowsetClassPrefix + GetRowsetName(rowsetDef);
        }
        /// <summary>
        /// The POCO prefix goes in front of the full rowset class name: with POCOPrefix "Poco",
        /// RowsetClassPrefix "Rs" and alternate name "Order" the result is "PocoRsOrder".
        /// </summary>
        private string GetPOCORowsetClassName(RowsetDef rowsetDef)
        {
            return m_tiInfo.POCOPrefix + GetRowsetClassName(rowsetDef);
        }
        private string GetRowsetPropName(RowsetDef rowsetDef)
        {
            return m_tiInfo.RowsetPropertyPrefix + GetRowsetName(rowsetDef);
        }
        private string GetRowsetPropName(RowsetTreeDefNode node)
        {
            return m_tiInfo.RowsetPropertyPrefix + GetNodeRowsetName(node);
        }
        private string GetRowsetTreeClassName(RowsetTreeDef rowsetTreeDef)
        {
            return m_tiInfo.RowsetTreeClassPrefix + GetRowsetTreeName(rowsetTreeDef);
        }
        private string GetPOCORowsetTreeClassName(RowsetTreeDef rowsetTreeDef)
        {
            return m_tiInfo.POCOPrefix + GetRowsetTreeClassName(rowsetTreeDef);
        }
        /// <summary>
        /// Registers the rowset's POCO class name in the POCO namespace and then tests two property
        /// names per field against the POCO base type.
        /// </summary>
        private void CheckRowsetPoco(RowsetDef rowsetDef)
        {
            string strName;
            string strPrefix = m_nameClashPoco.Type.Name + ".";
            strName = GetPOCORowsetClassName(rowsetDef);

            // A rowset tree checked earlier registers its POCO name as Interface, so if a rowset
            // produces the same name the reported clash type is Interface.
            if (m_dicNSRemoting.ContainsKey(strName))
            {
                ClassNameClash.ClashObjectType eClashType = m_dicNSRemoting[strName];
                ErrorList.Add(new ErrorInfo(strName, SourceType.PocoRowsetClass, strPrefix + strName, eClashType));
            }
            else
            {
                m_dicNSRemoting.Add(strName, ClassNameClash.ClashObjectType.Class);
            }

            // Each field yields a value property and a state property; both use the field's own
            // name in the error, and either may clash independently.
            foreach (FieldDef fldDef in rowsetDef.FieldDefs)
            {
                strName = GetFieldPropName(fldDef);
                ClassNameClash.ClashObjectType eClashType;

                if (m_nameClashPoco.IsNameUsed(strName, out eClashType))
                    ErrorList.Add(new ErrorInfo(rowsetDef.Name + "." + fldDef.Name, SourceType.PocoFieldProperty, strPrefix + strName, eClashType));

                strName = GetFieldStatePropName(fldDef);
                if (m_nameClashPoco.IsNameUsed(strName, out eClashType))
                    ErrorList.Add(new ErrorInfo(rowsetDef.Name + "." + fldDef.Name, SourceType.PocoFieldStateProperty, strPrefix + strName, eClashType));
            }
        }
        /// <summary>
        /// Tests the node's rowset property name against the POCO base and then recurses, so every
        /// descendant of the node is checked, to the depth of the tree.
        /// </summary>
        private void CheckRowsetTreePoco(RowsetTreeDefNode node)
        {
            string strName;
            string strPrefix = m_nameClashPoco.Type.Name + ".";
            strName = GetRowsetPropName(node);

            ClassNameClash.ClashObjectType eClashType;
            if (m_nameClashPoco.IsNameUsed(strName, out eClashType))
                ErrorList.Add(new ErrorInfo(node.RowsetTreeDef.Name + "." + node.RowsetDef.Name, SourceType.PocoRowsetProperty, strPrefix + strName, eClashType));
            foreach (RowsetTreeDefNode nodeChild in node.Nodes)
            {
                CheckRowsetTreePoco(nodeChild);
            }
        }
        private void CheckRowsetTreePoco(RowsetTreeDef rowsetTreeDef)
        {
            // A tree with no nodes returns before its class name is registered, so it can neither
            // clash nor block a later name.
            if (rowsetTreeDef.Nodes.Count == 0)
                return;
            string strName = GetPOCORowsetTreeClassName(rowsetTreeDef);
            if (m_dicNSRemoting.ContainsKey(strName))
            {
                ClassNameClash.ClashObjectType eClashType = m_dicNSRemoting[strName];
                string strPrefix = m_nameClashPoco.Type.Name + ".";

                ErrorList.Add(new ErrorInfo(strName, SourceType.PocoRowsetTreeClass, strPrefix + strName, eClashType));
            }
            else
            {
                m_dicNSRemoting.Add(strName, ClassNameClash.ClashObjectType.Interface);
            }
            // Only the first top-level node is walked; the recursion then covers that node's
            // descendants.
            CheckRowsetTreePoco(rowsetTreeDef.Nodes[0]);
        }
        /// <summary>
        /// Typed instance checks for a rowset: the class name goes into the public namespace, its
        /// "Base" prefixed twin into the internal namespace, and field property names are tested
        /// against the rowset base type.
        /// </summary>
        private void CheckRowsetTI(RowsetDef rowsetDef)
        {
            string strName;
            string strPrefix = m_nameClashRowset.Type.Name + ".";
            strName = GetRowsetClassName(rowsetDef);

            if (m_dicNSTypedInstances.ContainsKey(strName))
            {
                ClassNameClash.ClashObjectType eClashType = m_dicNSTypedInstances[strName];
                ErrorList.Add(new ErrorInfo(strName, SourceType.TIRowsetClass, strPrefix + strName, eClashType));
            }
            else
            {
                m_dicNSTypedInstances.Add(strName, ClassNameClash.ClashObjectType.Class);
            }

            // The internal name is the public class name with "Base" in front, e.g. "RsOrder"
            // becomes "BaseRsOrder", kept in its own dictionary so it only collides with other
            // internal names.
            strName = "Base" + strName;

            if (m_dicNSInternal.ContainsKey(strName))
            {
                ClassNameClash.ClashObjectType eClashType = m_dicNSInternal[strName];
                ErrorList.Add(new ErrorInfo(strName, SourceType.TIRowsetClass, strPrefix + strName, eClashType));
            }
            else
            {
                m_dicNSInternal.Add(strName, ClassNameClash.ClashObjectType.Class);
            }

            // Unlike the POCO check, only the value property is tested here; no state property
            // name is built for typed instances.
            foreach (FieldDef fldDef in rowsetDef.FieldDefs)
            {
                strName = GetFieldPropName(fldDef);
                ClassNameClash.ClashObjectType eClashType;
                if (m_nameClashRowset.IsNameUsed(strName, out eClashType))
                    ErrorList.Add(new ErrorInfo(rowsetDef.Name + "." + fldDef.Name, SourceType.TIFieldProperty, strPrefix + strName, eClashType));
            }
        }
        /// <summary>
        /// Same recursive walk as the POCO version, but names are tested against the rowset tree
        /// base type.
        /// </summary>
        private void CheckRowsetTreeTI(RowsetTreeDefNode node)
        {
            string strName;
            string strPrefix = m_nameClashRowsetTree.Type.Name + ".";
            strName = GetRowsetPropName(node);

            ClassNameClash.ClashObjectType eClashType;
            if (m_nameClashRowsetTree.IsNameUsed(strName, out eClashType))
                ErrorList.Add(new ErrorInfo(node.RowsetTreeDef.Name + "." + node.RowsetDef.Name, SourceType.TIRowsetProperty, strPrefix + strName, eClashType));

            foreach (RowsetTreeDefNode nodeChild in node.Nodes)
            {
                CheckRowsetTreeTI(nodeChild);
            }
        }
        private void CheckRowsetTreeTI(RowsetTreeDef rowsetTreeDef)
        {
            if (rowsetTreeDef.Nodes.Count == 0)
                return;

            string strName;
            string strPrefix = m_nameClashRowsetTree.Type.Name + ".";
            strName = GetRowsetTreeClassName(rowsetTreeDef);

            // Tree classes are registered as Interface in both namespaces, which is the kind a
            // later rowset with the same name is reported against.
            if (m_dicNSTypedInstances.ContainsKey(strName))
            {
                ClassNameClash.ClashObjectType eClashType = m_dicNSTypedInstances[strName];
                ErrorList.Add(new ErrorInfo(strName, SourceType.TIRowsetTreeClass, strPrefix + strName, eClashType));
            }
            else
            {
                m_dicNSTypedInstances.Add(strName, ClassNameClash.ClashObjectType.Interface);
            }

            strName = "Base" + strName;

            if (m_dicNSInternal.ContainsKey(strName))
            {
                ClassNameClash.ClashObjectType eClashType = m_dicNSInternal[strName];
                ErrorList.Add(new ErrorInfo(strName, SourceType.TIRowsetTreeClass, strPrefix + strName, eClashType));
            }
            else
            {
                m_dicNSInternal.Add(strName, ClassNameClash.ClashObjectType.Interface);
            }

            CheckRowsetTreeTI(rowsetTreeDef.Nodes[0]);
        }
        /// <summary>
        /// Says which generated item produced a clash; the Poco values come from the POCO checks
        /// and the TI values from the typed instance checks.
        /// </summary>
        public enum SourceType
        {
            PocoFieldProperty,
            PocoFieldStateProperty,
            PocoRowsetProperty,
            PocoRowsetClass,
            PocoRowsetTreeClass,
            TIFieldProperty,
            TIRowsetProperty,
            TIRowsetClass,
            TIRowsetTreeClass
        }
        /// <summary>
        /// Returns true when at least one clash was found; the details are in ErrorList.
        /// </summary>
        public bool IsNameClash(Application app)
        {
            List<string> rowsetTreeDefList = m_tiInfo.RowsetTreeDefList;
            List<string> rowsetDefList = m_tiInfo.RowsetDefList;

            // Earlier results and registered names are discarded so repeated calls do not report
            // stale clashes or treat names from the last run as already taken.
            ErrorList.Clear();
            m_tiInfo.NormalizeList(app);

            m_dicNSTypedInstances.Clear();
            m_dicNSInternal.Clear();
            m_dicNSRemoting.Clear();

            // Trees are processed before rowsets and share the same dictionaries, so a tree class
            // name always claims a contested name first.
            foreach (string strRowsetTreeDef in rowsetTreeDefList)
            {
                // Each listed name is looked up in the application's RowsetTreeDefs collection,
                // and the typed instance and POCO checks run only if their generation flags are
                // set.
                RowsetTreeDef rowsetTreeDef = app.RowsetTreeDefs[strRowsetTreeDef];

                if (m_tiInfo.GenerateTypedInstances)
                {
                    CheckRowsetTreeTI(rowsetTreeDef);
                }
                if (m_tiInfo.GeneratePOCOAdaptors)
                {
                    CheckRowsetTreePoco(rowsetTreeDef);
                }
            }
            // Each rowset goes through both checks in turn, so its typed instance names are
            // registered before its POCO names.
            foreach (string strRowsetDef in rowsetDefList)
            {
                RowsetDef rowsetDef = app.RowsetDefs[strRowsetDef];
                if (m_tiInfo.GenerateTypedInstances)
                {
                    CheckRowsetTI(rowsetDef);
                }
                if (m_tiInfo.GeneratePOCOAdaptors)
                {
                    CheckRowsetPoco(rowsetDef);
                }
            }
            // Clash count, not flags, decides the result: with both generation options off nothing
            // is checked and the method returns false.
            bool result = ErrorList.Count != 0;
            return result;
        }
    }
}

// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The program's definitions, built by Application.Init from the system of the repository description:
// rowset defs with their field defs, rowset tree defs with their nodes, macros and choice lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DalteRia
{
    /// <summary>A named list of definitions; the indexer gives null for an unknown name.</summary>
    public class DefList<T> : IEnumerable<T> where T : class
    {
        internal readonly List<T> m_list = new List<T>();
        private readonly Func<T, string> m_getName;

        internal DefList(Func<T, string> getName) { m_getName = getName; }

        public int Count { get { return m_list.Count; } }
        public T this[int i] { get { return m_list[i]; } }
        public T this[string strName] { get { return m_list.FirstOrDefault(d => Repository.SameName(m_getName(d), strName)); } }
        internal int IndexOf(T def) { return m_list.IndexOf(def); }
        public IEnumerator<T> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_list.GetEnumerator(); }
    }

    public class RowsetDefs : DefList<RowsetDef> { internal RowsetDefs() : base(d => d.Name) { } }
    public class FieldDefs : DefList<FieldDef> { internal FieldDefs() : base(d => d.Name) { } }
    public class RowsetTreeDefNodes : DefList<RowsetTreeDefNode> { internal RowsetTreeDefNodes() : base(d => d.Name) { } }
    public class Macros : DefList<Macro> { internal Macros() : base(d => d.UniqueName) { } }
    public class MacroArgs : DefList<MacroArg> { internal MacroArgs() : base(d => d.Name) { } }
    public class Attributes : DefList<Attribute> { internal Attributes() : base(d => d.Name) { } }

    public class RowsetTreeDefs : DefList<RowsetTreeDef>
    {
        internal RowsetTreeDefs() : base(d => d.Name) { }
        public RowsetTreeDef Find(string strName) { return this[strName]; }
    }

    public class Attribute
    {
        internal Attribute(string strName, string strValue) { Name = strName; Value = strValue; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class RowsetDef : DalteRiaObject
    {
        internal RowsetDef(Application app, XElement desc)
        {
            Application = app;
            Name = Repository.Attr(desc, "Name");
            AlternateName = Repository.Attr(desc, "AlternateName", Name);
            TableName = Repository.Attr(desc, "Table", Name);
            FieldDefs = new FieldDefs();
            foreach (XElement fld in desc.Elements("FieldDef"))
                FieldDefs.m_list.Add(new FieldDef(this, fld));
        }

        public Application Application { get; private set; }
        public string Name { get; private set; }
        public string AlternateName { get; private set; }
        public string TableName { get; private set; }
        public FieldDefs FieldDefs { get; private set; }
        /// <summary>The rowset of this definition selected last: field definitions read and write
        /// their values on its current line.</summary>
        public Rowset ActiveRowset { get; internal set; }
        public override bool IsDetached { get { return m_bDetached || Application.IsDetached; } }

        /// <summary>The physical name of the column of this table named strColName.</summary>
        public string GetColPhysName(string strColName)
        {
            FieldDef fldDef = FieldDefs.FirstOrDefault(f => Repository.SameName(f.ColName, strColName));
            return fldDef == null ? strColName : fldDef.ColPhysName;
        }

        internal IEnumerable<FieldDef> KeyFieldDefs { get { return FieldDefs.Where(f => f.IsPrimaryKey); } }
    }

    public class FieldDef : DalteRiaObject
    {
        private readonly List<string[]> m_listChoices;
        private ChoiceList m_choiceList;
        private bool m_bReadingChoices;

        internal FieldDef(RowsetDef rowsetDef, XElement desc)
        {
            RowsetDef = rowsetDef;
            Name = Repository.Attr(desc, "Name");
            AlternateName = Repository.Attr(desc, "AlternateName", Name);
            Prompt = Repository.Attr(desc, "Prompt", Name);
            ColName = Repository.Attr(desc, "Column", Name).ToUpperInvariant();
            Type = (FieldType)Enum.Parse(typeof(FieldType), Repository.Attr(desc, "Type", "VarChar"));
            MaxSize = int.Parse(Repository.Attr(desc, "MaxSize", "0"), CultureInfo.InvariantCulture);
            string strOptions = Repository.Attr(desc, "Options");
            Options = strOptions.Length == 0 ? 0 : (FieldDefOptE)Enum.Parse(typeof(FieldDefOptE), strOptions);
            IsPrimaryKey = Repository.BoolAttr(desc, "Key", false);
            IsVisible = Repository.BoolAttr(desc, "Visible", true);
            IsSelectable = Repository.BoolAttr(desc, "Selectable", true);
            IsDatabaseLinked = Repository.BoolAttr(desc, "DatabaseLinked", true);
            ControlType = (CtlType)Enum.Parse(typeof(CtlType), Repository.Attr(desc, "ControlType", "NOTDEFINED"));
            ChoiceListAtomName = Repository.Attr(desc, "ChoiceListAtom");
            JoinAtomName = Repository.Attr(desc, "JoinAtom");
            m_listChoices = desc.Elements("Choice")
                .Select(c => new[] { Repository.Attr(c, "Code"), Repository.Attr(c, "Text", Repository.Attr(c, "Code")) }).ToList();
            Attributes = new Attributes();
            foreach (XElement attr in desc.Elements("Attribute"))
                Attributes.m_list.Add(new Attribute(Repository.Attr(attr, "Name"), Repository.Attr(attr, "Value")));
        }

        public Application Application { get { return RowsetDef.Application; } }
        public RowsetDef RowsetDef { get; private set; }
        public string Name { get; private set; }
        public string AlternateName { get; private set; }
        public string Prompt { get; private set; }
        public string ColName { get; private set; }
        public string ColPhysName { get { return ColName; } }
        public string TableName { get { return RowsetDef.TableName; } }
        public FieldType Type { get; private set; }
        public int MaxSize { get; private set; }
        public FieldDefOptE Options { get; private set; }
        public bool IsPrimaryKey { get; private set; }
        public bool IsVisible { get; private set; }
        public bool IsSelectable { get; set; }
        public bool IsDatabaseLinked { get; private set; }
        public CtlType ControlType { get; private set; }
        public string ChoiceListAtomName { get; private set; }
        public string JoinAtomName { get; private set; }
        public Attributes Attributes { get; private set; }
        public override bool IsDetached { get { return m_bDetached || RowsetDef.IsDetached; } }

        internal int Index { get { return RowsetDef.FieldDefs.IndexOf(this); } }

        /// <summary>The field's value on the current line of the active rowset of its definition.</summary>
        public string Value
        {
            get { Field fld = ActiveField(false); return fld == null ? string.Empty : fld.Value; }
            set { ActiveField(true).Value = value; }
        }

        /// <summary>As Value, in the external form: the text of the choice for a field with choices.</summary>
        public string ExtValue
        {
            get { Field fld = ActiveField(false); return fld == null ? string.Empty : fld.GetValue(fld.Rowset.CurrentLine, true); }
            set { Field fld = ActiveField(true); fld.Value = ToIntValue(value); }
        }

        private Field ActiveField(bool bRequired)
        {
            Rowset rs = RowsetDef.ActiveRowset;
            if (rs == null || rs.IsDetached || rs.CurrentLine == -1)
            {
                if (bRequired)
                    throw new OtherErrException("No active line for the field " + RowsetDef.Name + "." + Name, (int)LibException.sdInvalidLineId, 0);
                return null;
            }
            return rs.Fields[Name];
        }

        public bool IsChoiceAvailable { get { return m_listChoices.Count != 0 || ChoiceListAtomName.Length != 0; } }

        /// <summary>The field's choices: its fixed choices, or those its choice-list query reads, once
        /// FldBeforeReadChoiceList has let the engine do it; null for a field without choices.</summary>
        public ChoiceList ChoiceList
        {
            get
            {
                if (!IsChoiceAvailable)
                    return null;
                if (m_choiceList == null)
                    m_choiceList = new ChoiceList(Application);
                if (m_bReadingChoices)
                    return m_choiceList;
                m_bReadingChoices = true;
                try
                {
                    if (m_listChoices.Count != 0)
                    {
                        m_choiceList.Clear();
                        foreach (string[] choice in m_listChoices)
                            m_choiceList.AddItem(choice[0], choice[1]);
                    }
                    else
                    {
                        FieldDefEventArgs e = new FieldDefEventArgs(this);
                        Application.OnFldBeforeReadChoiceList(e);
                        if ((e.EventState & (EventState.Join | EventState.Error)) == 0 && Application.IsAtomExist(ChoiceListAtomName, AtomType.Query))
                            m_choiceList.BuildFromDb(Application.DataConnection, Application.GetAtomText(ChoiceListAtomName, AtomType.Query), SqlOptimization.None);
                    }
                }
                finally
                {
                    m_bReadingChoices = false;
                }
                return m_choiceList;
            }
        }

        internal string ToExtValue(string strValue)
        {
            if (m_listChoices.Count == 0)
                return strValue;
            string[] choice = m_listChoices.FirstOrDefault(c => c[0] == strValue);
            return choice == null ? strValue : choice[1];
        }

        internal string ToIntValue(string strExtValue)
        {
            string[] choice = m_listChoices.FirstOrDefault(c => c[1] == strExtValue);
            return choice == null ? strExtValue : choice[0];
        }

        internal static string DateTimeFormat(FieldType eType, int iMaxSize)
        {
            switch (eType)
            {
                case FieldType.sdDATE: return iMaxSize >= 19 ? "yyyy/MM/dd HH:mm:ss" : "yyyy/MM/dd";
                case FieldType.sdTIME: return "HH:mm:ss";
                default: return "yyyy/MM/dd HH:mm:ss";
            }
        }

        /// <summary>Reads a value in the engine's date format for the type ("yyyy/MM/dd" for a date,
        /// "HH:mm:ss" for a time, "yyyy/MM/dd HH:mm:ss" otherwise); null when it is empty or not a date.</summary>
        public static DateTime? ConvertValueToDateTime(string strValue, FieldType eType, int iMaxSize)
        {
            DateTime dt;
            if (!string.IsNullOrEmpty(strValue) && DateTime.TryParseExact(strValue.Trim(), DateTimeFormat(eType, iMaxSize),
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                return dt;
            return null;
        }

        /// <summary>Null when the value fits the field, else the reason.</summary>
        internal string CheckValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
                return (IsPrimaryKey && IsDatabaseLinked) ? "A primary key field needs a value" : null;
            decimal dec;
            long l;
            switch (Type)
            {
                case FieldType.Integer:
                    if (!long.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                        return "Not an integer: " + strValue;
                    break;
                case FieldType.Numeric:
                    if (!decimal.TryParse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture, out dec))
                        return "Not a number: " + strValue;
                    break;
                case FieldType.sdDATE:
                case FieldType.sdTIME:
                    if (ConvertValueToDateTime(strValue, Type, MaxSize) == null)
                        return "Not a " + (Type == FieldType.sdTIME ? "time" : "date") + " (" + DateTimeFormat(Type, MaxSize) + "): " + strValue;
                    break;
            }
            if (MaxSize > 0 && strValue.Length > MaxSize && Type != FieldType.Integer && Type != FieldType.Numeric)
                return "Longer than " + MaxSize + " characters: " + strValue;
            return null;
        }
    }

    public class RowsetTreeDef : DalteRiaObject
    {
        internal RowsetTreeDef(Application app, XElement desc)
        {
            Application = app;
            Name = Repository.Attr(desc, "Name");
            AlternateName = Repository.Attr(desc, "AlternateName", Name);
            Nodes = new RowsetTreeDefNodes();
            foreach (XElement node in desc.Elements("Node"))
                Nodes.m_list.Add(new RowsetTreeDefNode(this, null, node, Nodes.Count));
        }

        public Application Application { get; private set; }
        public string Name { get; private set; }
        public string AlternateName { get; private set; }
        /// <summary>The tree's nodes from its root: one root node.</summary>
        public RowsetTreeDefNodes Nodes { get; private set; }
        public bool IsSqlCommandBuilt { get; private set; }
        public override bool IsDetached { get { return m_bDetached || Application.IsDetached; } }

        /// <summary>Builds each node's select command from its rowset definition; 0 on success.</summary>
        public int BuildSqlCommand(bool bForce)
        {
            if (IsSqlCommandBuilt && !bForce)
                return 0;
            foreach (RowsetTreeDefNode node in AllNodes)
                node.BuildSelect();
            IsSqlCommandBuilt = true;
            return 0;
        }

        /// <summary>The node with that name anywhere in the tree, or null.</summary>
        public RowsetTreeDefNode FindNode(string strName)
        {
            return AllNodes.FirstOrDefault(n => Repository.SameName(n.Name, strName));
        }

        internal IEnumerable<RowsetTreeDefNode> AllNodes
        {
            get { return Nodes.SelectMany(n => n.SelfAndDescendants); }
        }
    }

    public class RowsetTreeDefNode : DalteRiaObject
    {
        private string m_strSelectWhere = string.Empty;
        internal string m_strConnectionName;

        internal RowsetTreeDefNode(RowsetTreeDef treeDef, RowsetTreeDefNode parent, XElement desc, int iChildId)
        {
            RowsetTreeDef = treeDef;
            Parent = parent;
            ChildId = iChildId;
            RowsetDef = treeDef.Application.RowsetDefs[Repository.Attr(desc, "RowsetDef")];
            if (RowsetDef == null)
                throw new OtherErrException("Unknown rowset definition " + Repository.Attr(desc, "RowsetDef") + " in " + treeDef.Name, 0, 0);
            Name = Repository.Attr(desc, "Name", RowsetDef.Name);
            AlternateName = Repository.Attr(desc, "AlternateName", RowsetDef.AlternateName);
            DelayReading = Repository.BoolAttr(desc, "DelayReading", false);
            IsPrimaryKeyBroken = Repository.BoolAttr(desc, "PrimaryKeyBroken", false);
            m_strConnectionName = Repository.Attr(desc, "Connection");
            SelectSqlCommand = string.Empty;
            Nodes = new RowsetTreeDefNodes();
            foreach (XElement child in desc.Elements("Node"))
                Nodes.m_list.Add(new RowsetTreeDefNode(treeDef, this, child, Nodes.Count));
        }

        public Application Application { get { return RowsetTreeDef.Application; } }
        public string Name { get; private set; }
        public string AlternateName { get; private set; }
        /// <summary>The father node; null for the root.</summary>
        public DalteRiaObject Parent { get; private set; }
        public RowsetDef RowsetDef { get; private set; }
        public RowsetTreeDef RowsetTreeDef { get; private set; }
        public RowsetTreeDefNodes Nodes { get; private set; }
        /// <summary>The node's own connection, or null when it uses the application's data connection.</summary>
        public Connection Connection { get; internal set; }
        /// <summary>The node's rank among its father's children.</summary>
        public int ChildId { get; private set; }
        public bool DelayReading { get; private set; }
        /// <summary>True when the node's table does not hold the keys of its father's ancestors.</summary>
        public bool IsPrimaryKeyBroken { get; private set; }
        public string SelectSqlCommand { get; private set; }
        public override bool IsDetached { get { return m_bDetached || RowsetTreeDef.IsDetached; } }

        /// <summary>The names of the nodes from the root down to this one, comma separated.</summary>
        public string GetHierarchy()
        {
            RowsetTreeDefNode parent = Parent as RowsetTreeDefNode;
            return parent == null ? Name : parent.GetHierarchy() + "," + Name;
        }

        /// <summary>The WHERE clause added to the node's select.</summary>
        public string GetSelectSqlWhere() { return m_strSelectWhere; }

        public void SetSelectSqlWhere(string strWhere) { m_strSelectWhere = strWhere ?? string.Empty; }

        internal IEnumerable<RowsetTreeDefNode> SelfAndDescendants
        {
            get { return new[] { this }.Concat(Nodes.SelectMany(n => n.SelfAndDescendants)); }
        }

        internal Connection DataConnection { get { return Connection ?? Application.DataConnection; } }

        internal string Decorate(string strWord)
        {
            Connection conn = DataConnection;
            return (conn != null && conn.IsReservedKeyword(strWord)) ? conn.DecorateReservedKeyword(strWord) : strWord;
        }

        /// <summary>The father's key columns that this node's table holds, from the root down, each
        /// with the node whose field gives its value.</summary>
        internal List<KeyValuePair<RowsetTreeDefNode, FieldDef>> InheritedKey
        {
            get
            {
                RowsetTreeDefNode parent = Parent as RowsetTreeDefNode;
                List<KeyValuePair<RowsetTreeDefNode, FieldDef>> list = (parent == null || IsPrimaryKeyBroken)
                    ? new List<KeyValuePair<RowsetTreeDefNode, FieldDef>>() : parent.InheritedKey;
                if (parent != null)
                    list.AddRange(parent.RowsetDef.KeyFieldDefs.Select(f => new KeyValuePair<RowsetTreeDefNode, FieldDef>(parent, f)));
                return list;
            }
        }

        internal void BuildSelect()
        {
            IEnumerable<FieldDef> fields = RowsetDef.FieldDefs.Where(f => f.IsDatabaseLinked);
            string strKeys = string.Join(", ", RowsetDef.KeyFieldDefs.Where(f => f.IsDatabaseLinked).Select(f => Decorate(f.ColPhysName)));
            SelectSqlCommand = "SELECT " + string.Join(", ", fields.Select(f => Decorate(f.ColPhysName))) +
                " FROM " + Decorate(RowsetDef.TableName) + (strKeys.Length == 0 ? "" : " ORDER BY " + strKeys);
        }
    }

    public class Macro
    {
        internal Macro(Application app, XElement desc)
        {
            Application = app;
            UniqueName = Repository.Attr(desc, "Name");
            Description = Repository.Attr(desc, "Description");
            SqlCommand = Repository.Attr(desc, "Sql");
            Arguments = new MacroArgs();
            foreach (XElement arg in desc.Elements("Arg"))
            {
                string[] arrName = Repository.Attr(arg, "Field").Split('.');
                Arguments.m_list.Add(new MacroArg(Repository.Attr(arg, "Name"), arrName.Length == 2 ? app.FieldDef(arrName[0], arrName[1]) : null));
            }
        }

        public Application Application { get; private set; }
        public string UniqueName { get; private set; }
        public string Description { get; private set; }
        /// <summary>The macro's WHERE clause; its arguments appear in it as :Name.</summary>
        public string SqlCommand { get; private set; }
        public MacroArgs Arguments { get; private set; }
    }

    public class MacroArg
    {
        internal MacroArg(string strName, FieldDef fieldDef) { Name = strName; FieldDef = fieldDef; }
        public string Name { get; private set; }
        /// <summary>The field whose type the argument takes.</summary>
        public FieldDef FieldDef { get; private set; }
    }

    /// <summary>A list of choices, each a code (the value kept in a field) and a text. As one string
    /// (List) it is one choice a line, the code and the text separated by a tab.</summary>
    public class ChoiceList : IDisposable
    {
        private readonly Application m_app;
        private readonly List<string[]> m_listItems = new List<string[]>();

        internal ChoiceList(Application app) { m_app = app; }

        public int Count { get { return m_listItems.Count; } }

        public string GetCode(int i) { return m_listItems[i][0]; }

        /// <summary>The value a field takes for that choice: its code.</summary>
        public string GetValue(int i) { return m_listItems[i][0]; }

        public string List
        {
            get { return string.Join("\n", m_listItems.Select(item => item[0] + "\t" + item[1])); }
            set
            {
                Clear();
                foreach (string strLine in (value ?? "").Split('\n'))
                {
                    if (strLine.Length == 0)
                        continue;
                    int iTab = strLine.IndexOf('\t');
                    AddItem(iTab < 0 ? strLine : strLine.Substring(0, iTab), iTab < 0 ? strLine : strLine.Substring(iTab + 1));
                }
            }
        }

        /// <summary>Fills the list from a query: the first column gives the codes, the second, when
        /// there is one, the texts. A failing query throws OtherErrException with the database's code.</summary>
        public void BuildFromDb(Connection conn, string strSql, SqlOptimization eOpt)
        {
            SqlCursor cursor;
            int iResult = conn.Execute(strSql, eOpt, out cursor);
            if (iResult != 0)
                throw new OtherErrException(conn.ErrorMessage, iResult, 0);
            Clear();
            using (cursor)
            {
                while (cursor.Fetch() == 0)
                    AddItem(cursor.GetColumnValue(0), cursor.GetColumnValue(cursor.ColumnCount > 1 ? 1 : 0));
            }
        }

        internal void AddItem(string strCode, string strText) { m_listItems.Add(new[] { strCode, strText }); }

        internal void Clear() { m_listItems.Clear(); }

        public void Dispose() { Clear(); }
    }
}

// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// Connections, SQL commands and cursors, handed on to SQLite (Mono.Data.Sqlite). The engine's SQL
// dialect is translated on the way: parameters written :Name (":Rowset!Field", ":Rowset.Field",
// ":$P1", ":P1") become SQLite parameters; a field parameter left unset takes the value of that field
// in the active rowset of its definition; "SELECT ... INTO :Rs!Fld, ... FROM" writes the fetched
// columns into those fields; a trailing FOR UPDATE takes the database's write lock instead. A
// connection works inside one transaction, begun by its first change and ended by Commit or Rollback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace DalteRia
{
    public class Connections
    {
        private readonly Application m_app;
        internal readonly List<Connection> m_listOpen = new List<Connection>();

        internal Connections(Application app) { m_app = app; }

        /// <summary>The names of the connections the repository describes.</summary>
        public ChoiceList List()
        {
            ChoiceList list = new ChoiceList(m_app);
            foreach (XElement conn in Repository.Connections)
                list.AddItem(Repository.Attr(conn, "Name"), Repository.Attr(conn, "Name"));
            return list;
        }

        /// <summary>Reads a setting of a connection: "$ConnectionType", "$UserCode", "$Language".
        /// Returns 0, or -1 with an empty value when the connection or the setting is unknown.</summary>
        public int GetInfo(string strSystem, bool bDefault, string strConnCode, string strUser, string strKey, out string strValue)
        {
            strValue = string.Empty;
            XElement conn = Repository.FindConnection(strConnCode);
            string strAttr = (strKey ?? "").TrimStart('$');
            if (strAttr == "ConnectionType")
                strAttr = "Type";
            XAttribute attr = conn == null ? null : conn.Attribute(strAttr);
            if (attr == null)
                return -1;
            strValue = attr.Value;
            return 0;
        }

        public Connection Open(string strName)
        {
            XElement desc = Repository.FindConnection(strName);
            if (desc == null)
                throw new OtherErrException("Unknown connection: " + strName, (int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, 0);
            Connection conn = new Connection(m_app, desc);
            m_listOpen.Add(conn);
            return conn;
        }

        /// <summary>An open connection of the application with that name (and user, when given), or null.</summary>
        public Connection Find(string strName, string strUser)
        {
            return m_listOpen.FirstOrDefault(c => Repository.SameName(c.Name, strName) &&
                (string.IsNullOrEmpty(strUser) || Repository.SameName(c.UserName, strUser)));
        }
    }

    public class Connection : IDisposable
    {
        private SqliteConnection m_cnx;
        private bool m_bInTrans;

        internal Connection(Application app, XElement desc)
        {
            Application = app;
            Name = Repository.Attr(desc, "Name");
            UserName = Repository.Attr(desc, "UserCode");
            SqlCommands = new SqlCommands(this);
            ErrorMessage = string.Empty;
            m_cnx = new SqliteConnection("Data Source=" + Repository.GetDatabaseFile(desc) + ";Default Timeout=5");
            m_cnx.Open();
        }

        internal Application Application { get; private set; }
        internal SqliteConnection Cnx { get { return m_cnx; } }
        internal string UserName { get; private set; }

        public string Name { get; private set; }
        public SqlCommands SqlCommands { get; private set; }
        /// <summary>The message of the last failure on this connection.</summary>
        public string ErrorMessage { get; internal set; }

        public int Execute(string strSql, SqlOptimization eOpt, out SqlCursor cursor)
        {
            cursor = null;
            SqlCommand cmd = SqlCommands.Open(strSql, eOpt);
            if (cmd == null)
                return (int)SQLiteErrorCode.Error;
            int iResult = cmd.Execute(out cursor);
            if (cursor == null)
                cmd.Dispose();
            else
                cursor.m_cmdOwner = cmd;
            return iResult;
        }

        public void Commit() { EndTransaction("COMMIT"); }

        public void Rollback() { EndTransaction("ROLLBACK"); }

        public bool IsReservedKeyword(string strWord)
        {
            return s_setKeywords.Contains(strWord ?? "");
        }

        public string DecorateReservedKeyword(string strWord)
        {
            return "\"" + strWord.Replace("\"", "\"\"") + "\"";
        }

        public void Dispose()
        {
            if (m_cnx != null)
            {
                if (m_bInTrans)
                    Rollback();
                m_cnx.Dispose();
                m_cnx = null;
                Application.Connections.m_listOpen.Remove(this);
            }
        }

        internal void EnsureTransaction()
        {
            if (!m_bInTrans)
            {
                RunRaw("BEGIN IMMEDIATE");
                m_bInTrans = true;
            }
        }

        /// <summary>Ends the transaction; a failure (the database busy) keeps it and throws
        /// OtherErrException with the database's code.</summary>
        private void EndTransaction(string strSql)
        {
            if (m_bInTrans)
            {
                try
                {
                    RunRaw(strSql);
                }
                catch (SqliteException ex)
                {
                    ErrorMessage = ex.Message;
                    throw new OtherErrException(ex.Message, (int)ex.ErrorCode, 0);
                }
                m_bInTrans = false;
            }
        }

        private void RunRaw(string strSql)
        {
            using (SqliteCommand cmd = m_cnx.CreateCommand())
            {
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>SQLite's keywords.</summary>
        private static readonly HashSet<string> s_setKeywords = new HashSet<string>((
            "ABORT ACTION ADD AFTER ALL ALTER ALWAYS ANALYZE AND AS ASC ATTACH AUTOINCREMENT BEFORE BEGIN BETWEEN BY " +
            "CASCADE CASE CAST CHECK COLLATE COLUMN COMMIT CONFLICT CONSTRAINT CREATE CROSS CURRENT CURRENT_DATE " +
            "CURRENT_TIME CURRENT_TIMESTAMP DATABASE DEFAULT DEFERRABLE DEFERRED DELETE DESC DETACH DISTINCT DO DROP " +
            "EACH ELSE END ESCAPE EXCEPT EXCLUDE EXCLUSIVE EXISTS EXPLAIN FAIL FILTER FIRST FOLLOWING FOR FOREIGN FROM " +
            "FULL GENERATED GLOB GROUP GROUPS HAVING IF IGNORE IMMEDIATE IN INDEX INDEXED INITIALLY INNER INSERT " +
            "INSTEAD INTERSECT INTO IS ISNULL JOIN KEY LAST LEFT LIKE LIMIT MATCH MATERIALIZED NATURAL NO NOT NOTHING " +
            "NOTNULL NULL NULLS OF OFFSET ON OR ORDER OTHERS OUTER OVER PARTITION PLAN PRAGMA PRECEDING PRIMARY QUERY " +
            "RAISE RANGE RECURSIVE REFERENCES REGEXP REINDEX RELEASE RENAME REPLACE RESTRICT RETURNING RIGHT ROLLBACK " +
            "ROW ROWS SAVEPOINT SELECT SET TABLE TEMP TEMPORARY THEN TIES TO TRANSACTION TRIGGER UNBOUNDED UNION " +
            "UNIQUE UPDATE USING VACUUM VALUES VIEW VIRTUAL WHEN WHERE WINDOW WITH WITHOUT").Split(' '),
            StringComparer.OrdinalIgnoreCase);
    }

    public class SqlCommands
    {
        private readonly Connection m_conn;

        internal SqlCommands(Connection conn) { m_conn = conn; }

        /// <summary>Prepares a command; null, with the connection's ErrorMessage set, when the text
        /// cannot be read.</summary>
        public SqlCommand Open(string strSql, SqlOptimization eOpt)
        {
            try
            {
                return new SqlCommand(m_conn, SqlText.Parse(strSql));
            }
            catch (FormatException ex)
            {
                m_conn.ErrorMessage = ex.Message;
                return null;
            }
        }
    }

    public class SqlCommand : DalteRiaObject, IDisposable
    {
        private readonly Connection m_conn;
        private readonly SqlText m_text;
        private readonly Dictionary<string, string> m_dictValues = new Dictionary<string, string>();
        internal List<FieldDef> m_listInto;

        internal SqlCommand(Connection conn, SqlText text)
        {
            m_conn = conn;
            m_text = text;
        }

        /// <summary>The command as the database receives it.</summary>
        public string ExternalCommand { get { return m_text.Sql; } }

        /// <summary>Sets a parameter by its name in the command, without the colon ("$P1", "Rs!Fld").</summary>
        public void SetParameterValue(string strName, string strValue, FieldType eType)
        {
            m_dictValues[SqlText.Key(strName)] = strValue;
        }

        /// <summary>Sets the parameter at that position (from 0) in the command.</summary>
        public void SetParameterValue(int iIndex, string strValue)
        {
            if (iIndex < 0 || iIndex >= m_text.Params.Count)
                throw new ParamException("Invalid parameter index", 0, iIndex, 0, "iIndex");
            m_dictValues[SqlText.Key(m_text.Params[iIndex])] = strValue;
        }

        /// <summary>Runs the command; returns 0 or an error code, with the connection's ErrorMessage.</summary>
        public int Execute(out SqlCursor cursor)
        {
            cursor = null;
            Application app = m_conn.Application;
            SqliteCommand cmd = m_conn.Cnx.CreateCommand();
            cmd.CommandText = m_text.Sql;
            for (int i = 0; i < m_text.Params.Count; i++)
            {
                string strName = m_text.Params[i];
                string strValue;
                if (!m_dictValues.TryGetValue(SqlText.Key(strName), out strValue))
                {
                    Field fld = FindFieldParam(app, strName);
                    if (fld == null)
                        return Fail(cmd, (int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, "No value for the parameter :" + strName);
                    strValue = fld.Value;
                }
                cmd.Parameters.Add(new SqliteParameter("@p" + i, string.IsNullOrEmpty(strValue) ? (object)DBNull.Value : strValue));
            }
            m_listInto = new List<FieldDef>();
            foreach (string strInto in m_text.Into)
            {
                Field fld = FindFieldParam(app, strInto);
                if (fld == null)
                    return Fail(cmd, (int)ErrorCode.TMPL_INVALID_V8_PARAM_NUMBER, "No field for INTO :" + strInto);
                m_listInto.Add(fld.FieldDef);
            }
            try
            {
                if (m_text.ForUpdate || !m_text.IsQuery)
                    m_conn.EnsureTransaction();
                if (m_text.IsQuery)
                {
                    cursor = new SqlCursor(this, cmd, cmd.ExecuteReader());
                }
                else
                {
                    int iRows = cmd.ExecuteNonQuery();
                    cursor = new SqlCursor(this, cmd, null) { RowsAffected = iRows };
                }
            }
            catch (SqliteException ex)
            {
                return Fail(cmd, (int)ex.ErrorCode, ex.Message);
            }
            m_conn.ErrorMessage = string.Empty;
            return 0;
        }

        /// <summary>The field that a ":Rowset!Field" parameter names, in the active rowset of its
        /// definition, on its current line; null when there is none.</summary>
        private static Field FindFieldParam(Application app, string strName)
        {
            string[] arrParts = strName.Split('!', '.');
            FieldDef fldDef = (arrParts.Length == 2 && app != null) ? app.FieldDef(arrParts[0], arrParts[1]) : null;
            Rowset rs = fldDef == null ? null : fldDef.RowsetDef.ActiveRowset;
            return (rs == null || rs.CurrentLine == -1) ? null : rs.Fields[fldDef.Name];
        }

        private int Fail(SqliteCommand cmd, int iCode, string strMsg)
        {
            cmd.Dispose();
            m_conn.ErrorMessage = strMsg;
            return iCode;
        }

        public void Dispose() { m_bDetached = true; }
    }

    public class SqlCursor : IDisposable
    {
        private readonly SqlCommand m_cmd;
        private readonly SqliteCommand m_sqliteCmd;
        private SqliteDataReader m_reader;
        private bool m_bOnRow;
        internal SqlCommand m_cmdOwner;

        internal SqlCursor(SqlCommand cmd, SqliteCommand sqliteCmd, SqliteDataReader reader)
        {
            m_cmd = cmd;
            m_sqliteCmd = sqliteCmd;
            m_reader = reader;
        }

        /// <summary>Reads the next row: 0, or ErrorCode.NO_DATA_FOUND at the end. A command with an
        /// INTO list writes the row into its fields.</summary>
        public int Fetch()
        {
            m_bOnRow = m_reader != null && m_reader.Read();
            if (!m_bOnRow)
                return (int)ErrorCode.NO_DATA_FOUND;
            for (int i = 0; i < m_cmd.m_listInto.Count && i < m_reader.FieldCount; i++)
            {
                FieldDef fldDef = m_cmd.m_listInto[i];
                Rowset rs = fldDef.RowsetDef.ActiveRowset;
                if (rs != null && rs.CurrentLine != -1)
                    rs.SetValue(rs.CurrentLine, rs.RowsetDef.FieldDefs.IndexOf(fldDef), GetColumnValue(i), false);
            }
            return 0;
        }

        /// <summary>The column of the current row as the engine's text: "" for NULL, numbers in the
        /// invariant culture.</summary>
        public string GetColumnValue(int iCol)
        {
            if (!m_bOnRow)
                throw new OtherErrException("No current row", (int)ErrorCode.NO_DATA_FOUND, 0);
            object value = m_reader.GetValue(iCol);
            if (value == null || value is DBNull)
                return string.Empty;
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal int RowsAffected { get; set; }

        public int ColumnCount { get { return m_reader == null ? 0 : m_reader.FieldCount; } }

        public string GetColumnName(int iCol) { return m_reader.GetName(iCol); }

        public void Dispose()
        {
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
            m_sqliteCmd.Dispose();
            if (m_cmdOwner != null)
                m_cmdOwner.Dispose();
        }
    }

    /// <summary>Helpers of the application that work on SQL text.</summary>
    public class Tool
    {
        private static readonly string[] s_arrTailWords = { "GROUP", "HAVING", "ORDER", "UNION", "LIMIT", "FOR" };

        internal Tool() { }

        /// <summary>Replaces the WHERE clause of a command with strWhere (empty removes it); the text is
        /// put where the clause goes, before ORDER BY and the like.</summary>
        public string SetSqlWhere(string strSql, string strWhere)
        {
            int iWhere = SqlText.FindTopLevelWord(strSql, "WHERE", 0);
            int iTail = FindTail(strSql, iWhere < 0 ? 0 : iWhere);
            string strHead = strSql.Substring(0, iWhere >= 0 ? iWhere : (iTail >= 0 ? iTail : strSql.Length));
            string strTail = iTail >= 0 ? strSql.Substring(iTail).Trim() : string.Empty;
            strWhere = (strWhere ?? string.Empty).Trim();
            return strHead.TrimEnd() + (strWhere.Length == 0 ? "" : " " + strWhere) + (strTail.Length == 0 ? "" : " " + strTail);
        }

        /// <summary>The WHERE clause of a command, keyword included, or "".</summary>
        public string GetSqlWhere(string strSql)
        {
            int iWhere = SqlText.FindTopLevelWord(strSql, "WHERE", 0);
            if (iWhere < 0)
                return string.Empty;
            int iTail = FindTail(strSql, iWhere);
            return strSql.Substring(iWhere, (iTail >= 0 ? iTail : strSql.Length) - iWhere).Trim();
        }

        public string GetDir(DirType eDir) { return Repository.GetDir(eDir); }

        private static int FindTail(string strSql, int iStart)
        {
            int iTail = -1;
            foreach (string strWord in s_arrTailWords)
            {
                int i = SqlText.FindTopLevelWord(strSql, strWord, iStart);
                if (i >= 0 && (iTail < 0 || i < iTail))
                    iTail = i;
            }
            return iTail;
        }
    }

    /// <summary>The engine's SQL text turned into SQLite's.</summary>
    internal class SqlText
    {
        private const string NameChars = "!_@#$%^&*.";

        internal string Sql;
        internal List<string> Params = new List<string>();
        internal List<string> Into = new List<string>();
        internal bool ForUpdate;
        internal bool IsQuery;

        internal static string Key(string strName) { return strName.Replace('.', '!').ToUpperInvariant(); }

        internal static SqlText Parse(string strSql)
        {
            SqlText text = new SqlText();
            strSql = strSql.Trim().TrimEnd(';').TrimEnd();
            int iFor = FindTopLevelWord(strSql, "FOR", 0);
            if (iFor >= 0 && strSql.Substring(iFor).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.ToUpperInvariant()).SequenceEqual(new[] { "FOR", "UPDATE" }))
            {
                text.ForUpdate = true;
                strSql = strSql.Substring(0, iFor).TrimEnd();
            }
            string strFirst = strSql.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
            text.IsQuery = new[] { "SELECT", "WITH", "PRAGMA", "VALUES", "EXPLAIN" }.Contains(strFirst.ToUpperInvariant());
            if (Repository.SameName(strFirst, "SELECT"))
            {
                int iInto = FindTopLevelWord(strSql, "INTO", 0);
                int iFrom = FindTopLevelWord(strSql, "FROM", 0);
                if (iInto >= 0 && (iFrom < 0 || iInto < iFrom))
                {
                    string strInto = strSql.Substring(iInto + 4, (iFrom < 0 ? strSql.Length : iFrom) - iInto - 4);
                    foreach (string strTarget in strInto.Split(','))
                        text.Into.Add(strTarget.Trim().TrimStart(':'));
                    strSql = strSql.Substring(0, iInto) + (iFrom < 0 ? "" : strSql.Substring(iFrom));
                }
            }

            StringBuilder sb = new StringBuilder(strSql.Length + 16);
            List<string> listKeys = new List<string>();
            for (int i = 0; i < strSql.Length; i++)
            {
                char c = strSql[i];
                if (c == '\'' || c == '"')
                {
                    int iEnd = strSql.IndexOf(c, i + 1);
                    if (iEnd < 0)
                        throw new FormatException("Unterminated quote in: " + strSql);
                    sb.Append(strSql, i, iEnd - i + 1);
                    i = iEnd;
                }
                else if (c == ':' && i + 1 < strSql.Length && IsNameChar(strSql[i + 1]) && (i == 0 || strSql[i - 1] != ':'))
                {
                    int iEnd = i + 1;
                    while (iEnd < strSql.Length && IsNameChar(strSql[iEnd]))
                        iEnd++;
                    string strName = strSql.Substring(i + 1, iEnd - i - 1);
                    int iIndex = listKeys.IndexOf(Key(strName));
                    if (iIndex < 0)
                    {
                        iIndex = listKeys.Count;
                        listKeys.Add(Key(strName));
                        text.Params.Add(strName);
                    }
                    sb.Append("@p").Append(iIndex);
                    i = iEnd - 1;
                }
                else
                    sb.Append(c);
            }
            text.Sql = sb.ToString();
            return text;
        }

        private static bool IsNameChar(char c) { return char.IsLetterOrDigit(c) || NameChars.IndexOf(c) >= 0; }

        /// <summary>Position of a keyword outside quotes and parentheses, as a whole word; -1 if absent.</summary>
        internal static int FindTopLevelWord(string strSql, string strWord, int iStart)
        {
            int iDepth = 0;
            for (int i = 0; i < strSql.Length; i++)
            {
                char c = strSql[i];
                if (c == '\'' || c == '"')
                {
                    int iEnd = strSql.IndexOf(c, i + 1);
                    i = iEnd < 0 ? strSql.Length : iEnd;
                }
                else if (c == '(')
                    iDepth++;
                else if (c == ')')
                    iDepth = Math.Max(0, iDepth - 1);
                else if (iDepth == 0 && i >= iStart && string.Compare(strSql, i, strWord, 0, strWord.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !IsWordChar(strSql[i - 1]))
                    && (i + strWord.Length >= strSql.Length || !IsWordChar(strSql[i + strWord.Length])))
                    return i;
            }
            return -1;
        }

        private static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == ':' || c == '$' || c == '.'; }
    }
}

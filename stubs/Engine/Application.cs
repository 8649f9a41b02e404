// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The application: one started program of a system of the repository description, with its
// connections, definitions, atoms, errors and events. The application a thread works with is kept in
// the thread's slot ApplicationNativeInternal.m_appSlot. The statics, and the 12-argument
// constructor, go through the native bridge (004's Module1), which opens a program with Init.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DalteRia.Internal;

namespace DalteRia
{
    public class Application : DalteRiaObject, IDisposable
    {
        /// <summary>Codes of the engine's own failures (SQLite's codes of the same meaning).</summary>
        internal const int ErrAborted = 4, ErrInvalidValue = 20, ErrLogin = 23;

        internal object m_native;
        private bool m_bStarted;
        private string m_strPassword = string.Empty;
        private string m_strDataConnName = string.Empty;
        private readonly Dictionary<string, string> m_dictAtoms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private Application()
        {
            Errors = new Errors();
            Tool = new Tool();
            Connections = new Connections(this);
            SessionId = -1;
            ClearProgram();
        }

        /// <summary>Starts the program and makes it the thread's application; throws when it cannot start.</summary>
        public Application(string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName,
            string strPassword, LanguageCode eLanguage, int iOpt, int iTimeToLive, int iWaitTime, out bool bNew, ProgStartingEventHandler delProgStarting)
            : this()
        {
            bNew = false;
            try
            {
                Module1.vo(this, strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage, iOpt, iTimeToLive, iWaitTime, ref bNew, delProgStarting);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        #region Statics

        /// <summary>The thread's application, or null.</summary>
        public static Application GetApplication()
        {
            Application app = Module1.Native_Application_GetApplication();
            return (app == null || app.IsDetached) ? null : app;
        }

        /// <summary>A new application, with no program started yet; it becomes the thread's application.</summary>
        public static Application Create()
        {
            Application app = new Application();
            SetCurrent(app);
            return app;
        }

        /// <summary>Closes the program of the thread's application, which stays to be initialized again.</summary>
        public static void Reset()
        {
            Application app = GetApplication();
            if (app != null)
                app.CloseProgram();
        }

        /// <summary>The application of the configured program: appOld when it is that program, else a
        /// new one; null when no program is configured.</summary>
        public static Application CreateFromRes(LanguageCode eLanguage, Application appOld)
        {
            return Module1.Native_Application_CreateFromRes(eLanguage, appOld, null);
        }

        public static Application GetApplicationForDesign() { return Module1.Native_Application_GetApplicationForDesign(); }

        /// <summary>The design-time application: the thread's started application, else the configured
        /// program, started and announced to the registered controls.</summary>
        public static Application GetApplicationForDesign(ISite site) { return Module1.Native_Application_GetApplicationForDesign(site); }

        /// <summary>Closes every application of the process; true when all are closed.</summary>
        public static bool CloseAll(int iTimeOut)
        {
            return Module1.Native_Application_CloseAll(iTimeOut);
        }

        /// <summary>The engine's threading mode; only ThreadingMode values 0 and 1 are accepted.</summary>
        public static ThreadingMode ThreadingMode
        {
            get { return Module1.Native_Application_GetThreadingMode(); }
            set { Module1.Native_Application_SetThreadingMode(value); }
        }

        /// <summary>The extra information of the engine's last errors: the texts of the native message
        /// boxes, which only the native engine shows; the stand-in shows none.</summary>
        public static string GetErrorExtraInfo() { return Module1.Native_Application_GetErrorExtraInfo(); }

        public static void MemTraceDumpStat() { Module1.Native_Application_MemTraceDumpStat(); }

        public static void MemTraceMarkStart() { Module1.Native_Application_MemTraceMarkStart(); }

        public static void MemTraceMarkEnd() { Module1.Native_Application_MemTraceMarkEnd(); }

        public static void MemTraceDump() { Module1.Native_Application_MemTraceDump(); }

        private static void SetCurrent(Application app)
        {
            Thread.SetData(ApplicationNativeInternal.m_appSlot, app);
        }

        #endregion

        /// <summary>Starts a program: 0, or an error code with the error added to Errors.</summary>
        public int Init(string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName,
            string strPassword, LanguageCode eLanguage)
        {
            return Start(strSysName, strPrgName, strConnectName, strDataConnectName, strUserName, strPassword, eLanguage, null);
        }

        public bool IsProgramStarted() { return m_bStarted; }

        public bool IsThisInstance(string strSysName, string strPrgName, string strConnectName, string strUserName, string strPassword,
            LanguageCode eLanguage, int iOpt)
        {
            return m_bStarted && Repository.SameName(SystemName, strSysName) && Repository.SameName(ProgramName, strPrgName) &&
                Repository.SameName(ConnectionName, strConnectName) && Repository.SameName(UserName, strUserName) &&
                m_strPassword == (strPassword ?? string.Empty) && LanguageCode == eLanguage;
        }

        public bool IsThisInstance(string strSysName, string strPrgName, string strConnectName, string strUserName, string strPassword,
            LanguageCode eLanguage, int iOpt, string strDataConnectName)
        {
            return IsThisInstance(strSysName, strPrgName, strConnectName, strUserName, strPassword, eLanguage, iOpt) &&
                Repository.SameName(m_strDataConnName, strDataConnectName ?? string.Empty);
        }

        public void Release() { Dispose(); }

        public void Dispose()
        {
            if (m_bDetached)
                return;
            CloseProgram();
            m_bDetached = true;
            if (Thread.GetData(ApplicationNativeInternal.m_appSlot) == this)
                SetCurrent(null);
        }

        /// <summary>-1, or the session of the resource dispenser that opened the application.</summary>
        public int SessionId { get; internal set; }
        public LanguageCode LanguageCode { get; private set; }
        public string SystemName { get; private set; }
        public string ProgramName { get; private set; }
        public string ConnectionName { get; private set; }
        public string UserName { get; private set; }
        public bool PromptLogin { get; set; }
        /// <summary>Changes only when the repository description changes.</summary>
        public string ModificationDate { get { return Repository.ModificationDate; } }
        public Connections Connections { get; private set; }
        public Connection RepositoryConnection { get; private set; }
        public Connection DataConnection { get; private set; }
        public Errors Errors { get; private set; }
        public Tool Tool { get; private set; }
        public RowsetDefs RowsetDefs { get; private set; }
        public RowsetTreeDefs RowsetTreeDefs { get; private set; }
        public Macros Macros { get; private set; }

        /// <summary>The field definition of a rowset definition, or null.</summary>
        public FieldDef FieldDef(string strRowsetName, string strFieldName)
        {
            RowsetDef rsDef = RowsetDefs[strRowsetName];
            return rsDef == null ? null : rsDef.FieldDefs[strFieldName];
        }

        public bool IsAtomExist(string strName, AtomType eType)
        {
            return m_dictAtoms.ContainsKey(eType + "." + strName);
        }

        /// <summary>The atom's text, its lines separated by "\r\n"; null for an unknown atom.</summary>
        public string GetAtomText(string strName, AtomType eType)
        {
            string strText;
            return m_dictAtoms.TryGetValue(eType + "." + strName, out strText) ? strText : null;
        }

        public ChoiceList CreateChoiceList(ChoiceType eType) { return new ChoiceList(this); }

        #region Events

        public event DbBeforeUpdRowsetTreeEventHandler DbBeforeUpdRowsetTree;
        public event FldBeforeReadChoiceListEventHandler FldBeforeReadChoiceList;
        public event FldBeforeJoinEventHandler FldBeforeJoin;
        public event DbBeforeReadingUnreadChildEventHandler DbBeforeReadingUnreadChild;
        public event LineChangedEventHandler LineChanged;
        public event LineDeletedEventHandler LineDeleted;
        public event LineInsertedEventHandler LineInserted;
        public event LinesResetEventHandler LinesReset;

        internal void OnDbBeforeUpdRowsetTree(RowsetTreeEventArgs e) { if (DbBeforeUpdRowsetTree != null) DbBeforeUpdRowsetTree(this, e); }
        internal void OnFldBeforeReadChoiceList(FieldDefEventArgs e) { if (FldBeforeReadChoiceList != null) FldBeforeReadChoiceList(this, e); }
        internal void OnFldBeforeJoin(FieldEventArgs e) { if (FldBeforeJoin != null) FldBeforeJoin(this, e); }
        internal void OnDbBeforeReadingUnreadChild(DbDelayReadingEventArgs e) { if (DbBeforeReadingUnreadChild != null) DbBeforeReadingUnreadChild(this, e); }
        internal void OnLineChanged(RowsetLineChangedEventArgs e) { if (LineChanged != null) LineChanged(this, e); }
        internal void OnLineDeleted(RowsetLineDeletedEventArgs e) { if (LineDeleted != null) LineDeleted(this, e); }
        internal void OnLineInserted(RowsetLineEventArgs e) { if (LineInserted != null) LineInserted(this, e); }
        internal void OnLinesReset(RowsetLineEventArgs e) { if (LinesReset != null) LinesReset(this, e); }

        #endregion

        private int Start(string strSysName, string strPrgName, string strConnectName, string strDataConnectName, string strUserName,
            string strPassword, LanguageCode eLanguage, ProgStartingEventHandler delProgStarting)
        {
            if (m_bDetached)
                throw new OtherErrException("The application is disposed", 0, 0);
            CloseProgram();
            Errors.Clear();
            XElement conn = Repository.FindConnection(strConnectName);
            if (conn == null)
                return Fail("Unknown connection: " + strConnectName);
            string strUserCode = Repository.Attr(conn, "UserCode");
            if ((strUserCode.Length != 0 && !Repository.SameName(strUserCode, strUserName)) ||
                (conn.Attribute("Password") != null && Repository.Attr(conn, "Password") != (strPassword ?? string.Empty)))
                return Fail("Invalid user name or password for the connection " + strConnectName);
            XElement sys = Repository.FindSystem(strSysName);
            if (sys == null)
                return Fail("Unknown system: " + strSysName);
            XElement prg = sys.Elements("Program").FirstOrDefault(p => Repository.SameName(Repository.Attr(p, "Name"), strPrgName));
            if (prg == null)
                return Fail("Unknown program " + strPrgName + " in the system " + strSysName);
            string strDataName = string.IsNullOrEmpty(strDataConnectName) ? Repository.Attr(sys, "DataConnection") : strDataConnectName;
            if (strDataName.Length != 0 && Repository.FindConnection(strDataName) == null)
                return Fail("Unknown connection: " + strDataName);

            if (delProgStarting != null)
                delProgStarting(this, EventArgs.Empty);
            RepositoryConnection = Connections.Open(strConnectName);
            DataConnection = (strDataName.Length == 0 || Repository.SameName(strDataName, strConnectName))
                ? RepositoryConnection : Connections.Open(strDataName);
            LoadDefinitions(sys);
            SystemName = Repository.Attr(sys, "Name");
            ProgramName = Repository.Attr(prg, "Name");
            ConnectionName = Repository.Attr(conn, "Name");
            UserName = strUserName ?? string.Empty;
            m_strPassword = strPassword ?? string.Empty;
            m_strDataConnName = strDataConnectName ?? string.Empty;
            LanguageCode = eLanguage;
            m_bStarted = true;
            SetCurrent(this);
            return 0;
        }

        private int Fail(string strMsg)
        {
            Errors.Add(ErrLogin, ErrorLevel.Error, strMsg, "Application.Init");
            return ErrLogin;
        }

        private void LoadDefinitions(XElement sys)
        {
            foreach (XElement elem in sys.Elements("RowsetDef"))
                RowsetDefs.m_list.Add(new RowsetDef(this, elem));
            foreach (XElement elem in sys.Elements("RowsetTreeDef"))
                RowsetTreeDefs.m_list.Add(new RowsetTreeDef(this, elem));
            foreach (XElement elem in sys.Elements("Macro"))
                Macros.m_list.Add(new Macro(this, elem));
            foreach (XElement elem in sys.Elements("Atom"))
            {
                string[] arrLines = elem.Value.Trim().Split('\n').Select(l => l.Trim()).ToArray();
                m_dictAtoms[Repository.Attr(elem, "Type") + "." + Repository.Attr(elem, "Name")] = string.Join("\r\n", arrLines);
            }
            foreach (RowsetTreeDefNode node in RowsetTreeDefs.SelectMany(t => t.AllNodes).Where(n => n.m_strConnectionName.Length != 0))
                node.Connection = Connections.Find(node.m_strConnectionName, null) ?? Connections.Open(node.m_strConnectionName);
        }

        private void ClearProgram()
        {
            RowsetDefs = new RowsetDefs();
            RowsetTreeDefs = new RowsetTreeDefs();
            Macros = new Macros();
            m_dictAtoms.Clear();
            SystemName = ProgramName = ConnectionName = UserName = string.Empty;
            RepositoryConnection = DataConnection = null;
        }

        /// <summary>Detaches the program's definitions and closes its connections.</summary>
        private void CloseProgram()
        {
            foreach (RowsetDef rsDef in RowsetDefs)
            {
                rsDef.m_bDetached = true;
                if (rsDef.ActiveRowset != null)
                    rsDef.ActiveRowset.Detach();
            }
            foreach (RowsetTreeDef treeDef in RowsetTreeDefs)
                treeDef.m_bDetached = true;
            foreach (Connection conn in Connections.m_listOpen.ToArray())
                conn.Dispose();
            m_bStarted = false;
            ClearProgram();
        }
    }
}

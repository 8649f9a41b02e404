// Stand-in for the DalteRia runtime engine (the product's native-core runtime, not in the repository).
// The repository: the engine reads its metadata (connections, systems and programs, rowset defs,
// rowset tree defs, macros, atoms, choice lists, tool folders) from one description file,
// Repository.xml, embedded in this assembly; the environment variable DALTERIA_REPOSITORY can name
// another description file. Each connection is an SQLite database: the file it names, or a file in
// the temp folder made for this process and application domain; its Script runs when the file is
// created. A repository connection also gets the catalog tables SYSTSYST and SYSTAPP, filled from
// the systems and programs. The files are in WAL mode, so that readers and the one writer of other
// connections do not wait for each other.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace DalteRia
{
    internal static class Repository
    {
        internal const string ResourceName = "DalteRia.Repository.xml";
        internal const string EnvVar = "DALTERIA_REPOSITORY";

        private static readonly object s_lock = new object();
        private static XElement s_root;
        private static string s_strBaseDir;
        private static string s_strModificationDate;
        private static readonly HashSet<string> s_setPrepared = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The root element of the description, read once per process.</summary>
        internal static XElement Root
        {
            get
            {
                lock (s_lock)
                {
                    if (s_root == null)
                        Load();
                    return s_root;
                }
            }
        }

        /// <summary>The folder that relative paths of the description are resolved against.</summary>
        internal static string BaseDir { get { XElement root = Root; return s_strBaseDir; } }

        /// <summary>The date of the description: it changes only when the description changes.</summary>
        internal static string ModificationDate { get { XElement root = Root; return s_strModificationDate; } }

        private static void Load()
        {
            string strPath = Environment.GetEnvironmentVariable(EnvVar);
            string strAsmPath = typeof(Repository).Assembly.Location;
            DateTime dtMod;
            if (!string.IsNullOrEmpty(strPath))
            {
                strPath = Path.GetFullPath(strPath);
                s_root = XDocument.Load(strPath).Root;
                s_strBaseDir = Path.GetDirectoryName(strPath);
                dtMod = File.GetLastWriteTime(strPath);
            }
            else
            {
                using (Stream stream = typeof(Repository).Assembly.GetManifestResourceStream(ResourceName))
                    s_root = XDocument.Load(stream).Root;
                s_strBaseDir = Path.GetDirectoryName(strAsmPath);
                dtMod = File.GetLastWriteTime(strAsmPath);
            }
            s_strModificationDate = dtMod.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        internal static string Attr(XElement elem, string strName, string strDefault = "")
        {
            XAttribute attr = elem.Attribute(strName);
            return attr == null ? strDefault : attr.Value;
        }

        internal static bool BoolAttr(XElement elem, string strName, bool bDefault)
        {
            XAttribute attr = elem.Attribute(strName);
            return attr == null ? bDefault : (bool)attr;
        }

        internal static bool SameName(string a, string b)
        {
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
        }

        internal static IEnumerable<XElement> Connections { get { return Root.Elements("Connection"); } }

        internal static XElement FindConnection(string strName)
        {
            return Connections.FirstOrDefault(c => SameName(Attr(c, "Name"), strName));
        }

        internal static XElement FindSystem(string strName)
        {
            return Root.Elements("System").FirstOrDefault(s => SameName(Attr(s, "Name"), strName));
        }

        internal static string GetDir(DirType eDir)
        {
            XElement elem = Root.Elements("Directory").FirstOrDefault(d => SameName(Attr(d, "Type"), eDir.ToString()));
            return elem == null ? BaseDir : Path.GetFullPath(Path.Combine(BaseDir, Attr(elem, "Path")));
        }

        /// <summary>The SQLite file of a connection, created and filled on its first use.</summary>
        internal static string GetDatabaseFile(XElement conn)
        {
            string strName = Attr(conn, "Name");
            string strFile = Attr(conn, "File");
            bool bTemp = string.IsNullOrEmpty(strFile);
            string strPath = bTemp
                ? Path.Combine(Path.GetTempPath(), "dalteria-" + Process.GetCurrentProcess().Id + "-" + AppDomain.CurrentDomain.Id + "-" + strName + ".db")
                : Path.GetFullPath(Path.Combine(BaseDir, strFile));
            lock (s_lock)
            {
                if (s_setPrepared.Add(strPath))
                {
                    if (bTemp)
                    {
                        DeleteDatabase(strPath);
                        AppDomain.CurrentDomain.ProcessExit += delegate { DeleteDatabase(strPath); };
                        AppDomain.CurrentDomain.DomainUnload += delegate { DeleteDatabase(strPath); };
                    }
                    if (!File.Exists(strPath))
                        CreateDatabase(conn, strPath);
                }
            }
            return strPath;
        }

        private static void DeleteDatabase(string strPath)
        {
            foreach (string strFile in new[] { strPath, strPath + "-wal", strPath + "-shm" })
            {
                try { File.Delete(strFile); }
                catch (IOException) { }
            }
        }

        private static void CreateDatabase(XElement conn, string strPath)
        {
            using (SqliteConnection cnx = new SqliteConnection("Data Source=" + strPath))
            {
                cnx.Open();
                Run(cnx, "PRAGMA journal_mode=WAL");
                using (SqliteTransaction trans = cnx.BeginTransaction())
                {
                    if (SameName(Attr(conn, "Type"), "Repository"))
                        CreateCatalog(cnx);
                    string strScript = (string)conn.Element("Script");
                    if (!string.IsNullOrEmpty(strScript))
                        Run(cnx, strScript);
                    trans.Commit();
                }
            }
        }

        private static void CreateCatalog(SqliteConnection cnx)
        {
            Run(cnx, "CREATE TABLE SYSTSYST (APPSYSTNAME VARCHAR(30) PRIMARY KEY); " +
                     "CREATE TABLE SYSTAPP (APPSYSTNAME VARCHAR(30), APPNAME VARCHAR(30), PRIMARY KEY (APPSYSTNAME, APPNAME))");
            foreach (XElement sys in Root.Elements("System"))
            {
                string strSys = Attr(sys, "Name");
                Run(cnx, "INSERT INTO SYSTSYST (APPSYSTNAME) VALUES (@p0)", strSys);
                foreach (XElement prg in sys.Elements("Program"))
                    Run(cnx, "INSERT INTO SYSTAPP (APPSYSTNAME, APPNAME) VALUES (@p0, @p1)", strSys, Attr(prg, "Name"));
            }
        }

        private static void Run(SqliteConnection cnx, string strSql, params string[] arrValues)
        {
            using (SqliteCommand cmd = cnx.CreateCommand())
            {
                cmd.CommandText = strSql;
                for (int i = 0; i < arrValues.Length; i++)
                    cmd.Parameters.Add(new SqliteParameter("@p" + i, arrValues[i]));
                cmd.ExecuteNonQuery();
            }
        }
    }
}

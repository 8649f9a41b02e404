using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.IO;

namespace DalteRia.Toolkit.CodeGen {
  /// <summary>
  /// Usings, references, global parameters and the debug flag build up on an instance across runs.
  /// GenerateTemplate runs on this instance, while IncludeTemplate, ParseTemplate and GenerateFile
  /// run on a clone.
  /// </summary>
  public class TemplateParserBase : IDisposable, ICloneable {
    #region Interface
    public const string m_strStartTag = "<~";
    public const string m_strEndTag = "~>";

    /// <summary>
    /// Passed through String.Format with the parser's type name as {0}, so literal braces are
    /// doubled here. The class text uses Dictionary, which needs the System.Collections.Generic
    /// using that the constructor adds.
    /// </summary>
    private const string m_strBaseClass1 = "namespace DynamicGenerator {{\r\n"
                                           + "\r\n"
                                           + "    public class Generator {{\r\n"
                                           + "        public Dictionary<string,string>    ContextInfo;\r\n"
                                           + "        public {0} TemplateParser;\r\n"
                                           + "        public void SetContextInfo({0} templateParser, Dictionary<string,string> dictContextInfo) {{ TemplateParser = templateParser; ContextInfo = dictContextInfo; }}\r\n";

    /// <summary>
    /// Appended without String.Format, so its braces stay single. It opens the generated
    /// GenerateDoc method that the appended chunk statements fill.
    /// </summary>
    private const string m_strBaseClass2 = "\r\n"
                                           + "        public string GenerateDoc() {\r\n"
                                           + "            StringBuilder   sb;\r\n"
                                           + "\r\n"
                                           + "            sb = new StringBuilder(32768);\r\n";

    /// <summary>
    /// Closes GenerateDoc, the Generator class and the namespace in turn.
    /// </summary>
    private const string m_strBaseClass3 = "            return(sb.ToString());\r\n"
                                           + "        }\r\n"
                                           + "    }\r\n"
                                           + "}\r\n";

    private static readonly PragmaInfo[] m_arrPragmaInfo = new PragmaInfo[] {
 new PragmaInfo("AddReference", ParserPragma.AddReference, true),
 new PragmaInfo("AddMethod", ParserPragma.AddMethod, true), 
 new PragmaInfo("AddUsing", ParserPragma.AddUsing, true), 
 new PragmaInfo("IncludeFile", ParserPragma.IncludeFile, true), 
 new PragmaInfo("Debug", ParserPragma.Debug, false), 
 new PragmaInfo("Break", ParserPragma.Break, false)};

    /// <summary>
    /// Pairs a compiler or parse error with the parser instance that logged it, which may be a
    /// clone.
    /// </summary>
    public class CPError {
      public CompilerError m_err;
      public TemplateParserBase m_parser;

      public CPError(CompilerError err, TemplateParserBase parser) {
        m_err = err;
        m_parser = parser;
      }
    }

    /// <summary>
    /// Handed as the dictionary itself to the generated SetContextInfo, so template code can read
    /// it and change it.
    /// </summary>
    protected Dictionary<string, string> m_dictContextInfo;

    protected List<string> m_listReferencedAssembly;
    /// <summary>
    /// Holds complete `using X;` lines rather than bare namespaces, and AddUsing removes duplicates
    /// by comparing that text.
    /// </summary>
    protected List<string> m_listUsing;
    /// <summary>
    /// Sorted by name. The generated fields, the constructor parameters p1..pN and the value array
    /// from GetGlobalParameters all come from enumerating this dictionary, which keeps argument
    /// positions aligned with parameters.
    /// </summary>
    protected SortedDictionary<string, GlobalParameter> m_dictGlobalParameters;

    /// <summary>
    /// Set to the resolved path of the template being run. Parse errors report it, and debug
    /// compiles use it to name their temporary files.
    /// </summary>
    public string m_strCurrentFileName;
    public string m_strCurrentText;

    public TemplateParserBase(string[] arrReferencedNamespaces, string[] arrReferencedAssemblies,
      bool bDebug) {
      // An empty value makes GetFullFilePath fall back to the process working directory.
      CurrentDirectory = "";
      m_dictContextInfo = new Dictionary<string, string>();
      m_dictGlobalParameters = new SortedDictionary<string, GlobalParameter>();
      m_strCurrentFileName = "";
      m_strCurrentText = "";
      m_strGeneratedCode = "";
      m_listCPError = new List<CPError>(128);

      m_listUsing = new List<string>(16);
      // These become using directives in the generated source. System.Text and
      // System.Collections.Generic are needed by the fixed class text for StringBuilder and
      // Dictionary.
      AddUsing("DalteRia");
      AddUsing("System");
      AddUsing("System.Collections.Generic");
      AddUsing("System.Drawing");
      AddUsing("System.Text");
      AddUsing("DalteRia.Toolkit.CodeGen");
      if (arrReferencedNamespaces != null) {
        foreach (string strRefNS in arrReferencedNamespaces) {
          AddUsing(strRefNS);
        }
      }

      m_listReferencedAssembly = new List<string>(32);
      // The generated class declares a field of the parser's type and lives in the
      // DalteRia.Toolkit.CodeGen namespace, so this assembly must be referenced by path.
      m_listReferencedAssembly.Add(typeof(TemplateParserBase).Assembly.Location);
      m_listReferencedAssembly.Add("System.dll");
      m_listReferencedAssembly.Add("System.Data.dll");
      m_listReferencedAssembly.Add("System.Drawing.dll");
      // Needed by the System.Web.HttpUtility.HtmlEncode call emitted for ':' tags.
      m_listReferencedAssembly.Add("System.Web.dll");
      m_listReferencedAssembly.Add("System.Xml.dll");
      if (arrReferencedAssemblies != null) {
        foreach (string strRefAssembly in arrReferencedAssemblies) {
          m_listReferencedAssembly.Add(strRefAssembly);
        }
      }

      m_bDebug = bDebug;
    }

    // Copy constructor
    protected TemplateParserBase(TemplateParserBase parser) {
      // Context entries are copied into a fresh dictionary, so changes in the clone do not reach
      // the source's dictionary.
      m_dictContextInfo = new Dictionary<string, string>(parser.m_dictContextInfo.Count);
      {
        foreach (string strNode in parser.m_dictContextInfo.Keys) {
          m_dictContextInfo.Add(strNode, parser.m_dictContextInfo[strNode]);
        }
      }
      m_listReferencedAssembly = new List<string>(32);
      foreach (string strRefAssembly in parser.m_listReferencedAssembly) {
        m_listReferencedAssembly.Add(strRefAssembly);
      }
      m_dictGlobalParameters = new SortedDictionary<string, GlobalParameter>();
      foreach (KeyValuePair<string, GlobalParameter> kvPair in parser.m_dictGlobalParameters) {
        // Each entry is rebuilt through the GlobalParameter copy constructor. That constructor
        // re-runs a delegate with this new parser, or clones an ICloneable value.
        m_dictGlobalParameters.Add(kvPair.Key, new GlobalParameter(kvPair.Value, this));
      }
      m_listUsing = new List<string>(16);
      foreach (string strUsing in parser.m_listUsing) {
        m_listUsing.Add(strUsing);
      }
      // The error list is shared by reference, not copied. Errors logged by clones therefore show
      // up in the source's ErrorList, and ParseTemplate depends on this.
      m_listCPError = parser.m_listCPError;
      m_bDebug = parser.m_bDebug;
      m_strCurrentFileName = string.Empty;
      m_strCurrentText = string.Empty;
      // Inherited so that, during a run, a clone resolves relative paths against the directory of
      // the template being run, because GenerateDoc sets CurrentDirectory before executing the
      // template.
      CurrentDirectory = parser.CurrentDirectory;
    }
    #endregion

    #region ICloneable implementations
    public virtual void Dispose() {
    }
    /// <summary>
    /// Always builds a plain TemplateParserBase. A subclass that does not override this loses its
    /// type in clones, and then the generated TemplateParser field is typed as the base class.
    /// </summary>
    public virtual object Clone() {
      return new TemplateParserBase(this);
    }
    #endregion

    public void AddAssembly(string strAssemblyName) {
      // Duplicates are detected by exact string match, so the same assembly given as a bare name
      // and as a full path is kept twice.
      if (!m_listReferencedAssembly.Contains(strAssemblyName)) {
        m_listReferencedAssembly.Add(strAssemblyName);
      }
    }

    public void AddUsing(string strNamespace) {
      string strText = "using " + strNamespace + ";";
      if (!m_listUsing.Contains(strText)) {
        m_listUsing.Add(strText);
      }
    }

    /// <summary>
    /// The base directory against which GenerateDoc resolves relative template paths. GenerateDoc
    /// changes it only for the length of a run.
    /// </summary>
    public string CurrentDirectory { get; private set; }

    private List<CPError> m_listCPError;
    /// <summary>
    /// Entries are appended and no method in this class removes them. Messages from earlier runs on
    /// the same instance stay, and GenerateTemplate reports them all.
    /// </summary>
    public List<CPError> ErrorList { get { return (m_listCPError); } }

    private bool m_bDebug;

    private string m_strGeneratedCode;
    /// <summary>
    /// Holds the C# source of the last run. This is an empty string when parsing failed.
    /// </summary>
    public string GeneratedCode { get { return (m_strGeneratedCode); } }

    protected virtual void LogError(CompilerError error) {
      m_listCPError.Add(new CPError(error, this));
    }

    #region CompileCSCode
    /// <summary>
    /// In debug mode the source is written to the temp folder as the template's file name plus the
    /// current tick count with a .cs extension. It is then compiled from that file into a .dll of
    /// the same base name with debug information, so a debugger can show the generated source.
    /// Otherwise it is compiled in memory straight from the string.
    /// </summary>
    private CompilerResults CompileCSCode(string strCode, bool bDebug) {
      CompilerResults   results;
      CompilerParameters options;

      options = new CompilerParameters();
      options.GenerateExecutable = false;
      options.GenerateInMemory = true;
      options.ReferencedAssemblies.AddRange(m_listReferencedAssembly.ToArray());

      using (var csProvider = new Microsoft.CSharp.CSharpCodeProvider(
                                new Dictionary<string,string>())) {
        if (bDebug) {
          string strCommon = Path.Combine(Path.GetTempPath(),
            Path.GetFileName(m_strCurrentFileName) + DateTime.Now.Ticks);
          File.WriteAllText(strCommon + ".cs", strCode);
          options.GenerateInMemory = false;
          options.OutputAssembly = strCommon + ".dll";
          options.IncludeDebugInformation = true;
          results = csProvider.CompileAssemblyFromFile(options, strCommon + ".cs");
        }
        else {
          results = csProvider.CompileAssemblyFromSource(options, strCode);
        }
      }

      return(results);
    }
    #endregion

    #region GenerateCode
    /// <summary>
    /// Converts a 0-based character index into a 1-based line, which is returned, and a 1-based
    /// column, which goes into iPosInLine. Only CRLF counts as a line break. For "ab\r\ncd" and
    /// iPos 4 ('c'), the CRLF at 2 lies before 4, so the line becomes 2 and the column 4-4+1 = 1.
    /// </summary>
    public static int GetLinePos(string strSource, int iPos, out int iPosInLine) {
      int iLinePos = 1;

      int iEOL = strSource.IndexOf("\r\n");
      iPosInLine = iPos + 1;
      while (iEOL != -1 && iEOL < iPos) {
        iLinePos++;
        iEOL = iEOL + 2;
        iPosInLine = iPos - iEOL + 1;
        iEOL = strSource.IndexOf("\r\n", iEOL);
      }
      return iLinePos;
    }

    public static int GetChrPos(string strSource, int iLinePos, int iPosInLine) {
      int iEOLPos;
      int iEOL = 0;

      while (iLinePos > 1 && iEOL != -1) {
        iEOL = strSource.IndexOf("\r\n", iEOL);
        if (iEOL != -1) {
          iEOL += 2;
        }
        iLinePos--;
      }

      iEOLPos = (iEOL + iPosInLine - 1);
      return iEOLPos;
    }

    private void LogParseError(string strFileName, string strSource, int iPos, string strError) {
      CompilerError error;
      int iLine, iLineChar;

      iLine = GetLinePos(strSource, iPos, out iLineChar);
      // Parse errors carry "-1" as their error number, and the line and column are worked out from
      // the text they were found in.
      error = new CompilerError(strFileName, iLine, iLineChar, "-1", strError);
      LogError(error);
    }

    private void LogNoEndTagError(string strFileName, string strSource, int iPos) {
      LogParseError(strFileName, strSource, iPos, "No end tag found for this tag");
    }

    /// <summary>
    /// Returns the index of the next "&lt;~" at or after iStartPos, or the source length if there
    /// is none; in that case strTag stays null. On success strTag is the inner text and iEndTag the
    /// index just past "~&gt;". For "x&lt;~=a~&gt;y" from 0 it returns 1, with strTag "=a" and
    /// iEndTag 7.
    /// </summary>
    private int FindTag(string strSource, int iStartPos, out int iEndTag, out string strTag, out bool bError) {
      strTag = null;
      iEndTag = -1;
      bError = false;

      int i = strSource.IndexOf(m_strStartTag, iStartPos);
      if (i == -1) {
        i = strSource.Length;
      }
      else {
        // The search for the end tag starts after the start tag, so the '~' of "<~" can never also
        // serve as the start of "~>".
        iEndTag = strSource.IndexOf(m_strEndTag, i + 2);
        if (iEndTag != -1) {
          int iNextStart;
          iNextStart = strSource.IndexOf(m_strStartTag, i + 2);
          // A new "<~" found before the "~>" counts as an unclosed tag. This is the same error as
          // having no end tag at all.
          if (iNextStart != -1 && iEndTag > iNextStart) {
            bError = true;
          }
          else {
            strTag = strSource.Substring(i + 2, iEndTag - i - 2);
            iEndTag = iEndTag + 2;
          }
        }
        else {
          bError = true;
        }
      }
      return i;
    }

    /// <summary>
    /// Unknown stands both for an unrecognised name and for a parameter that is present or absent
    /// against the table's rule.
    /// </summary>
    public enum ParserPragma {
      AddReference,
      AddUsing,
      AddMethod,
      IncludeFile,
      Debug,
      Break,
      Unknown
    }

    /// <summary>
    /// Builds a type name usable in C# source. Generic arity suffixes are removed, type arguments
    /// are formatted recursively, and '+' for nested types becomes '.'. For example,
    /// Dictionary&lt;string,List&lt;int&gt;&gt; gives
    /// "System.Collections.Generic.Dictionary&lt;System.String,System.Collections.Generic.List&lt;System.Int32&gt;&gt;".
    /// </summary>
    private string GetTypeName(Type type) {
      string   strTypeName;

      strTypeName = type.ToString();
      if (type.IsGenericType) {
        string strGenName = System.Text.RegularExpressions.Regex.Replace(type.GetGenericTypeDefinition().FullName, @"`\d+", "");
        strTypeName = strGenName + "<" + String.Join(",", type.GetGenericArguments().Select(t => GetTypeName(t)).ToArray()) + ">";
      }
      else {
        strTypeName = type.ToString();
      }
      return (strTypeName.Replace('+', '.'));
    }

    private class PragmaInfo {
      public string m_strPragmaName;
      public ParserPragma m_ePragma;
      public bool m_bHasParam;

      public PragmaInfo(string strName, ParserPragma ePragma, bool bHasParam) {
        m_strPragmaName = strName;
        m_ePragma = ePragma;
        m_bHasParam = bHasParam;
      }
    }

    private ParserPragma ParsePragma(string strTag, int iPos, out string strPragmaParam) {
      ParserPragma ePragma = ParserPragma.Unknown;
      int iLength = strTag.Length;
      strPragmaParam = "";

      // Ignore leading spaces
      while (iPos < iLength && Char.IsWhiteSpace(strTag[iPos])) {
        iPos++;
      }

      // Find the pragma
      string strRemainingTag = strTag.Substring(iPos).ToUpper();
      foreach (PragmaInfo pi in m_arrPragmaInfo) {
        if (strRemainingTag.StartsWith(pi.m_strPragmaName.ToUpper())) {
          iPos += pi.m_strPragmaName.Length;
          // The name must be followed by whitespace or the end of the tag, so "AddUsingX" does not
          // count as AddUsing.
          if (iPos == iLength || Char.IsWhiteSpace(strTag[iPos])) {
            // Match
            while (iPos < iLength && Char.IsWhiteSpace(strTag[iPos])) {
              iPos++;
            }
            strPragmaParam = strTag.Substring(iPos).TrimEnd();
            ePragma = pi.m_ePragma;

            if (pi.m_bHasParam == String.IsNullOrEmpty(strPragmaParam.Trim())) {
              ePragma = ParserPragma.Unknown;
            }
          }
          // The search stops at the first name that prefixes the text, even when the character
          // after it is not whitespace.
          break;
        }
      }

      return (ePragma);
    }

    /// <summary>
    /// Maps an index in the spliced text back to its source file. Segments are added in output
    /// order, each with its length, its start offset in its own file and that file's full text.
    /// </summary>
    private class PosInfo {
      private class FilePosInfo {
        public FilePosInfo(string strFileName, int iSize, int iStartPos, string strCode) {
          FileName = strFileName;
          Size = iSize;
          StartPos = iStartPos;
          Code = strCode;
        }

        public string FileName { get; private set; }
        public int Size { get; private set; }
        public int StartPos { get; private set; }
        public string Code { get; private set; }
      }

      private List<FilePosInfo> m_listFilePosInfo;
      public PosInfo() {
        m_listFilePosInfo = new List<FilePosInfo>();
      }

      public void AddFilePosInfo(string strFileName, int iSize, int iStartPos, string strCode) {
        m_listFilePosInfo.Add(new FilePosInfo(strFileName, iSize, iStartPos, strCode));
      }

      /// <summary>
      /// Subtracts segment sizes until the index falls inside one, then adds that segment's start
      /// offset. With segments (main, 2, 0), (inc, 3, 0), (main, 2, 20), index 4 lands in "inc" at
      /// offset 2. Zero-length segments are passed over because any remaining index is at least 0.
      /// </summary>
      public void GetPosInfo(int iPos, out string strFileName, out int iPosInFile, out string strCode) {
        iPosInFile = iPos;
        int i = 0;
        while (i < m_listFilePosInfo.Count && iPosInFile >= m_listFilePosInfo[i].Size) {
          iPosInFile -= m_listFilePosInfo[i].Size;
          i++;
        }

        strFileName = m_listFilePosInfo[i].FileName;
        iPosInFile += m_listFilePosInfo[i].StartPos;
        strCode = m_listFilePosInfo[i].Code;
      }
    }

    private bool ProcessIncludeFile(StringBuilder strbText,
                       string strFileName, string strSource,
                       PosInfo posInfo, string strCurrentDir) {
      bool bReturn = true;
      string strTag;
      string strNewFileName, strNewCurrentDir, strFileContent;
      string strPragmaParam;
      int iBeforeTag, iStartOfText;
      int iStop, iNewEndPos;
      int iEndPos = 0;

      iStop = strSource.Length;
      iStartOfText = 0;
      do {
        bool bError;
        iBeforeTag = FindTag(strSource, iEndPos, out iNewEndPos, out strTag, out bError);
        if (bError) {
          bReturn = false;
          // The reported position is in this file's own text, because strSource here is a single
          // file and not the spliced result.
          LogNoEndTagError(strFileName, strSource, iBeforeTag);
          iBeforeTag = iStop;
        }
        else if (strTag != null) {
          if (strTag.Length > 0 && strTag[0] == '@' && ParsePragma(strTag, 1, out strPragmaParam) == ParserPragma.IncludeFile) {
            strbText.Append(strSource.Substring(iStartOfText, iBeforeTag - iStartOfText));
            posInfo.AddFilePosInfo(strFileName, iBeforeTag - iStartOfText, iStartOfText, strSource);

            strNewFileName = GetFullFilePath(strPragmaParam, strCurrentDir, out strNewCurrentDir);
            strFileContent = File.ReadAllText(strNewFileName);

            bReturn = ProcessIncludeFile(strbText, strNewFileName, strFileContent, posInfo, strNewCurrentDir);
            // Copying resumes after the include tag, so the tag itself never reaches the spliced
            // text.
            iStartOfText = iNewEndPos;
          }

          iEndPos = iNewEndPos;
          iBeforeTag = iNewEndPos;
        }
      } while (bReturn && iBeforeTag < iStop);

      // The remainder after the last include is copied even when an error stopped the loop.
      // GenerateCode discards the spliced text in that case.
      strbText.Append(strSource.Substring(iStartOfText));
      posInfo.AddFilePosInfo(strFileName, iStop - iStartOfText, iStartOfText, strSource);
      return (bReturn);
    }

    /// <summary>
    /// Emits a #line directive that points the next generated line at its template file and line,
    /// so compiler errors refer to the template. In debug mode no directive is written, so
    /// positions refer to the generated .cs file instead.
    /// </summary>
    private void AppendLineInfo(StringBuilder strb, PosInfo posInfo, int iPos) {
      string strFileName, strCode;
      int iPosInFile;

      if (!m_bDebug) {
        posInfo.GetPosInfo(iPos, out strFileName, out iPosInFile, out strCode);
        int iLinePos, iPosInLine;

        iLinePos = GetLinePos(strCode, iPosInFile, out iPosInLine);
        strb.AppendLine("#line " + iLinePos.ToString() + " \"" + strFileName + "\"");
      }
    }

    private bool GenerateCode(string strSource, out string strResult) {
      bool bReturn = true;
      StringBuilder sbTop, sbMid, sbAll, sbMethods, sbMember, sbConstructorVar, sbConstructorInit;
      StringBuilder strbWithInclude = new StringBuilder(strSource.Length + 16384);

      strResult = "";
      sbTop = new StringBuilder(32 * 1024);
      sbMid = new StringBuilder(32 * 1024);
      sbMethods = new StringBuilder(32 * 1024);

      PosInfo posInfo = new PosInfo();

      bReturn = ProcessIncludeFile(strbWithInclude, m_strCurrentFileName, strSource, posInfo, CurrentDirectory);
      if (bReturn) {
        strSource = strbWithInclude.ToString();

        int iEnd, iStop;
        int iStart = 0;
        int iIndex = 0;
        string strTag;
        string strText;
        bool bError;
        int iTagChrPos;
        int iNewEndPos = 0;
        int iIndexInSource;
        string strFileName, strCode;
        iStop = strSource.Length;
        do {
          iStart = FindTag(strSource, iNewEndPos, out iEnd, out strTag, out bError);
          if (bError) {
            posInfo.GetPosInfo(iStart, out strFileName, out iIndexInSource, out strCode);
            LogNoEndTagError(strFileName, strCode, iIndexInSource);
            iStart = iStop;
            bReturn = false;
          }
          else {
            strText = strSource.Substring(iNewEndPos, iStart - iNewEndPos);

            // Each literal stretch, even an empty one between adjacent tags, becomes a verbatim
            // string constant. Only '"' needs escaping in verbatim strings, so the text a"b
            // becomes @"a""b".
            sbTop.AppendLine("        const string m_str" + iIndex.ToString() + " = @\"" + strText.Replace("\"", "\"\"") + "\";");
            sbMid.AppendLine("            sb.Append(m_str" + iIndex.ToString() + ");");
            iIndex++;

            if (strTag != null) {
              // Only the column of "<~" is used. Padding with column+1 spaces puts the copied code
              // at its template column: for "<~=x~>" at column 5, 'x' is at column 8 in the
              // template and after six spaces and '(' in the generated code.
              GetLinePos(strSource, iStart, out iTagChrPos);
              // The expression is wrapped in parentheses before ToString(), so an expression like
              // "a + b" is evaluated as a whole first.
              if (strTag.Length > 0 && (strTag[0] == '=' || strTag[0] == ':')) {
                bool bHTMLEncode = (strTag[0] == ':');
                sbMid.Append("            sb.Append(");
                if (bHTMLEncode) {
                  sbMid.Append("System.Web.HttpUtility.HtmlEncode(");
                }
                // The line is broken here so that the #line directive can stand on its own line
                // before the expression.
                sbMid.AppendLine("");
                AppendLineInfo(sbMid, posInfo, iStart);
                sbMid.Append("".PadRight(iTagChrPos + 1) + "(" + strTag.Substring(1) + ").ToString()");
                if (bHTMLEncode) {
                  sbMid.Append(")");
                }
                sbMid.AppendLine(");");
              }
              else if (strTag.Length > 0 && strTag[0] == '@') {
                string strParam;
                switch (ParsePragma(strTag, 1, out strParam)) {
                  case ParserPragma.AddReference:
                    AddAssembly(strParam);
                    break;
                  case ParserPragma.AddMethod:
                    sbMethods.AppendLine("");
                    AppendLineInfo(sbMethods, posInfo, iStart);
                    // The parameter is pasted as a class member after the string constants. It can
                    // be a whole method, and template code can call it.
                    sbMethods.AppendLine("    " + strParam);
                    break;
                  case ParserPragma.Break:
                    if (m_bDebug) {
                      sbMid.AppendLine("".PadRight(iTagChrPos + 1) + "System.Diagnostics.Debugger.Break();");
                    }
                    break;
                  case ParserPragma.AddUsing:
                    AddUsing(strParam);
                    break;
                  // Stays set on this instance, which affects this run's compilation, #line output
                  // for later tags, and later runs.
                  case ParserPragma.Debug:
                    m_bDebug = true;
                    break;
                  case ParserPragma.IncludeFile:
                    // Should be already processed so ignore
                    break;
                  // Reached for Unknown, meaning a bad name or a bad parameter, including an
                  // @IncludeFile without a file name, which the splicing step left in place.
                  default:
                    posInfo.GetPosInfo(iStart, out strFileName, out iIndexInSource, out strCode);
                    LogParseError(strFileName, strCode, iIndexInSource, "Bad pragma syntax");
                    bReturn = false;
                    break;
                }
              }
              else {
                // Raw code goes directly into the GenerateDoc body. Blocks can therefore span
                // tags: `<~ for (...) { ~>text<~ } ~>` places the append of "text" inside the
                // loop.
                AppendLineInfo(sbMid, posInfo, iStart);
                sbMid.AppendLine("".PadRight(iTagChrPos + 1) + strTag);
              }
              iNewEndPos = iEnd;
              iStart = iEnd;
            }
          }
        } while (bReturn && iStart < iStop);

        if (bReturn) {
          sbAll = new StringBuilder(32 * 1024 * 10);

          sbMember = new StringBuilder(32 * 1024);
          sbConstructorVar = new StringBuilder(2 * 1024);
          sbConstructorInit = new StringBuilder(2 * 1024);

          foreach (string strUsing in m_listUsing) {
            sbAll.AppendLine(strUsing);
          }
          sbAll.AppendLine("");
          // GetType() gives the runtime type, so the generated TemplateParser field is typed as
          // the actual subclass and the template can call its members.
          sbAll.AppendLine(String.Format(m_strBaseClass1, GetTypeName(GetType())));

          // Parameters are numbered from 1 in sorted key order. For globals Name (string) and
          // Count (int), this gives fields Count and Name and the constructor
          // Generator(System.Int32 p1, System.String p2).
          int iGlb = 1;
          foreach (KeyValuePair<string, GlobalParameter> kvPair in m_dictGlobalParameters) {
            string strKey = kvPair.Key;
            Type type = kvPair.Value.Type;
            sbAll.AppendLine("        public " + GetTypeName(type) + " " + strKey + ";");
            if (iGlb > 1) {
              sbConstructorVar.Append(", ");
            }
            sbConstructorVar.Append(GetTypeName(type) + " p" + iGlb.ToString());
            sbConstructorInit.AppendLine("            " + strKey + " = p" + iGlb.ToString() + ";");
            iGlb++;
          }

          sbAll.Append(sbTop);
          sbAll.Append(sbMethods);
          sbAll.AppendLine("");
          sbAll.Append("        public Generator(");
          sbAll.Append(sbConstructorVar);
          sbAll.AppendLine(") {");
          sbAll.Append(sbConstructorInit);
          sbAll.AppendLine("        }");
          sbAll.AppendLine("");
          sbAll.AppendLine(m_strBaseClass2);
          sbAll.Append(sbMid);
          sbAll.Append(m_strBaseClass3);

          strResult = sbAll.ToString();
        }
      }
      return (bReturn);
    }
    #endregion

    #region Generate
    /// <summary>
    /// Holds a global's declared type and value. The value can come from a Func-shaped delegate
    /// that is called with the parser and the previous value. Copying to a clone calls the delegate
    /// again, which lets a parameter change for each nested include.
    /// </summary>
    protected class GlobalParameter {
      public Type Type { get; set; }
      private object m_value;
      public object Value { get { return m_value; } }
      private Delegate m_delegate;

      public GlobalParameter(Type type, object objValue, TemplateParserBase parser) {
        Type = type;
        m_delegate = null;
        SetValue(objValue, parser);
      }

      public GlobalParameter(GlobalParameter source, TemplateParserBase parser) {
        Type = source.Type;
        m_delegate = source.m_delegate;

        object objValue = source.m_value;
        if (m_delegate != null) {
          // With a delegate, the clone's value is the delegate's result for the new parser and the
          // source's current value.
          m_value = m_delegate.DynamicInvoke(parser, objValue);
        }
        else {
          // ICloneable values are cloned so the copy does not share that object with the source
          // parser.
          if (objValue != null && objValue is ICloneable) {
            m_value = ((ICloneable)objValue).Clone();
          }
          else {
            m_value = objValue;
          }
        }
      }

      public void SetValue(object objValue, TemplateParserBase parser) {
        if (objValue == null) {
          m_delegate = null;
          m_value = null;
        }
        else {
          Type type = objValue.GetType();
          // Only delegates with exactly three generic arguments, the last two equal, are accepted.
          // The parameter's type becomes that last argument.
          if (type.IsSubclassOf(typeof(Delegate))) {
            Type[] arrGenTypes = type.GetGenericArguments();
            if (arrGenTypes.Length != 3 || typeof(TemplateParserBase).IsInstanceOfType(arrGenTypes[0])
              || arrGenTypes[1] != arrGenTypes[2]) {
              throw new ArgumentException("Delegate must be a Func<TemplateParser,T,T>");
            }
            Type = arrGenTypes[2];
            m_delegate = (Delegate)objValue;
            // The first value comes from calling the delegate with a null previous value.
            m_value = m_delegate.DynamicInvoke(parser, null);
          }
          else {
            m_delegate = null;
            m_value = objValue;
            // For an ordinary value the declared type becomes the value's runtime type. A property
            // typed object that holds a List<int> therefore produces a List<int> field. Only null
            // values keep the type supplied by the caller.
            Type = m_value.GetType();
          }
        }
      }
    }

    protected virtual bool IsAnonymousObject(object obj) {
      return (
        obj != null
        && System.Attribute.IsDefined(obj.GetType(), typeof(CompilerGeneratedAttribute), false)
        && obj.GetType().IsGenericType
        // Roslyn and vbc name them <>f__AnonymousType0`1 and VB$AnonymousType_0`1; Mono's mcs,
        // which compiles the templates, <>__AnonType0`1.
        && (obj.GetType().Name.Contains("AnonymousType") || obj.GetType().Name.Contains("AnonType"))
        && (obj.GetType().Name.StartsWith("<>")
            || obj.GetType().Name.StartsWith("VB$"))
        && (obj.GetType().Attributes & TypeAttributes.NotPublic) == TypeAttributes.NotPublic);
    }

    /// <summary>
    /// A null argument is ignored, and any object that is not anonymous is rejected with
    /// ArgumentException. Each property adds a global of the same name, or replaces the type and
    /// value of an existing one, so later calls override earlier ones.
    /// </summary>
    protected virtual void AddGlobalParameters(object objParams) {
      if (objParams != null) {
        if (!IsAnonymousObject(objParams)) {
          throw new ArgumentException("A global parameter cannot be null", "objParams");
        }

        PropertyDescriptorCollection propertyDescriptors = TypeDescriptor.GetProperties(objParams);
        foreach (PropertyDescriptor descriptor in propertyDescriptors) {
          string strName = descriptor.Name;
          Type type = descriptor.PropertyType;
          object objVal = descriptor.GetValue(objParams);

          GlobalParameter   val;
          if (m_dictGlobalParameters.TryGetValue(strName, out val)) {
            val.Type = type;
            val.SetValue(objVal, this);
          }
          else {
            m_dictGlobalParameters.Add(strName, new GlobalParameter(type, objVal, this));
          }
        }
      }
    }

    protected virtual void AddGlobalParameters(object[] arrParams) {
      foreach (object objParams in arrParams) {
        AddGlobalParameters(objParams);
      }
    }

    /// <summary>
    /// Merges the new parameters into the accumulated set and returns all values in sorted key
    /// order. This is the argument order the generated constructor expects.
    /// </summary>
    private object[] GetGlobalParameters(object[] arrParams) {
      int iSize;
      object[] arrReturn;
      GlobalParameter   []arrGlb;

      AddGlobalParameters(arrParams);

      arrGlb = m_dictGlobalParameters.Values.ToArray();
      iSize = arrGlb.Length;
      arrReturn = new object[iSize];
      for (int i = 0; i < iSize; i++) {
        arrReturn[i] = arrGlb[i].Value;
      }
      return (arrReturn);
    }

    /// <summary>
    /// Resolves strFileName against strCurrentDir, where an empty value means the working
    /// directory, and returns the resolved directory as the new current directory. From "C:\t" with
    /// "sub\a.tpl", it returns "C:\t\sub\a.tpl" and the new directory "C:\t\sub".
    /// </summary>
    protected string GetFullFilePath(string strFileName, string strCurrentDir, out string strNewCurrentDir) {
      if (String.IsNullOrEmpty(strCurrentDir.Trim())) {
        strCurrentDir = Directory.GetCurrentDirectory();
      }
      else if (Path.IsPathRooted(strCurrentDir)) {
        strCurrentDir = Path.GetFullPath(strCurrentDir);
      }

      string strDirectory = Path.GetDirectoryName(strFileName);
      if (!String.IsNullOrEmpty(strDirectory)) {
        if (!Path.IsPathRooted(strDirectory)) {
          strDirectory = Path.Combine(strCurrentDir, strDirectory);
        }
        strCurrentDir = Path.GetFullPath(strDirectory);
      }

      strFileName = Path.GetFileName(strFileName);
      strFileName = Path.Combine(strCurrentDir, strFileName);

      strNewCurrentDir = strCurrentDir;
      return (strFileName);
    }

    /// <summary>
    /// Returns null on any parse, compile or runtime error, and also when bParseOnly is set, since
    /// the class is then compiled but not run. Global parameters are merged before anything else.
    /// The assembly resolver and the changed CurrentDirectory last only for this call and are
    /// undone in finally.
    /// </summary>
    protected virtual string GenerateDoc(string strFileName, bool bParseOnly, params object[] arrGlbParams) {
      object[] arrGlbParamValues = GetGlobalParameters(arrGlbParams);

      string strGeneratedDoc = null;

      string strPrevCurrentDir = CurrentDirectory;
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
      try {
        string strTmpCurrentDir = CurrentDirectory;
        strFileName = GetFullFilePath(strFileName, strTmpCurrentDir, out strTmpCurrentDir);
        CurrentDirectory = strTmpCurrentDir;

        m_strCurrentFileName = strFileName;
        string strFileContent = File.ReadAllText(strFileName);
        m_strCurrentText = strFileContent;

        string strCode;
        bool bError = !GenerateCode(strFileContent, out strCode);
        // Stored whether or not parsing succeeded, so GeneratedCode can be inspected after a
        // failure.
        m_strGeneratedCode = strCode;

        CompilerResults results;
        if (bError) {
          results = null;
        }
        else {
          results = CompileCSCode(strCode, m_bDebug);
          if (results.Errors.HasErrors) {
            foreach (CompilerError err in results.Errors) {
              // Warnings are dropped and only real errors go into the list.
              if (!err.IsWarning) {
                LogError(err);
              }
            }
            bError = true;
          }
        }

        if (!bError) {
          if (!bParseOnly) {
            // Create an instance of the class
            Assembly assembly = results.CompiledAssembly;
            Type classType = assembly.GetType("DynamicGenerator.Generator");
            // The generated class declares exactly one constructor, whose parameter list matches
            // arrGlbParamValues.
            System.Reflection.ConstructorInfo ctor = classType.GetConstructors().First();
            try {
              object obj = ctor.Invoke(arrGlbParamValues);
              MethodInfo setContextMethod = classType.GetMethod("SetContextInfo");
              // Must run before GenerateDoc, so that TemplateParser and ContextInfo are set while
              // the template runs.
              setContextMethod.Invoke(obj, new object[] { this, m_dictContextInfo });
              MethodInfo method = classType.GetMethod("GenerateDoc");
              strGeneratedDoc = (string)method.Invoke(obj, new object[] { });
            }
            catch (Exception execError) {
              string strErr = "";
              while (execError != null) {
                if (strErr != "") {
                  strErr += "\r\n";
                }
                strErr += execError.Message;
                if (m_bDebug && execError.InnerException == null) {
                  string strStackTrace = execError.StackTrace;
                  if (!String.IsNullOrEmpty(strStackTrace)) {
                    int iPos = strStackTrace.LastIndexOf("\r\n");
                    if (iPos == -1) iPos = 0;
                    strErr = strErr + " (" + strStackTrace.Substring(iPos) + ")";
                  }
                }
                execError = execError.InnerException;
              }
              LogError(new CompilerError("Program Execution", 1, 1, "0", strErr));
            }
          }
        }
      }
      finally {
        AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
        CurrentDirectory = strPrevCurrentDir;
      }
      return (strGeneratedDoc);
    }

    /// <summary>
    /// First looks for a loaded assembly whose full name starts with the requested name. Failing
    /// that, it loads the first rooted reference path containing the simple name plus ".dll", so
    /// "MyLib, Version=..." looks for "MyLib.dll". Bare names such as "System.dll" are skipped.
    /// Returning null leaves resolution to fail as usual.
    /// </summary>
    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
      Assembly requestingAssembly = null;
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
        if (assembly.FullName.StartsWith(args.Name, StringComparison.OrdinalIgnoreCase)) {
          requestingAssembly = assembly;
          break;
        }
      }
      if (requestingAssembly == null) {
        string[] arrParts = args.Name.Split(new char[] { ',' });
        if (arrParts.Length > 0) {
          string strAssemblyName = arrParts[0] + ".dll";

          foreach (string strRefAssemblyPath in m_listReferencedAssembly) {
            if (strRefAssemblyPath.IndexOf(strAssemblyName, StringComparison.OrdinalIgnoreCase) != -1
                && Path.IsPathRooted(strRefAssemblyPath)) {
              requestingAssembly = Assembly.LoadFrom(strRefAssemblyPath);
              break;
            }
          }
        }
      }
      return (requestingAssembly);
    }

    /// <summary>
    /// Generate text from a CP template file
    /// </summary>
    /// <param name="strTemplateFile">the template file path.  This file is a text file formatted in C# interlaced with CP constructs</param>
    /// <param name="strErrMsg">the error messages, or null if there is no error</param>
    /// <returns>the result of the processing in text format</returns>
    public virtual string GenerateTemplate(string strTemplateFile, out string strErrMsg, params object[] arrGlbParams) {
      strErrMsg = null;
      string strText = GenerateDoc(strTemplateFile, false, arrGlbParams);
      if (strText == null) {
        strText = "";
      }

      if (ErrorList.Count != 0) {
        strErrMsg = "";
        foreach (var info in ErrorList) {
          if (strErrMsg != "") {
            strErrMsg += "\r\n";
          }
          strErrMsg += info.m_err.ToString();
        }
      }
      return (strText);
    }

    /// <summary>
    /// Call this method from a CP template to include another include in the output text
    /// </summary>
    /// <param name="strFileName">the template filename to include</param>
    /// <returns>text formatted generated from this text template</returns>
    public virtual string IncludeTemplate(string strFileName, params object[] arrGlbParams) {
      var generator = (TemplateParserBase)Clone();
      var strGeneratedDoc = generator.GenerateDoc(strFileName, false, arrGlbParams);
      m_strGeneratedCode = generator.GeneratedCode;
      if (strGeneratedDoc == null) {
        strGeneratedDoc = "";
      }
      return (strGeneratedDoc);
    }

    /// <summary>
    /// Check if the template parse without errors
    /// </summary>
    /// <param name="strFileName">the template file path.  This file is a text file formatted in C# interlaced with CP constructs</param>
    /// <returns>true if no error was found</returns>
    public virtual bool ParseTemplate(string strFileName, params object[] arrGlbParams) {
      // The clone shares the error list, so any increase in its count means this parse added
      // errors.
      int iErrCount = m_listCPError.Count;
      var generator = (TemplateParserBase)Clone();
      generator.GenerateDoc(strFileName, true, arrGlbParams);
      m_strGeneratedCode = generator.GeneratedCode;
      return (generator.m_listCPError.Count == iErrCount);
    }

    protected virtual void SaveContentToFile(string strOutFileName, string strContent) {
      // A failed run yields null content, and then no file is written.
      if (strContent != null) {
        File.WriteAllText(strOutFileName, strContent);
      }
    }

    protected virtual void GenerateFileInt(string strFileName, string strOutFileName, params object[] arrGlbParams) {
      string strGeneratedDoc = GenerateDoc(strFileName, false, arrGlbParams);
      m_strGeneratedCode = GeneratedCode;
      // A null or blank output name means the document is generated but not saved.
      if (strOutFileName != null && strOutFileName.Trim() != "") {
        SaveContentToFile(strOutFileName, strGeneratedDoc);
      }
    }

    /// <summary>
    /// Generate a file in text format from a CP template file
    /// </summary>
    /// <param name="strFileName">the template file path.  This file is a text file formatted in C# interlaced with CP constructs</param>
    /// <param name="strOutFileName">the output text file path</param>
    public void GenerateFile(string strFileName, string strOutFileName, params object[] arrGlbParams) {
      // Running on a clone leaves this instance's state unchanged, and errors still appear in the
      // shared ErrorList.
      TemplateParserBase generator = (TemplateParserBase)Clone();
      generator.GenerateFileInt(strFileName, strOutFileName, arrGlbParams);
    }

    #endregion
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using DalteRia.Toolkit.CodeGen;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The typed info a code generator hands to its templates as "Info".</summary>
    public class ClassInfo : ICloneable
    {
        public string Name;
        public string[] Members;
        public object Clone() { return new ClassInfo { Name = Name, Members = (string[])Members.Clone() }; }
    }

    /// <summary>The helpers a code generator hands to its templates as "Helpers".</summary>
    public class CodeHelpers : ITemplateHelper, ICloneable
    {
        public TemplateParserBase TemplateParser { get; set; }
        public string Field(string strName) { return "private int m_" + strName.ToLowerInvariant() + ";"; }
        public object Clone() { return new CodeHelpers(); }
    }

    /// <summary>Text from code templates, as a generator writes its files.</summary>
    public class ToolkitTemplateTests : IDisposable
    {
        readonly string m_strDir = Path.Combine(Path.GetTempPath(), "dalteria-tmpl-" + Guid.NewGuid().ToString("N"));

        public ToolkitTemplateTests() { Directory.CreateDirectory(Path.Combine(m_strDir, "parts")); }

        public void Dispose() { Directory.Delete(m_strDir, true); }

        string Write(string strName, string strText)
        {
            string strFile = Path.Combine(m_strDir, strName);
            File.WriteAllText(strFile, strText);
            return strFile;
        }

        [Fact]
        public void TemplatesBecomeTextWithGlobalsTypedInfoIncludesAndTheirOwnErrors()
        {
            string strHello = Write("hello.tmpl",
                "Hello <~= Name ~>!\n" +
                "<~ for (int i = 1; i <= Count; i++) { ~>[<~= i * 10 ~>]<~ } ~>\n" +
                "<~: \"a<b\" ~>");
            TemplateParserBase parser = new TemplateParserBase(null, null, false);
            Assert.Equal("Hello World!\n[10][20][30]\na&lt;b", parser.GenerateTemplate(strHello, out string strErr, new { Name = "World", Count = 3 }));
            Assert.Null(strErr);
            // A compiler warning (an unused local) does not stop the document; a global's type may
            // nest generics.
            Assert.Equal("ok 2", parser.GenerateTemplate(Write("warn.tmpl", "<~ int iUnused = 0; ~>ok <~= Map[\"a\"].Count ~>"), out strErr,
                new { Map = new Dictionary<string, List<int>> { ["a"] = new List<int> { 1, 2 } } }));
            Assert.Null(strErr);

            // A generator's templates: a pragma include (a space before its end tag), the typed info
            // and helpers, and a template included at run time through the parser.
            Write("parts/head.tmpl", "// <~= Info.Name ~>, generated\n");
            Write("foot.tmpl", "// end of <~= Info.Name ~> (<~= Helpers.TemplateParser != null ~>)");
            string strClass = Write("class.tmpl",
                "<~@ IncludeFile parts/head.tmpl ~>" +
                "class <~= Info.Name ~> {\n<~ foreach (string m in Info.Members) { ~>  <~= Helpers.Field(m) ~>\n<~ } ~>}\n" +
                "<~= TemplateParser.IncludeTemplate(\"foot.tmpl\") ~>");
            var typed = new TemplateParser<ClassInfo, CodeHelpers>(new ClassInfo { Name = "Order", Members = new[] { "Id", "Qty" } }, new CodeHelpers(), null, null, false);
            string strOut = Path.Combine(m_strDir, "Order.cs");
            typed.GenerateFile(strClass, strOut);
            Assert.Empty(typed.ErrorList);
            Assert.Equal("// Order, generated\nclass Order {\n  private int m_id;\n  private int m_qty;\n}\n// end of Order (True)", File.ReadAllText(strOut));

            Assert.Equal("", typed.GenerateTemplate(Write("bad.tmpl", "x <~@ Nonsense ~>"), out strErr));
            Assert.Contains("Bad pragma syntax", strErr);
        }
    }
}

using System;
using System.IO;
using DalteRia.Toolkit.CodeGen;
using Xunit;

namespace DalteRia.Tests
{
    public class ToolkitTemplateTests
    {
        [Fact]
        public void TemplateBecomesTextWithGlobalsCodeAndEncodedOutput()
        {
            string strDir = Path.Combine(Path.GetTempPath(), "dalteria-tmpl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strDir);
            try
            {
                string strFile = Path.Combine(strDir, "hello.tmpl");
                File.WriteAllText(strFile,
                    "Hello <~= Name ~>!\n" +
                    "<~ for (int i = 1; i <= Count; i++) { ~>[<~= i * 10 ~>]<~ } ~>\n" +
                    "<~: \"a<b\" ~>");

                TemplateParserBase parser = new TemplateParserBase(null, null, false);
                string strText = parser.GenerateTemplate(strFile, out string strErr, new { Name = "World", Count = 3 });

                Assert.Null(strErr);
                Assert.Equal("Hello World!\n[10][20][30]\na&lt;b", strText.Replace("\r\n", "\n"));
            }
            finally
            {
                Directory.Delete(strDir, true);
            }
        }
    }
}

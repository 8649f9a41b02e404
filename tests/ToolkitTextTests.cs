/*
 * Tests three helpers that need no application. ClassNameClash reports whether a name collides
 * with a member of a base type or a keyword of a target language, and of which kind. StringUtility
 * searches SQL text for keywords. SerializableDictionary makes an XML round trip.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DalteRia.Toolkit;
using DalteRia.Toolkit.CodeGen;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The toolkit's helpers that need no application.</summary>
    public class ToolkitTextTests
    {
        [Fact]
        public void NamesClashWithTheBaseTypesMembersOrTheLanguage()
        {
            ClassNameClash.ClashObjectType eType;
            ClassNameClash csharp = new ClassNameClash(typeof(RowsetTree), "CSharp");
            Assert.True(csharp.IsNameUsed("RootRowset", out eType));
            Assert.Equal(ClassNameClash.ClashObjectType.BaseProperty, eType);
            Assert.True(csharp.IsNameUsed("RowsetTree", out eType));
            Assert.Equal(ClassNameClash.ClashObjectType.BaseCtor, eType);
            Assert.True(csharp.IsNameUsed("class", out eType));
            Assert.Equal(ClassNameClash.ClashObjectType.Language, eType);
            // The C# check is case-sensitive, so readfromdb clashes with nothing. The Visual Basic
            // check below ignores case and matches the base method ReadFromDb.
            Assert.False(csharp.IsNameUsed("readfromdb", out eType));

            Assert.True(new ClassNameClash(typeof(RowsetTree), "VisualBasic").IsNameUsed("readfromdb", out eType));
            Assert.Equal(ClassNameClash.ClashObjectType.BaseMethod, eType);
        }

        [Fact]
        public void SqlKeywordsAreFoundOutsideQuotesParenthesesAndComments()
        {
            const StringUtility.SearchTypeE eSql = StringUtility.SearchTypeE.SK_IGNORE_CASE | StringUtility.SearchTypeE.SK_NOT_IN_SIMPLE_QUOTE |
                StringUtility.SearchTypeE.SK_NOT_IN_PARENTHESES | StringUtility.SearchTypeE.SK_NOT_IN_COMMENT |
                StringUtility.SearchTypeE.SK_BLANK_BEFORE | StringUtility.SearchTypeE.SK_BLANK_AFTER;
            // Only the last "from" qualifies: the first is inside parentheses, the next inside
            // simple quotes, and the one between <!-- and --> inside a comment.
            string strSql = "select (select 1 from x) a, 'from' b <!-- from --> from ORDERS where STATUS = 'O' order by ORDERID";

            // The result is the index just after the match: "from" starts at 51 and is 4
            // characters long, giving 55, while iPos receives the start.
            Assert.Equal(55, StringUtility.StrFindKeyword(strSql, 0, out int iPos, "FROM", eSql));
            Assert.Equal(51, iPos);
            // Without ignore-case, the upper-case FROM matches none of the lower-case occurrences.
            Assert.Equal(-1, StringUtility.StrFindKeyword(strSql, 0, out iPos, "FROM", eSql & ~StringUtility.SearchTypeE.SK_IGNORE_CASE));

            var keywords = new[] { new StringUtility.SearchedKeyword("ORDER BY", eSql), new StringUtility.SearchedKeyword("WHERE", eSql) };
            // Whichever keyword comes first in the text wins, whatever its place in the array.
            // WHERE at 63 comes before "order by", so iFound is its index 1, and the result 68 is
            // 63 plus its length 5.
            Assert.Equal(68, StringUtility.StrFindFirstOfMultiKeyword(strSql, 0, out iPos, out int iFound, keywords));
            Assert.Equal(new[] { 63, 1 }, new[] { iPos, iFound });
        }

        [Fact]
        public void SerializableDictionaryGoesToXmlAndBackWithItsValueTypes()
        {
            // The null entry and the Stopwatch are left out of the XML; only count, name and when
            // come back, in insertion order.
            var dict = new SerializableDictionary<string, object> { ["count"] = 3, ["name"] = "Bon app'", ["when"] = new DateTime(2024, 2, 20), ["none"] = null, ["clock"] = new System.Diagnostics.Stopwatch() };
            var serializer = new XmlSerializer(typeof(SerializableDictionary<string, object>));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, dict);

            // Each value is written with its type's full name so it can be read back as that type.
            Assert.Contains("<type>System.Int32</type>", writer.ToString());
            Assert.DoesNotContain("none", writer.ToString());
            var back = (SerializableDictionary<string, object>)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(new[] { "count", "name", "when" }, back.Keys);
            Assert.Equal(new object[] { 3, "Bon app'", new DateTime(2024, 2, 20) }, back.Values);

            // An empty dictionary element deserializes to an empty dictionary.
            Assert.Empty((SerializableDictionary<string, object>)serializer.Deserialize(new StringReader("<dictionary />")));
        }
    }
}

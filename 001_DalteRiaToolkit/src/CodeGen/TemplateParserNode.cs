/*
 * Specializes the generic template parser for wizard nodes. The info object carries a
 * tree-definition node, its rowset definition and a second node. The helper exposes application
 * text and error lookups plus language-specific code formatting. TemplateHelper.Create chooses the
 * helper by language: a C# helper, a VB helper, or the plain base helper, whose formatting members
 * return the identifier unchanged and empty strings. Cloning the info or the helper copies
 * references into a new object, while the C# and VB helpers each create a fresh code provider for
 * the copy, which Dispose releases.
 */
using System;
using Microsoft.CSharp;
using Microsoft.VisualBasic;

namespace DalteRia.Toolkit.CodeGen
{
    public class TemplateParserNode
        : TemplateParser<TemplateParserNode.WizNodeInfo,
            TemplateParserNode.TemplateHelper>
    {
        /// <summary>
        /// Create treats None, and any value other than CSharp or VBasic, as a request for the
        /// plain TemplateHelper.
        /// </summary>
        public enum Language
        {
            None,
            CSharp,
            VBasic
        }

        protected TemplateParserNode(TemplateParserNode parser)
            : base(parser)
        {
        }

        public override object Clone()
        {
            return new TemplateParserNode(this);
        }

        #region TemplateParserNode.WizNodeInfo
        /// <summary>
        /// Holds three references set by the constructor; the copy made by Clone shares the same
        /// node and rowset objects with the source.
        /// </summary>
        public class WizNodeInfo : ICloneable
        {
            RowsetTreeDefNode m_node = null;
            public RowsetTreeDefNode Node {
                get {
                    return m_node;
                }
                set {
                    m_node = value;
                }
            }

            RowsetDef m_rowsetDef = null;
            public RowsetDef RowsetDef {
                get {
                    return m_rowsetDef;
                }
                set {
                    m_rowsetDef = value;
                }
            }

            RowsetTreeDefNode m_nodeSB = null;
            public RowsetTreeDefNode NodeSB {
                get {
                    return m_nodeSB;
                }
                set {
                    m_nodeSB = value;
                }
            }

            public WizNodeInfo(RowsetTreeDefNode node,
                RowsetDef rowsetDef, RowsetTreeDefNode nodeSB) {
                    Node = node;
                    this.RowsetDef = rowsetDef;
                    NodeSB = nodeSB;
            }

            protected WizNodeInfo(WizNodeInfo source) {
                Node = source.Node;
                this.RowsetDef = source.RowsetDef;
                NodeSB = source.NodeSB;
            }

            public object Clone() {
                return new WizNodeInfo(this);
            }
        }
        #endregion

        #region TemplateParserNode.TemplateHelper
        public class TemplateHelper : ITemplateHelper, IDisposable, ICloneable
        {
            /// <summary>
            /// Backs every atom lookup in GetAtom; the copy constructor shares the same instance,
            /// and the base Dispose releases nothing.
            /// </summary>
            protected Application m_app = null;

            protected TemplateHelper(Application app)
            {
                m_app = app;
            }

            protected TemplateHelper(TemplateHelper helper)
            {
                m_app = helper.m_app;
                // This copied reference is overwritten when the Helpers delegate in TemplateParser
                // assigns the parser it was called with.
                this.TemplateParser = helper.TemplateParser;
            }

            public virtual void Dispose()
            {
            }

            public Application App {
                get {
                    return m_app;
                }
            }

            private TemplateParserBase m_templateParser = null;
            public TemplateParserBase TemplateParser {
                get {
                    return m_templateParser;
                }
                set {
                    m_templateParser = value;
                }
            }

            /// <summary>
            /// Always builds a plain TemplateHelper, so subclasses override Clone to keep their own
            /// runtime type.
            /// </summary>
            public virtual object Clone()
            {
                return new TemplateParserNode.TemplateHelper(this);
            }

            /// <summary>
            /// Maps the language to a concrete helper; the result is never null, because the
            /// default branch covers every value not matched above.
            /// </summary>
            public static TemplateHelper Create(Application app,
                Language eLanguage)
            {
                TemplateHelper result = null;
                switch (eLanguage) {
                    case Language.CSharp: {
                        result = new HelperForCS(app);
                        break;
                    }
                    case Language.VBasic: {
                        result = new HelperForVB(app);
                        break;
                    }
                    default: {
                        result = new TemplateHelper(app);
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// The as cast yields null when the stored parser is some other TemplateParserBase; the
            /// setter writes the same field as TemplateParser.
            /// </summary>
            public TemplateParserNode TemplateParserNode {
                get {
                    return TemplateParser as TemplateParserNode;
                }
                set {
                    TemplateParser = value;
                }
            }

            /// <summary>
            /// Tries the qualified key name.rsName first, then the bare name, and returns an empty
            /// string if neither exists for the atom type. Example: Title with Orders looks up
            /// Title.Orders, then Title. An empty rsName makes the first key end in a bare dot.
            /// </summary>
            protected string GetAtom(string strName, string strRSName,
                AtomType eAtomType)
            {
                string strResult = "";
                if (m_app.IsAtomExist(strName + "." + strRSName, eAtomType)) {
                    strResult = m_app.GetAtomText(strName + "." + strRSName,
                        eAtomType);
                } else if (m_app.IsAtomExist(strName, eAtomType)) {
                    strResult = m_app.GetAtomText(strName, eAtomType);
                }
                return strResult;
            }
            protected string GetError(string strName, string strRSName)
            {
                return GetAtom(strName, strRSName, AtomType.Error);
            }
            protected string GetText(string strName, string strRSName)
            {
                return GetAtom(strName, strRSName, AtomType.Text);
            }

            /// <summary>
            /// Gets a value of some object property
            /// </summary>
            public string GetAtomValue(string strAtomName)
            {
                
                string strClass = string.Empty;
                string result = string.Empty;

                // A null or empty atom name skips all lookups and returns the empty string.
                if (strAtomName != null && strAtomName.Length > 0)
                {
                    // 1. parse initiator & atom name
                    int iDot = strAtomName.IndexOf('.');

                    // 2. lookup in other dictionaries
                    if (iDot != -1)
                    {
                        strClass = strAtomName.Substring(0, iDot);
                        strAtomName = strAtomName.Substring(iDot + 1);
                    }
                    result = GetText(strAtomName, strClass);

                    // Error atoms are consulted only when the text lookup gave an empty string, so
                    // a text always wins over an error of the same name, and an existing but empty
                    // text also falls through.
                    if (result.Length == 0)
                    {
                        // try errors if we were not
                        // successfull with texts
                        result = GetError(strAtomName, strClass);
                    }

                } // end if atom not empty

                 return result; 
            }

            /// <summary>
            /// The plain helper does no validation; the language helpers replace this with their
            /// provider's check.
            /// </summary>
            public virtual string GetValidIdentifier(string strIdentifier)
            {
                return strIdentifier;
            }

            /// <summary>
            /// Empty strings from this and GetEndNamespace let a template emit no namespace wrapper
            /// when no language is chosen.
            /// </summary>
            public virtual string GetBeginNamespace(string strNamespace)
            {
                return "";
            }

            public virtual string GetEndNamespace()
            {
                return "";
            }

            /// <summary>
            /// Both file extensions are empty for the plain helper and set by each language helper.
            /// </summary>
            public virtual string CodeBehindExtension {
                get {
                    return "";
                }
            }

            public virtual string MarkupExtension {
                get {
                    return "";
                }
            }
        }

        #region TemplateParserNode.HelperForCS
        /// <summary>
        /// C# helper: validates identifiers through a C# code provider and wraps code in a
        /// brace-delimited namespace block.
        /// </summary>
        private class HelperForCS : TemplateHelper
        {
            protected CSharpCodeProvider m_csProvider = null;

            public HelperForCS(Application app) :
                base (app)
            {
                m_csProvider = new CSharpCodeProvider();
            }

            protected HelperForCS(HelperForCS helper)
                : base (helper)
            {
                // The copy gets its own provider rather than sharing the source's, so disposing
                // one helper leaves the other's provider untouched.
                m_csProvider = new CSharpCodeProvider();
            }

            public override void Dispose()
            {
                if (m_csProvider != null)
                {
                    // Setting the field to null afterwards makes a second Dispose call skip the
                    // provider.
                    m_csProvider.Dispose();
                    m_csProvider = null;
                }
                base.Dispose();
            }

            public override object Clone()
            {
                return new HelperForCS(this);
            }

            /// <summary>
            /// An identifier the provider accepts is returned as is; any other goes to
            /// CreateValidIdentifier.
            /// </summary>
            public override string GetValidIdentifier(string strIdentifier)
            {
                string strResult;
                if (m_csProvider.IsValidIdentifier(strIdentifier))
                {
                    strResult = strIdentifier;
                }
                else
                {
                    strResult =
                        m_csProvider.CreateValidIdentifier(strIdentifier);
                }
                return strResult;
            }

            public override string GetBeginNamespace(string strNamespace)
            {
                // Doubled braces in the format string emit one literal brace, for example
                // namespace Foo.Bar {.
                return string.Format("namespace {0} {{", strNamespace);
            }

            public override string GetEndNamespace()
            {
                return "}";
            }

            public override string CodeBehindExtension {
                get {
                    return ".cs";
                }
            }

            public override string MarkupExtension {
                get {
                    return ".aspx";
                }
            }
        }
        #endregion

        #region TemplateParserNode.HelperForVB
        /// <summary>
        /// Does not override GetBeginNamespace or GetEndNamespace, so VB output gets the empty
        /// strings from TemplateHelper.
        /// </summary>
        private class HelperForVB : TemplateHelper
        {
            private VBCodeProvider m_vbProvider = null;

            public HelperForVB(Application app)
                : base (app)
            {
                m_vbProvider = new VBCodeProvider();
            }

            protected HelperForVB(HelperForVB helper)
                :base (helper)
            {
                // As in the C# helper, each copy creates its own provider so that Dispose on one
                // copy does not affect another.
                m_vbProvider = new VBCodeProvider();
            }

            public override void Dispose()
            {
                if (m_vbProvider != null)
                {
                    m_vbProvider.Dispose();
                    m_vbProvider = null;
                }
                base.Dispose();
            }

            public override object Clone()
            {
                HelperForVB cloneHelper = new HelperForVB(this);
                return cloneHelper;
            }

            /// <summary>
            /// Same pass-through-or-repair logic as the C# helper, applied with VB identifier
            /// rules.
            /// </summary>
            public override string GetValidIdentifier(string strIdentifier)
            {
                string strResult;
                if (m_vbProvider.IsValidIdentifier(strIdentifier))
                {
                    strResult = strIdentifier;
                }
                else
                {
                    strResult =
                        m_vbProvider.CreateValidIdentifier(strIdentifier);
                }
                return strResult;
            }

            /// <summary>
            /// Code-behind files use the VB extension, while the markup extension stays the same as
            /// for C#.
            /// </summary>
            public override string CodeBehindExtension {
                get {
                    return ".vb";
                }
            }

            public override string MarkupExtension {
                get {
                    return ".aspx";
                }
            }
        }
        #endregion
        #endregion
    }
}

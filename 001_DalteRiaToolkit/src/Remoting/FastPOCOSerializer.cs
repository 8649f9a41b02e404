using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Reflection;
using DalteRia;
using DalteRia.Remoting;
using System.Text;
using System.IO;

namespace DalteRia.Toolkit.Remoting
{
    /// <summary>
    /// Every public entry point resolves the defaults, fetches a shared generated serializer from
    /// FindSerializer and forwards the call to it. This object keeps only the default binder, the
    /// default converters and its own list of compiler references.
    /// </summary>
    public class FastPOCOSerializer : IPocoSerializer {
        /// <summary>
        /// Tree serializers compiled so far, keyed by DictEntry and shared by every instance in the
        /// AppDomain. FindSerializer locks this dictionary for the whole lookup, including any
        /// compilation the lookup triggers.
        /// </summary>
        private static Dictionary<DictEntry,SerializerType> m_dictRSTSerializer = new Dictionary<DictEntry,SerializerType>(64);
        /// <summary>
        /// Single-rowset serializers are kept apart from the tree cache. A DictEntry holds only the
        /// definition name, so a tree and a rowset with the same name, POCO type, binder and flags
        /// would produce equal keys in one dictionary.
        /// </summary>
        private static Dictionary<DictEntry,SerializerType> m_dictRSSerializer = new Dictionary<DictEntry,SerializerType>(64);
        /// <summary>
        /// Per-instance reference list for the compiler. Compiled types are cached statically, so a
        /// serializer already built by another instance is reused even when this list holds extra
        /// assemblies added through AddCompilationAssemly.
        /// </summary>
        List<string> m_listCompilationAssembly;
        /// <summary>
        /// One binder per prefix triple. DictEntry compares binders by reference, so handing out
        /// the same PocoMemberBinderDefault for equal prefixes lets separate FastPOCOSerializer
        /// instances share cache entries instead of compiling again.
        /// </summary>
        private static Dictionary<string,PocoMemberBinderDefault> m_dictPocoMemberBinder = new Dictionary<string,PocoMemberBinderDefault>(4);
        /// <summary>
        /// Binder used when a call passes null. It is never null after construction, because the
        /// main constructor substitutes the shared "rs","fld","sta" binder.
        /// </summary>
        private IPocoMemberBinder       m_pocoMemberBinderDefault;
        /// <summary>
        /// May stay null. Each call substitutes it for a null argument. Whether the converter that
        /// results is null decides which code flavour is generated and which cache entry is used.
        /// </summary>
        private IPocoValueConverter     m_pocoValueConverterDefault;
        private IPocoStateConverter     m_pocoStateConverterDefault;

        /// <summary>
        /// Only the binder gets a fallback here. A null default converter stays null, and calls
        /// that also pass null then run serializers generated without converter calls.
        /// </summary>
        public FastPOCOSerializer(IPocoMemberBinder pocoMemberBinderDefault, IPocoValueConverter pocoValueConverterDefault, IPocoStateConverter pocoStateConverterDefault) {

            if(pocoMemberBinderDefault == null) {
                // Same prefixes as the parameterless constructor, so both paths end up with the
                // one cached binder object for "rs,fld,sta".
                pocoMemberBinderDefault = GetPocoMemberDefault("rs", "fld", "sta");
            }
            m_pocoMemberBinderDefault = pocoMemberBinderDefault;
            m_pocoValueConverterDefault = pocoValueConverterDefault;
            m_pocoStateConverterDefault = pocoStateConverterDefault;
            m_listCompilationAssembly = new List<string>(16);
            // The generated code names types from System and from the rowset library (Rowset,
            // RowsetBulkCopy, FieldDef). It also names this assembly through POCORowsetSerializer.
            // The POCO's own assembly is appended per compilation in CreateSerializerType.
            m_listCompilationAssembly.Add("System.dll");
            m_listCompilationAssembly.Add("System.Runtime.Serialization.dll");
            m_listCompilationAssembly.Add(typeof(Rowset).Assembly.Location);
            m_listCompilationAssembly.Add(typeof(FastPOCOSerializer).Assembly.Location);
        }
        public FastPOCOSerializer(IPocoMemberBinder pocoMemberBinderDefault) : this(pocoMemberBinderDefault, null, null) {
        }
        /// <summary>
        /// Prefixes are resolved through the shared binder cache, so two instances built with the
        /// same three strings hold the same binder object and therefore hit the same serializer
        /// cache entries.
        /// </summary>
        public FastPOCOSerializer(string strDefaultRowsetPrefix, string strDefaultFldValuePrefix, string strDefaultFldStatePrefix) : this(GetPocoMemberDefault(strDefaultRowsetPrefix, strDefaultFldValuePrefix, strDefaultFldStatePrefix)) {
        }
        public FastPOCOSerializer() : this("rs", "fld", "sta") {
        }

        /// <summary>
        /// Returns the cached binder for the three prefixes and creates it on first use. The key
        /// joins the prefixes with commas, so "rs", "fld", "sta" give the key "rs,fld,sta".
        /// </summary>
        private static PocoMemberBinderDefault GetPocoMemberDefault(string strRowsetPrefix, string strFieldValuePrefix, string strFieldStatePrefix) {
            string                      strCombineParam;
            PocoMemberBinderDefault     pocoMemberDefault;

            strCombineParam = strRowsetPrefix + "," + strFieldValuePrefix + "," + strFieldStatePrefix;
            if(!m_dictPocoMemberBinder.TryGetValue(strCombineParam, out pocoMemberDefault)) {
                pocoMemberDefault = new PocoMemberBinderDefault(strRowsetPrefix, strFieldValuePrefix, strFieldStatePrefix);
                m_dictPocoMemberBinder.Add(strCombineParam, pocoMemberDefault);
            }
            return(pocoMemberDefault);
        }

        /// <summary>
        /// Affects only compilations started later by this instance. Duplicates are found by exact,
        /// case-sensitive string comparison of the given path.
        /// </summary>
        public void AddCompilationAssemly(string strAssembly) {
            if(!m_listCompilationAssembly.Contains(strAssembly)) {
                m_listCompilationAssembly.Add(strAssembly);
            }
        }

        /// <summary>
        /// Opens the namespace of a tree serializer source; the matching closing brace is appended
        /// after the tree class. Literal braces in this and the other templates are doubled because
        /// they pass through string.Format or AppendFormat.
        /// </summary>
        private static string m_strCodeStart = 
@"
namespace {0} {{
";

        /// <summary>
        /// Start of the one-rowset RC1 class: {0} is the POCO's qualified name with dots turned
        /// into underscores and {1} the qualified name. It opens LoadLineFromObjectImpl, which
        /// copies one POCO into the bulk copy arrays, and casts the argument with as, so an object
        /// of another type becomes null.
        /// </summary>
        private static string m_strRowsetSerializerPart1A = 
@"
    public class {0}SerializerRC1 : DalteRia.Toolkit.Remoting.FastPOCOSerializer.POCORowsetSerializer<{1}> {{

        public override void InitBulkCopy(DalteRia.RowsetDef rsDef) {{
            m_bulkCopy = new DalteRia.RowsetBulkCopy(rsDef);
        }}

        public override DalteRia.ErrorCode LoadLineFromObjectImpl(DalteRia.Rowset rowset, object objPoco, bool bAddLine, out bool bSelectedLine, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            DalteRia.ErrorCode     eRetVal;
            DalteRia.LineState     eLineState;
            string[]            fldValues;
            DalteRia.FldState[]    fldStates;
            DalteRia.FieldDef[]    fldDefs;
            {1} poco; 
    
            poco            = objPoco as {1};
";

        /// <summary>
        /// Load-side line-state variants, chosen by GenerateRowsetSerializer from two questions:
        /// does the POCO have a line-state member, and is there a state converter. This one is for
        /// a converter without a member, so the converter reads the state from the whole object.
        /// </summary>
        private static string m_strRowsetSerializerPart1BNoLineStateCnv = 
@"            eLineState      = pocoStateConverter.GetPocoLineState(poco, out bSelectedLine);
";
        /// <summary>
        /// No line-state member and no converter: every loaded line is marked sdLineOld and never
        /// reported as selected.
        /// </summary>
        private static string m_strRowsetSerializerPart1BNoLineStateNoCnv = 
@"            eLineState      = DalteRia.LineState.sdLineOld;
            bSelectedLine   = false;
";
        /// <summary>
        /// Line-state member plus converter: the converter turns the member's value into a
        /// LineState and the selection flag.
        /// </summary>
        private static string m_strRowsetSerializerPart1BLineStateCnv = 
@"            eLineState      = pocoStateConverter.CnvToRowsetLineState(poco.{0}, out bSelectedLine);
";
        /// <summary>
        /// Line-state member without converter: the member is a packed integer. The low two bits
        /// are the line state and bit value 4 is the selection. For example 6 gives bSelectedLine
        /// true and state (LineState)2.
        /// </summary>
        private static string m_strRowsetSerializerPart1BLineStateNoCnv = 
@"            bSelectedLine   = ((poco.{0} & 4) != 0);
            eLineState      = (DalteRia.LineState)(poco.{0} & 3);
";

        /// <summary>
        /// Takes the bulk copy's arrays for the line being built. The per-field fldValues/fldStates
        /// assignments from the Rowset* templates follow, then Part2A adds or sets the line.
        /// </summary>
        private static string m_strRowsetSerializerPart1C =
@"            fldValues       = m_bulkCopy.FieldValues;
            fldStates       = m_bulkCopy.FieldStates;
            fldDefs         = m_bulkCopy.FieldDefs;
";

        /// <summary>
        /// POCO-side templates (the POCOAssign names) run in SaveLineToObjectImpl and copy rowset
        /// text into members; {0} is the field index and {1} the member name. A string member
        /// receives the raw field text unchanged.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssign1 = 
@"            poco.{1} = fldValues[{0}];
";

        /// <summary>
        /// Guid members are built from the field text with the Guid string constructor; only the
        /// nullable variant below maps empty text to null.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignGuid =
@"            poco.{1} = new System.Guid(fldValues[{0}]);
";

        /// <summary>
        /// Empty or null field text becomes a null Guid?; any other text is parsed.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignGuidNullable =
@"            poco.{1} = System.String.IsNullOrEmpty(fldValues[{0}]) ? (System.Guid?)null : new System.Guid(fldValues[{0}]);
";

        /// <summary>
        /// Converter variant: {2} is the member's type name as produced by GetTypeName. It is used
        /// both for the cast and in typeof, so the converter knows the target type.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignCnv = 
@"            poco.{1} = ({2})pocoValueConverter.CnvFromFldValue(fldDefs[{0}], fldValues[{0}], typeof({2}));
";

        /// <summary>
        /// Booleans are stored as integer text. Any non-zero integer reads as true, so "2" gives
        /// true, while text that is not an integer makes Int32.Parse throw.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignBool = 
@"            poco.{1} = (System.Int32.Parse(fldValues[{0}]) != 0);
";

        private static string m_strRowsetSerializePOCOAssignBoolNullable = 
@"            poco.{1} = System.String.IsNullOrEmpty(fldValues[{0}]) ? (bool?)null : (System.Int32.Parse(fldValues[{0}]) != 0);
";

        /// <summary>
        /// Numeric members: {2} is the type's full name and {3} the invariant number format, so
        /// parsing does not depend on the thread culture.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignValue =
@"            poco.{1} = {2}.Parse(fldValues[{0}], {3});
";

        /// <summary>
        /// {2} is the quoted pattern chosen from the field type. ParseExact with AllowWhiteSpaces
        /// accepts surrounding blanks but no other layout than that pattern.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignDateTime =
@"            poco.{1} = System.DateTime.ParseExact(fldValues[{0}], {2}, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
";

        /// <summary>
        /// Empty text yields null. For {2} = System.Int32 the line reads (System.Int32?)null :
        /// System.Int32.Parse(fldValues[i], ...).
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignNullableValue =
@"            poco.{1} = System.String.IsNullOrEmpty(fldValues[{0}]) ? ({2}?)null : {2}.Parse(fldValues[{0}], {3});
";

        private static string m_strRowsetSerializePOCOAssignNullableDateTime =
@"            poco.{1} = System.String.IsNullOrEmpty(fldValues[{0}]) ? (System.DateTime?)null : System.DateTime.ParseExact(fldValues[{0}], {2}, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
";

        /// <summary>
        /// Field state without converter: the FldState enum is stored in the member as its integer
        /// value.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssign2 = 
@"            poco.{1} = (int)fldStates[{0}];
";

        /// <summary>
        /// No state member but a state converter: the converter receives the whole POCO and the
        /// FieldDef and stores the state wherever it chooses.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssign2NoStateCnv = 
@"            pocoStateConverter.SetPocoFldState(poco, fldDefs[{0}], fldStates[{0}]);
";
        /// <summary>
        /// State member with converter: {2} is the member type name, used to cast the converter's
        /// result.
        /// </summary>
        private static string m_strRowsetSerializePOCOAssignCnv2 = 
@"            poco.{1} = ({2})pocoStateConverter.CnvFromFldState(fldStates[{0}]);
";

        /// <summary>
        /// Rowset-side templates (the RowsetAssign names) run in LoadLineFromObjectImpl and copy
        /// members into fldValues/fldStates. Each one is the inverse of the POCO-side template of
        /// the same kind.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssign1 = 
@"            fldValues[{0}]    = poco.{1};
";
        /// <summary>
        /// Guid.ToString() with no format writes the text that the Guid string constructor on the
        /// save side reads back.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignGuid = 
@"            fldValues[{0}]    = poco.{1}.ToString();
";
        /// <summary>
        /// A null Guid? is written as empty text, which the nullable POCO-side template reads back
        /// as null.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignGuidNullable = 
@"            fldValues[{0}]    = poco.{1} == null ? """" : poco.{1}.ToString();
";
        private static string m_strRowsetSerializerRowsetAssignCnv = 
@"            fldValues[{0}]    = pocoValueConverter.CnvToFldValue(fldDefs[{0}], poco.{1});
";
        /// <summary>
        /// Writes "1" or "0", matching the Int32.Parse != 0 read on the save side.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignBool = 
@"            fldValues[{0}]    = poco.{1} ? ""1"" : ""0"";
";
        /// <summary>
        /// Three-way mapping: true gives "1", false "0", and null empty text.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignBoolNullable = 
@"            fldValues[{0}]    = poco.{1}.HasValue ? (poco.{1}.Value ? ""1"" : ""0"") : """";
";
        /// <summary>
        /// {2} is the argument list prepared by GetFormatStringForType: the invariant number format
        /// for numbers, or a quoted date pattern plus the invariant date format for DateTime.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignValue = 
@"            fldValues[{0}]    = poco.{1}.ToString({2});
";
        /// <summary>
        /// Null writes empty text; a value is formatted exactly like the non-nullable case.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignNullableValue = 
@"            fldValues[{0}]    = poco.{1}.HasValue ? poco.{1}.Value.ToString({2}) : """";
";

        /// <summary>
        /// State member without converter: the integer member is cast straight to FldState, and a
        /// C# enum cast accepts any integer.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssign2 = 
@"            fldStates[{0}]    = (DalteRia.FldState)poco.{1};
";

        /// <summary>
        /// State member with converter: the converter maps the member value to a FldState.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignCnv2 = 
@"            fldStates[{0}]    = pocoStateConverter.CnvToFldState(poco.{1});
";
        /// <summary>
        /// Used when a field has no value member: loading writes empty text for that field.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignEmpty1 = 
@"            fldValues[{0}]    = """";
";
        /// <summary>
        /// No state member, converter present: the converter computes the field state from the
        /// whole POCO.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignEmpty2Cnv = 
@"            fldStates[{0}]    = pocoStateConverter.GetPocoFldState(poco, fldDefs[{0}]);
";
        /// <summary>
        /// No state member and no converter: the field state is set to sdFldStateAuto.
        /// </summary>
        private static string m_strRowsetSerializerRowsetAssignEmpty2NoCnv = 
@"            fldStates[{0}]    = DalteRia.FldState.sdFldStateAuto;
";

        /// <summary>
        /// Closes LoadLineFromObjectImpl. bAddLine true appends through AddLine; false calls
        /// SetLine, which is the single-line path in LoadRowsetFromObjects. The bulk copy's
        /// ErrorCode is returned. The template then opens SaveLineToObjectImpl, with {0} as the
        /// qualified POCO type.
        /// </summary>
        private static string m_strRowsetSerializerPart2A =
@"            if (bAddLine) {{  
                eRetVal         = m_bulkCopy.AddLine(eLineState);
            }} else {{
                eRetVal         = m_bulkCopy.SetLine(eLineState);
            }}
            return(eRetVal);
        }}

        public override void SaveLineToObjectImpl(DalteRia.Rowset rowset, int iLineIndex, bool bSelected, object objPoco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            string[]            fldValues;
            DalteRia.FldState[]    fldStates;
            DalteRia.FieldDef[]    fldDefs;
            {0} poco; 
    
            poco             = objPoco as {0};
";

        /// <summary>
        /// Save-side line state with member and converter: the converter builds the member value
        /// from the line state and the selection flag; {1} is the member type name for the cast.
        /// </summary>
        private static string m_strRowsetSerializerPart2BLineStateCnv = 
@"            poco.{0} = ({1})pocoStateConverter.CnvFromRowsetLineState(rowset.ThisLineState(iLineIndex), bSelected);
";

        /// <summary>
        /// No line-state member but a converter: the converter stores line state and selection on
        /// the whole POCO. With neither member nor converter, no save-side line-state code is
        /// emitted at all.
        /// </summary>
        private static string m_strRowsetSerializerPart2BNoLineStateCnv = 
@"            pocoStateConverter.SetPocoLineState(poco, rowset.ThisLineState(iLineIndex), bSelected);
";

        /// <summary>
        /// Member without converter: adds WebServicesUtil.LineStateSelected to the line state when
        /// bSelected is true. Callers pass true only for the line that was current when the save
        /// began.
        /// </summary>
        private static string m_strRowsetSerializerPart2BLineStateNoCnv =
@"            poco.{0} = ({1})(rowset.ThisLineState(iLineIndex)  + (bSelected ? DalteRia.Remoting.WebServicesUtil.LineStateSelected : 0));
";
        /// <summary>
        /// CopyLineToArray has to run before the arrays are read, because it fills them with the
        /// requested line's values and states. The POCO-side assignments follow.
        /// </summary>
        private static string m_strRowsetSerializerPart2C =
@"            m_bulkCopy.CopyLineToArray(iLineIndex);
            fldValues        = m_bulkCopy.FieldValues;
            fldStates        = m_bulkCopy.FieldStates;
            fldDefs          = m_bulkCopy.FieldDefs;
";

        /// <summary>
        /// Closes SaveLineToObjectImpl. An RC1 class handles a single rowset, so its LoadChild and
        /// SaveChild do nothing; child rowsets are handled by the RC2 wrapper.
        /// </summary>
        private static string m_strRowsetSerializerEnd =
@"        }}

        protected override DalteRia.ErrorCode LoadChild(DalteRia.Rowset rowset, DalteRia.Remoting.WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, bool bForceValidation, object poco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            return(DalteRia.ErrorCode.sdNoErr);
        }}

        protected override void SaveChild(DalteRia.Rowset rowset, DalteRia.Remoting.WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, DalteRia.Remoting.WebServicesUtil.LineTypes eLineTypes, object poco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
        }}
    }}
";

        /// <summary>
        /// Start of the RC2 wrapper for one POCO type. {0} is the underscored qualified name, {1}
        /// and {3} the qualified name, {2} the underscored name of the RC1 class it instantiates,
        /// and {4} the short type name that names the m_ser field.
        /// </summary>
        private static string m_strNodeSerializerBegin =
@"
    public class {0}SerializerRC2 : DalteRia.Toolkit.Remoting.FastPOCOSerializer.POCORowsetSerializer<{1}> {{
        private DalteRia.Toolkit.Remoting.FastPOCOSerializer.POCORowsetSerializer<{3}>    m_ser{4} = new {2}SerializerRC1();
";
        /// <summary>
        /// One field per bound child rowset, holding that child type's RC2 wrapper and named m_ser
        /// plus the child's short type name.
        /// </summary>
        private static string m_strNodeSerializerFieldChilds = 
@"        private DalteRia.Toolkit.Remoting.FastPOCOSerializer.POCORowsetSerializer<{1}> m_ser{2} = new {0}SerializerRC2();
";

        /// <summary>
        /// The wrapper builds its bulk copy through the RC1 instance and then shares that same
        /// RowsetBulkCopy object. Line loads and saves forwarded to RC1 therefore use the arrays
        /// that the wrapper's base class starts and ends.
        /// </summary>
        private static string m_strNodeSerializerPart1 =
@"
        public override void InitBulkCopy(DalteRia.RowsetDef rowsetDef) {{
            m_ser{1}.InitBulkCopy(rowsetDef);
            m_bulkCopy = m_ser{1}.m_bulkCopy;
        }}

        public override DalteRia.ErrorCode LoadLineFromObjectImpl(DalteRia.Rowset rowset, object objPoco, bool bAddLine, out bool bSelectedLine, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
             return(m_ser{1}.LoadLineFromObjectImpl(rowset, objPoco as {0}, bAddLine, out bSelectedLine, pocoValueConverter, pocoStateConverter));
        }}

        public override void SaveLineToObjectImpl(DalteRia.Rowset rowset, int iLineIndex, bool bSelected, object objPoco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            m_ser{1}.SaveLineToObjectImpl(rowset, iLineIndex, bSelected, objPoco as {0}, pocoValueConverter, pocoStateConverter);
        }}
";
        /// <summary>
        /// Used when no child node is bound to a member, so the wrapper loads and saves only its
        /// own lines.
        /// </summary>
        private static string m_strNodeSerializerNoChild =
@"
        protected override DalteRia.ErrorCode LoadChild(DalteRia.Rowset rowset, DalteRia.Remoting.WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, bool bForceValidation, object poco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            return(DalteRia.ErrorCode.sdNoErr);
        }}

        protected override void SaveChild(DalteRia.Rowset rowset, DalteRia.Remoting.WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, DalteRia.Remoting.WebServicesUtil.LineTypes eLineTypes, object poco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
        }}
";
        /// <summary>
        /// Opens LoadChild. Each per-child block below runs only while no error has occurred, and
        /// only when iChildId is -1 (all children) or equals that child's id.
        /// </summary>
        private static string m_strNodeSerializerPart2 = 
@"
        protected override DalteRia.ErrorCode LoadChild(DalteRia.Rowset rowset, DalteRia.Remoting.WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, bool bForceValidation, object poco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            DalteRia.ErrorCode     eRetVal = DalteRia.ErrorCode.sdNoErr;
            DalteRia.Rowset        rowsetChild;
            {0} pocoParent;

            pocoParent = poco as {0};
";
        /// <summary>
        /// Collection member. A null collection marks the child rowset as unread for this line, an
        /// empty one leaves the child untouched, and a non-empty one replaces the child's lines
        /// (bAppend false). {0} is the ChildId, {1} the child's short type name and {2} the member
        /// name.
        /// </summary>
        private static string m_strNodeSerializerPerChild1Col =
@"            if (eRetVal == DalteRia.ErrorCode.sdNoErr && (iChildId == -1 || iChildId == {0})) {{
                if (pocoParent.{2} != null) {{
                    if (pocoParent.{2}.Count != 0) {{
                        rowsetChild = rowset.GetChild({0} /* iChildIndex */, iLineIndex, false /* bReadChild */, false /*bSelectChild*/);
                        if (rowsetChild != null) {{
                            eRetVal = m_ser{1}.LoadRowsetFromObjects(rowsetChild,
                                                                     context,
                                                                     bExtValue,
                                                                     false /* bAppend */,
                                                                     bForceValidation,
                                                                     pocoParent.{2},
                                                                     pocoValueConverter,
                                                                     pocoStateConverter);
                        }}
                    }}
                }} else {{
                    rowset.SetChildUnreadState({0} /* iChildIndex */, iLineIndex, true /*bAsUnread*/);
                }}
            }}
";
        /// <summary>
        /// Single-object member: null leaves the child untouched. Otherwise the object goes through
        /// the single-POCO overload, which wraps it in a one-item list.
        /// </summary>
        private static string m_strNodeSerializerPerChild1NoCol =
@"            if (eRetVal == DalteRia.ErrorCode.sdNoErr && (iChildId == -1 || iChildId == {0})) {{
                if (pocoParent.{2} != null) {{
                    rowsetChild = rowset.GetChild({0} /* iChildIndex */, iLineIndex, false /* bReadChild */, false /*bSelectChild*/);
                    if (rowsetChild != null) {{
                        eRetVal = m_ser{1}.LoadRowsetFromObjects(rowsetChild,
                                                                 context,
                                                                 bExtValue,
                                                                 false /* bAppend */,
                                                                 bForceValidation,
                                                                 pocoParent.{2},
                                                                 pocoValueConverter,
                                                                 pocoStateConverter);
                    }}
                }}
            }}
";
        /// <summary>
        /// Closes LoadChild with the first error seen, or sdNoErr, and opens SaveChild.
        /// </summary>
        private static string m_strNodeSerializerPart3 =
@"            return(eRetVal);
        }}

        protected override void SaveChild(DalteRia.Rowset rowset, DalteRia.Remoting.WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, DalteRia.Remoting.WebServicesUtil.LineTypes eLineTypes, object poco, DalteRia.Remoting.IPocoValueConverter pocoValueConverter, DalteRia.Remoting.IPocoStateConverter pocoStateConverter) {{
            DalteRia.Rowset        rowsetChild;
            {0} pocoParent;

            pocoParent = poco as {0};
";
        /// <summary>
        /// Collection member save: the collection already held by the member is cleared and
        /// refilled by SaveRowsetToObjects, so the member must hold a collection object beforehand.
        /// When the child rowset is missing, the member is set to null. {2} is the child's short
        /// type name and {3} the member name.
        /// </summary>
        private static string m_strNodeSerializerPerChild2Col =
@"            if (iChildId == -1 || iChildId == {0}) {{
                rowsetChild = rowset.GetChild({0} /* iChildIndex */, iLineIndex, false /* bReadChild */, false /*bSelectChild*/);
                if (rowsetChild != null) {{
                    m_ser{2}.SaveRowsetToObjects(rowsetChild, context, bExtValue, eLineTypes, pocoParent.{3}, pocoValueConverter, pocoStateConverter);
                    if (pocoStateConverter != null) {{
                        pocoStateConverter.SetPocoParentState(pocoParent, pocoParent.{3});
                    }}
                }} else {{
                    pocoParent.{3} = null;
                }}
            }}
";
        /// <summary>
        /// Single-object save goes through a local because the out overload needs a variable. The
        /// member gets the first saved line's object, or null when the child has no lines or is
        /// missing.
        /// </summary>
        private static string m_strNodeSerializerPerChild2NoCol =
@"            if (iChildId == -1 || iChildId == {0}) {{
                rowsetChild = rowset.GetChild({0} /* iChildIndex */, iLineIndex, false /* bReadChild */, false /*bSelectChild*/);
                if (rowsetChild != null) {{
                    {4} pocoChild;
                    m_ser{2}.SaveRowsetToObjects(rowsetChild, context, bExtValue, eLineTypes, out pocoChild, pocoValueConverter, pocoStateConverter);
                    pocoParent.{3} = pocoChild;
                }} else {{
                    pocoParent.{3} = null;
                }}
            }}
";
        /// <summary>
        /// Closes SaveChild. It is appended with Append rather than AppendFormat, which is why its
        /// brace is written single.
        /// </summary>
        private static string m_strNodeSerializerPart4 =
@"        }
";

        /// <summary>
        /// Tree class for a root object: {0} class name, {1} POCO type, {3} prefix of the root RC2
        /// class, {5} the member bound to the top rowset, {6} "out " when that member is not a
        /// collection. Only the single-object load and save are implemented. With "out ", poco.{5}
        /// becomes an out argument, which C# accepts for a field but not for a property.
        /// </summary>
        private static string m_strRSTSerializerFromObj =
@"  
    public class {0} : DalteRia.Toolkit.Remoting.FastPOCOSerializer.POCORowsetTreeSerializer<{1}> {{
        private {3}SerializerRC2 m_serRoot = new {3}SerializerRC2();

        protected override DalteRia.ErrorCode LoadRowsetTreeFromObject(DalteRia.Rowset                                        rowset,
                                                                    DalteRia.Remoting.WebServicesUtil.SerializationContext context, 
                                                                    bool                                                bExtValue, 
                                                                    bool                                                bAppend,
                                                                    bool                                                bForceValidation, 
                                                                    {1} poco,
                                                                    DalteRia.Remoting.IPocoValueConverter                  pocoValueConverter,
                                                                    DalteRia.Remoting.IPocoStateConverter                  pocoStateConverter) {{
            DalteRia.ErrorCode eRetVal;

            eRetVal = m_serRoot.LoadRowsetFromObjects(rowset,
                                                      context,
                                                      bExtValue,
                                                      bAppend,
                                                      bForceValidation,
                                                      poco.{5},
                                                      pocoValueConverter,
                                                      pocoStateConverter);
            return(eRetVal);
        }}

        protected override DalteRia.ErrorCode LoadRowsetTreeFromObjects(DalteRia.Rowset                                           rowset,
                                                                     DalteRia.Remoting.WebServicesUtil.SerializationContext    context, 
                                                                     bool                                                   bExtValue, 
                                                                     bool                                                   bAppend,
                                                                     bool                                                   bForceValidation, 
                                                                     System.Collections.Generic.ICollection<{1}> colPoco,
                                                                     DalteRia.Remoting.IPocoValueConverter                     pocoValueConverter,
                                                                     DalteRia.Remoting.IPocoStateConverter                     pocoStateConverter) {{
            throw new System.NotImplementedException();
        }}

        protected override void SaveRowsetTreeToObject(DalteRia.Rowset                                         rowset,
                                                       DalteRia.Remoting.WebServicesUtil.SerializationContext  context,
                                                       bool                                                 bExtValue,
                                                       DalteRia.Remoting.WebServicesUtil.LineTypes             eLineTypes,
                                                       {1} poco,
                                                       DalteRia.Remoting.IPocoValueConverter                   pocoValueConverter,
                                                       DalteRia.Remoting.IPocoStateConverter                   pocoStateConverter) {{
            m_serRoot.SaveRowsetToObjects(rowset, context, bExtValue, eLineTypes, {6}poco.{5}, pocoValueConverter, pocoStateConverter);
        }}

        protected override void SaveRowsetTreeToObjects(DalteRia.Rowset                                        rowset,
                                                        DalteRia.Remoting.WebServicesUtil.SerializationContext context,
                                                        bool                                                bExtValue,
                                                        DalteRia.Remoting.WebServicesUtil.LineTypes            eLineTypes,
                                                        System.Collections.Generic.ICollection<{1}> colPoco,
                                                        DalteRia.Remoting.IPocoValueConverter                  pocoValueConverter,
                                                        DalteRia.Remoting.IPocoStateConverter                  pocoStateConverter) {{
            throw new System.NotImplementedException();
        }}
    }}
";

        /// <summary>
        /// Tree class whose top rowset maps directly onto a collection of {1}: the root RC2
        /// receives colPoco itself. Only the collection load and save are implemented; the
        /// single-object variants throw NotImplementedException.
        /// </summary>
        private static string m_strRSTSerializerFromCol =
@"  
    public class {0} : DalteRia.Toolkit.Remoting.FastPOCOSerializer.POCORowsetTreeSerializer<{1}> {{
        private {3}SerializerRC2 m_serRoot = new {3}SerializerRC2();

        protected override DalteRia.ErrorCode LoadRowsetTreeFromObject(DalteRia.Rowset                                        rowset,
                                                                    DalteRia.Remoting.WebServicesUtil.SerializationContext context,
                                                                    bool                                                bExtValue,
                                                                    bool                                                bAppend,
                                                                    bool                                                bForceValidation,
                                                                    {1} poco,
                                                                    DalteRia.Remoting.IPocoValueConverter                  pocoValueConverter,
                                                                    DalteRia.Remoting.IPocoStateConverter                  pocoStateConverter) {{
            throw new System.NotImplementedException();
        }}

        protected override DalteRia.ErrorCode LoadRowsetTreeFromObjects(DalteRia.Rowset                                           rowset,
                                                                     DalteRia.Remoting.WebServicesUtil.SerializationContext    context,
                                                                     bool                                                   bExtValue,
                                                                     bool                                                   bAppend,
                                                                     bool                                                   bForceValidation,
                                                                     System.Collections.Generic.ICollection<{1}> colPoco,
                                                                     DalteRia.Remoting.IPocoValueConverter                     pocoValueConverter,
                                                                     DalteRia.Remoting.IPocoStateConverter                     pocoStateConverter) {{
            DalteRia.ErrorCode eRetVal;

            eRetVal = m_serRoot.LoadRowsetFromObjects(rowset,
                                                      context,
                                                      bExtValue,
                                                      bAppend,
                                                      bForceValidation,
                                                      colPoco,
                                                      pocoValueConverter,
                                                      pocoStateConverter);
            return(eRetVal);
        }}

        protected override void SaveRowsetTreeToObject(DalteRia.Rowset                                         rowset,
                                                       DalteRia.Remoting.WebServicesUtil.SerializationContext  context,
                                                       bool                                                 bExtValue,
                                                       DalteRia.Remoting.WebServicesUtil.LineTypes             eLineTypes,
                                                       {1} poco,
                                                       DalteRia.Remoting.IPocoValueConverter                   pocoValueConverter,
                                                       DalteRia.Remoting.IPocoStateConverter                   pocoStateConverter) {{
            throw new System.NotImplementedException();
        }}

        protected override void SaveRowsetTreeToObjects(DalteRia.Rowset                                        rowset,
                                                        DalteRia.Remoting.WebServicesUtil.SerializationContext context,
                                                        bool                                                bExtValue,
                                                        DalteRia.Remoting.WebServicesUtil.LineTypes            eLineTypes,
                                                        System.Collections.Generic.ICollection<{1}> colPoco,
                                                        DalteRia.Remoting.IPocoValueConverter                  pocoValueConverter,
                                                        DalteRia.Remoting.IPocoStateConverter                  pocoStateConverter) {{
            m_serRoot.SaveRowsetToObjects(rowset,
                                          context,
                                          bExtValue,
                                          eLineTypes,
                                          colPoco,
                                          pocoValueConverter,
                                          pocoStateConverter);
        }}
    }}
";

        // class for information stored in the CLR Serializer Dictionary
        private class SerializerType {
            /// <summary>
            /// Compiled serializer type for one cache key. UpdateSerializer replaces it when the
            /// application's definitions change.
            /// </summary>
            private Type                m_typeSerializer;
            /// <summary>
            /// True when every bound value member is a string. FindSerializer refuses
            /// external-value calls when it is false.
            /// </summary>
            public bool                 m_bCanBeUsedWithExtValue;
            /// <summary>
            /// Instances of the compiled type, one per live Application, matched by reference.
            /// </summary>
            private List<SerializerEntry> m_listSerializer;
            /// <summary>
            /// Application ModificationDate captured at compile time. Any difference, not only a
            /// later date, makes IsUpToDate return false.
            /// </summary>
            private string              m_strLastModifDate;

            // a class for a dictionary entry per application
            private class SerializerEntry {
                public object           m_serializer;
                /// <summary>
                /// A weak reference, so the cache does not keep an Application alive. Entries whose
                /// target is collected or detached are pruned in FindSerializer.
                /// </summary>
                public WeakReference    m_weakRefApp;
                public SerializerEntry(object ser, WeakReference weakRefApp) {
                    m_serializer = ser;
                    m_weakRefApp = weakRefApp;
                }
            }
            public SerializerType(Type typeSerializer, bool bCanBeUsedWithExtValue, string strLastModifDate) {
                m_typeSerializer = typeSerializer;
                m_bCanBeUsedWithExtValue = bCanBeUsedWithExtValue;
                m_strLastModifDate = strLastModifDate;
                m_listSerializer = new List<SerializerEntry>();
            }
            /// <summary>
            /// Exact string comparison with the stored date; a null stored date matches only a null
            /// current date.
            /// </summary>
            public bool IsUpToDate(Application app) {
                bool        bRetVal;
                string      modifDate;

                modifDate = app.ModificationDate;
                bRetVal = modifDate == m_strLastModifDate;
                return(bRetVal);
            }
            /// <summary>
            /// All per-application instances belong to the old type, so they are dropped; the next
            /// FindSerializer creates fresh ones from the new type.
            /// </summary>
            public void UpdateSerializer(Type typeSerializer, string strLastModifDate) {
                m_strLastModifDate = strLastModifDate;
                m_typeSerializer = typeSerializer;
                m_listSerializer.Clear();
            }
            /// <summary>
            /// Returns this application's instance, creating one with the parameterless constructor
            /// when none exists. Dead entries are gathered in a separate list and removed after the
            /// loop, because removing during foreach would invalidate the enumerator.
            /// </summary>
            public object FindSerializer(Application app) {
                ConstructorInfo               constInfo;
                object                        serializer;
                List<SerializerEntry>         weakRefsToClean = null;

                serializer = null;
                foreach(SerializerEntry iter in m_listSerializer) {
                    SerializerEntry serializerEntry = (SerializerEntry)iter;
                    Application app2 = serializerEntry.m_weakRefApp.Target as Application;
                    // Entries whose application was collected or detached are marked for removal.
                    // The scan stops at the first match, so dead entries after it remain until a
                    // later call reaches them.
                    if(app2 == null || app2.IsDetached) {
                        if(weakRefsToClean == null) {
                            weakRefsToClean = new List<SerializerEntry>();
                        }
                        weakRefsToClean.Add(serializerEntry);
                    } else if(app2 == app){
                        serializer = serializerEntry.m_serializer;
                        break;
                    }
                }
                if(weakRefsToClean != null) {
                    foreach(SerializerEntry item in weakRefsToClean) {
                        SerializerEntry serEntry = item;
                        m_listSerializer.Remove(serEntry);
                    }
                }
                // The generated classes declare no constructors, so each has the implicit public
                // parameterless one that GetConstructor finds here.
                if(serializer == null) {
                    constInfo = m_typeSerializer.GetConstructor(new Type[]{});
                    serializer = constInfo.Invoke(new object[]{});
                    m_listSerializer.Add(new SerializerEntry(serializer, new WeakReference(app)));
                }
                return(serializer);
            }
        }
        // entry for the CLR Serializer Dictionary
        private class DictEntry {
            /// <summary>
            /// Application identity as "SystemName,ProgramName,ConnectionName". Two Application
            /// objects with the same three names share a key and thus a compiled type, while
            /// SerializerType still keeps separate instances per Application object.
            /// </summary>
            public string               m_strAppId;
            public string               m_strName;
            public string               m_strTypeName;
            public IPocoMemberBinder    m_pocoMemberBinder;
            public bool                 m_bIsUsingValueConverter;
            public bool                 m_bIsUsingStateConverter;
            /// <summary>
            /// Separates the collection-rooted tree serializer from the object-rooted one for the
            /// same tree and type. Rowset keys always pass false.
            /// </summary>
            public bool                 m_bIsRSTToCollectionSerializer;
            public DictEntry(Application app, string strName, string strTypeName, IPocoMemberBinder pocoMemberBinder, bool bIsUsingValueConverter, bool bIsUsingStateConverter, bool bIsRSTToCollectionSerializer) {
                m_strAppId = app.SystemName + "," + app.ProgramName + "," + app.ConnectionName;
                m_strName = strName;
                m_strTypeName = strTypeName;
                m_pocoMemberBinder = pocoMemberBinder;
                m_bIsUsingValueConverter = bIsUsingValueConverter;
                m_bIsUsingStateConverter = bIsUsingStateConverter;
                m_bIsRSTToCollectionSerializer = bIsRSTToCollectionSerializer;
            }
            public override bool Equals(object obj) {
                bool        bRetVal;
                DictEntry   dictEntry;

                dictEntry = obj as DictEntry;
                if(dictEntry == null) {
                    bRetVal = false;
                } else {
                    // All seven members must match. The binder is compared with ==, which for this
                    // interface-typed field is a reference comparison.
                    bRetVal = dictEntry.m_strAppId == m_strAppId && dictEntry.m_strName == m_strName && dictEntry.m_strTypeName == m_strTypeName && dictEntry.m_pocoMemberBinder == m_pocoMemberBinder && dictEntry.m_bIsUsingValueConverter == m_bIsUsingValueConverter && dictEntry.m_bIsUsingStateConverter == m_bIsUsingStateConverter && dictEntry.m_bIsRSTToCollectionSerializer == m_bIsRSTToCollectionSerializer;
                }
                return(bRetVal);
            }
            public override int GetHashCode() {
                int iRetVal;
                // XOR of the string hashes, the binder hash and a distinct constant per true flag,
                // so keys that differ only in a flag hash differently. Equal keys always hash
                // equally, since equal binder references give equal hashes.
                iRetVal = m_strName.GetHashCode() ^ m_strTypeName.GetHashCode() ^ m_strAppId.GetHashCode() ^
                         (m_pocoMemberBinder == null ? 0 : m_pocoMemberBinder.GetHashCode()) ^  (m_bIsUsingStateConverter ? 123456: 0) ^ (m_bIsUsingValueConverter ? 6543210 : 0) ^ (m_bIsRSTToCollectionSerializer ? 4545 : 0);
                return(iRetVal);
            }
        }

        /// <summary>
        /// Base class of the generated RC1 and RC2 classes. It owns the loop over lines and the
        /// handling of SerializationContext, while the generated overrides move one line's fields
        /// and recurse into children.
        /// </summary>
        public abstract class POCORowsetSerializer<T> where T : class {
            /// <summary>
            /// The definition the bulk copy was built for. It is compared by reference, so
            /// InitBulkCopy runs again only when the rowset passed in uses a different RowsetDef
            /// object.
            /// </summary>
            private RowsetDef               m_rsDef;
            /// <summary>
            /// Public so that an RC2 wrapper can take over the bulk copy created by its RC1
            /// instance.
            /// </summary>
            public RowsetBulkCopy           m_bulkCopy;
            public abstract ErrorCode LoadLineFromObjectImpl(Rowset rowset, object objPoco, bool bAddLine, out bool bSelectedLine, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            public abstract void SaveLineToObjectImpl(Rowset rowset, int iLineIndex, bool bSelected, object objPoco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            /// <summary>
            /// An iChildId of -1 means all bound children; any other value restricts the call to
            /// that child.
            /// </summary>
            protected abstract ErrorCode LoadChild(Rowset rowset, WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, bool bForceValidation, object poco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            protected abstract void SaveChild(Rowset rowset, WebServicesUtil.SerializationContext context, int iChildId, int iLineIndex, bool bExtValue, WebServicesUtil.LineTypes eLinetypes, object poco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            public abstract void InitBulkCopy(RowsetDef rsDef);

            /// <summary>
            /// Loads POCOs into the rowset and, through LoadChild, into its children. Without a
            /// context every POCO becomes a line. With a context the call either passes through an
            /// ancestor rowset toward the target child or rewrites one given line of the target.
            /// Returns the first error code and stops there.
            /// </summary>
            public ErrorCode LoadRowsetFromObjects(Rowset rowset,
                                                          WebServicesUtil.SerializationContext context,
                                                          bool                  bExtValue,
                                                          bool                  bAppend,
                                                          bool                  bForceValidation,
                                                          ICollection<T>        colPoco,
                                                          IPocoValueConverter   pocoValueConverter,
                                                          IPocoStateConverter   pocoStateConverter) {
                ErrorCode                               eRetVal;
                int                                     iLine;
                bool                                    bSelectedLine;
                int                                     iLineToSelect;
                int                                     count;
                WebServicesUtil.SerializationContext.RowsetSerializationInfo     serializationInfo;
                RowsetDef                               newRowsetDef;

                // Stays -1 unless a loaded POCO reports itself as selected.
                iLineToSelect = -1;
                eRetVal = ErrorCode.sdNoErr;
                count = colPoco.Count;
                // A null context means plain loading of every POCO.
                serializationInfo = (context == null) ? null : context.FindSerializationInfo(rowset);
                // Passing through an ancestor and loading a single target line each use exactly
                // one POCO. For example, a target line index of 3 with two POCOs throws here,
                // before the rowset is touched.
                if((serializationInfo != null && (!serializationInfo.IsTargetRowset || serializationInfo.LineIndex != -1)) && count != 1) {
                    throw new ArgumentException("poco must contain one and only one line");
                }
                // An empty collection changes nothing and returns sdNoErr; the rowset is not
                // emptied even when bAppend is false. Empty input gets this far only without a
                // line-specific context.
                if(count != 0) {
                    try {
                        rowset.Select(false, false);
                        newRowsetDef = rowset.RowsetDef;
                        // Rebuilds the bulk copy when the rowset uses a different definition
                        // object than last time.
                        if(m_rsDef != newRowsetDef) {
                            InitBulkCopy(newRowsetDef);
                            m_rsDef = newRowsetDef;
                        }
                        // Ancestor rowset on the path to the target. Its lines are not loaded;
                        // only the POCO's child member for serializationInfo.ChildId at the
                        // recorded line is passed down.
                        if(serializationInfo != null && !serializationInfo.IsTargetRowset) {
                            eRetVal = LoadChild(rowset, context, serializationInfo.ChildId, serializationInfo.LineIndex, bExtValue, bForceValidation, colPoco.First(), pocoValueConverter, pocoStateConverter);
                        } else {
                            // StartLoading and EndLoading bracket every LoadLineFromObjectImpl
                            // call. The finally makes sure EndLoading also runs when a line or a
                            // child throws.
                            m_bulkCopy.StartLoading(rowset, bExtValue, bForceValidation);
                            try {
                                if(serializationInfo != null && serializationInfo.IsTargetRowset && serializationInfo.LineIndex != -1) {
                                    iLine = serializationInfo.LineIndex;
                                    // bAddLine false makes the generated code call SetLine instead
                                    // of AddLine.
                                    eRetVal = LoadLineFromObjectImpl(rowset, colPoco.First(), false, out bSelectedLine, pocoValueConverter, pocoStateConverter);
                                    if(eRetVal == ErrorCode.sdNoErr) {
                                        if(bForceValidation) {
                                            // Validation runs only on request. A failure records a
                                            // warning naming the primary keys and skips the
                                            // children.
                                            eRetVal = (ErrorCode)rowset.ValidActiveLine();
                                        }
                                        if(eRetVal == ErrorCode.sdNoErr) {
                                            eRetVal = LoadChild(rowset, context, serializationInfo.ChildId, iLine, bExtValue, bForceValidation, colPoco.First(), pocoValueConverter, pocoStateConverter);
                                        } else {
                                            AddValidationErrorContext(rowset);
                                        }
                                    }
                                } else {
                                    // Without append, the rowset's existing lines are discarded
                                    // before the POCOs are added.
                                    if(!bAppend) {
                                        rowset.Empty();
                                    }
                                    foreach(T iter in colPoco) {
                                        T poco = (T)iter;
                                        eRetVal = LoadLineFromObjectImpl(rowset, poco, true, out bSelectedLine, pocoValueConverter, pocoStateConverter);
                                        // The line index is read from CurrentLine right after the
                                        // add and used both for selection and for LoadChild.
                                        iLine = rowset.CurrentLine;
                                        if(eRetVal == ErrorCode.sdNoErr) {
                                            // When several POCOs report selected, the last one
                                            // wins. With three POCOs where the first and third are
                                            // flagged, the third one's line is selected.
                                            if(bSelectedLine) {
                                                iLineToSelect = iLine;
                                            }
                                            if(bForceValidation) {
                                                eRetVal = (ErrorCode)rowset.ValidActiveLine();
                                            }
                                            if(eRetVal == ErrorCode.sdNoErr) {
                                                // Child id -1 loads every bound child member of this
                                                // POCO into the children of the line just added.
                                                eRetVal = LoadChild(rowset, context, -1, iLine, bExtValue, bForceValidation, poco, pocoValueConverter, pocoStateConverter);
                                            } else {
                                                AddValidationErrorContext(rowset);
                                            }
                                        }
                                        // The first failure ends the loop; POCOs already loaded
                                        // stay in the rowset.
                                        if(eRetVal != ErrorCode.sdNoErr) {
                                            break;
                                        }
                                    }
                                }
                            } finally {
                                m_bulkCopy.EndLoading();
                            }
                        }
                        // Selection is applied only with more than one POCO and no error, so a
                        // single loaded POCO never triggers SelectLine even when it is flagged.
                        if(eRetVal == ErrorCode.sdNoErr && count > 1 && iLineToSelect != -1) {
                            rowset.SelectLine(iLineToSelect, false, false);
                        }
                    } catch(ParamException e) {
                        // A ParamException for an invalid ChildId is reported as "Missing a
                        // required rowset", with the original as inner exception. Any other
                        // ParamException is rethrown.
                        if(e.m_eExceptionCode == LibException.sdInvalidLineId && string.Compare(e.m_strParamName, "ChildId", true) == 0) {
                            throw new ApplicationException("Missing a required rowset", e);
                        }
                        throw e;
                    }
                }
                return(eRetVal);
            }
            
            /// <summary>
            /// Single-object form: a null POCO becomes an empty list, so nothing is loaded and
            /// sdNoErr is returned.
            /// </summary>
            public ErrorCode LoadRowsetFromObjects(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, bool bAppend, bool bForceValidation, T poco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                ErrorCode                       eRetVal;
                ICollection<T>                  colPoco = new List<T>(1);

                if(poco != null) {
                    colPoco.Add(poco);
                }
                eRetVal = LoadRowsetFromObjects(rowset, context, bExtValue, bAppend, bForceValidation, colPoco, pocoValueConverter, pocoStateConverter);
                return(eRetVal);
            }
            
            /// <summary>
            /// Fills colPoco with one new T per saved line. Each T comes from
            /// Activator.CreateInstance, so T needs a public parameterless constructor. The
            /// collection is cleared first, so a rowset without lines leaves it empty.
            /// </summary>
            public void SaveRowsetToObjects(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, WebServicesUtil.LineTypes eLineTypes, ICollection<T> colPoco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                int                             i;
                int                             rowsetLineCount;
                int                             curLine;
                WebServicesUtil.SerializationContext.RowsetSerializationInfo     serializationInfo = null;
                RowsetDef                       newRowsetDef;
                T                               poco;
                bool                            bDoAdd;

                newRowsetDef = rowset.RowsetDef;
                if(m_rsDef != newRowsetDef) {
                    InitBulkCopy(newRowsetDef);
                    m_rsDef = newRowsetDef;
                }
                colPoco.Clear();
                rowsetLineCount = rowset.LineCount;
                serializationInfo = (context == null) ? null : context.FindSerializationInfo(rowset);
                if(rowsetLineCount != 0) {
                    curLine = rowset.CurrentLine;
                    // StartCopyToArray and EndCopyToArray bracket the per-line CopyLineToArray
                    // calls made by the generated SaveLineToObjectImpl. The finally ends the copy
                    // even when saving throws.
                    m_bulkCopy.StartCopyToArray(rowset, bExtValue);
                    try {
                        // Ancestor rowset: one POCO for the recorded line. Its own fields are
                        // copied only when the context option is CurrentLineAllAncestor; otherwise
                        // it carries just the child member leading toward the target.
                        if(serializationInfo != null && !serializationInfo.IsTargetRowset) {
                            poco = Activator.CreateInstance(typeof(T)) as T;
                            i = serializationInfo.LineIndex;
                            if(context.SerializationOption == WebServicesUtil.SerializationContext.AncestorSerializationOption.CurrentLineAllAncestor) {
                                SaveLineToObjectImpl(rowset, i, (curLine == i), poco, pocoValueConverter, pocoStateConverter);
                            }
                            SaveChild(rowset, context, serializationInfo.ChildId, i, bExtValue, eLineTypes, poco, pocoValueConverter, pocoStateConverter);
                            colPoco.Add(poco);
                        } else if(serializationInfo != null && serializationInfo.IsTargetRowset && serializationInfo.LineIndex != -1) {
                            poco = Activator.CreateInstance(typeof(T)) as T;
                            i = serializationInfo.LineIndex;
                            SaveLineToObjectImpl(rowset, i, (curLine == i), poco, pocoValueConverter, pocoStateConverter);
                            SaveChild(rowset, context, serializationInfo.ChildId, i, bExtValue, eLineTypes, poco, pocoValueConverter, pocoStateConverter);
                            colPoco.Add(poco);
                        } else {
                            // Whole rowset: each line is kept or skipped by matching its state
                            // against the eLineTypes flags, and a line in any other state is
                            // always kept. For example LineNew|LineModif skips sdLineOld and
                            // sdLineToDelete lines.
                            rowsetLineCount = rowset.LineCount;
                            for(i = 0; i < rowsetLineCount; ++i) {
                                switch(rowset.ThisLineState(i)) {
                                    case LineState.sdLineNew:
                                        bDoAdd = ((eLineTypes & WebServicesUtil.LineTypes.LineNew) != 0);
                                        break;
                                    case LineState.sdLineToDelete:
                                        bDoAdd = ((eLineTypes & WebServicesUtil.LineTypes.LineToDelete) != 0);
                                        break;
                                    case LineState.sdLineModif:
                                        bDoAdd = ((eLineTypes & WebServicesUtil.LineTypes.LineModif) != 0);
                                        break;
                                    case LineState.sdLineOld:
                                        bDoAdd = ((eLineTypes & WebServicesUtil.LineTypes.LineUnModif) != 0);
                                        break;
                                    default:
                                        bDoAdd = true;
                                        break;
                                }
                                if(bDoAdd) {
                                    poco = Activator.CreateInstance(typeof(T)) as T;
                                    // The selection flag is true only for the line that was
                                    // current when the save began.
                                    SaveLineToObjectImpl(rowset, i, (curLine == i), poco, pocoValueConverter, pocoStateConverter);
                                    SaveChild(rowset, context, -1, i, bExtValue, eLineTypes, poco, pocoValueConverter, pocoStateConverter);
                                    colPoco.Add(poco);
                                }
                            }
                        }
                    } finally {
                        m_bulkCopy.EndCopyToArray();
                    }
                }
            }

            /// <summary>
            /// Single-object form: returns the first saved line's POCO, or null when nothing was
            /// saved.
            /// </summary>
            public void SaveRowsetToObjects(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, WebServicesUtil.LineTypes eLineTypes, out T poco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                List<T> colPoco = new List<T>();
 
                SaveRowsetToObjects(rowset, context, bExtValue, eLineTypes, colPoco, pocoValueConverter, pocoStateConverter);
                poco = colPoco.FirstOrDefault();
            }
        }

        /// <summary>
        /// Base of the generated tree classes. Its IPocoSerializer entry points check the options
        /// and pick the start line, then the private helpers build a SerializationContext and run
        /// the generated code from the tree's root rowset.
        /// </summary>
        public abstract class POCORowsetTreeSerializer<T> : IPocoSerializer where T : class {
            protected Type              m_typePOCO = typeof(T);

            public POCORowsetTreeSerializer() {
            }

            /// <summary>
            /// Overrides supplied by the generated class. Each generated class implements either
            /// the two single-object methods or the two collection methods; the other pair throws
            /// NotImplementedException.
            /// </summary>
            protected abstract ErrorCode LoadRowsetTreeFromObject(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, bool bAppend, bool bForceValidation, T pocoFather, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            
            protected abstract ErrorCode LoadRowsetTreeFromObjects(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, bool bAppend, bool bForceValidation, ICollection<T> colPoco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            
            protected abstract void SaveRowsetTreeToObject(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, WebServicesUtil.LineTypes eLineTypes, T poco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);
            
            protected abstract void SaveRowsetTreeToObjects(Rowset rowset, WebServicesUtil.SerializationContext context, bool bExtValue, WebServicesUtil.LineTypes eLineTypes, ICollection<T> colPoco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter);

            /// <summary>
            /// iLineIndex -1 loads the whole tree from the root; any other index makes the context
            /// target that line of rowset, with its ancestors passing through. Delayed-read child
            /// nodes of that line are first flagged as not unread.
            /// </summary>
            private ErrorCode LoadRowsetTreeFromObject(Rowset rowset, int iLineIndex, bool bExtValue, bool bAppend, bool bForceValidation, T pocoFather, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                RowsetTreeDefNode                   rowsetNode;
                WebServicesUtil.SerializationContext    context;

                // A line index cannot exist in an empty rowset, so the call is rejected before
                // anything changes.
                if(rowset.LineCount == 0 && iLineIndex != -1) {
                    throw new ApplicationException("Cannot load a line in an empty rowset");
                }
                context = new WebServicesUtil.SerializationContext(rowset, iLineIndex);
                if(iLineIndex != -1) {
                    foreach(RowsetTreeDefNode iter in rowset.Node.Nodes) {
                        rowsetNode = iter;
                        if(rowsetNode.DelayReading) {
                            rowset.SetChildUnreadState(rowsetNode.ChildId, iLineIndex, false);
                        }
                    }
                }

                // Always starts at the root rowset; the context tells the generated code which
                // path to follow down to rowset.
                return(LoadRowsetTreeFromObject(rowset.RowsetTree.RootRowset, context, bExtValue, bAppend, bForceValidation, pocoFather, pocoValueConverter, pocoStateConverter));
            }
            
            /// <summary>
            /// Collection twin of the helper above, with the same checks and context.
            /// </summary>
            private ErrorCode LoadRowsetTreeFromObject(Rowset rowset, int iLineIndex, bool bExtValue, bool bAppend, bool bForceValidation, ICollection<T> colPoco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                RowsetTreeDefNode                   rowsetNode;
                
                WebServicesUtil.SerializationContext    context;

                if(rowset.LineCount == 0 && iLineIndex != -1) {
                    throw new ApplicationException("Cannot load a line in an empty rowset");
                }
                context = new WebServicesUtil.SerializationContext(rowset, iLineIndex);
                if(iLineIndex != -1) {
                    foreach(RowsetTreeDefNode iter in rowset.Node.Nodes) {
                        rowsetNode = iter;
                        if(rowsetNode.DelayReading) {
                            rowset.SetChildUnreadState(rowsetNode.ChildId, iLineIndex, false);
                        }
                    }
                }
                return(LoadRowsetTreeFromObjects(rowset.RowsetTree.RootRowset, context, bExtValue, bAppend, bForceValidation, colPoco, pocoValueConverter, pocoStateConverter));
            }

            /// <summary>
            /// Save counterpart without checks: the context alone restricts the copy to iLineIndex,
            /// or to the whole tree for -1.
            /// </summary>
            private void SaveRowsetTreeToObject(Rowset rowset, int iLineIndex, bool bExtValue, WebServicesUtil.LineTypes eLineTypes, T poco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                WebServicesUtil.SerializationContext    context;

                context = new WebServicesUtil.SerializationContext(rowset, iLineIndex);
                SaveRowsetTreeToObject(rowset.RowsetTree.RootRowset, context, bExtValue, eLineTypes, poco, pocoValueConverter, pocoStateConverter);
            }
            
            private void SaveRowsetTreeToObjects(Rowset rowset, int iLineIndex, bool bExtValue, WebServicesUtil.LineTypes eLineTypes, ICollection<T> colPoco, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                WebServicesUtil.SerializationContext    context;

                context = new WebServicesUtil.SerializationContext(rowset, iLineIndex);
                SaveRowsetTreeToObjects(rowset.RowsetTree.RootRowset, context, bExtValue, eLineTypes, colPoco, pocoValueConverter, pocoStateConverter);
            }

            /// <summary>
            /// ExternalValue selects external values and ForceValidation validates each line.
            /// ReplaceLine is allowed only together with Append. Without Append the current line of
            /// rowsetStart is reloaded; with Append but not ReplaceLine, the start rowset (or the
            /// whole tree when it is the root) is emptied first.
            /// </summary>
            int IPocoSerializer.LoadRowsetTreeFromObject<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, P poco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                ErrorCode                               eRetVal;
                int                                     iLine;
                bool                                    bAppend;
                bool                                    bForceValidation;
                bool                                    bVal;
                bool                                    bReplaceLine;

                bVal                 = ((opt & PocoLoadOption.ExternalValue) != 0);
                bForceValidation     = ((opt & PocoLoadOption.ForceValidation) != 0);
                bReplaceLine         = ((opt & PocoLoadOption.ReplaceLine) != 0);
                // A null start means the root rowset; a start rowset from another tree is
                // rejected.
                if(rowsetStart == null) {
                    rowsetStart = rowsetTree.RootRowset;
                } else if(rowsetStart.RowsetTree != rowsetTree) {
                    throw new ArgumentException("rowsetStart must be a child of rowsetTree");
                }
                bAppend = ((opt & PocoLoadOption.Append) != 0);
                if(bReplaceLine && !bAppend) {
                    throw new ArgumentException("Cannot append when replacing a line");
                }
                iLine = -1;
                // Without Append the target is the current line, which must exist.
                if(!bAppend) {
                    iLine = rowsetStart.CurrentLine;
                    if(iLine == -1) {
                        throw new ArgumentException("rowsetStart: No current line to load");
                    }
                }
                // Line events stay frozen on the root rowset for the whole load, and the finally
                // unfreezes them even when loading throws.
                rowsetTree.RootRowset.FreezeLineEvent();
                try {
                    if(!bReplaceLine && bAppend) {
                        if(rowsetStart == rowsetTree.RootRowset) {
                            rowsetTree.Empty();
                        } else {
                            rowsetStart.Empty();
                        }
                    }
                    // bReplaceLine goes into the bAppend slot, so lines are added to existing ones
                    // only when ReplaceLine was set. The double cast succeeds only when the object
                    // is a T.
                    eRetVal = LoadRowsetTreeFromObject(rowsetStart, iLine, bVal, bReplaceLine, bForceValidation, (T)(object)poco, pocoValueConverter, pocoStateConverter);
                } finally {
                    rowsetTree.RootRowset.UnfreezeLineEvent();
                }
                return((int)eRetVal);
            }

            /// <summary>
            /// Collection twin of the method above, with the same option rules and event freezing.
            /// </summary>
            int IPocoSerializer.LoadRowsetTreeFromObjects<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, ICollection<P> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                ErrorCode                               eRetVal;
                int                                     iLine;
                bool                                    bAppend;
                bool                                    bForceValidation;
                bool                                    bVal;
                bool                                    bReplaceLine;

                bVal                 = ((opt & PocoLoadOption.ExternalValue) != 0);
                bForceValidation     = ((opt & PocoLoadOption.ForceValidation) != 0);
                bReplaceLine         = ((opt & PocoLoadOption.ReplaceLine) != 0);
                if(rowsetStart == null) {
                    rowsetStart = rowsetTree.RootRowset;
                } else if(rowsetStart.RowsetTree != rowsetTree) {
                    throw new ArgumentException("rowsetStart must be a child of rowsetTree");
                }
                bAppend = ((opt & PocoLoadOption.Append) != 0);
                if(bReplaceLine && !bAppend) {
                    throw new ArgumentException("Cannot append when replacing a line");
                }
                iLine = -1;
                if(!bAppend) {
                    iLine = rowsetStart.CurrentLine;
                    if(iLine == -1) {
                        throw new ArgumentException("rowsetStart: No current line to load");
                    }
                }
                rowsetTree.RootRowset.FreezeLineEvent();
                try {
                    if(!bReplaceLine && bAppend) {
                        if(rowsetStart == rowsetTree.RootRowset) {
                            rowsetTree.Empty();
                        } else {
                            rowsetStart.Empty();
                        }
                    }
                    // The double cast succeeds only when the collection object implements
                    // ICollection<T>.
                    eRetVal = LoadRowsetTreeFromObject(rowsetStart, iLine, bVal, bReplaceLine, bForceValidation, (ICollection<T>)(object)colPoco, pocoValueConverter, pocoStateConverter);
                } finally {
                    rowsetTree.RootRowset.UnfreezeLineEvent();
                }
                return((int)eRetVal);
            }

            /// <summary>
            /// Typed shortcuts that route through the explicit interface implementations.
            /// </summary>
            public int LoadRowsetTreeFromObject(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, T poco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                return((this as IPocoSerializer).LoadRowsetTreeFromObject(rowsetTree, rowsetStart, opt, poco, pocoMemberBinder, pocoValueConverter, pocoStateConverter));
            }
            
            public int LoadRowsetTreeFromObjects(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                return((this as IPocoSerializer).LoadRowsetTreeFromObjects(rowsetTree, rowsetStart, opt, colPoco, pocoMemberBinder, pocoValueConverter, pocoStateConverter));
            }

            /// <summary>
            /// SaveWholeTree saves from line -1, meaning the whole tree. Otherwise only the current
            /// line of rowsetStart is saved, together with the path of POCOs leading to it.
            /// </summary>
            void IPocoSerializer.SaveRowsetTreeToObject<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, out P poco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                int     iLine;
                bool    bVal;

                bVal                       = ((opt & PocoSaveOption.ExternalValue) != 0);
                if(rowsetStart == null) {
                    rowsetStart = rowsetTree.RootRowset;
                } else if(rowsetStart.RowsetTree != rowsetTree) {
                    throw new ArgumentException("rowsetStart must be a child of rowsetTree");
                }
                if((opt & PocoSaveOption.SaveWholeTree) != 0) {
                    iLine = -1;
                } else {
                    iLine = rowsetStart.CurrentLine;
                    if(iLine == -1) {
                        throw new OtherErrException("No current line to save", 12, 0);
                    }
                }
                // A fresh P is always created and returned, so P needs a public parameterless
                // constructor. All line types are saved.
                poco = Activator.CreateInstance<P>();
                rowsetTree.RootRowset.FreezeLineEvent();
                try {
                    SaveRowsetTreeToObject(rowsetStart, iLine, bVal, WebServicesUtil.LineTypes.LineAll, (T)(object)poco, pocoValueConverter, pocoStateConverter);
                } finally {
                    rowsetTree.RootRowset.UnfreezeLineEvent();
                }
            }
            
            public void SaveRowsetTreeToObject(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, out T poco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                (this as IPocoSerializer).SaveRowsetTreeToObject(rowsetTree, rowsetStart, opt, out poco, pocoMemberBinder, pocoValueConverter, pocoStateConverter);
            }

            void IPocoSerializer.SaveRowsetTreeToObjects<P>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, ICollection<P> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                int     iLine;
                bool    bVal;

                bVal                       = ((opt & PocoSaveOption.ExternalValue) != 0);
                if(rowsetStart == null) {
                    rowsetStart = rowsetTree.RootRowset;
                } else if(rowsetStart.RowsetTree != rowsetTree) {
                    throw new ArgumentException("rowsetStart must be a child of rowsetTree");
                }
                if((opt & PocoSaveOption.SaveWholeTree) != 0) {
                    iLine = -1;
                }
                else {
                    iLine = rowsetStart.CurrentLine;
                    if(iLine == -1) {
                        throw new OtherErrException("No current line to save", 12, 0);
                    }
                }
                rowsetTree.RootRowset.FreezeLineEvent();
                try {
                    // Fills the caller's collection, which the generated code clears before
                    // adding.
                    SaveRowsetTreeToObjects(rowsetStart, iLine, bVal, WebServicesUtil.LineTypes.LineAll, (ICollection<T>)(object)colPoco, pocoValueConverter, pocoStateConverter);
                } finally {
                    rowsetTree.RootRowset.UnfreezeLineEvent();
                }
            }
            
            public void SaveRowsetTreeToObjects(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) {
                (this as IPocoSerializer).SaveRowsetTreeToObjects(rowsetTree, rowsetStart, opt, colPoco, pocoMemberBinder, pocoValueConverter, pocoStateConverter);
            }
        }

        /// <summary>
        /// Flattens tree nodes into parallel lists: node, bound POCO type (element type for
        /// collections), member name and collection flag, all aligned by index. Siblings are added
        /// together, then each sibling's subtree follows with that sibling's type as the parent
        /// type. A node under a parent with no bound type is therefore unbound too.
        /// </summary>
        private void GetRowsetDefInfo(IPocoMemberBinder pocoMemberBinder, List<RowsetTreeDefNode> listNodes, List<Type> listTypes, 
                                        List<string> listPropNames, List<bool> listIsCollection, RowsetTreeDefNodes nodes, Type typePOCO, bool bRecursive) {
            Type                                    typeProp;
            MemberInfo                              memberInfo;
            Type                                    interfaceGenLstInfo;
            Type                                    typeGenLstInfo;
            int                                     i;
            RowsetTreeDefNode                       node;
            bool                                    bIsCollection;

            // Position of this level's first node in the lists. The recursive loop advances it per
            // sibling so that listTypes[i] is that sibling's type.
            i = listTypes.Count;
            typeGenLstInfo = typeof(System.Collections.Generic.ICollection<>);
            foreach(RowsetTreeDefNode iter in nodes) {
                node = (RowsetTreeDefNode)iter;
                listNodes.Add(node);
                // The binder maps a node to a member of the parent type; a null parent type leaves
                // the whole subtree unbound.
                memberInfo = (typePOCO == null) ? null : pocoMemberBinder.GetRowsetMember(typePOCO, node);
                // Unbound nodes still take a slot in every list so the indexes stay aligned.
                if(memberInfo == null) {
                    listTypes.Add(null);
                    if(listPropNames != null) {
                        listPropNames.Add(null);
                    }
                    if(listIsCollection != null) {
                        listIsCollection.Add(false);
                    }
                } else {
                    typeProp = GetMemberType(memberInfo);
                    // A member declared as ICollection<X> is a collection of X. Other types count
                    // as collections when they implement ICollection<>; for example List<Line>
                    // gives Line.
                    if(typeProp.IsGenericType && typeProp.GetGenericTypeDefinition() == typeGenLstInfo) {
                        bIsCollection = true;
                    } else {
                        // GetInterface takes the open interface's full name,
                        // System.Collections.Generic.ICollection`1, and returns the closed
                        // interface the type implements.
                        interfaceGenLstInfo = typeProp.GetInterface(typeGenLstInfo.FullName);
                        if(interfaceGenLstInfo != null) {
                            bIsCollection = true;
                            typeProp = interfaceGenLstInfo;
                        } else {
                            bIsCollection = false;
                        }
                    }
                    if(bIsCollection) {
                        typeProp = typeProp.GetGenericArguments()[0];
                    }
                    listTypes.Add(typeProp);
                    if(listPropNames != null) {
                        listPropNames.Add(memberInfo.Name);
                    }
                    if(listIsCollection != null) {
                        listIsCollection.Add(bIsCollection);
                    }
                }
            }
            if(bRecursive) {
                foreach(RowsetTreeDefNode iter in nodes) {
                    node = (RowsetTreeDefNode)iter;
                    // Recurses with the sibling's bound type, which may be null, as the parent of
                    // its child nodes.
                    GetRowsetDefInfo(pocoMemberBinder, listNodes, listTypes, listPropNames, listIsCollection, node.Nodes, listTypes[i], bRecursive);
                    i++;
                }
            }
        }

        /// <summary>
        /// Turns a reflection type name into C# source syntax, for example
        /// System.Nullable`1[System.Int32] into System.Nullable&lt;System.Int32&gt;. Only the `1
        /// marker is removed, so single-argument generics are the ones rendered this way.
        /// </summary>
        private string GetTypeName(Type type) {
            string      typeName;

            typeName = type.ToString().Replace("`1", "").Replace("[", "<").Replace("]", ">");
            return(typeName);
        }

        /// <summary>
        /// Picks the pair of one-field templates for a member type. strRowsetAssign goes into the
        /// load method (member to fldValues) and strPOCOAssign into the save method (fldValues to
        /// member). Type-specific parts are filled in now, and {0} and {1} are put back as
        /// placeholders for the field index and member name. Both outputs are null for unsupported
        /// types.
        /// </summary>
        private void GetFormatStringForType(FieldType type, Type typeProp, bool bUseValueConverter, out string strRowsetAssign, out string strPOCOAssign) {
            string              strFormatDate;
            string              strFormatDateTime;
            Type                nullableType;

            // With a value converter, every member type goes through the converter, so no type is
            // rejected here.
            if(bUseValueConverter) {
                string strTypeName = GetTypeName(typeProp);
                strRowsetAssign = m_strRowsetSerializerRowsetAssignCnv;
                // For an Int32 member the result reads poco.{1} =
                // (System.Int32)pocoValueConverter.CnvFromFldValue(fldDefs[{0}], fldValues[{0}],
                // typeof(System.Int32)), with {0} and {1} still open.
                strPOCOAssign = string.Format(m_strRowsetSerializePOCOAssignCnv, "{0}", "{1}", strTypeName);
            } else {
                if(typeProp == typeof(string)) {
                    strRowsetAssign = m_strRowsetSerializerRowsetAssign1;
                    strPOCOAssign = m_strRowsetSerializePOCOAssign1;
                } else if(typeProp == typeof(System.Guid)) {
                    strRowsetAssign = m_strRowsetSerializerRowsetAssignGuid;
                    strPOCOAssign = m_strRowsetSerializePOCOAssignGuid;
                } else if(typeProp == typeof(System.Guid?)) {
                    strRowsetAssign = m_strRowsetSerializerRowsetAssignGuidNullable;
                    strPOCOAssign = m_strRowsetSerializePOCOAssignGuidNullable;
                } else if(typeProp == typeof(bool)) {
                    strRowsetAssign = m_strRowsetSerializerRowsetAssignBool;
                    strPOCOAssign = m_strRowsetSerializePOCOAssignBool;
                } else if(typeProp == typeof(bool?)) {
                    strRowsetAssign = m_strRowsetSerializerRowsetAssignBoolNullable;
                    strPOCOAssign = m_strRowsetSerializePOCOAssignBoolNullable;
                } else if(typeProp == typeof(System.Int16) || typeProp == typeof(System.UInt16) || typeProp == typeof(System.Int32) || typeProp == typeof(System.UInt32) || 
                            typeProp == typeof(System.Int64) || typeProp == typeof(System.UInt64) || typeProp == typeof(System.Decimal)  || typeProp == typeof(System.Single) || typeProp == typeof(System.Double)) {
                    // For an Int32 at field 3 named Amount, after AppendFormat: fldValues[3] =
                    // poco.Amount.ToString(...InvariantInfo) on load, and poco.Amount =
                    // System.Int32.Parse(fldValues[3], ...InvariantInfo) on save.
                    strRowsetAssign = string.Format(m_strRowsetSerializerRowsetAssignValue, "{0}", "{1}", "System.Globalization.NumberFormatInfo.InvariantInfo");
                    strPOCOAssign = string.Format(m_strRowsetSerializePOCOAssignValue, "{0}", "{1}", typeProp.FullName, "System.Globalization.NumberFormatInfo.InvariantInfo");
                } else if(typeProp == typeof(System.Int16?) || typeProp == typeof(System.UInt16?) || typeProp == typeof(System.Int32?) || typeProp == typeof(System.UInt32?) || 
                            typeProp == typeof(System.Int64?) || typeProp == typeof(System.UInt64?) || typeProp == typeof(System.Decimal?)  || typeProp == typeof(System.Single?) || typeProp == typeof(System.Double?)) {
                    // The underlying type, such as System.Int32 for Int32?, supplies both the
                    // Parse call and the nullable cast in the template.
                    nullableType = typeProp.GetGenericArguments()[0];
                    strRowsetAssign = string.Format(m_strRowsetSerializerRowsetAssignNullableValue, "{0}", "{1}", "System.Globalization.NumberFormatInfo.InvariantInfo");
                    strPOCOAssign = string.Format(m_strRowsetSerializePOCOAssignNullableValue, "{0}", "{1}", nullableType.FullName, "System.Globalization.NumberFormatInfo.InvariantInfo");
                } else if(typeProp == typeof(System.DateTime) || typeProp == typeof(System.DateTime?)) {
                    // Date fields use yyyy/MM/dd, time fields HH:mm:ss and any other field type
                    // both together. The same pattern is used for writing and for parsing.
                    switch(type) {
                        case FieldType.sdDATE:
                            strFormatDate = "\"yyyy/MM/dd\"";
                            strFormatDateTime = "\"yyyy/MM/dd\"";
                            break;
                        case FieldType.sdTIME:
                            strFormatDate = "\"HH:mm:ss\"";
                            strFormatDateTime = "\"HH:mm:ss\"";
                            break;
                        default:
                            strFormatDate = "\"yyyy/MM/dd HH:mm:ss\"";
                            strFormatDateTime = "\"yyyy/MM/dd HH:mm:ss\"";
                            break;
                    }
                    if(typeProp == typeof(System.DateTime)) {
                        // The format argument carries both the quoted pattern and the provider,
                        // giving for example ToString("yyyy/MM/dd", InvariantInfo) for a date
                        // field.
                        strRowsetAssign = string.Format(m_strRowsetSerializerRowsetAssignValue, "{0}", "{1}", strFormatDate + ", System.Globalization.DateTimeFormatInfo.InvariantInfo");
                        strPOCOAssign = string.Format(m_strRowsetSerializePOCOAssignDateTime, "{0}", "{1}", strFormatDateTime);
                    } else {
                        strRowsetAssign = string.Format(m_strRowsetSerializerRowsetAssignNullableValue, "{0}", "{1}", strFormatDate + ", System.Globalization.DateTimeFormatInfo.InvariantInfo");
                        strPOCOAssign = string.Format(m_strRowsetSerializePOCOAssignNullableDateTime, "{0}", "{1}", strFormatDateTime);
                    }
                } else {
                    // Any type not listed above, such as an enum, char or byte, ends here.
                    // GenerateRowsetSerializer turns the nulls into an error naming the member.
                    strRowsetAssign = null;
                    strPOCOAssign = null;
                }
            }
        }

        /// <summary>
        /// Binders may return fields or properties. Any MemberInfo that is not a FieldInfo is cast
        /// to PropertyInfo, and that cast throws for any other kind of member.
        /// </summary>
        private Type GetMemberType(MemberInfo mi) {
            Type                        valueType;

            if(mi is FieldInfo) {
                valueType = ((FieldInfo)mi).FieldType;
            } else {
                valueType = ((PropertyInfo)mi).PropertyType;
            }
            return(valueType);
        }

        /// <summary>
        /// Generates the RC1 class for one rowset and POCO type. For each field it binds a value
        /// member and a state member and grows two code blocks side by side, one per direction,
        /// then stitches them between the fixed template parts. It reports whether any value member
        /// is not a string and adds state and line-state member assemblies to
        /// listReferencedAssembly.
        /// </summary>
        private string GenerateRowsetSerializer(IPocoMemberBinder pocoMemberBinder, bool bSupportValueConverter, bool bSupportStateConverter, RowsetDef rowsetDef, Type typePOCO, List<string> listReferencedAssembly,
                                                        bool bAcceptPartialMatching, out bool bAtLeastOneNonStringField) {
            string                              retStr;
            StringBuilder                       fieldStringBuilder;
            StringBuilder                       rowsetAssignStrBuilder;
            StringBuilder                       pocoAssignStrBuilder;
            string                              pocoNameNoQualif;
            string                              pocoNameQualif;
            string                              strFormat1;
            string                              strFormat2;
            MemberInfo                          fieldValueMemberInfo;
            MemberInfo                          fieldStateMemberInfo;
            MemberInfo                          lineStateMemberInfo;
            Type                                propType;
            string                              fldStateName;
            string                              fldAssemblyLocation;
            int                                 iLineIndex;
            int                                 nbPropertyNotFound;
            string                              missingPropertyName = "";

            bAtLeastOneNonStringField = false;
            pocoNameNoQualif = typePOCO.Name;
            // Nested types use '+' in FullName, which is not valid in source, so Sales.Order+Line
            // becomes Sales.Order.Line.
            pocoNameQualif = typePOCO.FullName.Replace('+', '.');
            fieldStringBuilder = new StringBuilder(32768);
            rowsetAssignStrBuilder = new StringBuilder(8192);
            pocoAssignStrBuilder = new StringBuilder(8192);
            nbPropertyNotFound = 0;
            // Index of the field in rowsetDef.FieldDefs; the generated code uses it to index
            // fldValues, fldStates and fldDefs.
            iLineIndex = 0;
            foreach(FieldDef fieldDef in rowsetDef.FieldDefs) {
                fieldValueMemberInfo = pocoMemberBinder.GetFieldValueMember(typePOCO, fieldDef);
                fieldStateMemberInfo = pocoMemberBinder.GetFieldStateMember(typePOCO, fieldDef);
                if(fieldValueMemberInfo == null) {
                    // Only the first missing member is named in the error message raised later.
                    if(missingPropertyName == "") {
                        missingPropertyName = fieldDef.RowsetDef.Name + "." + fieldDef.Name;
                    }
                    nbPropertyNotFound++;
                    // No value member: loading writes empty text for the field, and saving leaves
                    // the POCO untouched for it.
                    rowsetAssignStrBuilder.AppendFormat(m_strRowsetSerializerRowsetAssignEmpty1, iLineIndex.ToString());
                } else {
                    propType = GetMemberType(fieldValueMemberInfo);
                    // Any non-string member, with or without a converter, makes the serializer
                    // unusable with external values.
                    if(propType != typeof(string)) {
                        bAtLeastOneNonStringField = true;
                    }
                    GetFormatStringForType(fieldDef.Type, propType, bSupportValueConverter, out strFormat1, out strFormat2);
                    // An unsupported member type is rejected at once, even when partial matching
                    // is allowed.
                    if(strFormat1 == null || strFormat2 == null) {
                        throw new OtherErrException(string.Format("The property {0} of the POCO Class {1} is not a compatible type", fieldValueMemberInfo.Name, typePOCO.Name), 0, 0);
                    }
                    rowsetAssignStrBuilder.AppendFormat(strFormat1, iLineIndex.ToString(), fieldValueMemberInfo.Name);
                    pocoAssignStrBuilder.AppendFormat(strFormat2, iLineIndex.ToString(), fieldValueMemberInfo.Name);
                }
                // Field state has four cases: a member or none, and a converter or none. Without a
                // member and without a converter, the save side writes nothing and the load side
                // sets sdFldStateAuto.
                if(fieldStateMemberInfo == null) {
                    if(bSupportStateConverter) {
                        pocoAssignStrBuilder.AppendFormat(m_strRowsetSerializePOCOAssign2NoStateCnv, iLineIndex.ToString());
                        rowsetAssignStrBuilder.AppendFormat(m_strRowsetSerializerRowsetAssignEmpty2Cnv, iLineIndex.ToString());
                    } else {
                        rowsetAssignStrBuilder.AppendFormat(m_strRowsetSerializerRowsetAssignEmpty2NoCnv, iLineIndex.ToString());
                    }
                } else {
                    if(bSupportStateConverter) {
                        propType = GetMemberType(fieldStateMemberInfo);
                        fldStateName = GetTypeName(propType);
                        fldAssemblyLocation = propType.Assembly.Location;
                        rowsetAssignStrBuilder.AppendFormat(m_strRowsetSerializerRowsetAssignCnv2, iLineIndex.ToString(), fieldStateMemberInfo.Name);
                        pocoAssignStrBuilder.AppendFormat(m_strRowsetSerializePOCOAssignCnv2, iLineIndex.ToString(), fieldStateMemberInfo.Name, fldStateName);
                        // The compiler needs the assembly that defines the state member's type.
                        // mscorlib is referenced by default and is therefore skipped.
                        if(!fldAssemblyLocation.EndsWith("mscorlib.dll", StringComparison.OrdinalIgnoreCase) && !listReferencedAssembly.Contains(fldAssemblyLocation)) {
                            listReferencedAssembly.Add(fldAssemblyLocation);
                        }
                    } else {
                        // Without a converter the state member is read and written as an integer
                        // through the plain cast templates.
                        rowsetAssignStrBuilder.AppendFormat(m_strRowsetSerializerRowsetAssign2, iLineIndex.ToString(), fieldStateMemberInfo.Name);
                        pocoAssignStrBuilder.AppendFormat(m_strRowsetSerializePOCOAssign2, iLineIndex.ToString(), fieldStateMemberInfo.Name);
                    }
                }
                iLineIndex++;
            }
            // Accepted when every field is bound, or when partial matching is allowed and at least
            // one field is bound. With 5 fields and 2 missing, generation fails unless
            // bAcceptPartialMatching is true; with all 5 missing it fails either way.
            if(nbPropertyNotFound == 0 || (nbPropertyNotFound < rowsetDef.FieldDefs.Count && bAcceptPartialMatching)) {
                lineStateMemberInfo = pocoMemberBinder.GetLineStateMember(typePOCO);
                // Assembly order: Part1A (class and load method start), a line-state read, Part1C,
                // the load field block, then Part2A (AddLine/SetLine and save method start). After
                // that come a line-state write, Part2C, the save field block and End.
                fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart1A, pocoNameQualif.Replace('.', '_'), pocoNameQualif);
                if(lineStateMemberInfo == null) {
                    if(bSupportStateConverter) {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart1BNoLineStateCnv);
                    } else {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart1BNoLineStateNoCnv);
                    }
                } else {
                    if(bSupportStateConverter) {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart1BLineStateCnv, lineStateMemberInfo.Name);
                    } else {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart1BLineStateNoCnv, lineStateMemberInfo.Name);
                    }
                }
                fieldStringBuilder.Append(m_strRowsetSerializerPart1C);
                fieldStringBuilder.Append(rowsetAssignStrBuilder);
                fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart2A, pocoNameQualif);
                if(lineStateMemberInfo == null) {
                    if(bSupportStateConverter) {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart2BNoLineStateCnv);
                    }
                } else {
                    propType = GetMemberType(lineStateMemberInfo);
                    // pocoNameNoQualif is reused here to hold the line-state member's type name
                    // for the cast in the save template.
                    pocoNameNoQualif = GetTypeName(propType);
                    fldAssemblyLocation = propType.Assembly.Location;
                    if(bSupportStateConverter) {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart2BLineStateCnv, lineStateMemberInfo.Name, pocoNameNoQualif);
                    } else {
                        fieldStringBuilder.AppendFormat(m_strRowsetSerializerPart2BLineStateNoCnv, lineStateMemberInfo.Name, pocoNameNoQualif);
                    }
                    // As for field states, the line-state member type's assembly is added unless
                    // it is mscorlib.
                    if(!fldAssemblyLocation.EndsWith("mscorlib.dll", StringComparison.OrdinalIgnoreCase) && !listReferencedAssembly.Contains(fldAssemblyLocation)) {
                        listReferencedAssembly.Add(fldAssemblyLocation);
                    }
                }
                fieldStringBuilder.Append(m_strRowsetSerializerPart2C);
                fieldStringBuilder.Append(pocoAssignStrBuilder);
                // AppendFormat with no arguments collapses the template's doubled braces into
                // single ones.
                fieldStringBuilder.AppendFormat(m_strRowsetSerializerEnd);
                retStr = fieldStringBuilder.ToString();
            } else {
                // Some fields matched but not all, and partial matching was off.
                if(nbPropertyNotFound < rowsetDef.FieldDefs.Count) {
                    throw new OtherErrException("The specified POCO doesn't exactly match the rowset meta-data - " + missingPropertyName + ". Setting bAcceptPartialMatching to true can resolve this problem.", 0, 0);
                }
                throw new OtherErrException("The specified POCO doesn't match any of the rowset meta-data - " + missingPropertyName, 0, 0);
            }
            return(retStr);
        }

        /// <summary>
        /// Appends the RC2 wrapper for one bound node. The wrapper holds the RC1 serializer for
        /// typePOCO and one child RC2 per direct child node that the binder maps to a member, and
        /// it emits a load block and a save block per bound child. The child RC2 classes it names
        /// are generated by separate calls for those nodes.
        /// </summary>
        private void GenerateNodeSerializer(IPocoMemberBinder pocoMemberBinder, StringBuilder strbCode, RowsetTreeDefNode node, Type typePOCO, bool bIsRSTToCollectionSerializer) {
            StringBuilder                   fieldStringBuilder;
            StringBuilder                   subObjectLoadBuilder;
            StringBuilder                   subObjectSaveBuilder;
            List<RowsetTreeDefNode>         listNodes = new List<RowsetTreeDefNode>(16);
            List<Type>                      listTypes = new List<Type>(16);
            List<string>                    listPropNames = new List<string>(16);
            List<bool>                      listIsCollection = new List<bool>(16);
            Type                            typePOCOChild;
            Type                            parentType;
            string                          pocoNameNoQualif;
            string                          pocoNameQualif;
            string                          childPocoNameNoQualif;
            string                          childPocoNameQualif;
            int                             iNbSubRs;
            int                             i;
            bool                            bIsCollection;
            RowsetTreeDefNode               childNode;

            // Non-recursive: only direct children appear here, and deeper levels are reached
            // through the child wrappers.
            GetRowsetDefInfo(pocoMemberBinder, listNodes, listTypes, listPropNames, listIsCollection, node.Nodes, typePOCO, false);
            parentType = typePOCO;
            pocoNameNoQualif = typePOCO.Name;
            pocoNameQualif = typePOCO.FullName.Replace('+', '.');
            childPocoNameNoQualif = parentType.Name;
            childPocoNameQualif = parentType.FullName.Replace('+', '.');
            fieldStringBuilder = new StringBuilder(65536);
            subObjectLoadBuilder = new StringBuilder(65536);
            subObjectSaveBuilder = new StringBuilder(65536);
            iNbSubRs = 0;
            for(i = 0; i < listNodes.Count; ++i) {
                typePOCOChild = listTypes[i];
                childNode = (RowsetTreeDefNode)listNodes[i];
                bIsCollection = listIsCollection[i];
                // Children without a bound member are left out of the generated code entirely.
                if(typePOCOChild != null ) {
                    iNbSubRs++;
                    childPocoNameNoQualif = typePOCOChild.Name;
                    childPocoNameQualif = typePOCOChild.FullName.Replace('+', '.');
                    fieldStringBuilder.AppendFormat(m_strNodeSerializerFieldChilds, childPocoNameQualif.Replace('.', '_'), childPocoNameQualif, childPocoNameNoQualif);
                    // Example: child id 2 bound to a List<Line> member Lines gives a block that
                    // loads pocoParent.Lines into child rowset 2 through m_serLine.
                    subObjectLoadBuilder.AppendFormat(bIsCollection ? m_strNodeSerializerPerChild1Col : m_strNodeSerializerPerChild1NoCol, childNode.ChildId.ToString(), childPocoNameNoQualif, listPropNames[i]);
                    subObjectSaveBuilder.AppendFormat(bIsCollection ? m_strNodeSerializerPerChild2Col : m_strNodeSerializerPerChild2NoCol, childNode.ChildId.ToString(), childPocoNameQualif, childPocoNameNoQualif, listPropNames[i], childPocoNameQualif);
                }
            }
            strbCode.AppendFormat(m_strNodeSerializerBegin, 
                                  pocoNameQualif.Replace('.', '_'),
                                  pocoNameQualif,
                                  pocoNameQualif.Replace('.', '_'),
                                  pocoNameQualif,
                                  pocoNameNoQualif);
            // Child serializer fields are written only when at least one child is bound.
            if(iNbSubRs != 0) {
                strbCode.Append(fieldStringBuilder);
            }
            strbCode.AppendFormat(m_strNodeSerializerPart1, pocoNameQualif, pocoNameNoQualif, pocoNameQualif);
            // With no bound children, the do-nothing LoadChild and SaveChild pair is used.
            if(iNbSubRs == 0) {
                strbCode.AppendFormat(m_strNodeSerializerNoChild);
            } else {
                strbCode.AppendFormat(m_strNodeSerializerPart2, pocoNameQualif);
                strbCode.Append(subObjectLoadBuilder);
                strbCode.AppendFormat(m_strNodeSerializerPart3, pocoNameQualif);
                strbCode.Append(subObjectSaveBuilder);
                strbCode.Append(m_strNodeSerializerPart4);
            }
            // Closes the RC2 class.
            strbCode.Append("    }\r\n");
        }
        
        /// <summary>
        /// Generates the full source for a tree: one RC1 and one RC2 class per bound node, then the
        /// tree class from the FromObj or FromCol template, all inside one namespace. In collection
        /// mode the first top-level node is bound to typePOCO itself; otherwise the top-level nodes
        /// are bound to members of typePOCO.
        /// </summary>
        protected virtual string GenerateRowsetTreeSerializer(string strSerClassName, IPocoMemberBinder pocoMemberBinder, bool bSupportValueConverter, bool bSupportStateConverter, bool bIsRSTToCollectionSerializer, RowsetTreeDef rowsetTreeDef, 
                                                                    Type typePOCO, List<string> listReferencedAssembly, string strNameSpace, bool bAcceptPartialMatching, out string strSerTypeName, out bool bAtLeastOneNonStringField) {
            string                          retStr;
            StringBuilder                   fieldStringBuilder;
            List<RowsetTreeDefNode>         listNodes;
            List<Type>                      listTypes;
            List<string>                    listPropNames;
            List<bool>                      listIsCollection;
            RowsetTreeDefNodes              nodesToPopulate;
            RowsetTreeDefNode               node;
            string                          missingPropertyName = "";
            int                             nbPropertyNotFound;
            string                          rtsTypeName;
            string                          rtsTypeNameNoQualifier;
            string                          rootPocoName;
            string                          rootPocoNameNoQualifier;
            bool                            bRootIsCollection;
            int                             i;

            bAtLeastOneNonStringField = false;
            strSerTypeName = null;
            nbPropertyNotFound = 0;
            listNodes         = new List<RowsetTreeDefNode>(16);
            listTypes         = new List<Type>(16);
            listPropNames     = new List<string>(16);
            listIsCollection  = new List<bool>(16);
            nodesToPopulate = rowsetTreeDef.Nodes;
            if(bIsRSTToCollectionSerializer) {
                // Collection mode uses only the first top-level node; its children are then bound
                // to members of typePOCO.
                node = nodesToPopulate[0];
                listNodes.Add(node);
                listTypes.Add(typePOCO);
                listPropNames.Add("");
                listIsCollection.Add(true);
                nodesToPopulate = node.Nodes;
            }
            // Flattens the remaining nodes recursively, with typePOCO as the parent type of their
            // level.
            GetRowsetDefInfo(pocoMemberBinder, listNodes, listTypes, listPropNames, listIsCollection, nodesToPopulate, typePOCO, true);
            fieldStringBuilder = new StringBuilder(32768 * 5);
            Type type;
            fieldStringBuilder.AppendFormat(m_strCodeStart, strNameSpace);
            // All RC1 classes are emitted first and all RC2 classes after them; declaration order
            // inside one compilation does not matter to C#.
            for(i = 0; i < listNodes.Count; ++i) {
                node = (RowsetTreeDefNode)listNodes[i];
                type = (Type)listTypes[i];
                if(type == null) {
                    if(missingPropertyName == "") {
                        missingPropertyName = node.RowsetDef.Name;
                    }
                    nbPropertyNotFound++;
                } else {
                    bool bDummy;
                    // Any unsupported member type or field mismatch in this rowset throws from
                    // here.
                    string strTmp = GenerateRowsetSerializer(pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, node.RowsetDef, type, listReferencedAssembly, bAcceptPartialMatching, out bDummy);
                    if(bDummy) {
                        bAtLeastOneNonStringField = true;
                    }
                    fieldStringBuilder.Append(strTmp);
                }
            }
            for(i = 0; i < listNodes.Count; ++i) {
                node = (RowsetTreeDefNode)listNodes[i];
                type = (Type)listTypes[i];
                if(type != null) {
                    GenerateNodeSerializer(pocoMemberBinder, fieldStringBuilder, node, type, bIsRSTToCollectionSerializer);
                }
            }
            // Same acceptance rule as for one rowset, counted over nodes instead of fields.
            if(nbPropertyNotFound == 0 || (nbPropertyNotFound < listNodes.Count && bAcceptPartialMatching)) {
                // A tree with no nodes to bind is refused.
                if(listNodes.Count == 0) {
                    throw new OtherErrException("The specified POCO doesn't match any of the rowset meta-data - ", 0, 0);
                }
                // Index 0 is the first top-level node. Its type and member name drive the tree
                // class.
                rootPocoName = listTypes[0].FullName.Replace('+', '.');
                rootPocoNameNoQualifier = listTypes[0].Name;
                rtsTypeName = typePOCO.FullName.Replace('+', '.');
                rtsTypeNameNoQualifier = typePOCO.Name;
                bRootIsCollection = listIsCollection[0];
                if(strSerClassName == null) {
                    strSerClassName = rtsTypeName.Replace('.', '_') + "SerializerRTC";
                }
                // Arguments: {0} class name, {1} and {2} the POCO type's qualified and short
                // names, {3} the root RC2 prefix, {4} the root POCO name, {5} the root member name
                // (empty in collection mode), and {6} "out " for a non-collection root.
                fieldStringBuilder.AppendFormat(bIsRSTToCollectionSerializer ? m_strRSTSerializerFromCol : m_strRSTSerializerFromObj, strSerClassName, rtsTypeName, rtsTypeNameNoQualifier, rootPocoName.Replace('.', '_'), rootPocoName, listPropNames[0], bRootIsCollection ? "" : "out ");
                // Closes the namespace opened by m_strCodeStart.
                fieldStringBuilder.Append("}\r\n");
                retStr = fieldStringBuilder.ToString();
                // Full type name looked up after compiling. With namespace
                // DalteRia.Toolkit.Remoting.RSTSerializerOrders it becomes
                // DalteRia.Toolkit.Remoting.RSTSerializerOrders.Shop_OrderSetSerializerRTC.
                strSerTypeName = strNameSpace + "." + rtsTypeName.Replace('.', '_') + "SerializerRTC"; 
            } else {
                // Some nodes were bound but not all, and partial matching was off.
                if(nbPropertyNotFound < listNodes.Count) {
                    throw new OtherErrException("The specified POCO doesn't exactly match the rowset meta-data - " + missingPropertyName + ". Setting bAcceptPartialMatching to true can resolve this problem.", 0, 0);
                }
                throw new OtherErrException("The specified POCO doesn't match any of the rowset meta-data - " + missingPropertyName, 0, 0);
            }
            return(retStr);
        }

        /// <summary>
        /// Returns the generated source only; the referenced assembly list and the type name
        /// produced along the way are discarded.
        /// </summary>
        public string GenerateRowsetTreeSerializer(RowsetTreeDef rowsetTreeDef, Type typePOCO, string strNameSpace, string strSerClassName, bool bSupportValueConverter, bool bSupportStateConverter, bool bIsRSTToCollectionSerializer, bool bAcceptPartialMatching, IPocoMemberBinder pocoMemberBinder) {
            string                          strSerTypeName;
            string                          strRetVal;
            bool                            bAtLeastOneNonStringField;
            List<string>                    listReferencedAssembly = new List<string>();

            strRetVal = GenerateRowsetTreeSerializer(strSerClassName, pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, bIsRSTToCollectionSerializer, rowsetTreeDef, typePOCO, listReferencedAssembly, strNameSpace, bAcceptPartialMatching, out strSerTypeName, out bAtLeastOneNonStringField);
            return(strRetVal);
        }
        
        public virtual string GenerateRowsetSerializer(IPocoMemberBinder pocoMemberBinder, bool bSupportValueConverter, bool bSupportStateConverter, RowsetDef rowsetDef, Type typePOCO, List<string> listReferencedAssembly, string strNameSpace,
                                                            bool bAcceptPartialMatching, out string strSerTypeName, out bool bAtLeastOneNonStringField) {
            string retStr = GenerateRowsetSerializer(pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, rowsetDef, typePOCO, listReferencedAssembly, bAcceptPartialMatching, out bAtLeastOneNonStringField);
            // The rowset-only source has no namespace of its own, so it is wrapped in one here.
            retStr = "namespace " + strNameSpace + " {\r\n" + retStr + "}\r\n";
            // Has to match the class name emitted by Part1A: the POCO full name with '+' and '.'
            // turned into '_', followed by SerializerRC1.
            strSerTypeName = strNameSpace + "." + typePOCO.FullName.Replace('+', '_').Replace('.', '_') + "SerializerRC1";
            return(retStr);
        }

        /// <summary>
        /// Compiles one source string into a DLL with CodeDom and returns the results whether or
        /// not there were errors; the caller inspects them.
        /// </summary>
        private CompilerResults CompileCSCode(string strCode, string[] arrReferencedAssemblies) {
            CSharpCodeProvider  provider;
            Dictionary<string, string> compilerOptions;
            CompilerParameters  cp;
            CompilerResults     cr;
            
            // ask for the CompilerVersion to be 3.5 on runtimes older than 4
            compilerOptions = new Dictionary<string, string>();
            if(System.Environment.Version.Major < 4) {
                compilerOptions.Add("CompilerVersion", "v3.5");
            }
            cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            // GenerateInMemory false writes the assembly to a temporary file. The
            // TempFileCollection keeps its files in the system temp folder after compiling because
            // keepFiles is true, and debug information is written alongside.
            cp.GenerateInMemory = false;
            cp.TempFiles = new System.CodeDom.Compiler.TempFileCollection(Path.GetTempPath(), true);
            cp.IncludeDebugInformation = true;
            cp.ReferencedAssemblies.AddRange(arrReferencedAssemblies);
            // The provider is disposed right after compiling; the results, including
            // CompiledAssembly, remain usable.
            using (provider = new CSharpCodeProvider(compilerOptions)) {
                cr = provider.CompileAssemblyFromSource(cp, new string[]{strCode});
            }
            return(cr);
        }
        
        /// <summary>
        /// References are the instance's compilation list, the POCO's assembly and any assemblies
        /// the generators add for state or line state member types. "$" is stripped from the
        /// definition name because it cannot appear in a C# namespace. For example, tree "Orders$"
        /// gives namespace DalteRia.Toolkit.Remoting.RSTSerializerOrders. Every successful call loads
        /// one more assembly, which stays loaded for the lifetime of the AppDomain.
        /// </summary>
        private Type CreateSerializerType(IPocoMemberBinder pocoMemberBinder, bool bSupportValueConverter, bool bSupportStateConverter, bool bIsRSTToCollectionSerializer, RowsetTreeDef rowsetTreeDef, RowsetDef rowsetDef, Type typePOCO, bool bAcceptPartialMatching, out bool bAtLeastOneNonStringField) {
            CompilerResults                     cr;
            Type                                retType;
            string                              strSer;
            string                              strErr;
            Assembly                            asmSer;
            List<string>                        listReferencedAssemblies;
            string                              assemblyLocation;
            string                              strSerTypeName;

            // A null binder falls back to the instance default.
            if(pocoMemberBinder == null) {
                pocoMemberBinder = m_pocoMemberBinderDefault;
            }
            // The POCO's assembly is referenced because the generated code names the POCO types.
            assemblyLocation = typePOCO.Assembly.Location;
            listReferencedAssemblies = new List<string>(m_listCompilationAssembly.Count + 1);
            listReferencedAssemblies.AddRange(m_listCompilationAssembly);
            if(!listReferencedAssemblies.Contains(assemblyLocation)) {
                listReferencedAssemblies.Add(assemblyLocation);
            }
            if(rowsetTreeDef != null) {
                // Tree sources use the RSTSerializer namespace prefix; the rowset form below uses
                // RSSerializer.
                strSer = GenerateRowsetTreeSerializer(null, pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, bIsRSTToCollectionSerializer, rowsetTreeDef, typePOCO, listReferencedAssemblies, "DalteRia.Toolkit.Remoting.RSTSerializer" +rowsetTreeDef.Name.Replace("$", ""), bAcceptPartialMatching, out strSerTypeName, out bAtLeastOneNonStringField);
            } else {
                strSer = GenerateRowsetSerializer(pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, rowsetDef, typePOCO, listReferencedAssemblies, "DalteRia.Toolkit.Remoting.RSSerializer" + rowsetDef.Name.Replace("$", ""), bAcceptPartialMatching, out strSerTypeName, out bAtLeastOneNonStringField);
            }
            cr = CompileCSCode(strSer, listReferencedAssemblies.ToArray());
            if(!cr.Errors.HasErrors) {
                asmSer = cr.CompiledAssembly;
                // Looks up the tree class or RC1 class under the name the generator reported.
                retType = asmSer.GetType(strSerTypeName);
            } else {
                // All compiler messages are joined into one exception message.
                string[] strArrErrors = new string[cr.Errors.Count];
                for(int i = 0; i < cr.Errors.Count; ++i) {
                    strArrErrors[i] = cr.Errors[i].ToString();
                }
                strErr = string.Join("\r\n", strArrErrors);
                throw new OtherErrException("Unable to create the POCO serializer. Compiler error is " + strErr, 0, 0);
            }
            return(retType);
        }
        
        /// <summary>
        /// Returns the serializer instance for this key and application. It compiles a new type
        /// when the key is unknown or the stored modification date differs. The lock covers lookup,
        /// compilation and instance creation, so concurrent callers using the same cache wait for a
        /// running compilation.
        /// </summary>
        private object FindSerializer(Dictionary<DictEntry,SerializerType> dictSerializer, bool bSupportValueConverter, bool bSupportStateConverter, bool bIsRSTToCollectionSerializer, IPocoMemberBinder pocoMemberBinder, RowsetTreeDef rowsetTreeDef, RowsetDef rowsetDef, Type typePOCO, bool bExtValue,
                                                        bool bAcceptPartialMatching) {
            DictEntry                           dictEntry;
            Application                         application;
            SerializerType                      serializerType;
            Type                                theCLRSerializer;
            object                              serializerInstance = null;
            bool                                bFoundSer;
            bool                                bAtLeastOneNonStringField;

            if(rowsetTreeDef != null) {
                application = rowsetTreeDef.Application;
                // Tree keys carry the collection flag; rowset keys always use false.
                dictEntry = new DictEntry(application, rowsetTreeDef.Name, typePOCO.FullName, pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, bIsRSTToCollectionSerializer);
            } else {
                application = rowsetDef.Application;
                dictEntry = new DictEntry(application, rowsetDef.Name, typePOCO.FullName, pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, false);
            }
            lock(dictSerializer) {
                bFoundSer = dictSerializer.TryGetValue(dictEntry, out serializerType);
                // A stale entry keeps its dictionary slot and is updated in place.
                if(!bFoundSer || !serializerType.IsUpToDate(application)) {
                    theCLRSerializer = CreateSerializerType(pocoMemberBinder, bSupportValueConverter, bSupportStateConverter, bIsRSTToCollectionSerializer, rowsetTreeDef, rowsetDef, typePOCO, bAcceptPartialMatching, out bAtLeastOneNonStringField);
                    if(serializerType == null) {
                        // Only a serializer whose value members are all strings may serve
                        // external-value calls.
                        serializerType = new SerializerType(theCLRSerializer, !bAtLeastOneNonStringField, application.ModificationDate);
                        dictSerializer.Add(dictEntry, serializerType);
                    } else {
                        serializerType.UpdateSerializer(theCLRSerializer, application.ModificationDate);
                    }
                }
                // Checked on every call, cache hits included.
                if(bExtValue && !serializerType.m_bCanBeUsedWithExtValue) {
                    throw new OtherErrException(string.Format("Cannot serialized external value with poco of type '{0}' because at least one property for field value are not of type string.", typePOCO.Name), 0, 0);
                }
                serializerInstance = serializerType.FindSerializer(application);
            }
            return(serializerInstance);
        }

        private object FindSerializer(IPocoMemberBinder pocoMemberBinder, bool bSupportValueConverter, bool bSupportStateConverter, bool bIsRSTToCollectionSerializer, RowsetTreeDef rowsetTreeDef, Type typePOCO, bool bExtValue, bool bAcceptPartialMatching) {
            // Tree lookup in the static tree cache.
            return(FindSerializer(m_dictRSTSerializer, bSupportValueConverter, bSupportStateConverter, bIsRSTToCollectionSerializer, pocoMemberBinder, rowsetTreeDef, null, typePOCO, bExtValue, bAcceptPartialMatching));
        }
        
        private object FindSerializer(IPocoMemberBinder pocoMemberBinder, bool bSupportValueConverter, bool bSupportStateConverter, RowsetDef rowsetDef, Type typePOCO, bool bExtValue, bool bAcceptPartialMatching) {
            // Rowset lookup in the static rowset cache, never as a collection-rooted serializer.
            return(FindSerializer(m_dictRSSerializer, bSupportValueConverter, bSupportStateConverter, false, pocoMemberBinder, null, rowsetDef, typePOCO, bExtValue, bAcceptPartialMatching));
        }

        /// <summary>
        /// Describes a line by its primary key values, preceded by the same description for each
        /// ancestor line. A parent key Orders.Id 7 and a child key Lines.No 2 give "Orders.Id = 7,
        /// Lines.No = 2".
        /// </summary>
        private static string AddValidationErrorContextStr(Rowset rowset, int iLine) {
            string      errStr;
            Rowset      fatherRowset;
            FieldDef    fieldDef;

            fatherRowset = rowset.FatherRowset;
            if(fatherRowset == null) {
                errStr = "";
            } else {
                // Recurses up the father rowsets, using the father line that owns this rowset.
                errStr = AddValidationErrorContextStr(fatherRowset, rowset.FatherLine);
            }
            foreach(Field iter in rowset.Fields) {
                Field field = iter;
                fieldDef = field.FieldDef;
                if(fieldDef.IsPrimaryKey) {
                    // Separates each key entry from the previous one.
                    if(errStr != "") {
                        errStr += ", ";
                    }
                    errStr += fieldDef.RowsetDef.Name + "." + fieldDef.Name + " = " + field.GetValue(iLine, false);
                }
            }
            return(errStr);
        }
        
        /// <summary>
        /// Records that description as a warning for rowset's current line in the application's
        /// error list. It is called after a failed validation.
        /// </summary>
        public static void AddValidationErrorContext(Rowset rowset) {
            string      errStr = AddValidationErrorContextStr(rowset, rowset.CurrentLine);
            rowset.Application.Errors.Add(0, ErrorLevel.sdErrWarning, errStr, "FastPOCOSerializer", ObjType.autoTable, rowset);
        }
        
        public int LoadRowsetTreeFromObject<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, T poco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where T : class {
            ErrorCode                           eRetVal;
            IPocoSerializer                     ser;
            bool                                bVal;
            bool                                bForceInstantLoading;

            // Null arguments take the instance defaults. Whether each converter is null after this
            // step selects the generated flavour and the cache entry.
            pocoMemberBinder    = pocoMemberBinder ?? m_pocoMemberBinderDefault;
            pocoValueConverter  = pocoValueConverter ?? m_pocoValueConverterDefault;
            pocoStateConverter  = pocoStateConverter ?? m_pocoStateConverterDefault;
            bVal                = ((opt & PocoLoadOption.ExternalValue) != 0);
            bForceInstantLoading = ((opt & PocoLoadOption.InstantCreateChild) != 0);
            // The InstantCreateChild option bit is what goes into the partial-matching argument.
            // The false flag selects the object-rooted tree class.
            ser = FindSerializer(pocoMemberBinder, pocoValueConverter != null, pocoStateConverter != null, false, rowsetTree.RowsetTreeDef, typeof(T), bVal, bForceInstantLoading) as IPocoSerializer;
            // Runs through the generated class's IPocoSerializer implementation, which applies the
            // remaining options and freezes line events.
            eRetVal = (ErrorCode)ser.LoadRowsetTreeFromObject(rowsetTree, rowsetStart, opt, poco, pocoMemberBinder, pocoValueConverter, pocoStateConverter);
            return((int)eRetVal);
        }
        
        public int LoadRowsetTreeFromObject<T>(RowsetTree rowsetTree, Rowset rowsetStart, T poco, PocoLoadOption opt, IPocoMemberBinder pocoMemberBinder) where T : class {
            // This overload takes poco before opt and always uses the instance default converters.
            return(this.LoadRowsetTreeFromObject<T>(rowsetTree, rowsetStart, opt, poco, pocoMemberBinder, m_pocoValueConverterDefault, m_pocoStateConverterDefault));
        }
        
        public int LoadRowsetTreeFromObject<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, T poco) where T : class {
            return(this.LoadRowsetTreeFromObject<T>(rowsetTree, rowsetStart, opt, poco, m_pocoMemberBinderDefault, m_pocoValueConverterDefault, m_pocoStateConverterDefault));
        }

        public int LoadRowsetTreeFromObjects<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where T : class {
            ErrorCode                           eRetVal;
            IPocoSerializer                     ser;
            bool                                bVal;
            bool                                bForceInstantLoading;

            pocoMemberBinder    = pocoMemberBinder ?? m_pocoMemberBinderDefault;
            pocoValueConverter  = pocoValueConverter ?? m_pocoValueConverterDefault;
            pocoStateConverter  = pocoStateConverter ?? m_pocoStateConverterDefault;
            bVal                = ((opt & PocoLoadOption.ExternalValue) != 0);
            bForceInstantLoading = ((opt & PocoLoadOption.InstantCreateChild) != 0);
            // Passes true for the collection flag, which selects the collection-rooted tree class.
            ser = FindSerializer(pocoMemberBinder, pocoValueConverter != null, pocoStateConverter != null, true, rowsetTree.RowsetTreeDef, typeof(T), bVal, bForceInstantLoading) as IPocoSerializer;
            eRetVal = (ErrorCode)ser.LoadRowsetTreeFromObjects(rowsetTree, rowsetStart, opt, colPoco, pocoMemberBinder, pocoValueConverter, pocoStateConverter);
            return((int)eRetVal);
        }
        
        public int LoadRowsetTreeFromObjects<T>(RowsetTree rowsetTree, Rowset rowsetStart, ICollection<T> colPoco, PocoLoadOption opt, IPocoMemberBinder pocoMemberBinder) where T : class {
            return(this.LoadRowsetTreeFromObjects<T>(rowsetTree, rowsetStart, opt, colPoco, pocoMemberBinder, m_pocoValueConverterDefault, m_pocoStateConverterDefault));
        }

        public int LoadRowsetTreeFromObjects<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoLoadOption opt, ICollection<T> colPoco) where T : class {
            return(this.LoadRowsetTreeFromObjects<T>(rowsetTree, rowsetStart, opt, colPoco, m_pocoMemberBinderDefault, m_pocoValueConverterDefault, m_pocoStateConverterDefault));
        }

        // LoadRowsetFromObject
        public int LoadRowsetFromObjects<T>(Rowset rowset, WebServicesUtil.SerializationContext context, PocoLoadOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where T : class {
            ErrorCode                           eRetVal;
            bool                                bExtValue;
            bool                                bVerifyAllPoco;
            bool                                bForceValidation;
            bool                                bForceInstantLoading;
            POCORowsetSerializer<T>             serializer;

            // Same default resolution as the tree methods.
            pocoMemberBinder    = pocoMemberBinder ?? m_pocoMemberBinderDefault;
            pocoValueConverter  = pocoValueConverter ?? m_pocoValueConverterDefault;
            pocoStateConverter  = pocoStateConverter ?? m_pocoStateConverterDefault;
            bExtValue            = ((opt & PocoLoadOption.ExternalValue) != 0);
            // The LoadWholeCollection bit is forwarded as the rowset serializer's bAppend
            // argument.
            bVerifyAllPoco       = ((opt & PocoLoadOption.LoadWholeCollection) != 0);
            bForceInstantLoading = ((opt & PocoLoadOption.InstantCreateChild) != 0);
            bForceValidation     = ((opt & PocoLoadOption.ForceValidation) != 0);
            // A rowset serializer is the RC1 class itself, cast directly to
            // POCORowsetSerializer<T>.
            serializer = FindSerializer(pocoMemberBinder, pocoValueConverter != null, pocoStateConverter != null, rowset.RowsetDef, typeof(T), bExtValue, bForceInstantLoading) as POCORowsetSerializer<T>;
            // Line events are frozen only on this rowset during the load and are unfrozen in the
            // finally.
            rowset.FreezeLineEvent();
            try {
                eRetVal = (ErrorCode)serializer.LoadRowsetFromObjects(rowset, context, bExtValue, bVerifyAllPoco, bForceValidation, colPoco, pocoValueConverter, pocoStateConverter);
            } finally {
                rowset.UnfreezeLineEvent();
            }
            return((int)eRetVal);
        }
        
        public int LoadRowsetFromObjects<T>(Rowset rowset, WebServicesUtil.SerializationContext context, PocoLoadOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder) where T : class {
            return(this.LoadRowsetFromObjects<T>(rowset, context, opt, colPoco, pocoMemberBinder, m_pocoValueConverterDefault, m_pocoStateConverterDefault));
        }
        
        public int LoadRowsetFromObjects<T>(Rowset rowset, WebServicesUtil.SerializationContext context, PocoLoadOption opt, ICollection<T> colPoco) where T : class {
            return(this.LoadRowsetFromObjects<T>(rowset, context, opt, colPoco, m_pocoMemberBinderDefault, m_pocoValueConverterDefault, m_pocoStateConverterDefault));
        }

        // SaveRowsetTreeToObjects
        public void SaveRowsetTreeToObjects<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where T : class {
            IPocoSerializer                     ser;
            bool                                bVal;
            bool                                bAllAncestorHaveToBeCopied;

            // Collection save for a tree. As for loading, defaults fill null arguments, and the
            // CurrentLineAllAncestor bit goes into the partial-matching argument.
            pocoMemberBinder    = pocoMemberBinder ?? m_pocoMemberBinderDefault;
            pocoValueConverter  = pocoValueConverter ?? m_pocoValueConverterDefault;
            pocoStateConverter  = pocoStateConverter ?? m_pocoStateConverterDefault;
            bVal                       = ((opt & PocoSaveOption.ExternalValue) != 0);
            bAllAncestorHaveToBeCopied = ((opt & PocoSaveOption.CurrentLineAllAncestor) != 0);
            ser = FindSerializer(pocoMemberBinder, pocoValueConverter != null, pocoStateConverter != null, true, rowsetTree.RowsetTreeDef, typeof(T), bVal, bAllAncestorHaveToBeCopied) as IPocoSerializer;
            ser.SaveRowsetTreeToObjects(rowsetTree, rowsetStart, opt, colPoco, pocoMemberBinder, pocoValueConverter, pocoStateConverter);
        }
        
        public void SaveRowsetTreeToObjects<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder) where T : class {
            this.SaveRowsetTreeToObjects<T>(rowsetTree, rowsetStart, opt, colPoco, pocoMemberBinder, m_pocoValueConverterDefault, m_pocoStateConverterDefault);
        }
        
        public void SaveRowsetTreeToObjects<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, ICollection<T> colPoco) where T : class {
            this.SaveRowsetTreeToObjects<T>(rowsetTree, rowsetStart, opt, colPoco, m_pocoMemberBinderDefault, m_pocoValueConverterDefault, m_pocoStateConverterDefault);
        }

        // SaveRowsetTreeToObject
        public void SaveRowsetTreeToObject<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, out T poco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where T : class {
            IPocoSerializer                     ser;
            bool                                bVal;
            bool                                bAllAncestorHaveToBeCopied;

            // Single-object tree save: the generated tree class creates the T and returns it
            // through poco.
            pocoMemberBinder    = pocoMemberBinder ?? m_pocoMemberBinderDefault;
            pocoValueConverter  = pocoValueConverter ?? m_pocoValueConverterDefault;
            pocoStateConverter  = pocoStateConverter ?? m_pocoStateConverterDefault;
            bVal                       = ((opt & PocoSaveOption.ExternalValue) != 0);
            bAllAncestorHaveToBeCopied = ((opt & PocoSaveOption.CurrentLineAllAncestor) != 0);
            ser = FindSerializer(pocoMemberBinder, pocoValueConverter != null, pocoStateConverter != null, false, rowsetTree.RowsetTreeDef, typeof(T), bVal, bAllAncestorHaveToBeCopied) as IPocoSerializer;
            ser.SaveRowsetTreeToObject(rowsetTree, rowsetStart, opt, out poco, pocoMemberBinder, pocoValueConverter, pocoStateConverter);
        }
        
        public void SaveRowsetTreeToObject<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, out T poco, IPocoMemberBinder pocoMemberBinder) where T : class {
            this.SaveRowsetTreeToObject<T>(rowsetTree, rowsetStart, opt, out poco, pocoMemberBinder, m_pocoValueConverterDefault, m_pocoStateConverterDefault);
        }
        
        public void SaveRowsetTreeToObject<T>(RowsetTree rowsetTree, Rowset rowsetStart, PocoSaveOption opt, out T poco) where T : class {
            this.SaveRowsetTreeToObject<T>(rowsetTree, rowsetStart, opt, out poco, m_pocoMemberBinderDefault, m_pocoValueConverterDefault, m_pocoStateConverterDefault);
        }

        // SaveRowsetToObject
        public void SaveRowsetToObjects<T>(Rowset rowset, WebServicesUtil.SerializationContext context, PocoSaveOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder, IPocoValueConverter pocoValueConverter, IPocoStateConverter pocoStateConverter) where T : class {
            POCORowsetSerializer<T>             serializer;
            bool                                bVal;
            bool                                bAllAncestorHaveCopied;

            // Saves every line type of one rowset (LineAll) into colPoco, with line events frozen
            // on that rowset during the copy.
            pocoMemberBinder    = pocoMemberBinder ?? m_pocoMemberBinderDefault;
            pocoValueConverter  = pocoValueConverter ?? m_pocoValueConverterDefault;
            pocoStateConverter  = pocoStateConverter ?? m_pocoStateConverterDefault;
            bVal                      = ((opt & PocoSaveOption.ExternalValue) != 0);
            bAllAncestorHaveCopied    = ((opt & PocoSaveOption.CurrentLineAllAncestor) != 0);
            // The CurrentLineAllAncestor bit goes into the partial-matching argument here as well.
            serializer = FindSerializer(pocoMemberBinder, pocoValueConverter != null, pocoStateConverter != null, rowset.RowsetDef, typeof(T), bVal, bAllAncestorHaveCopied) as POCORowsetSerializer<T>;
            rowset.FreezeLineEvent();
            try {
                serializer.SaveRowsetToObjects(rowset, context, bVal, WebServicesUtil.LineTypes.LineAll, colPoco, pocoValueConverter, pocoStateConverter);
            } finally {
                rowset.UnfreezeLineEvent();
            }
        }
        
        public void SaveRowsetToObjects<T>(Rowset rowset, WebServicesUtil.SerializationContext context, PocoSaveOption opt, ICollection<T> colPoco, IPocoMemberBinder pocoMemberBinder) where T : class {
            this.SaveRowsetToObjects<T>(rowset, context, opt, colPoco, pocoMemberBinder, m_pocoValueConverterDefault, m_pocoStateConverterDefault);
        }
        
        public void SaveRowsetToObjects<T>(Rowset rowset, WebServicesUtil.SerializationContext context, PocoSaveOption opt, ICollection<T> colPoco) where T : class {
            this.SaveRowsetToObjects<T>(rowset, context, opt, colPoco, m_pocoMemberBinderDefault, m_pocoValueConverterDefault, m_pocoStateConverterDefault);
        }
    }
}

/*
 * Turns a field definition into ASP.NET server-control markup for generated pages. GetFieldControl
 * first picks a control kind from the field's ControlType, falling back to its data type.
 * GenASPNetFldCtlText then wraps the attribute text from BuildFieldControlBody in an opening and
 * closing tag that carries the caller's tag prefix. GetFieldLabel skips the choice and always
 * emits a label. The template parser is the only state the helper holds, the markup methods never
 * read it, and Clone passes the same parser to the new helper.
 */
using System;

namespace DalteRia.Wizard.Generator.Helper
{
    /// <summary>
    /// ASP.NET specific helper class
    /// </summary>
    public class HelperASPNET : DalteRia.Toolkit.CodeGen.ITemplateHelper, ICloneable
    {
        // *** Local variables ***
        private DalteRia.Toolkit.CodeGen.TemplateParserBase m_CodeMergerTemplateParser;

        // *** Constructors ***
        /// <summary>
        /// Initializing constructor
        /// </summary>
        public HelperASPNET()
        {
            // NOP
        }

        // Protected constructor for internal use
        protected HelperASPNET(HelperASPNET source)
        {
            // Only the parser is carried over, because the helper holds no other state.
            TemplateParser = source.TemplateParser;
        }

        // *** ICloneable members ***
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>Clone copy of this object</returns>
        public virtual object Clone()
        {
            return new HelperASPNET(this);
        }

        // *** Public Properties ***
        /// <summary>
        /// Gets/sets internal parser (must be set to proper parser, for instance HelperContainerASPNET relies on CodeMerger's internal parser)
        /// </summary>
        public DalteRia.Toolkit.CodeGen.TemplateParserBase TemplateParser
        {
            get { return m_CodeMergerTemplateParser; }
            set { m_CodeMergerTemplateParser = value; }
        }

        // *** Local functions ***
        // Build field's control body without its prefix
        /// <summary>
        /// Builds field's control body without its prefix
        /// </summary>
        /// <param name="fldDef"></param>
        /// <param name="eCtlType"></param>
        /// <param name="strPrefixName"></param>
        /// <returns></returns>
        private string BuildFieldControlBody(FieldDef fldDef, ASPNetFldCtlTypeE eCtlType, string strPrefixName)
        {
            // The id joins the given prefix and the field name. For example, field "Price" gives
            // id="lblPrice" for its label and id="fldPrice" for its input, so both controls of one
            // field can sit on the same page with distinct ids.
            string strResult = " id=\"" + strPrefixName + fldDef.Name + "\"";

            // FieldFullName joins the rowset name and the field name with a dot, for example
            // "Orders.Price", so fldDef.RowsetDef must be set.
            strResult += " runat=\"server\" FieldFullName=\"" + fldDef.RowsetDef.Name + "." + fldDef.Name + "\"";

            // Memo fields get a fixed 60px by 400px size on every control kind except the label,
            // so a memo field's label stays unsized.
            if (fldDef.Type == FieldType.sdMemo && eCtlType != ASPNetFldCtlTypeE.sdFldLabel)
            {
                strResult += " Height=\"60px\"";
                strResult += " Width=\"400px\"";
            }

            return strResult;
        }

        // Generate field control using appropriate template
        /// <summary>
        /// Generates field control using appropriate template
        /// </summary>
        /// <param name="fldDef"></param>
        /// <param name="eCtlType"></param>
        /// <param name="strCtlPrefix"></param>
        /// <returns></returns>
        private string GenASPNetFldCtlText(FieldDef fldDef, ASPNetFldCtlTypeE eCtlType, string strCtlPrefix)
        {
            string strResult = string.Empty;

            // Every case builds the same shape, and only the tag name and the id prefix change.
            // For example, prefix "dr" and a text box for Orders.Price give <dr:FldTextBox
            // id="fldPrice" runat="server" FieldFullName="Orders.Price"></dr:FldTextBox>. Only the
            // label case uses "lbl" as the id prefix; all others use "fld".
            switch (eCtlType) {
                case ASPNetFldCtlTypeE.sdFldLabel:
                    strResult = "<" + strCtlPrefix + ":FldLabel" +
                        BuildFieldControlBody(fldDef, eCtlType, "lbl") + "></" + strCtlPrefix + ":FldLabel>";
                    break;
                case ASPNetFldCtlTypeE.sdFldTextBox:
                    strResult = "<" + strCtlPrefix + ":FldTextBox" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldTextBox>";
                    break;
                case ASPNetFldCtlTypeE.sdFldDropDownList:
                    strResult = "<" + strCtlPrefix + ":FldDropDownList" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldDropDownList>";
                    break;
                case ASPNetFldCtlTypeE.sdFldListBox:
                    strResult = "<" + strCtlPrefix + ":FldListBox" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldListBox>";
                    break;
                case ASPNetFldCtlTypeE.sdFldRadioButtonList:
                    strResult = "<" + strCtlPrefix + ":FldRadioButtonList" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldRadioButtonList>";
                    break;
                case ASPNetFldCtlTypeE.sdFldCheckBoxList:
                    strResult = "<" + strCtlPrefix + ":FldCheckBoxList" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldCheckBoxList>";
                    break;
                case ASPNetFldCtlTypeE.sdFldCalendar:
                    strResult = "<" + strCtlPrefix + ":FldCalendar" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldCalendar>";
                    break;
                case ASPNetFldCtlTypeE.sdFldCheckBox:
                    strResult = "<" + strCtlPrefix + ":FldCheckBox" +
                        BuildFieldControlBody(fldDef, eCtlType, "fld") + "></" + strCtlPrefix + ":FldCheckBox>";
                    break;
                // Any kind without a case, sdFldUnknown included, yields the empty string, so the
                // caller gets no markup rather than an error.
                default:
                    break;
            }
            return strResult;
        }

        // Returns ctlType for field
        private ASPNetFldCtlTypeE GetASPNetFldCtlType(FieldDef fldDef)
        {
            ASPNetFldCtlTypeE eResult = ASPNetFldCtlTypeE.sdFldUnknown;
            FieldType fldType = fldDef.Type;
            // An explicit ControlType takes precedence. The field's data type is consulted only to
            // split check boxes and, in the default branch, when no listed control type applies.
            switch (fldDef.ControlType) {
                case CtlType.elListBox:
                    eResult = ASPNetFldCtlTypeE.sdFldListBox;
                    break;
                case CtlType.elComboBox:
                    eResult = ASPNetFldCtlTypeE.sdFldDropDownList;
                    break;
                case CtlType.elRadioGroup:
                    eResult = ASPNetFldCtlTypeE.sdFldRadioButtonList;
                    break;
                case CtlType.elCheckBox:
                    // A check box on a boolean field becomes a single check box, and on any other
                    // type it becomes a check box list, since one tick cannot hold several values.
                    if (fldType == FieldType.sdBool) {
                        eResult = ASPNetFldCtlTypeE.sdFldCheckBox;
                    } else {
                        eResult = ASPNetFldCtlTypeE.sdFldCheckBoxList;
                    }
                    break;
                case CtlType.elTextBox:
                // Slider and database-image controls are rendered as plain text boxes, the same as
                // an ordinary text box.
                case CtlType.elFloatWithSlider:
                case CtlType.elDatabaseImage:
                    eResult = ASPNetFldCtlTypeE.sdFldTextBox;
                    break;
                default:
                    // Domain types get a drop-down list, entity lists get a list box, booleans get
                    // a check box, and memo and every other type get a text box. Because each
                    // branch assigns a kind, this method never returns sdFldUnknown.
                    switch (fldType) {
                        // As a default: for domains use DropDownList 
                        case FieldType.sdDomain1:
                        case FieldType.sdDomainMT:
                            eResult = ASPNetFldCtlTypeE.sdFldDropDownList;
                            break;
                        case FieldType.sdEntityList:
                        case FieldType.sdEntityListMT:
                            eResult = ASPNetFldCtlTypeE.sdFldListBox;
                            break;
                        case FieldType.sdMemo:
                            eResult = ASPNetFldCtlTypeE.sdFldTextBox;
                            break;
                        case FieldType.sdBool:
                            eResult = ASPNetFldCtlTypeE.sdFldCheckBox;
                            break;
                        default:
                            eResult = ASPNetFldCtlTypeE.sdFldTextBox;
                            break;
                    }
                    break;
            }

            return eResult;
        }

        // *** Public functions ***
        // Get field's control
        /// <summary>
        /// Gets field's control
        /// </summary>
        /// <param name="fldDef"></param>
        /// <returns></returns>
        public string GetFieldControl(FieldDef fldDef, string strCtlPrefix)
        {
            // The control kind must be resolved before the markup is built, because
            // GenASPNetFldCtlText switches on it and BuildFieldControlBody uses it to decide on
            // memo sizing.
            string strResult = GenASPNetFldCtlText(fldDef, GetASPNetFldCtlType(fldDef), strCtlPrefix);
            return strResult;
        }

        // Get field's control label
        /// <summary>
        /// Gets field's control label
        /// </summary>
        /// <param name="fldDef"></param>
        /// <returns></returns>
        public string GetFieldLabel(FieldDef fldDef, string strCtlPrefix)
        {
            // Labels ignore ControlType, so a field gets the same label markup whatever input
            // control it uses.
            string strResult = GenASPNetFldCtlText(fldDef, ASPNetFldCtlTypeE.sdFldLabel, strCtlPrefix);
            return strResult;
        }

        // *** ASP.NET specific structures and enums
        // Enum for ASP.NET field ctlType
        private enum ASPNetFldCtlTypeE
        {
            /// <summary>
            /// Zero is the starting value in GetASPNetFldCtlType, and only the default branch of
            /// GenASPNetFldCtlText handles it, producing empty text.
            /// </summary>
            sdFldUnknown = 0,
            sdFldLabel,
            sdFldTextBox,
            sdFldCheckBoxList,
            sdFldRadioButtonList,
            sdFldListBox,
            sdFldDropDownList,
            sdFldCalendar,
            sdFldCheckBox
        }
    }
}

/*
 * Collects a form's controls, their property values and their event handlers, and turns them into
 * Windows Forms designer-style source through CodeDOM. Callers register controls by name, attach
 * properties and events to those names, then call GenerateCode and read the results from the
 * string properties and AddToParentCode. GenerateCode builds a class holding private fields and an
 * InitializeComponent method twice, once plainly and once with marker comments, and cuts the
 * marked spans out of the second text as separate snippets. The m_bAddTagComment field carries the
 * marker choice from each generation pass into the helper methods, so it is set before a compile
 * unit is built. Controls whose parent is neither null nor a registered control get one more pass
 * that emits only their Controls.Add calls.
 */
namespace DalteRia.Wizard.Generator
{
	using System;
	using System.CodeDom;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Forms;
	using Microsoft.CSharp;
	using Microsoft.VisualBasic;
    using System.Drawing;


    /// <summary>
    /// Registered controls accumulate across calls and nothing removes them, so GenerateCode can
    /// run repeatedly over the same set; each run resets only the output strings and the
    /// add-to-parent snippets.
    /// </summary>
    public class WFCodeGenerator
    {
        /// <summary>
        /// Marker texts written as comments in the tagged pass and searched for again by
        /// ExtractBetweenTagComment, which takes the first occurrence of a start tag.
        /// </summary>
        private const string m_strVarDeclStartTag = "<<<Var!Declaration>>>";
        private const string m_strVarDeclEndTag = "<<</Var!Declaration>>>";

        private const string m_strCtlCreationStartTag = "<<<Control!Creation>>>";
        private const string m_strCtlCreationEndTag = "<<</Control!Creation>>>";

        private const string m_strCtlPropSettingStartTag = "<<<Setting!Control!Properties>>>";
        private const string m_strCtlPropSettingEndTag = "<<</Setting!Control!Properties>>>";

        /// <summary>
        /// Used around the top-level Controls.Add block in the full tagged pass and around the only
        /// block of each per-parent pass.
        /// </summary>
        private const string m_strAddToParentStartTag = "<<<Add!To!Parent>>>";
        private const string m_strAddToParentEndTag = "<<</Add!To!Parent>>>";

        /// <summary>
        /// Lookup by control name, case-insensitive; it holds the same FormControl objects as
        /// m_lstControls.
        /// </summary>
        private Dictionary<string, FormControl> m_dictControls;
		/// <summary>
		/// Keeps registration order, which sets the order of field declarations, creation
		/// statements and property sections.
		/// </summary>
		private List<FormControl> m_lstControls;
        /// <summary>
        /// Set by the private GenerateCode at the start of each pass and read by the Gen* helpers
        /// while that pass builds its compile unit.
        /// </summary>
        private bool m_bAddTagComment;
        /// <summary>
        /// Maps an unregistered parent name to its extracted Controls.Add snippet; cleared and
        /// rebuilt by every public GenerateCode call.
        /// </summary>
        private Dictionary<string, string> m_dictAddClose;

		public WFCodeGenerator()
		{
            // With the case-insensitive comparer, "Button1" and "button1" name the same control,
            // so the duplicate checks in AddControl and AddStaticControlToParent reject the second
            // one.
            m_dictControls = new Dictionary<string, FormControl>(64, StringComparer.OrdinalIgnoreCase);
			m_lstControls = new List<FormControl>(64);
            m_dictAddClose = new Dictionary<string, string>(16, StringComparer.OrdinalIgnoreCase);
            m_bAddTagComment = false;

            // Outputs start as empty strings, so reading them before GenerateCode yields "" rather
            // than null.
            GeneratedCode = "";
            ControlCreationCode = "";
            VariableDeclarationCode = "";
            ControlPropSettingCode = "";
		}

        public string GeneratedCode { get; private set; }
        public string ControlCreationCode { get; private set; }
        public string VariableDeclarationCode { get; private set; }
        public string ControlPropSettingCode { get; private set; }

        /// <summary>
        /// A snippet exists only for parent names that are not registered controls and only after
        /// GenerateCode has run; every other name gets an empty string.
        /// </summary>
        public string AddToParentCode(string strControlName)
        {
            string strAddToParentCode;

            if (!m_dictAddClose.TryGetValue(strControlName, out strAddToParentCode))
            {
                strAddToParentCode = "";
            }

            return strAddToParentCode;
        }

        public bool IsControlCreated(string strCtlName)
        {
            return m_dictControls.ContainsKey(strCtlName);
        }

		/// <summary>
		/// The duplicate check runs before anything is stored, so a rejected name leaves both
		/// collections unchanged. A null strParentName makes the control a child of the generated
		/// class itself.
		/// </summary>
		public void AddControl(
			string strParentName,
			string strCtlName,
			string strCtlType
		)
		{
            if (m_dictControls.ContainsKey(strCtlName))
            {
                throw new ArgumentException("The control " + strCtlName + " already exist");
            }
			
			FormControl frmCtl = new FormControl();
			frmCtl.Name = strCtlName;
			frmCtl.ParentName = strParentName;
			frmCtl.TypeName = strCtlType;
			m_dictControls.Add(strCtlName, frmCtl);
			m_lstControls.Add(frmCtl);
		}

		/// <summary>
		/// The control is new, so these four properties cannot collide. Location(12, 30) becomes an
		/// assignment of new System.Drawing.Point(12, 30), and Name is assigned the control name as
		/// a string literal.
		/// </summary>
		public void AddControl(
			string strParentName,
			string strCtlName,
			string strCtlType,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex
		)
		{
			AddControl(strParentName, strCtlName, strCtlType);
			AddPropertyWithNew(strCtlName, "Location", "System.Drawing.Point", ptLocation.X, ptLocation.Y);
            AddProperty(strCtlName, "Name", strCtlName);
            AddPropertyWithNew(strCtlName, "Size", "System.Drawing.Size", size.Width, size.Height);
            AddProperty(strCtlName, "TabIndex", iTabIndex);
		}

		public void AddTextControl(
			string strParentName,
			string strCtlName,
			string strCtlType,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strText
		)
		{
			// Text is stored as a System.String literal on top of the four layout properties.
			AddControl(strParentName, strCtlName, strCtlType, ptLocation, size, iTabIndex);
            AddProperty(strCtlName, "Text", strText);
		}

		/// <summary>
		/// Binds the control to a rowset field: for "Orders" and "Date" the FieldFullName property
		/// gets new DalteRia.Toolkit.FldFullName("Orders", "Date").
		/// </summary>
		public void AddFieldControl(
			string strParentName,
			string strCtlName,
			string strCtlType,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
			int iTabIndex,
			string strRowsetName,
			string strFieldName
		)
		{
			AddControl(strParentName, strCtlName, strCtlType, ptLocation, size, iTabIndex);
            AddPropertyWithNew(strCtlName, 
                "FieldFullName", "DalteRia.Toolkit.FldFullName",
                strRowsetName, strFieldName);
		}

		/// <summary>
		/// AutoSize is recorded with type System.Boolean, taken from typeof(bool) in AddProperty.
		/// </summary>
		public void AddFieldLabelControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
			int iTabIndex,
			string strRowsetName,
			string strFieldName,
			bool bAutoSize
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldLabel", 
				ptLocation, 
				size, 
				iTabIndex, 
				strRowsetName, 
				strFieldName
			);
            AddProperty(strCtlName, "AutoSize", bAutoSize);
		}

		public void AddFieldLabelControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
			int iTabIndex,
			string strRowsetName,
			string strFieldName
		)
		{
			// Label with AutoSize set to true.
			AddFieldLabelControl(
				strParentName,
				strCtlName,
				ptLocation,
				size,
				iTabIndex,
				strRowsetName,
				strFieldName,
				true
			);
		}

		/// <summary>
		/// FormattingEnabled is always true; only the empty-item flag comes from the caller.
		/// </summary>
		public void AddFieldComboBoxControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
			int iTabIndex,
			string strRowsetName,
			string strFieldName,
			bool bAddEmptyItem
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldComboBox", 
				ptLocation, 
				size, 
				iTabIndex, 
				strRowsetName, 
				strFieldName
			);
            AddProperty(strCtlName, "FormattingEnabled", true);
            AddProperty(strCtlName, "LocalAddEmptyItem", bAddEmptyItem);
		}

		public void AddFieldComboBoxControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
			int iTabIndex,
			string strRowsetName,
			string strFieldName
		)
		{
			// Combo box without an added empty item.
			AddFieldComboBoxControl(
				strParentName,
				strCtlName,
				ptLocation,
				size,
				iTabIndex,
				strRowsetName,
				strFieldName,
				false
			);
		}

		/// <summary>
		/// Field text box; it carries only the layout and FieldFullName properties.
		/// </summary>
		public void AddFieldTextBoxControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldTextBox", 
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
		}

		public void AddFieldGenericControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldGeneric", 
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
		}

		/// <summary>
		/// ChoiceIndex is stored as an int literal after the field binding.
		/// </summary>
		public void AddFieldCheckBoxControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName,
			int iChoiceIndex
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldCheckBox", 
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
            AddProperty(strCtlName, "ChoiceIndex", iChoiceIndex);
		}

		public void AddFieldRadioButtonControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName,
			int iChoiceIndex
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldRadioButton",
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
            AddProperty(strCtlName, "ChoiceIndex", iChoiceIndex);
		}

		/// <summary>
		/// Orientation goes through BuildEnumExpression, so Orientation.Vertical becomes
		/// System.Windows.Forms.Orientation.Vertical in the output.
		/// </summary>
		public void AddFieldMultiCheckBoxControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName,
			Orientation eOrientation
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldMultiCheckButton",
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
            AddProperty(strCtlName, "Orientation", eOrientation);
		}

		public void AddFieldMultiRadioButtonControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName,
			Orientation eOrientation
		)
		{
			AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldMultiRadioButton",
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
            AddProperty(strCtlName, "Orientation", eOrientation);
		}

        public void AddFieldListBoxControl(
			string strParentName,
			string strCtlName,
			System.Drawing.Point ptLocation,
			System.Drawing.Size size,
            int iTabIndex,
			string strRowsetName,
			string strFieldName
        )
        {
            AddFieldControl(
				strParentName, 
				strCtlName, 
				"DalteRia.Toolkit.WF.FldListBox",
				ptLocation, 
				size, 
                iTabIndex, 
				strRowsetName, 
				strFieldName
			);
        }



        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unregistered control, and
        /// FormControl.AddProperty throws ArgumentException for a property name already set. The
        /// returned property has no Expression yet; each caller fills it in.
        /// </summary>
        private ControlProperty CreateProperty(string strCtlName, string strPropName, string strTypeName)
        {
            FormControl frmCtl = m_dictControls[strCtlName];
            ControlProperty ctlProp = frmCtl.AddProperty(strPropName);
            ctlProp.TypeName = strTypeName;

            return ctlProp;
        }
        
        /// <summary>
        /// Turns an enum type name and a value text into a CodeDOM expression; a comma in the text
        /// means several flags to be OR-ed together.
        /// </summary>
        private CodeExpression BuildEnumExpression(
            string strEnumType,
            string strEnumValue
        )
        {
            CodeExpression exprEnumExpression;
            CodeTypeReferenceExpression typeRef = new CodeTypeReferenceExpression(strEnumType);
            string[] strValArray = strEnumValue.Split(',');

            // One name needs no combining or cast, so "Vertical" with
            // "System.Windows.Forms.Orientation" gives the plain field reference
            // System.Windows.Forms.Orientation.Vertical.
            if (strValArray.Length == 1)
            {
                exprEnumExpression = new CodeFieldReferenceExpression(typeRef, strEnumValue);
            }
            else
            {
                int i;
                CodeFieldReferenceExpression[] exprEnumValArray = 
                    new CodeFieldReferenceExpression[strValArray.Length];

                for (i = 0; i < strValArray.Length; i++)
                {
                    exprEnumValArray[i] = new CodeFieldReferenceExpression(
                        typeRef, strValArray[i]);

                    //
                    //  enum A
                    //  {
                    //      a = 1,
                    //      b = 2,
                    //      c = 4,
                    //      d = 8
                    //  }
                    //
                    //  A val = A.a | A.b
                    //
                    //  (A)(A.a | A.b | A.c)
                }

                // Folds left: for "a,b,c" the first pass gives (A.a | A.b) and the second gives
                // ((A.a | A.b) | A.c), which is then cast to A.
                exprEnumExpression = exprEnumValArray[0];

                for (i = 1; i < strValArray.Length; i++)
                {
                    exprEnumExpression = new CodeBinaryOperatorExpression(
                        exprEnumExpression,
                        CodeBinaryOperatorType.BitwiseOr,
                        exprEnumValArray[i]
                    );
                }

                // Cast to the type

                exprEnumExpression = new CodeCastExpression(strEnumType, exprEnumExpression);
            }

            return exprEnumExpression;
        }

        /// <summary>
        /// Uses the runtime type of the value: Orientation.Horizontal becomes the pair
        /// "System.Windows.Forms.Orientation" and "Horizontal".
        /// </summary>
        private CodeExpression BuildEnumExpression(object val)
        {
            if (val == null)
            {
                throw new ArgumentNullException("val");
            }

            return BuildEnumExpression(val.GetType().FullName, val.ToString());
        }

        /// <summary>
        /// The type name serves both as the recorded property type and as the constructor to call.
        /// Each argument is emitted as a literal, so only values CodePrimitiveExpression can print,
        /// such as numbers, strings and booleans, work here.
        /// </summary>
        public void AddPropertyWithNew(string strCtlName, 
                                       string strPropName, 
                                       string strTypeName, 
                                       params object[] arrParam)
        {
            // Build new object expression
            CodeExpression[] prmArray = new CodeExpression[arrParam.Length];
            for (int i = 0; i < arrParam.Length; i++)
            {
                prmArray[i] = new CodePrimitiveExpression(arrParam[i]);
            }

            // Registration happens after the argument list is built; an unknown control or a
            // duplicate property throws from CreateProperty.
            ControlProperty ctlProp = CreateProperty(strCtlName, strPropName, strTypeName);
            ctlProp.Expression = new CodeObjectCreateExpression(strTypeName, prmArray);
        }

        /// <summary>
        /// The recorded type comes from the static type T, while the enum test looks at the runtime
        /// value.
        /// </summary>
        public void AddProperty<T>(string strCtlName, string strPropName, T val)
        {
            ControlProperty ctlProp = CreateProperty(strCtlName, strPropName, typeof(T).FullName);

            // A null value is not an Enum, so it falls to the primitive branch and is written as a
            // null literal.
            if (val is Enum)
            {
                ctlProp.Expression = BuildEnumExpression(val);
            }
            else
            {
                ctlProp.Expression = new CodePrimitiveExpression(val);
            }
        }

        /// <summary>
        /// Takes the enum value as text, with several flag names separated by commas, for example
        /// "Top,Left".
        /// </summary>
        public void AddEnumProperty(string strCtlName, string strPropName, string strEnumType, string strEnumValue)
        {
            ControlProperty ctlProp = CreateProperty(strCtlName, strPropName, strEnumType);
            ctlProp.Expression = BuildEnumExpression(strEnumType, strEnumValue);
        }

		/// <summary>
		/// Produces an attach statement of the form this.ctl.Click += new EventType(this.Handler)
		/// in the control's property section. An unknown control throws KeyNotFoundException; a
		/// repeated event name throws ArgumentException.
		/// </summary>
		public void AddEventSink(string strCtlName, string strEventName, string strEventType, string strMethodName)
		{
			FormControl frmCtl = m_dictControls[strCtlName];
			frmCtl.AddEventSink(strEventName, strEventType, strMethodName);

		}

		/// <summary>
		/// Registers a control whose field exists outside the generated code. It shares the name
		/// space of AddControl and gets no field or creation statement, but it still gets a
		/// property section, its own Controls.Add call and the adds for its children. Its null
		/// TypeName is never read, because both places that use it skip already-declared controls.
		/// </summary>
		public void AddStaticControlToParent(string strParentName, string strDeclaredCtlName)
		{
            if (m_dictControls.ContainsKey(strDeclaredCtlName))
            {
                throw new ArgumentException("The  declared control " + strDeclaredCtlName + " already exist");
            }
			
			FormControl frmCtl = new FormControl();
			frmCtl.Name = strDeclaredCtlName;
			frmCtl.ParentName = strParentName;
			frmCtl.TypeName = null;
            frmCtl.IsAlreadyDeclared = true;
			m_dictControls.Add(strDeclaredCtlName, frmCtl);
			m_lstControls.Add(frmCtl);
		}

        /// <summary>
        /// Declares one field per generated control in registration order, with the control's
        /// Attributes as modifiers (private by default).
        /// </summary>
        private void GenVarDecl(CodeTypeDeclaration typeDecl)
		{
			CodeMemberField varDecl;

			// A local copy lets only the first emitted field carry the start tag while the field
			// stays set for later helpers. With no field emitted, the start tag is missing and
			// VariableDeclarationCode comes out empty.
			bool bAddTagComment = m_bAddTagComment;

			foreach (FormControl frmCtl in m_lstControls)
			{
				if (!frmCtl.IsAlreadyDeclared)
				{
					varDecl = new CodeMemberField(frmCtl.TypeName, frmCtl.Name);
					varDecl.Attributes = frmCtl.Attributes;
					
					if (bAddTagComment)
					{
						bAddTagComment = false;	
						varDecl.Comments.Add(new CodeCommentStatement(m_strVarDeclStartTag));
					}

					typeDecl.Members.Add(varDecl);
				}	
			}
		}

		/// <summary>
		/// Emits this.name = new Type() for each generated control. It must run before GenAllProp,
		/// whose assignments read those fields.
		/// </summary>
		private void GenCtlCtor(CodeMemberMethod method)
		{
            if (m_bAddTagComment)
            {
                method.Statements.Add(new CodeCommentStatement(m_strCtlCreationStartTag));
            }

			CodeAssignStatement stat;
			CodeFieldReferenceExpression fldRef;

			foreach (FormControl frmCtl in m_lstControls)
			{
				if (!frmCtl.IsAlreadyDeclared)
				{
					fldRef = new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(),
						frmCtl.Name
					);

					stat = new CodeAssignStatement(
						fldRef, 
						new CodeObjectCreateExpression(frmCtl.TypeName)
					);

					method.Statements.Add(stat);
				}
			}

            if (m_bAddTagComment)
            {
                method.Statements.Add(new CodeCommentStatement(m_strCtlCreationEndTag));
            }
		}

		/// <summary>
		/// Emits parent.Controls.Add(this.child) for every registered control whose ParentName
		/// matches strParentName.
		/// </summary>
		private void GenAddControls(CodeMemberMethod method, string strParentName, bool bAddTagComment)
		{
            if (bAddTagComment)
            {
                method.Statements.Add(new CodeCommentStatement(m_strAddToParentStartTag));
            }

            CodeExpression cdParentRef;
			CodeExpression cdCtlRef;
			CodeExpression controlsRef;

			foreach (FormControl frmCtl in m_dictControls.Values)
			{
				// The match is case-insensitive, and a null parent name matches only a null
				// ParentName.
				if (
					(frmCtl.ParentName == null && strParentName == null) 
					|| (string.Compare(frmCtl.ParentName, strParentName, true) == 0)
				)
				{
					// cdParentRef is rebuilt from this on every pass, so reusing it below for the
					// Add call carries nothing into the next control.
					cdParentRef = new CodeThisReferenceExpression();
	
					// An empty or null parent adds to this.Controls; a parent "panel1" adds to
					// this.panel1.Controls.
					if (!string.IsNullOrEmpty(frmCtl.ParentName))
					{
						cdParentRef = new CodeFieldReferenceExpression(cdParentRef, frmCtl.ParentName);
					}

					cdCtlRef = new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(),
						frmCtl.Name
					);


					// The method reference is printed as plain member access, giving
					// parent.Controls, and Add is then invoked on it.
					controlsRef = new CodeMethodReferenceExpression(cdParentRef, "Controls");

					cdParentRef = new CodeMethodInvokeExpression(controlsRef, "Add", cdCtlRef);

					method.Statements.Add(new CodeExpressionStatement(cdParentRef));
				}
			}

            if (bAddTagComment)
            {
                method.Statements.Add(new CodeCommentStatement(m_strAddToParentEndTag));
            }
		}


		/// <summary>
		/// Writes one control's section: a three-line header comment, property assignments, event
		/// attachments, then the Controls.Add calls for its own children.
		/// </summary>
		private void GenControlProp(CodeMemberMethod method, FormControl frmCtl)
		{
            method.Statements.Add(new CodeCommentStatement(""));
            method.Statements.Add(new CodeCommentStatement(" " + frmCtl.Name));
            method.Statements.Add(new CodeCommentStatement(""));

			CodeAssignStatement stat;
			CodeFieldReferenceExpression fldRef;

			foreach (ControlProperty ctlProp in frmCtl.PropertiesDictionary.Values)
			{
				fldRef = new CodeFieldReferenceExpression(
					new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(),
						frmCtl.Name
					),
					ctlProp.Name
				);
				
				stat = new CodeAssignStatement(fldRef, ctlProp.Expression);

				method.Statements.Add(stat);
			}
			
			CodeDelegateCreateExpression delCreateExpr;
			CodeAttachEventStatement attachStat;
			
			// The EventSinksDictionary getter creates an empty dictionary when the control has
			// none, so this loop simply does nothing then.
			foreach (ControlEventSink ctlSink in frmCtl.EventSinksDictionary.Values)
			{
				delCreateExpr = new CodeDelegateCreateExpression(
					new CodeTypeReference(ctlSink.EventType),
					new CodeThisReferenceExpression(),
					ctlSink.MethodName
				);

				attachStat = new CodeAttachEventStatement(
					new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(),
						frmCtl.Name
					),
					ctlSink.EventName,
					delCreateExpr
				);

				method.Statements.Add(new CodeCommentStatement("Ctl = " + frmCtl.Name));
				method.Statements.Add(attachStat);
			}

			// Children of a registered container are added right here, inside the property span;
			// they need no tags of their own.
			GenAddControls(method, frmCtl.Name, false);
		}

		/// <summary>
		/// Covers every registered control, including already-declared ones, in registration order.
		/// </summary>
		private void GenAllProp(CodeMemberMethod method)
		{
            if (m_bAddTagComment)
            {
                method.Statements.Add(new CodeCommentStatement(m_strCtlPropSettingStartTag));
            }

			foreach (FormControl frmCtl in m_lstControls)
			{
				GenControlProp(method, frmCtl);		
			}

            if (m_bAddTagComment)
            {
                method.Statements.Add(new CodeCommentStatement(m_strCtlPropSettingEndTag));
            }
		}

		/// <summary>
		/// With bEmpty false it builds the whole class: imports, fields, and an InitializeComponent
		/// that creates controls, sets properties and adds top-level controls. With bEmpty true
		/// only the Controls.Add block for strParent remains.
		/// </summary>
		private CodeCompileUnit GenerateCompilationUnit(bool bEmpty, string strParent)
		{
			CodeCompileUnit compileUnit = new CodeCompileUnit();
			CodeNamespace nameSpace;

            nameSpace = new CodeNamespace("DalteRia.Generation");
			compileUnit.Namespaces.Add(nameSpace);

            if (!bEmpty)
            {
                nameSpace.Imports.Add(new CodeNamespaceImport("System"));
                nameSpace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
            }

            // Declare the class
			CodeTypeDeclaration generatedClass = new CodeTypeDeclaration("GeneratedClass");

            // Declare the InitializeComponent method
			CodeMemberMethod InitializeComponentMethod = new CodeMemberMethod();
			InitializeComponentMethod.Name = "InitializeComponent";
			InitializeComponentMethod.Attributes = MemberAttributes.Private;

            if (!bEmpty)
            {
                // The tagged pass marks the end of the field block with a comment on the method;
                // the plain pass wraps the method in a region instead, so the tagged text carries
                // no region lines.
                if (m_bAddTagComment)
                {
                    InitializeComponentMethod.Comments.Add(new CodeCommentStatement(m_strVarDeclEndTag));
                }
                else
                {
                    InitializeComponentMethod.StartDirectives.Add(
                        new CodeRegionDirective(
                            CodeRegionMode.Start, 
                            "Component Designer generated code")
                      );
                }

                // The doc-comment lines are statements, so they appear inside the method body
                // ahead of the creation code.
                InitializeComponentMethod.Statements.Add(new CodeCommentStatement("<summary>", true));
                InitializeComponentMethod.Statements.Add(new CodeCommentStatement("Required method for Designer support - do not modify", true));
                InitializeComponentMethod.Statements.Add(new CodeCommentStatement("the contents of this method with the code editor.", true));
                InitializeComponentMethod.Statements.Add(new CodeCommentStatement("</summary>", true));

                GenCtlCtor(InitializeComponentMethod);
                GenAllProp(InitializeComponentMethod);
            }

			// Runs in both modes: the full pass gives a null strParent and so adds the top-level
			// controls; a per-parent pass gives an unregistered parent name.
			GenAddControls(InitializeComponentMethod, strParent, m_bAddTagComment);

            if (!bEmpty)
            {
                if (!m_bAddTagComment)
                {
                    InitializeComponentMethod.EndDirectives.Add(new CodeRegionDirective(CodeRegionMode.End, ""));
                }
            }

			generatedClass.Members.Add(InitializeComponentMethod);

            // Fields are added after the method, but the C# and VB CodeDOM generators write fields
            // before methods, so the end-tag comment on the method falls after the field block.
            if (!bEmpty)
            {
                GenVarDecl(generatedClass);
            }

			nameSpace.Types.Add(generatedClass);

			return compileUnit;
		}

		/// <summary>
		/// One generation pass: stores the marker choice for the helpers, builds the compile unit
		/// and prints it through the provider.
		/// </summary>
		private string GenerateCode(
            CodeDomProvider provider, 
            string strParent,
            bool bAddTagComment,
            bool bEmpty
         )
		{
            m_bAddTagComment = bAddTagComment;

			CodeCompileUnit compileUnit = GenerateCompilationUnit(bEmpty, strParent);

			// A fixed "\r\n" line break lets ExtractBetweenTagComment and the line splitting in
			// GenerateCode find line ends the same way on every platform.
			StringWriter sr = new StringWriter() { NewLine = "\r\n" };
			IndentedTextWriter tw = new IndentedTextWriter(sr, "    ");

			provider.GenerateCodeFromCompileUnit(
				compileUnit, tw, new CodeGeneratorOptions()
			);

			// Closing the writer flushes everything into the StringWriter before its text is read.
			tw.Close();

			return sr.ToString();
		}

		public enum TargetLanguage
		{
			CSharp,
			VBasic,
			JScript,
			Cpp
		}

		/// <summary>
		/// An unlisted value yields null, which makes GenerateCode leave every output empty.
		/// </summary>
		private static CodeDomProvider GetProvider(TargetLanguage eTarget)
		{
			CodeDomProvider provider;

			switch (eTarget)
			{
				case TargetLanguage.CSharp:
                    provider = CodeDomProvider.CreateProvider("CSharp");
					break;

				case TargetLanguage.VBasic:
                    provider = CodeDomProvider.CreateProvider("VisualBasic");
					break;

				case TargetLanguage.JScript:
                    provider = CodeDomProvider.CreateProvider("JScript");
					break;

				case TargetLanguage.Cpp:
                    provider = CodeDomProvider.CreateProvider("Cpp");
					break;

				default:
					// Should not happen
					provider = null;
					break;
			}

			return provider;
		}

        /// <summary>
        /// Returns the full lines between the line holding strStartTag and the line holding
        /// strEndTag, or "" if either tag or the start line's break is missing.
        /// </summary>
        private string ExtractBetweenTagComment(
            string strText, 
            string strStartTag, 
            string strEndTag
        )
        {
            string strRes = "";
            int idx1, idx2;

            idx1 = strText.IndexOf(strStartTag);
            
            if (idx1 == -1)
            {
                return strRes;
            }

            // Moves from the tag to the end of its line, so the comment prefix and tag text are
            // left out.
            idx1 = strText.IndexOf("\r\n", idx1);

            if (idx1 == -1)
            {
                return strRes;
            }

            // Skip the two characters of "\r\n", the line break GenerateCode gives its writer on
            // every platform.
            idx1 += 2;

            // Searched only after the start line, so an end tag placed before the start tag is not
            // found.
            idx2 = strText.IndexOf(strEndTag, idx1);

            if (idx2 == -1)
            {
                return strRes;
            }

            strRes = strText.Substring(idx1, idx2-idx1);

            // Cuts off the end tag's own line prefix: "    x = 1;\r\n    // " becomes "    x =
            // 1;". A slice with no line break is returned unchanged.
            idx2 = strRes.LastIndexOf("\r\n");
            if (idx2 == -1)
            {
                return strRes;
            }

            strRes = strRes.Substring(0, idx2);
            return strRes;
        }

        /// <summary>
        /// A null provider leaves every output empty after the reset.
        /// </summary>
        public void GenerateCode(CodeDomProvider provider)
        {
            GeneratedCode = "";
            VariableDeclarationCode = "";
            ControlCreationCode = "";
            ControlPropSettingCode = "";
            // Cleared first so snippets for parents that have since disappeared do not survive
            // into this run.
            m_dictAddClose.Clear();

            if (provider != null)
            {
                // Plain pass with a region and no markers; its full text becomes GeneratedCode.
                GeneratedCode = GenerateCode(provider, null, false, false);


                // Var decl and control creation
                string strCode = GenerateCode(provider, null, true, false);

                // The field block can contain blank lines between members; the split on '\r',
                // removal of '\n' and drop of blank lines below keep only the declaration lines,
                // joined with "\r\n".
                string strVarDeclTmp =  ExtractBetweenTagComment(strCode, m_strVarDeclStartTag, m_strVarDeclEndTag);
                string strVarDecl, strLine;
                string[] strLineArray = strVarDeclTmp.Split('\r');
                List<string> strList = new List<string>(strLineArray.Length);

                foreach (string str in strLineArray)
                {
                    strLine = str.Replace("\n", "");

                    if (strLine.Trim().Length != 0)
                    {
                        strList.Add(strLine);
                    }
                }

                VariableDeclarationCode = string.Join("\r\n", strList.ToArray());

                // Creation and property snippets keep their indentation and inner blank lines as
                // extracted.
                ControlCreationCode = ExtractBetweenTagComment(strCode, m_strCtlCreationStartTag, m_strCtlCreationEndTag);
                ControlPropSettingCode = ExtractBetweenTagComment(strCode, m_strCtlPropSettingStartTag, m_strCtlPropSettingEndTag);

                // Controls parented to a registered control were added in that control's section,
                // and top-level ones in the main block; only the remaining parents need a separate
                // pass.
                foreach (FormControl frmCtl in m_lstControls)
                {
                    string strParentName = frmCtl.ParentName;

                    // A parent that is not a registered control is outside this form's generated
                    // code. It gets its own "add to parent" snippet, built once per distinct
                    // parent name, case-insensitively. A null ParentName is skipped, as top-level
                    // controls are already added in InitializeComponent.
                    if (strParentName != null && !m_dictControls.ContainsKey(strParentName) && !m_dictAddClose.ContainsKey(strParentName))
                    { 
                        // Add to another parent
                        strCode = GenerateCode(provider, strParentName, true, true);
                        // The per-parent pass is empty apart from the tagged Controls.Add block,
                        // so extracting between the add-to-parent tags gives just those calls.
                        strVarDecl = ExtractBetweenTagComment(strCode, m_strAddToParentStartTag, m_strAddToParentEndTag);
                        m_dictAddClose.Add(strParentName, strVarDecl);
                    }
		        }

            }
        }

        public void GenerateCode(TargetLanguage eTarget)
        {
            CodeDomProvider provider = GetProvider(eTarget);
            GenerateCode(provider);
        }

        /// <summary>
        /// Maps the wizard's language setting onto TargetLanguage; any value other than CSharp or
        /// VBasic throws ArgumentException.
        /// </summary>
        public void GenerateCode(DalteRia.Wizard.Generator.Info.Language eTarget)
        {
            TargetLanguage eWF;

            switch(eTarget)
            { 
                case DalteRia.Wizard.Generator.Info.Language.CSharp:
                    eWF = TargetLanguage.CSharp;
                    break;
                case DalteRia.Wizard.Generator.Info.Language.VBasic:
                    eWF = TargetLanguage.VBasic;
                    break;
                default:
                    throw new ArgumentException("Invalid language: " + eTarget.ToString());
            }

            GenerateCode(eWF);
        }


        /// <summary>
        /// One event attachment: the event to hook, the delegate type to construct and the handler
        /// method on the generated class.
        /// </summary>
        private class ControlEventSink
        {
            public string EventName {get; set;}
            public string EventType {get; set;}
            public string MethodName {get; set;}
        }

        /// <summary>
        /// One property assignment; Expression stays null until the caller of CreateProperty sets
        /// it.
        /// </summary>
        private class ControlProperty
        {
            public string Name {get; set;}
            public string TypeName {get; set;}
            public CodeExpression Expression {get; set;}
        }

		// Container pour les contrôles du formulaire
		private class FormControl
		{
			/// <summary>
			/// Properties use a case-insensitive dictionary, so "Text" and "text" count as the same
			/// property; the event dictionary is created only on first use.
			/// </summary>
			public FormControl()
			{
				m_dictProp = new Dictionary<string, ControlProperty>(16, StringComparer.OrdinalIgnoreCase);
				m_dictEventSink = null;

				// Private by default, so generated fields are declared private unless Attributes
				// is changed.
				Attributes = MemberAttributes.Private;
				IsAlreadyDeclared = false;
			}

			public string ParentName {get; set;}
			public string Name {get; set;}
			public string TypeName {get; set;}
			public MemberAttributes Attributes {get; set;}
			public bool IsAlreadyDeclared {get; set;}

			public Dictionary<string, ControlProperty> PropertiesDictionary { 
                get 
                {
                    return m_dictProp; 
                }
            } 

			/// <summary>
			/// Created on first read, which means even reading it during generation allocates an
			/// empty dictionary.
			/// </summary>
			public Dictionary<string, ControlEventSink> EventSinksDictionary {
                get
                {
				    if (m_dictEventSink == null)
				    {
					    m_dictEventSink = new Dictionary<string, ControlEventSink>(4, StringComparer.OrdinalIgnoreCase);
				    }

				    return m_dictEventSink;
                }
			}

			private Dictionary<string, ControlProperty> m_dictProp;
			private Dictionary<string, ControlEventSink> m_dictEventSink;

            /// <summary>
            /// Rejects a repeated property name instead of overwriting, so each property is
            /// assigned at most once per control.
            /// </summary>
            public ControlProperty AddProperty(string strPropName)
            {
                if (m_dictProp.ContainsKey(strPropName))
                {
                    throw new ArgumentException("Property " + strPropName + " already defined");
                }

                ControlProperty ctlProp = new ControlProperty();
                ctlProp.Name = strPropName;
                m_dictProp.Add(strPropName, ctlProp);
                return ctlProp;
            }

			/// <summary>
			/// Rejects a second sink for the same event name, case-insensitively, so each event
			/// gets at most one generated handler.
			/// </summary>
			public ControlEventSink AddEventSink(string strEventName, string strEventType, string strMethodName)
			{
				ControlEventSink ctlSink;
				Dictionary<string, ControlEventSink> dictEventSink = EventSinksDictionary;

				if (dictEventSink.ContainsKey(strEventName))
				{
					throw new ArgumentException("Event Sink " + strEventName + " already defined");
				}

				ctlSink = new ControlEventSink();
				ctlSink.EventName = strEventName;
				ctlSink.EventType = strEventType;
				ctlSink.MethodName = strMethodName;
				dictEventSink.Add(strEventName, ctlSink);
				return ctlSink;
			}
		}
	}
}

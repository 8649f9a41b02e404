/*
 * Builds designer code for a field label and a field text box with WFCodeGenerator and checks the
 * parts it produces. Each control is added with parent name, control name, location, size, tab
 * index, rowset and field. GenerateCode then fills the texts for declarations, creation, property
 * setting and the InitializeComponent body. An empty parent name adds the control to the form
 * itself.
 */
using System.Drawing;
using DalteRia.Wizard.Generator;
using DalteRia.Wizard.Generator.Info;
using Xunit;

namespace DalteRia.Tests
{
    public class WizardCodeGeneratorTests
    {
        [Fact]
        public void DesignerCodeOfTwoFieldControls()
        {
            WFCodeGenerator gen = new WFCodeGenerator();
            // The label is added first with tab index 0, so its declaration comes first below.
            gen.AddFieldLabelControl("", "lblName", new Point(8, 8), new Size(60, 13), 0, "CUSTOMER", "NAME");
            gen.AddFieldTextBoxControl("", "txtName", new Point(80, 8), new Size(120, 20), 1, "CUSTOMER", "NAME");

            gen.GenerateCode(Language.CSharp);

            // Declarations are joined by CRLF with eight spaces of indentation, in the order the
            // controls were added.
            Assert.Equal("        private DalteRia.Toolkit.WF.FldLabel lblName;\r\n        private DalteRia.Toolkit.WF.FldTextBox txtName;",
                gen.VariableDeclarationCode);
            Assert.Contains("this.lblName = new DalteRia.Toolkit.WF.FldLabel();", gen.ControlCreationCode);
            Assert.Contains("this.txtName = new DalteRia.Toolkit.WF.FldTextBox();", gen.ControlCreationCode);
            Assert.Contains("this.txtName.FieldFullName = new DalteRia.Toolkit.FldFullName(\"CUSTOMER\", \"NAME\");", gen.ControlPropSettingCode);
            Assert.Contains("this.lblName.AutoSize = true;", gen.ControlPropSettingCode);
            Assert.Contains("this.txtName.TabIndex = 1;", gen.ControlPropSettingCode);
            Assert.DoesNotContain("<<<", gen.ControlPropSettingCode);
            Assert.Contains("this.Controls.Add(this.txtName);", gen.AddToParentCode(""));
            Assert.Contains("private void InitializeComponent()", gen.GeneratedCode);
        }
    }
}

/*
 * Covers two toolkit services. One saves and restores control layout in an XML config file through
 * adaptors registered per type. The other translates control texts from key=value pairs and folder
 * atoms. LayoutConfig finds or creates a Control node by Name and hands it to the adaptor for the
 * control's type. XDG_DATA_HOME is redirected to a temp folder per test, and Dispose restores it,
 * closes all applications and deletes the folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DalteRia;
using DalteRia.Toolkit;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>An application's layout file: each control's state, kept by the adaptor of its type.</summary>
    public class LayoutConfig : UIConfigHolderBase
    {
        public LayoutConfig(string strFileName) : base(strFileName) { }
        public LayoutConfig(TextReader reader) : base(reader) { }

        /// <summary>
        /// Save asks for the node to be created when missing; Load does not, so loading a control
        /// that was never written hands the adaptor whatever the holder returns for a missing node.
        /// </summary>
        XmlNode Node(string strName, bool bCreate) { return FindNodeUsingAttribute(null, "Control", "Name", strName, bCreate); }

        /// <summary>
        /// The adaptor is looked up by the control's exact runtime type, so a Panel subclass needs
        /// a registration of its own.
        /// </summary>
        public void Save(Control ctl) { m_dictTypes[ctl.GetType()].SaveState(this, Node(ctl.Name, true), ctl, ctl.Name); }

        public void Load(Control ctl) { m_dictTypes[ctl.GetType()].LoadState(this, Node(ctl.Name, false), ctl, ctl.Name, LoadingStateE.Loaded); }
    }

    public class PanelAdaptor : IUIConfigAdaptor
    {
        public void SaveState(UIConfigHolderBase holder, XmlNode node, object obj, string strObjName)
        {
            holder.SetNodeAttribute(node, "Width", ((Panel)obj).Width);
            holder.SetNodeAttribute(node, "Visible", ((Panel)obj).Visible);
            holder.SetNodeAttribute(node, "Ratio", 0.25);
        }

        /// <summary>
        /// The names are read with different casing than SaveState wrote, so a successful load
        /// shows that attribute lookups ignore case. Tag adds Ratio and Height: Ratio was saved as
        /// 0.25 and Height never, so its default 2.0 applies and Tag becomes 2.25.
        /// </summary>
        public void LoadState(UIConfigHolderBase holder, XmlNode node, object obj, string strObjName, LoadingStateE eStage)
        {
            ((Panel)obj).Width = holder.GetNodeAttribute(node, "width", 100);
            ((Panel)obj).Visible = holder.GetNodeAttribute(node, "VISIBLE", true);
            ((Panel)obj).Tag = holder.GetNodeAttribute(node, "Ratio", 1.0) + holder.GetNodeAttribute(node, "Height", 2.0);
        }
    }

    /// <summary>UI settings in an XML file, control texts from key=value lists and atoms.</summary>
    [Collection("Runtime")]
    public class ToolkitSettingsTests : IDisposable
    {
        readonly string m_strRoot = Path.Combine(Path.GetTempPath(), "dalteria-settings-" + Guid.NewGuid().ToString("N"));
        readonly string m_strOldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ToolkitSettingsTests() { Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_strRoot); }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_strOldData);
            Application.CloseAll(0);
            if (Directory.Exists(m_strRoot))
                Directory.Delete(m_strRoot, true);
        }

        [Fact]
        public void ControlStatesAreKeptInTheUsersConfigFile()
        {
            string strFile = UIConfigHolderBase.GetConfigFileName(typeof(ToolkitSettingsTests).Assembly, "order form");
            // The path is the data folder, then the company, the assembly name, its version, and
            // the given name with its space turned into an underscore plus ".cfg".
            Assert.Equal(Path.Combine(m_strRoot, "ACME", "DalteRia.Tests", "0.0.0.0", "order_form.cfg"), strFile);
            UIConfigHolderBase.RegisterAdaptor(typeof(Panel), new PanelAdaptor());
            // The registry of adaptors is shared and static; a second registration for the same
            // type is refused.
            Assert.Throws<ArgumentException>(() => UIConfigHolderBase.RegisterAdaptor(typeof(Panel), new PanelAdaptor()));

            var config = new LayoutConfig(strFile);
            config.Save(new Panel { Name = "pnlLines", Width = 320, Visible = false });
            Assert.True(config.SaveToFile());

            var panel = new Panel { Name = "pnlLines" };
            new LayoutConfig(strFile).Load(panel);
            // Width and Visible come back as saved, and Tag is the saved Ratio 0.25 plus Height's
            // default 2.0.
            Assert.Equal(new object[] { 320, false, 2.25 }, new object[] { panel.Width, panel.Visible, panel.Tag });

            var writer = new StringWriter();
            Assert.True(new LayoutConfig(strFile).SaveToWriter(writer));
            var fromText = new LayoutConfig(new StringReader(writer.ToString()));
            // The text reread from a reader holds the saved width on its first Control node, found
            // under an upper-case name. SaveToFile then fails because that holder was built from a
            // reader rather than a file name.
            Assert.Equal("320", fromText.GetNodeAttribute(fromText.XmlDocument.DocumentElement.FirstChild, "WIDTH"));
            Assert.False(fromText.SaveToFile());
        }

        [Fact]
        public void ControlTextsComeFromPairsAndFolderAtoms()
        {
            // A line starting with "--" is skipped, the escaped "\n" becomes a newline, and
            // "name.Property" keys are read through GetItemText's second argument. A repeated key
            // keeps its last value, and lookups in this holder are case-sensitive.
            var pairs = new ControlTextTranslatorBase("lblOrder=Order", "-- lblOld=Old", "txtNote.ToolTip=First\\nSecond", "lblOrder=Order no");
            Assert.Equal("Order no", pairs.GetItemText("lblOrder"));
            Assert.Equal("First\nSecond", pairs.GetItemText("txtNote", "ToolTip"));
            Assert.Null(pairs.GetItemText("-- lblOld"));
            Assert.Null(pairs.GetItemText("LBLORDER"));
            // With true, the merge overwrites lblOrder and adds the new lblDate.
            pairs.MergeDictionary(new[] { "lblOrder=Commande", "lblDate=Date" }, true);
            Assert.Equal(new[] { "Commande", "Date" }, new[] { pairs.GetItemText("lblOrder"), pairs.GetItemText("lblDate") });

            Application app = ToolkitApp.Open();
            // The ORDER_FORM atoms supply btnSave and override lblOrder with "Order", while
            // lblDate still comes from the pairs passed in. The folder that does not exist does
            // not fail the call.
            ControlTextTranslatorBase atoms = ControlTextTranslatorBase.CreateControlTextTranslator(app, new[] { "ORDER_FORM", "NO_SUCH_FOLDER" }, pairs);
            Assert.Equal(new[] { "Save", "Order", "Date" }, new[] { atoms.GetItemText("btnSave"), atoms.GetItemText("lblOrder"), atoms.GetItemText("lblDate") });
            // Merging the same folder again keeps lblDate, which the folder does not supply.
            atoms.MergeDictionary(app, new[] { "ORDER_FORM" }, true);
            Assert.Equal("Date", atoms.GetItemText("lblDate"));
            // With false as the last argument, the mixed-case "LBLcustomer" still finds the atom's
            // entry.
            var anyCase = new ControlTextTranslatorBase(app, new[] { "ORDER_FORM" }, false);
            Assert.Equal("Customer", anyCase.GetItemText("LBLcustomer"));
            // With no folders given at all, the constructor throws this exact message.
            Assert.Equal("Atom array is empty", Assert.Throws<ApplicationException>(() => new ControlTextTranslatorBase(app)).Message);
        }
    }
}

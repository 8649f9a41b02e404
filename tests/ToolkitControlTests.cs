/*
 * Exercises the bindings between Windows Forms controls and the runtime session. It covers a
 * DataGridView fed by a rowset adaptor, a label bound to an atom, a text box bound to a field, and
 * a ControlUtil subclass that supplies its own session factory. The text box receives field events
 * through a thick helper and a custom dispatcher. Both control classes build their Util in the
 * constructor and forward Application and the full-name properties to it, so setting a full name
 * always goes through the util. The tests use m_app from the base class and run in the "Runtime"
 * xUnit collection, so they never run in parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Windows.Forms;
using DalteRia;
using DalteRia.Toolkit;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>A label showing an atom's text, as a toolkit control does.</summary>
    public class AtomLabel : Label, AtmControlUtil.IAtmControl
    {
        public readonly AtmControlUtil Util;
        /// <summary>
        /// Passing this makes the label the control the util serves; the flags choose no
        /// application longevity and implicit init registration, and the label joins the session
        /// without any call of its own.
        /// </summary>
        public AtomLabel() { Util = new AtmControlUtil(this, new ControlUtilHelperBase(), false, ControlUtil.ApplicationLongevityMode.Off, ControlUtil.InitRegistrationMode.Implicit); }
        public DalteRia.Application Application { get { return Util.Application; } }
        public AtmFullName AtomFullName { get { return Util.AtomFullName; } set { Util.AtomFullName = value; } }
        public void DalteRiaReInit() { }
        public void DalteRiaReset() { }
    }

    /// <summary>A text box bound to a field; it hears of the field's events through the thick helper.</summary>
    public class FieldBox : TextBox, FldControlUtil.IFldControl, ControlUtilHelperThick.IControlUtilEventSink, ControlUtilHelperThick.IFldSelector
    {
        public readonly FldControlUtil Util;
        public readonly List<string> Events = new List<string>();
        public readonly ControlUtilHelperThick Helper = new ThickHelper();
        /// <summary>
        /// Helper is a field initializer, so it already exists when the constructor hands it to
        /// FldControlUtil.
        /// </summary>
        public FieldBox() { Util = new FldControlUtil(this, Helper, false, true, ControlUtil.ApplicationLongevityMode.Off, ControlUtil.InitRegistrationMode.Implicit); }
        public DalteRia.Application Application { get { return Util.Application; } }
        public FldFullName FieldFullName { get { return Util.FieldFullName; } set { Util.FieldFullName = value; } }
        public void DalteRiaReInit() { }
        public void DalteRiaReset() { }
        /// <summary>
        /// The thick helper calls this for each event. PreProcessFieldEvent turns the util event
        /// into a field event kind for Util.Field, and its name is recorded so the test can check
        /// the order of events. On FldValueChanged the box copies the field's value into Text,
        /// which is how the box comes to show "BONAP".
        /// </summary>
        public void UtilEventSink(ControlUtilHelperThick.UtilEventTypeE eType, EventArgs e)
        {
            var eField = ControlUtilHelperThick.PreProcessFieldEvent(Util.Field, eType, e);
            Events.Add(eField.ToString());
            if (eField == ControlUtilHelperThick.FieldEventTypeE.FldValueChanged)
                Text = Util.Field.Value;
        }
        public int Select(FieldDef fldDef, bool bGotFocus) { Events.Add("Select " + fldDef.Name); return 0; }

        class ThickHelper : ControlUtilHelperThick
        {
            public ThickHelper() : base(false) { }
            /// <summary>
            /// Casts the parent back to FieldBox, so the box itself acts as its field selector; the
            /// cast throws for a parent of any other type.
            /// </summary>
            protected override IFldSelector CreateFieldSelector(object parent) { return (IFldSelector)parent; }
            /// <summary>
            /// Supplying its own dispatcher lets the box add the LineChanged hook below to the
            /// events the base dispatcher handles.
            /// </summary>
            protected override EventDispatcher CreateDispatcher(DalteRia.Application app) { return new Dispatcher(app); }
        }

        class Dispatcher : ControlUtilHelperThick.EventDispatcher
        {
            public Dispatcher(DalteRia.Application app) : base(app)
            {
                // Forwards the application's LineChanged to controls attached to the event's
                // field; a null field is passed on as a null field definition rather than
                // dereferenced.
                app.LineChanged += (s, e) => CallSinkForCtlAttachedToAField(ControlUtilHelperThick.UtilEventTypeE.LineChanged, e, e.Field == null ? null : e.Field.FieldDef);
            }
        }
    }

    /// <summary>A grid bound to a rowset, and controls joined to the application session.</summary>
    [Collection("Runtime")]
    public class ToolkitControlTests : ToolkitAppTests
    {
        [Fact]
        public void GridShowsSortsAndEditsTheRowsetThroughTheAdaptor()
        {
            // The three rows read here, ALFKI, BONAP and WOLZA in that order, are what the grid
            // checks and the later line indexes rely on.
            RowsetTree tree = new RowsetTree(m_app.RowsetTreeDefs["CUSTOMERS"]);
            Assert.Equal(0, tree.ReadFromDb(false));
            Rowset rs = tree.RootRowset;
            using (var adaptor = new RowsetDataBindingAdaptor(rs, false, true, true, true))
            using (Form form = new Form())
            {
                // AllowUserToAddRows is off, so the grid has no extra new-row line and Rows holds
                // exactly the rowset lines.
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, DataSource = adaptor };
                form.Controls.Add(grid);
                form.Show();
                // DoEvents lets the shown form process pending messages, so the grid has built its
                // columns and rows before they are read.
                System.Windows.Forms.Application.DoEvents();

                Assert.Equal(new[] { "CUSTID", "NAME", "CITY", "CREDIT" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.DataPropertyName));
                Assert.Equal(new[] { "ALFKI", "BONAP", "WOLZA" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                grid.Sort(grid.Columns["CREDIT"], ListSortDirection.Ascending);
                Assert.True(adaptor.IsSorted);
                Assert.Equal(new[] { "WOLZA", "BONAP", "ALFKI" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                grid.Rows[0].Cells["CITY"].Value = "Gdansk";
                Assert.Equal("Gdansk", rs.Fields["CITY"].GetValue(2, false));
                Assert.Equal(LineState.Modified, rs.ThisLineState(2));

                rs.SelectLine(1, false, false);
                rs.Fields["NAME"].Value = "Bon app' SA";
                System.Windows.Forms.Application.DoEvents();
                Assert.Equal("Bon app' SA", grid.Rows[1].Cells["NAME"].Value);

                // AddNew appends a line to the rowset at once (3 to 4 lines), and CancelEdit on
                // that line takes it out again.
                var line = (RowsetLine)adaptor.AddNew();
                Assert.Equal(4, rs.LineCount);
                line.CancelEdit();
                Assert.Equal(3, rs.LineCount);

                // The sort is removed first so that index 0 means the first rowset line, ALFKI.
                // The removed line stays in the rowset marked ToDelete, yet the adaptor's count
                // drops to 2.
                adaptor.RemoveSort();
                adaptor.RemoveAt(0);
                Assert.Equal(LineState.ToDelete, rs.ThisLineState(0));
                Assert.Equal(2, adaptor.Count);
                Assert.Equal(new[] { "BONAP", "WOLZA" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                // An adaptor built on a CUSTOMERS rowset refuses a rowset of the ORDER definition.
                Assert.Throws<ArgumentException>(() => adaptor.SetRowset(new Rowset(m_app.RowsetDefs["ORDER"])));
            }
        }

        [Fact]
        public void ControlsTakeTheSessionsAtomsFieldsAndFieldEvents()
        {
            // The label gets the same session as m_app without being handed one, and AtomText
            // resolves the atom in that session.
            var label = new AtomLabel { AtomFullName = new AtmFullName(AtomType.Text, "welcome") };
            Assert.Same(m_app, label.Application);
            Assert.Equal("Welcome to order entry", label.Util.AtomText);
            // Renaming through the full name object changes the text the util returns; an unknown
            // name yields a placeholder text rather than an exception.
            label.AtomFullName.AtomName = "nope";
            Assert.Equal("<?Text.NOPE?>", label.Util.AtomText);

            // Designer serialization uses this converter. It parses "type.name" text and
            // normalizes the type's case and upper-cases the name. As an InstanceDescriptor it
            // yields the constructor arguments (type, name), and a name missing after the dot is
            // refused.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(AtmFullName));
            var name = (AtmFullName)converter.ConvertFrom("folder.order_form");
            Assert.Equal("Folder.ORDER_FORM", converter.ConvertToString(name));
            var descriptor = (InstanceDescriptor)converter.ConvertTo(name, typeof(InstanceDescriptor));
            Assert.Equal(new object[] { AtomType.Folder, "ORDER_FORM" }, descriptor.Arguments.Cast<object>());
            Assert.Throws<ArgumentException>(() => converter.ConvertFrom("Folder."));

            Rowset order = new Rowset(m_app.RowsetDefs["ORDER"]);
            order.AddBlankLine();
            order.Fields["CUSTID"].Value = "ALFKI";
            // Without being given a rowset, the box resolves ORDER.CUSTID to the field of the
            // order rowset created just above.
            using (var box = new FieldBox { FieldFullName = new FldFullName("ORDER", "CUSTID") })
            {
                Assert.Same(order.Fields["CUSTID"], box.Util.Field);
                // Attaching reports AttachToDalteRia. Only the CUSTID change then adds an event to
                // the box's list, and the STATUS change adds nothing while the box is bound to
                // CUSTID.
                box.Helper.TryAttachToDalteRia();
                order.Fields["CUSTID"].Value = "BONAP";
                order.Fields["STATUS"].Value = "O";
                Assert.Equal("BONAP", box.Text);
                // Turning field selection on and then rebinding to STATUS add "Select CUSTID" and
                // then "FldFullNameChanged", in that order.
                box.Helper.SetFieldSelect(true);
                box.FieldFullName = new FldFullName("ORDER", "STATUS");
                Assert.Equal(new[] { "AttachToDalteRia", "FldValueChanged", "Select CUSTID", "FldFullNameChanged" }, box.Events);

                Assert.Contains("Cannot assign a \"CUSTOMER\" rowset to a field control that is bound to \"ORDER.STATUS\"",
                    Assert.Throws<ArgumentException>(() => box.Util.Rowset = new Rowset(m_app.RowsetDefs["CUSTOMER"])).Message);
                box.Util.Dispose();
                // The helper of a disposed control leaves the dispatcher, which goes with its last helper.
                Assert.Null(ControlUtilHelperThick.EventDispatcher.Dispatcher);
            }

            // A control that takes only resource dispenser sessions refuses one made with Create + Init.
            bool bNew;
            // bNew is only there to satisfy the constructor's out parameter; its value is not
            // checked.
            Assert.NotNull(new SessionUtil(() => new DalteRia.Application("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English, 0, 0, 0, out bNew, null)).Application);
            Assert.Throws<ApplicationException>(() => new SessionUtil(ToolkitApp.Open).Application);
        }

        /// <summary>The session of a control that takes only the resource dispenser's, as the application creates it.</summary>
        class SessionUtil : ControlUtil
        {
            readonly Func<DalteRia.Application> m_create;
            public SessionUtil(Func<DalteRia.Application> create) : base(null, new ControlUtilHelperBase(), true, ApplicationLongevityMode.ReferenceCounting, InitRegistrationMode.Explicit) { m_create = create; }
            /// <summary>
            /// Returns whatever the factory gives and ignores the language and the previous
            /// application, so each test decides which kind of session the util receives.
            /// </summary>
            protected override DalteRia.Application CreateApplication(LanguageCode eLang, DalteRia.Application oldApp) { return m_create(); }
        }
    }
}

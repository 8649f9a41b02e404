/*
 * Puts two DalteRiaField controls on a shown form and finds the inner control each field builds
 * for its field type: a ComboBox for CUSTID and a TextBox for ORDERDATE. The test then checks that
 * values flow both ways between that control and the field definition's Value. A change made in
 * the inner control reaches FieldDef.Value and raises the field's events. A value set by code,
 * through the field or the definition, is shown in the control but raises neither event. Errors on
 * focus changes come back through GetErrorExtraInfo rather than as exceptions. Dispose closes
 * every open application after the test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DalteRia;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>
    /// DalteRiaField on a form, with DalteRiaFieldHelper building the control of the field's
    /// type through the native engine, and the control's notifications coming back as the field's
    /// value and events.
    /// </summary>
    [Collection("Runtime")]
    public class RuntimeFieldTests : IDisposable
    {
        public void Dispose()
        {
            // Closes the application the test opened, even when an assertion failed.
            Application.CloseAll(0);
        }

        [Fact]
        public void ComboFieldTakesItsValueAndRaisesItsEventsFromTheControl()
        {
            bool bNew;
            Application app = new Application("SALES", "ORDERENTRY", "REPOSITORY", "SALESDATA", "ADMIN", "admin", LanguageCode.English, 0, 0, 0, out bNew, null);
            Rowset rs = new Rowset(app.RowsetDefs["ORDER"]);
            rs.AddBlankLine();
            FieldDef custId = app.FieldDef("ORDER", "CUSTID");
            // Set before the field exists, so the combo must start on this value.
            custId.Value = "ALFKI";

            using (Form form = new Form())
            {
                DalteRiaField field = new DalteRiaField { RowsetName = "ORDER", FieldName = "CUSTID", Width = 200, Height = 24 };
                int iTextChanged = 0, iSelChanged = 0;
                field.TextChanged += (s, e) => iTextChanged++;
                field.SelectedIndexChanged += (s, e) => iSelChanged++;
                form.Controls.Add(field);
                form.Show();

                // Single() fails if the field built no ComboBox or more than one, so this also
                // checks the control type chosen for CUSTID.
                ComboBox combo = field.Controls.OfType<ComboBox>().Single();
                Assert.Equal(new[] { "ALFKI", "BONAP", "WOLZA" }, combo.Items.Cast<string>().ToArray());
                // Index 0 is ALFKI, the value set on the definition beforehand.
                Assert.Equal(0, combo.SelectedIndex);
                Assert.Equal(0, field.SelectedIndex);

                combo.SelectedIndex = 2;

                // Selecting index 2 writes WOLZA to the definition and raises each event exactly
                // once.
                Assert.Equal("WOLZA", custId.Value);
                Assert.Equal(2, field.SelectedIndex);
                Assert.Equal(1, iSelChanged);
                Assert.Equal(1, iTextChanged);
                // A value the program sets, through the field or its definition, is shown; typing
                // raises TextChanged alone.
                field.SelectedIndex = 1;
                Assert.Equal("BONAP", combo.Text);
                custId.Value = "ALFKI";
                Assert.Equal(0, combo.SelectedIndex);
                // Text that is not one of the choices is still stored as typed; the counts become
                // 2 text changes and still 1 selection change.
                combo.Text = "AL";
                Assert.Equal("AL", custId.Value);
                Assert.Equal(new[] { 2, 1 }, new[] { iTextChanged, iSelChanged });

                // Forwarded to the inner combo, as the check on DropDownWidth shows.
                field.SetDropDownWidth(321);
                Assert.Equal(321, combo.DropDownWidth);
                field.DroppedDown = true;
                Assert.True(field.DroppedDown);
                field.DroppedDown = false;
                Assert.False(field.DroppedDown);

                DalteRiaField dateField = new DalteRiaField { RowsetName = "ORDER", FieldName = "ORDERDATE", Top = 30, Width = 200, Height = 24 };
                int iDateChanged = 0;
                dateField.TextChanged += (s, e) => iDateChanged++;
                form.Controls.Add(dateField);
                // The ORDERDATE field builds a TextBox rather than a combo.
                TextBox edit = dateField.Controls.OfType<TextBox>().Single();

                edit.Text = "2024/03/01";

                Assert.Equal("2024/03/01", app.FieldDef("ORDER", "ORDERDATE").Value);
                Assert.Equal(1, iDateChanged);
                // Select(5, 2) selects two characters from index 5 of the typed text, here "03".
                dateField.Select(5, 2);
                Assert.Equal("03", edit.SelectedText);
                // NOSUCH is not among the choices; both focus moves still succeed, and the
                // complaint is read afterwards as message text.
                custId.Value = "NOSUCH";
                Assert.True(field.Focus());
                Assert.True(dateField.Focus());
                Assert.Contains("'NOSUCH' is not one of the field's choices", DalteRia.Application.GetErrorExtraInfo());

                // A field with the focus is disposed without an error.
                Exception error = null;
                System.Threading.ThreadExceptionEventHandler onError = (s, e) => error = e.Exception;
                // ThreadException reports exceptions thrown on the forms message loop; it is
                // unhooked before the check so the static event keeps no handler.
                System.Windows.Forms.Application.ThreadException += onError;
                Assert.True(field.Focus());
                field.Dispose();
                System.Windows.Forms.Application.ThreadException -= onError;
                Assert.Null(error);
            }
        }
    }
}

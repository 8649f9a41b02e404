using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DalteRia.Wizard.UI.Engine;

namespace DalteRia.Tests
{
    /// <summary>
    /// Runs a .vstemplate's wizard as VSHost.exe does (VisualStudio.Program.Run) over a solution
    /// folder of its own, and answers the wizard's dialog as a person would: each step shown is
    /// noted, handed to the test's answer for its type, then Next or Finish is clicked. Message
    /// boxes are noted and closed. The install folder is this folder, setup's base folder, where the
    /// build lays out the templates and the framework assemblies: setup.exe -i -oR registers it.
    /// </summary>
    public sealed class WizardHost : IDisposable
    {
        public readonly string SolutionFolder = Path.Combine(Path.GetTempPath(), "vshost-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Steps = new List<string>();
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Failures = new List<string>();
        /// <summary>The fields of a step shown that do not lie inside the wizard's panel.</summary>
        public readonly List<string> Outside = new List<string>();
        public readonly VisualStudio.Dte Dte;
        public Dictionary<string, Action<Control>> Answers = new Dictionary<string, Action<Control>>();
        /// <summary>The button a message box is answered with, from its text; null closes it.</summary>
        public Func<string, string> Reply = strText => null;
        /// <summary>The file name typed into the save dialog.</summary>
        public string SaveAs;
        Control m_lastStep;
        Form m_lastDialog;
        int m_iTicksOnStep;
        bool m_bAnswering;

        public WizardHost()
        {
            string strOutput;
            Dte = new VisualStudio.Dte(SolutionFolder);
            if (SetupRunner.Run(SolutionFolder, out strOutput, "-i", "-oR") != 0)
                throw new InvalidOperationException(strOutput);
        }

        public void Dispose()
        {
            DalteRia.Application.CloseAll(0);
            if (Directory.Exists(SolutionFolder))
                Directory.Delete(SolutionFolder, true);
        }

        /// <summary>A .vstemplate of setup's data, as it lays them out in its base folder.</summary>
        public static string Template(string strFolder)
        {
            string strDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Wizards", "VSInstallFiles", "Source", strFolder);
            return Directory.GetFiles(strDir, "*.vstemplate")[0];
        }

        public void Run(string strTemplate, string strName, string strProject = null, Dictionary<string, string> custom = null)
        {
            // Two timers: a timer's tick is not called again while it runs, as when a step's
            // answer opens a dialog over the wizard's.
            using (Timer timer = new Timer { Interval = 100 })
            using (Timer dialogs = new Timer { Interval = 100 })
            {
                timer.Tick += delegate { DriveSteps(); };
                dialogs.Tick += delegate { DriveDialogs(); };
                timer.Start();
                dialogs.Start();
                try
                {
                    VisualStudio.Program.Run(strTemplate, Dte, strName, strProject, "4.8", custom ?? new Dictionary<string, string>());
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Steps: " + string.Join(", ", Steps) + "\nMessages: " + string.Join("\n", Messages) + "\nFailures: " + string.Join("\n", Failures), ex);
                }
            }
        }

        /// <summary>The answers of the program ORDERENTRY of the system SALES, and of its rowset tree ORDERS.</summary>
        public void AnswerOrders()
        {
            Answers["StepDalteRiaConnect"] = step =>
            {
                Type(step, "cboConnection", "REPOSITORY");
                Type(step, "cboSystem", "SALES");
                Type(step, "cboProgram", "ORDERENTRY");
                Type(step, "cboUser", "ADMIN");
                Type(step, "cboLanguage", "English");
                Type(step, "txtPassword", "admin");
            };
            Answers["StepRowsetTreeSelect"] = step =>
            {
                Find<CheckBox>(step, "chkUseSB").Checked = false;
                Type(step, "cboRowsetTree", "ORDERS");
            };
        }

        public static T Find<T>(Control parent, string strName) where T : Control
        {
            return (T)parent.Controls.Find(strName, true)[0];
        }

        /// <summary>The wizard's dialog, while it is shown.</summary>
        public static WizUIEngine Engine
        {
            get { return System.Windows.Forms.Application.OpenForms.OfType<WizUIEngine>().FirstOrDefault(); }
        }

        /// <summary>Next or Finish, whichever the dialog shows.</summary>
        static Button Go
        {
            get
            {
                Button next = Find<Button>(Engine, "butNext");
                return next.Visible ? next : Find<Button>(Engine, "butFinish");
            }
        }

        public static bool CanGoOn { get { return Go.Enabled; } }

        public static string Header { get { return Find<Label>(Engine, "lblHeader").Text; } }

        public static void GoOn()
        {
            Go.PerformClick();
        }

        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern int XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, int keycode, bool press, IntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, IntPtr delay);

        /// <summary>
        /// Presses (or lets go) Ctrl and Shift on the X server's keyboard, the pointer over the
        /// wizard's dialog, which gets the keys; once pressed, returns when the dialog has seen
        /// them. The steps go on once they are let go.
        /// </summary>
        public static void HoldCtrlShift(bool bDown)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            System.Drawing.Point point = Engine.PointToScreen(new System.Drawing.Point(20, 20));
            XTestFakeMotionEvent(display, -1, point.X, point.Y, IntPtr.Zero);
            foreach (int iKeysym in new[] { 0xffe3, 0xffe1 })
                XTestFakeKeyEvent(display, XKeysymToKeycode(display, (IntPtr)iKeysym), bDown, IntPtr.Zero);
            XCloseDisplay(display);
            for (int i = 0; i < 100 && bDown && Control.ModifierKeys != (Keys.Control | Keys.Shift); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>Puts a text into a field as typed: a list's item of that text is selected.</summary>
        public static void Type(Control step, string strName, string strText)
        {
            Control ctl = step.Controls.Find(strName, true)[0];
            ComboBox combo = ctl as ComboBox;
            if (combo != null && combo.DropDownStyle == ComboBoxStyle.DropDownList)
                combo.SelectedIndex = combo.FindStringExact(strText);
            else
                ctl.Text = strText;
        }

        /// <summary>The dialog over the wizard's, if one is shown.</summary>
        static Form Dialog
        {
            get { return System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is WizUIEngine) && f.Visible); }
        }

        void DriveDialogs()
        {
            // A dialog over the wizard's is noted: a message box is answered by Reply (closed
            // when it gives no button), the save dialog is given SaveAs, others (a clash list) are
            // noted with their lists and closed.
            Form form = Dialog;
            if (form != null && form != m_lastDialog)
            {
                m_lastDialog = form;
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                List<Control> controls = All(form).ToList();
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(form));
                    string strButton = Reply((string)text.GetValue(form));
                    if (strButton != null)
                    {
                        controls.OfType<Button>().First(b => b.Text.Replace("&", "") == strButton).PerformClick();
                        return;
                    }
                }
                else if (form.Text == "Save As" && SaveAs != null)
                {
                    controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = SaveAs;
                    controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                    return;
                }
                else
                {
                    Messages.Add(form.GetType().Name + ": " + form.Text + string.Concat(controls.OfType<ListView>().SelectMany(lv => lv.Items.Cast<ListViewItem>())
                        .Select(item => "\n" + string.Join(" ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text)))));
                }
                form.Close();
            }
        }

        void DriveSteps()
        {
            // While a step is answered, or a dialog is over the wizard's, the steps wait.
            if (m_bAnswering || Dialog != null || Control.ModifierKeys != Keys.None)
                return;
            WizUIEngine engine = Engine;
            if (engine == null || !engine.Visible)
                return;
            try
            {
                Control step = Find<Panel>(engine, "panelMain").Controls[0];
                if (step == m_lastStep && ++m_iTicksOnStep > 50)
                    throw new InvalidOperationException("The step " + step.GetType().Name + " does not let go: " + Header);
                if (step != m_lastStep)
                {
                    m_lastStep = step;
                    m_iTicksOnStep = 0;
                    Steps.Add(step.GetType().Name);
                    Panel panel = Find<Panel>(engine, "panelMain");
                    Outside.AddRange(All(step).Where(c => c.Visible && new[] { panel, step }.Any(p => !p.RectangleToScreen(p.ClientRectangle).Contains(c.Parent.RectangleToScreen(c.Bounds))))
                        .Select(c => step.GetType().Name + "." + c.Name));
                    Action<Control> answer;
                    if (Answers.TryGetValue(step.GetType().Name, out answer))
                    {
                        m_bAnswering = true;
                        try
                        {
                            answer(step);
                        }
                        finally
                        {
                            m_bAnswering = false;
                        }
                    }
                }
                if (!CanGoOn)
                    throw new InvalidOperationException("The step " + step.GetType().Name + " is not ready: " + Header);
                GoOn();
            }
            catch (Exception ex)
            {
                Failures.Add(ex.ToString());
                engine.DialogResult = DialogResult.Cancel;
            }
        }
    }
}

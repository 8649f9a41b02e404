using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public readonly string SolutionFolder = Path.Combine(Path.GetTempPath(), "vshost-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Steps = new List<string>();
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Failures = new List<string>();
        public readonly VisualStudio.Dte Dte;
        public bool Keep;
        public Dictionary<string, Action<Control>> Answers = new Dictionary<string, Action<Control>>();
        Control m_lastStep;
        int m_iTicksOnStep;

        public WizardHost()
        {
            string strOutput;
            Directory.CreateDirectory(SolutionFolder);
            if (SetupRunner.Run("setup.exe", null, SolutionFolder, out strOutput, "-i", "-oR") != 0)
                throw new InvalidOperationException(strOutput);
            Dte = new VisualStudio.Dte(SolutionFolder);
        }

        public void Dispose()
        {
            DalteRia.Application.CloseAll(0);
            if (!Keep && Directory.Exists(SolutionFolder))
                Directory.Delete(SolutionFolder, true);
        }

        /// <summary>A .vstemplate of setup's data, as it lays them out in its base folder.</summary>
        public static string Template(string strFolder)
        {
            string strDir = Path.Combine(Bin, "Wizards", "VSInstallFiles", "Source", strFolder);
            return Directory.GetFiles(strDir, "*.vstemplate")[0];
        }

        public void Run(string strTemplate, string strName, string strProject = null, Dictionary<string, string> custom = null)
        {
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate { Drive(); };
                timer.Start();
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

        public static T Find<T>(Control parent, string strName) where T : Control
        {
            return (T)parent.Controls.Find(strName, true)[0];
        }

        /// <summary>The wizard's dialog, while it is shown.</summary>
        public static WizUIEngine Engine
        {
            get { return System.Windows.Forms.Application.OpenForms.OfType<WizUIEngine>().FirstOrDefault(); }
        }

        /// <summary>Next or Finish, whichever the dialog shows, is enabled.</summary>
        public static bool CanGoOn
        {
            get
            {
                Button next = Find<Button>(Engine, "butNext");
                return (next.Visible ? next : Find<Button>(Engine, "butFinish")).Enabled;
            }
        }

        public static string Header { get { return Find<Label>(Engine, "lblHeader").Text; } }

        /// <summary>Clicks Next or Finish, whichever the dialog shows.</summary>
        public static void GoOn()
        {
            Button next = Find<Button>(Engine, "butNext");
            (next.Visible ? next : Find<Button>(Engine, "butFinish")).PerformClick();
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

        void Drive()
        {
            // Another dialog over the wizard's (a message box, a clash list) is noted and closed.
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is WizUIEngine || !form.Visible)
                    continue;
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Messages.Add(text != null ? (string)text.GetValue(form) : form.GetType().Name + ": " + form.Text);
                form.Close();
                return;
            }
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
                    Action<Control> answer;
                    if (Answers.TryGetValue(step.GetType().Name, out answer))
                        answer(step);
                }
                Button next = Find<Button>(engine, "butNext");
                Button go = next.Visible ? next : Find<Button>(engine, "butFinish");
                if (!go.Enabled)
                    throw new InvalidOperationException("The step " + step.GetType().Name + " is not ready: " + Header);
                go.PerformClick();
            }
            catch (Exception ex)
            {
                Failures.Add(ex.ToString());
                engine.DialogResult = DialogResult.Cancel;
            }
        }
    }
}

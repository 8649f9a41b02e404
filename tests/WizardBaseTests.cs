/*
 * Checks what WizardBase reads when Visual Studio starts it through IWizard.RunStarted. The
 * language comes from the template file's ProjectType, along with its file extension, and the
 * target framework version comes from the replacements. The test wizard stores what it sees in
 * LaunchWizardUI and returns false. That must end the run with WizardCancelledException before
 * LaunchWizardGenerator, whose throw would otherwise surface as a different exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalteRia.Wizard;
using DalteRia.Wizard.Generator.Info;
using Microsoft.VisualStudio.TemplateWizard;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>How Visual Studio's call starts a wizard: language and framework of the template, and a cancelled dialog.</summary>
    public class WizardBaseTests
    {
        class CancelledWizard : WizardBase
        {
            public Language SeenLanguage;
            public string SeenExtension;
            public TargetFrameworkVersion SeenVersion;

            /// <summary>
            /// Returning false stands for the user cancelling the dialog.
            /// </summary>
            protected override bool LaunchWizardUI()
            {
                SeenLanguage = Language;
                SeenExtension = LanguageExt;
                SeenVersion = GetTargetFrameworkVersion();
                return false;
            }

            protected override void LaunchWizardGenerator()
            {
                throw new InvalidOperationException("a cancelled run generates nothing");
            }
        }

        [Fact]
        public void CancelledDialogEndsTheRunAfterReadingTheTemplate()
        {
            string strTemplate = Path.Combine(Path.GetTempPath(), "wizbase" + Guid.NewGuid().ToString("N") + ".vstemplate");
            // A minimal template whose only data is ProjectType VisualBasic, from which the wizard
            // derives Language.VBasic and the extension "vb".
            File.WriteAllText(strTemplate, "<VSTemplate Version=\"3.0.0\" Type=\"Project\" xmlns=\"http://schemas.microsoft.com/developer/vstemplate/2005\">"
                + "<TemplateData><ProjectType>VisualBasic</ProjectType></TemplateData></VSTemplate>");
            try
            {
                CancelledWizard wizard = new CancelledWizard();
                IWizard iwizard = wizard;
                // The key is the dollar-delimited parameter name the template engine uses; the run
                // must turn 4.7.2 into TargetFrameworkVersion.V45.
                Dictionary<string, string> replacements = new Dictionary<string, string> { { "$targetframeworkversion$", "4.7.2" } };

                // The automation object is null and the only custom parameter is the template
                // path, which is enough for RunStarted to reach the UI.
                Assert.Throws<WizardCancelledException>(() => iwizard.RunStarted(null, replacements, WizardRunKind.AsNewProject, new object[] { strTemplate }));
                Assert.Equal(Language.VBasic, wizard.SeenLanguage);
                Assert.Equal("vb", wizard.SeenExtension);
                Assert.Equal(TargetFrameworkVersion.V45, wizard.SeenVersion);
            }
            finally
            {
                // The temp template is deleted even when an assertion fails.
                File.Delete(strTemplate);
            }
        }
    }
}

// Stand-in for Visual Studio's template wizard interface: the members the wizards implement and
// that Visual Studio calls on them, in this order: RunStarted, ProjectFinishedGenerating or
// ProjectItemFinishedGenerating, BeforeOpeningFile, RunFinished.
using System.Collections.Generic;
using EnvDTE;

namespace Microsoft.VisualStudio.TemplateWizard
{
    public interface IWizard
    {
        void RunStarted(object automationObject, Dictionary<string, string> replacementsDictionary, WizardRunKind runKind, object[] customParams);
        void ProjectFinishedGenerating(Project project);
        void ProjectItemFinishedGenerating(ProjectItem projectItem);
        bool ShouldAddProjectItem(string filePath);
        void BeforeOpeningFile(ProjectItem projectItem);
        void RunFinished();
    }
}

// Stand-in for Visual Studio's template wizard interface: how a template is being run.
namespace Microsoft.VisualStudio.TemplateWizard
{
    public enum WizardRunKind
    {
        AsNewProject,
        AsNewItem,
        AsMultiProject
    }
}

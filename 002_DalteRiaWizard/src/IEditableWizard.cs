/*
 * Declares one method that returns an array of EditableWizardContext values.
 */
using  Microsoft.VisualStudio.TemplateWizard;
using  EnvDTE;

namespace DalteRia.Wizard
{
  public interface IEditableWizard
  {
    EditableWizardContext[] GetCompilationContexts();
  }
}

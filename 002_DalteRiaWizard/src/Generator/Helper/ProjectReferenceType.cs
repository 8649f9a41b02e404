/*
 * Names three kinds of project reference: GAC, Local and Project.
 */
using Microsoft.VisualStudio.TemplateWizard;
using EnvDTE;


namespace DalteRia.Wizard.Generator.Helper
{
  public enum ProjectReferenceType
  {
    GAC,
    Local,
    Project
  }
}

// Stand-in for Visual Studio's template wizard interface: thrown by a wizard to end the run
// without creating the project or item.
using System;

namespace Microsoft.VisualStudio.TemplateWizard
{
    public class WizardCancelledException : Exception
    {
        public WizardCancelledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

using System.Collections.Generic;

namespace DalteRia.Wizard.UI.Engine
{
  /// <summary>
  /// One UI wizard step
  /// </summary>
  public interface IWizUIStep
  {
    /// <summary>
    /// Before moving out of this step, the wizard ask for this step to commit all information submitted. This method of course validate information.
    /// </summary>
    bool CommitStep(bool bFoward);

    /// <summary>
    /// Announce this step is close to be shown.
    /// </summary>
    void ShowStep(bool bFoward);

    /// <summary>
    /// This step should not be shown at all accorind to current wizard state
    /// </summary>
    bool IsVisibleStep { get; }

    /// <summary>
    /// A Title for the step
    /// </summary>
    string Header { get; }

    /// <summary>
    /// A description explaining what to do int his step
    /// </summary>
    string Description { get; }

    /// <summary>
    /// A dictionary of text needing translation with values that should be displayed if no translator is present
    /// </summary>
    string[] DefaultTranslation { get; }

    /// <summary>
    /// A central storage context where data can be passed between one step to another by simply passing an index.
    /// </summary>
    Dictionary<string, object> ContextDictionary { get; set; }

    /// <summary>
    /// Just to verify before running the step. We may have some prerequisiste needed to run properly the step
    /// </summary>
    bool ValidatePrerequesite(out string strError);

    /// <summary>
    /// This step is ready for distribution and next step should be selected
    /// </summary>
    bool IsReadyForNext { get; }

    /// <summary>
    /// The main wizard engine
    /// </summary>
    IWizUIEngine WizUIEngine { get; set; }
  }
}

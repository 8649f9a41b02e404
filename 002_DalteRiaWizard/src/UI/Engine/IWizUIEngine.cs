using System;

namespace DalteRia.Wizard.UI.Engine
{
  /// <summary>
  /// NoError means the move happened; the other two say why the selection stayed where it was.
  /// </summary>
  public enum SelectStepStatus
  {
    NoError,
    NoMoreStep,
    CannotCommitCurrentStep
  }

  /// <summary>
  /// The main wizard component
  /// </summary>
  public interface IWizUIEngine
  {
    /// <summary>
    /// Number of the current step
    /// </summary>
    int CurrentStep { get; }
    /// <summary>
    /// Number of step in the whole wizard
    /// </summary>
    int StepCount { get; }
    /// <summary>
    /// Select the upcoming step if any
    /// </summary>
    /// <returns>A SelectStepStatus according to current status of the wizard</returns>
    SelectStepStatus SelectNextStep();
    /// <summary>
    /// Select previous step if any
    /// </summary>
    /// <returns>A SelectStepStatus according to current status of the wizard</returns>
    SelectStepStatus SelectPreviousStep();
    /// <summary>
    /// Yep,  that's self explicative but usefull. Don't forget it. Don't be a dummy hack. !
    /// </summary>
    void OnUICultureChanged();

    /// <summary>
    /// Just to verify if prerequesites are present before running the step. If yes, the engine will postpone its execution until the info are avaiable
    /// </summary>
    bool ValidatePrerequesite(string[] arrKey, Type[] arrTypes ,out string strError) ;

    /// <summary>
    /// Refresh the isValid Member 
    /// </summary>
    void UpdateValidationState();


  }
}

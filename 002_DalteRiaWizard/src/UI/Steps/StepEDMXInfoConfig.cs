namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Configuration of the entity model step; the wizards register it under StepDicEntryName.
    /// </summary>
    public class StepEDMXInfoConfig : StepConfigBase
    {
        public const string StepDicEntryName = "StepEDMXInfoConfig";
    }
}

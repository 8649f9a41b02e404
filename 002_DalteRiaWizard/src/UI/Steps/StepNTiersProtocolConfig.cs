namespace DalteRia.Wizard.UI.Steps
{
    /// <summary>
    /// Configuration of the tiers and protocol step; the wizards register it under
    /// StepDicEntryName.
    /// </summary>
    public class StepNTiersProtocolConfig : StepConfigBase
    {
        public const string StepDicEntryName = "StepNTiersProtocolConfig";
    }
}

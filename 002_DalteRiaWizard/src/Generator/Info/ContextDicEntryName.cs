namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Keys of the wizard's context dictionary: the steps add their answers under these names and
    /// the info containers read them back.
    /// </summary>
    public static class ContextDicEntryName
    {
        public const string ApplicationEntry = "Application";
        public const string DalteRiaInitInfoEntry = "DalteRiaInitInfo";
        public const string EDMXInfoEntry = "EDMXInfo";
        public const string EditorInfoEntry = "EditorInfo";
        public const string LanguageEntry = "Language";
        public const string NTierInfoEntry = "NTierInfo";
        public const string ReplacingModeEntry = "ReplacingMode";
        public const string RootOutputFileNameEntry = "RootOutputFileName";
        public const string TemplateInfoEntry = "TemplateInfo";
        public const string TransactionGenerationInfoEntry = "TransactionGenerationInfo";
        public const string TypedInstanceGenInfoEntry = "TypedInstanceGenInfo";
        public const string WebServiceProtocolInfoEntry = "WebServiceProtocolInfo";
    }
}

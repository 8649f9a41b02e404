using System.Collections.Generic;
using System.Reflection;

namespace DalteRia.Wizard.Generator.Info
{
    /// <summary>
    /// Settings handed to the templates as "Info": the application, how files are replaced, the
    /// language and the target framework, and in derived containers the answers of the wizard's
    /// steps.
    /// </summary>
    public abstract class InfoContainerBase : InfoBase
    {
        /// <summary>
        /// Context entry and the container property it fills.
        /// </summary>
        private static readonly string[,] s_arrEntryProperties = {
            { ContextDicEntryName.ApplicationEntry, "Application" },
            { ContextDicEntryName.ReplacingModeEntry, "ReplacingMode" },
            { ContextDicEntryName.LanguageEntry, "Language" },
            { ContextDicEntryName.DalteRiaInitInfoEntry, "DalteRiaInitInfo" },
            { ContextDicEntryName.TransactionGenerationInfoEntry, "TransactionGenInfo" },
            { ContextDicEntryName.NTierInfoEntry, "NTierInfo" },
            { ContextDicEntryName.TypedInstanceGenInfoEntry, "TIInfo" },
            { ContextDicEntryName.TemplateInfoEntry, "TemplateInfo" },
            { ContextDicEntryName.EditorInfoEntry, "EditorInfo" },
            { ContextDicEntryName.EDMXInfoEntry, "EDMXInfo" },
            { ContextDicEntryName.WebServiceProtocolInfoEntry, "WSProtocolInfo" },
        };

        public InfoContainerBase()
        {
        }

        /// <summary>
        /// Takes each context entry into the property of the same meaning, when the container has
        /// that property; the other entries are left.
        /// </summary>
        public InfoContainerBase(Dictionary<string, object> dictContext)
        {
            for (int i = 0; i < s_arrEntryProperties.GetLength(0); i++)
            {
                object objValue;
                PropertyInfo prop = GetType().GetProperty(s_arrEntryProperties[i, 1]);
                if (prop != null && dictContext.TryGetValue(s_arrEntryProperties[i, 0], out objValue))
                {
                    prop.GetSetMethod(true).Invoke(this, new object[] { objValue });
                }
            }
        }

        public InfoContainerBase(Application app, ReplacingMode eReplacingMode, Language eLanguage, bool bDebug, bool bUseSignedAssemblies, TargetFrameworkVersion eVersion)
        {
            Application = app;
            ReplacingMode = eReplacingMode;
            Language = eLanguage;
            Debug = bDebug;
            UseSignedAssemblies = bUseSignedAssemblies;
            TargetFrameworkVersion = eVersion;
        }

        /// <summary>
        /// The application is shared with the source, not copied.
        /// </summary>
        protected InfoContainerBase(InfoContainerBase source)
            : base(source)
        {
            Application = source.Application;
            ReplacingMode = source.ReplacingMode;
            Language = source.Language;
            Debug = source.Debug;
            UseSignedAssemblies = source.UseSignedAssemblies;
            TargetFrameworkVersion = source.TargetFrameworkVersion;
        }

        public Application Application { get; set; }
        public ReplacingMode ReplacingMode { get; set; }
        public Language Language { get; set; }
        public bool Debug { get; set; }
        public bool UseSignedAssemblies { get; set; }
        public TargetFrameworkVersion TargetFrameworkVersion { get; set; }
    }
}

using System;
using System.IO;
using DalteRia.Wizard;
using DalteRia.Wizard.Generator.Info;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The wizard's answers handed to the templates, and the settings kept in the project folder.</summary>
    public class WizardInfoTests
    {
        [Fact]
        public void InfoContainerTakesTheStepsAnswersFromTheContext()
        {
            ContextDictionary ctx = new ContextDictionary();
            InfoTemplate templInfo = new InfoTemplate(Language.VBasic, "application_wf_vb.tmpl");
            InfoTI tiInfo = new InfoTI();
            InfoNTier ntierInfo = new InfoNTier { NTier = InfoNTier.NTierType.ThreeTiers };
            ctx.Add(ContextDicEntryName.TemplateInfoEntry, templInfo);
            ctx.Add(ContextDicEntryName.TypedInstanceGenInfoEntry, tiInfo);
            ctx.Add(ContextDicEntryName.NTierInfoEntry, ntierInfo);
            ctx.Add(ContextDicEntryName.LanguageEntry, Language.VBasic);
            ctx.Add(ContextDicEntryName.ReplacingModeEntry, ReplacingMode.NoReplace);

            InfoContainerWF wf = new InfoContainerWF(ctx);
            Assert.Same(templInfo, wf.TemplateInfo);
            Assert.Same(ntierInfo, wf.NTierInfo);
            Assert.Same(tiInfo, wf.TIInfo);
            Assert.Equal(Language.VBasic, wf.Language);
            Assert.Equal(ReplacingMode.NoReplace, wf.ReplacingMode);
            Assert.Null(wf.EDMXInfo);

            // TIInfo's setter is private in this container.
            Assert.Same(tiInfo, new InfoContainerTI(ctx).TIInfo);

            InfoContainerWF copy = (InfoContainerWF)wf.Clone();
            Assert.NotSame(ntierInfo, copy.NTierInfo);
            Assert.Equal(InfoNTier.NTierType.ThreeTiers, copy.NTierInfo.NTier);
            Assert.Equal(ReplacingMode.NoReplace, copy.ReplacingMode);
        }

        [Fact]
        public void TierSettingsSavedInTheProjectFolderAreReadBack()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "wizinfo" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            try
            {
                Assert.Null(InfoNTier.LoadFromFile<InfoNTier>(strFolder));

                InfoNTier ntierInfo = new InfoNTier { NTier = InfoNTier.NTierType.ThreeTiersEF, TwoTierTI = InfoNTier.TwoTierOptions.NoTypedInstances };
                ntierInfo.InfoWebServiceProtocol.ProtocoleType = WSProtocolType.Generic;
                ntierInfo.SaveToFile(strFolder);

                InfoNTier read = InfoNTier.LoadFromFile<InfoNTier>(strFolder);
                Assert.Equal(InfoNTier.NTierType.ThreeTiersEF, read.NTier);
                Assert.Equal(InfoNTier.TwoTierOptions.NoTypedInstances, read.TwoTierTI);
                Assert.Equal(WSProtocolType.Generic, read.InfoWebServiceProtocol.ProtocoleType);
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }
    }
}

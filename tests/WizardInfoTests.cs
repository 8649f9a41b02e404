/*
 * Checks that tier settings saved in a project folder can be read back. A fresh temporary folder
 * first loads as null. Settings saved there then come back with the same tier type, two-tier
 * option and web service protocol.
 */
using System;
using System.IO;
using DalteRia.Wizard.Generator.Info;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The wizard's settings kept in the project folder.</summary>
    public class WizardInfoTests
    {
        [Fact]
        public void TierSettingsSavedInTheProjectFolderAreReadBack()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "wizinfo" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            try
            {
                // A folder with nothing saved in it yet loads as null.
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
                // Deletes the folder and everything in it, even when an assertion above fails.
                Directory.Delete(strFolder, true);
            }
        }
    }
}

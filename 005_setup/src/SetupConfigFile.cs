/*
 * Gathers add-in, toolbox, visualizer and wizard entries from every *.setup XML file in bin\sdnet
 * under a base directory. ReadConfigFiles lists the files and hands each to ParseSetupXmlDoc,
 * which loads the XML and passes each section it finds to the matching Setup object's parser,
 * appending the returned arrays to lists held by this instance. The lists only grow, across files
 * and across repeated calls, and the properties return array copies of them. Reading stops at the
 * first file that fails.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace setup
{
   /// <summary>
   /// Reader of the setup configuration files
   /// </summary>
   public class SetupConfigFile
   {
      public ILog Log { get; private set; }

      /// <summary>
      /// These lists collect entries from all parsed files and are never cleared.
      /// </summary>
      private List<SetupAddIn.AddInInfo> m_listAddInInfo;
      private List<SetupToolbox.ToolboxInfo> m_listToolboxInfo;
      private List<SetupVisualizer.VisualizerInfo> m_listVisualizerInfo;
      private List<SetupWizard.WizardInfo> m_listWizInfo;

      public SetupConfigFile(ILog log)
      {
         Log = log;
         m_listAddInInfo = new List<SetupAddIn.AddInInfo>(16);
         m_listToolboxInfo = new List<SetupToolbox.ToolboxInfo>(16);
         m_listVisualizerInfo = new List<SetupVisualizer.VisualizerInfo>(16);
         // The capacities are only initial sizes; the lists grow as needed.
         m_listWizInfo = new List<SetupWizard.WizardInfo>(256);
      }

      public SetupAddIn.AddInInfo[] AddInInfoList
      {
         // ToArray builds a new array on each call, so callers cannot change the stored list
         // through it.
         get { return m_listAddInInfo.ToArray(); }
      }
      public SetupToolbox.ToolboxInfo[] ToolboxInfoList
      {
         get { return m_listToolboxInfo.ToArray(); }
      }
      public SetupVisualizer.VisualizerInfo[] VisualizerInfoList
      {
         get { return m_listVisualizerInfo.ToArray(); }
      }
      public SetupWizard.WizardInfo[] WizardInfoList
      {
         get { return m_listWizInfo.ToArray(); }
      }

      /// <summary>
      /// Parse a Setup xml file 
      /// </summary>
      /// <param name="strFileName">filename to parse</param>
      /// <param name="addInSetup">SetupAddIn object to parse this type of node</param>
      /// <param name="tbSetup">Setup Toolbox object to parse this type of node</param>
      /// <param name="visSetup">SetupVisualizer object to parse this type of node</param>
      /// <param name="wizSetup">SetupWizard object to parse this type of node</param>
      /// <returns>true on success, false otherwise</returns>
      private bool ParseSetupXmlDoc(string strFileName, SetupAddIn addInSetup,
                                    SetupToolbox tbSetup, SetupVisualizer visSetup,
                                     SetupWizard wizSetup)
      {
         // Starts false so that a file that cannot be read, or XML that fails to load, reports
         // failure.
         bool bResult = false;
         Log.LogDiag("Parsing configuration file '" + strFileName + "'");
         SetupAddIn.AddInInfo[] arrAddInInfo;
         SetupToolbox.ToolboxInfo[] arrToolboxInfo;
         SetupVisualizer.VisualizerInfo[] arrVisualizerInfo;
         SetupWizard.WizardInfo[] arrWizardInfo;
         // Passed to the section parsers so their messages name the file.
         string strErrorPrefix = "Error parsing the file - '" + strFileName + "': ";

         // Read file
         string strSetupFile;
         try
         {
            strSetupFile = System.IO.File.ReadAllText(strFileName);
         }
         catch (Exception)
         {
            Log.LogError("Unable to open the file '" + strFileName + "'");
            strSetupFile = null;
         }

         if (strSetupFile != null)
         {
            // Parse the file
            XmlDocument doc;
            doc = new XmlDocument();
            // With no resolver the document does not fetch external DTDs or entities while
            // loading.
            doc.XmlResolver = null;

            try
            {
               doc.LoadXml(strSetupFile);
               // Set once the XML has loaded; each failed section below turns it back to false.
               bResult = true;

               // parse
               XmlNode nodeAddIn = Utility.FindNode(doc.DocumentElement.ChildNodes, "AddInInfo");
               // A file without this section adds nothing and still counts as a success.
               if (nodeAddIn != null)
               {
                  arrAddInInfo = addInSetup.ParseAddInXmlDoc(nodeAddIn, strErrorPrefix);
                  if (arrAddInInfo == null)
                  {
                     Log.LogError("Error parsing the file '" + strFileName + "'");
                     bResult = false;
                  }
                  else
                  {
                     // Entries appended here stay in the list even if a later section of the same
                     // file fails.
                     m_listAddInInfo.AddRange(arrAddInInfo);
                  }
               }

               // The toolbox section is parsed even if the add-in section failed, unlike the
               // visualizer and wizard sections, which only run while bResult is still true.
               XmlNode nodeToolbox = Utility.FindNode(doc.DocumentElement.ChildNodes, "ToolboxInfo");
               if (nodeToolbox != null)
               {
                  arrToolboxInfo = tbSetup.ParseToolboxXmlDoc(nodeToolbox, strErrorPrefix);
                  if (arrToolboxInfo == null)
                  {
                     Log.LogError("Error parsing the file '" + strFileName + "'");
                     bResult = false;
                  }
                  else
                  {
                     m_listToolboxInfo.AddRange(arrToolboxInfo);
                  }
               }

               if (bResult)
               {
                  XmlNode nodeVis = Utility.FindNode(doc.DocumentElement.ChildNodes, "VisualizerInfo");
                  if (nodeVis != null)
                  {
                     arrVisualizerInfo = visSetup.ParseVisualizerXmlDoc(nodeVis, strErrorPrefix);
                     if (arrVisualizerInfo == null)
                     {
                        Log.LogError("Error parsing the file '" + strFileName + "'");
                        bResult = false;
                     }
                     else
                     {
                        m_listVisualizerInfo.AddRange(arrVisualizerInfo);
                     }
                  }
               }

               if (bResult)
               {
                  XmlNode nodeWiz = Utility.FindNode(doc.DocumentElement.ChildNodes, "WizardInfo");
                  if (nodeWiz != null)
                  {
                     arrWizardInfo = wizSetup.ParseWizardXmlDoc(nodeWiz, strErrorPrefix);
                     if (arrWizardInfo == null)
                     {
                        Log.LogError("Error parsing the file '" + strFileName + "'");
                        bResult = false;
                     }
                     else
                     {
                        m_listWizInfo.AddRange(arrWizardInfo);
                     }
                  }
               }

            }
            catch (Exception e)
            {
               // Malformed XML makes LoadXml throw before bResult is set to true, so such a file
               // fails.
               Log.LogError("Error parsing the XML file '" + strFileName + "' - " + e.Message);
            }
         }

         return bResult;
      }

      /// <summary>
      /// Find and read all xml setup configuration files
      /// </summary>
      /// <param name="strBaseDir">Base directory to start the search</param> 
      /// <param name="addInSetup">The SetupAddIn object to parse this type of node</param> 
      /// <param name="tbSetup">The ToolboxSetup object to parse this type of node</param> 
      /// <param name="visSetup">The VisualizerSetup object to parse this type of node</param> 
      /// <param name="wizSetup">The WizardSetup object to parse this type of node</param> 
      /// <returns>bool true on success, false otherwise</returns>
      public bool ReadConfigFiles(string strBaseDir, SetupAddIn addInSetup,
                                  SetupToolbox tbSetup, SetupVisualizer visSetup,
                                  SetupWizard wizSetup)
      {
         bool bResult = true;
         string[] arrSetupFile;
         string strPath;

         // For example, base directory C:\X gives C:\X\bin\sdnet; only that directory is searched,
         // not its subdirectories.
         strPath = System.IO.Path.Combine(strBaseDir, "bin\\sdnet");
         arrSetupFile = Directory.GetFiles(strPath, "*.setup", SearchOption.TopDirectoryOnly);
         // Finding no setup file at all is treated as a failure.
         if (arrSetupFile.Length == 0)
         {
            Log.LogError(string.Format("Unable to find the setup files in directory '{0}'", strPath));
            bResult = false;
         }
         else
         {
            Log.LogDiag(string.Format("Probing directory {0} for setup files", strPath));
            foreach (string strSetupFile in arrSetupFile)
            {
               // The result is overwritten for each file and the loop breaks on the first false,
               // so true means every file parsed and files after a failing one are never read.
               bResult = ParseSetupXmlDoc(strSetupFile, addInSetup, tbSetup, visSetup, wizSetup);
               if (!bResult)
               {
                  break;
               }
            }
         }

         return bResult;
      }


   }
}

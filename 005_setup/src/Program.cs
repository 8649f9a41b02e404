/*
 * Console setup tool that turns command-line switches into one main command, a set of install
 * options, a verbose level and a set of target Visual Studio versions. Main first reads product
 * and version data from the assembly attributes and parses the arguments. It then resolves the
 * base path, opens setup.log and builds the Setup* helpers, all sharing one LogSetup, base path
 * and major version. Configuration files must be read successfully and must yield at least one
 * add-in, toolbox, visualizer or wizard entry before any command runs, including the key commands.
 * The outcome becomes the process exit code.
 */
using System;
using System.IO;
using System.Reflection;



namespace setup 
   {
	class Program 
	   {
		#region Log Object

		/// <summary>
		/// Each level has its own flag, and a message reaches the console only when that flag is
		/// set. The log file, when present, receives every message whatever the level, so with -v1
		/// warnings and info still land in setup.log.
		/// </summary>
		private class LogSetup : ILog 
		   {

			/// <summary>
			/// Combination of VerboseLevel flags, built by ParseArg from the -v switch.
			/// </summary>
			private VerboseLevel m_eVerboseLevel;
			/// <summary>
			/// May be null when setup.log could not be created; Main owns this writer and closes
			/// it, not this class.
			/// </summary>
			private StreamWriter m_streamWriter;

			public LogSetup(VerboseLevel eVerboseLevel, StreamWriter streamWriter) 
			   {
			   m_eVerboseLevel = eVerboseLevel;
			   m_streamWriter = streamWriter;
			   }

			public virtual void LogError(string strError) 
			   {
			   if ((m_eVerboseLevel & VerboseLevel.Error) == VerboseLevel.Error) 
			      {
					Console.WriteLine("Error - " + strError);
			      }
				if (m_streamWriter != null) 
				   {
                   m_streamWriter.WriteLine("Error - " + strError);
                   }
			   }

			public virtual void LogWarning(string strWarning) 
			   {
			   if ((m_eVerboseLevel & VerboseLevel.Warning) == VerboseLevel.Warning) 
			      {
					Console.WriteLine("Warning - " + strWarning);
			      }
				if (m_streamWriter != null) 
				   {
                   m_streamWriter.WriteLine("Warning - " + strWarning);
                   }
			   }

			public virtual void LogInfo(string strInfo) 
			   {
			   if ((m_eVerboseLevel & VerboseLevel.Info) == VerboseLevel.Info) 
			      {
					Console.WriteLine("Info - " + strInfo);
			      }
				if (m_streamWriter != null) 
				   {
                   m_streamWriter.WriteLine("Info - " + strInfo);
                   }
			   }

			/// <summary>
			/// Only -v4 sets the Diagnostic flag, so by default diagnostics reach only the log
			/// file.
			/// </summary>
			public virtual void LogDiag(string strInfo) 
			   {
			   if ((m_eVerboseLevel & VerboseLevel.Diagnostic) == VerboseLevel.Diagnostic) 
			      {
				  Console.WriteLine("Diagnostic - " + strInfo);
			      }
				if (m_streamWriter != null) 
				   {
                   m_streamWriter.WriteLine("Diagnostic - " + strInfo);
                   }
			   }
		   }
		#endregion
		#region Enum MainCmd

		/// <summary>
		/// A run performs exactly one of these. None means no command switch was given, and
		/// ParseArg reports that as a failure.
		/// </summary>
		private enum MainCmd 
		   {
			None, Install, Uninstall, CleanTBDCache, 
			ShowKey, SetKey, Make
		   }
		#endregion
		#region Enum InstallOpt

		[Flags]
			private enum InstallOpt 
			   {
				None = 0, 
				HelpFile = 1 << 0, Registry = 1 << 1, Toolbox = 1 << 2, Visualizer = 1 << 3, WizardAddIn = 1 << 4,
				/// <summary>
				/// All is WizardAddIn plus every lower bit: 16 | 15 = 31, covering HelpFile through
				/// WizardAddIn. AllWithoutHelp is 30. A new flag placed above WizardAddIn would
				/// fall outside All.
				/// </summary>
				AllWithoutHelp = Registry | Toolbox | Visualizer | WizardAddIn, All = WizardAddIn | (WizardAddIn - 1)
			   }
		#endregion

		/// <summary>
		/// Every out value is given a default first, so all are assigned even on failure. Parsing
		/// does not stop at the first bad switch: it sets bOk to false and keeps scanning, so every
		/// problem is printed before the usage text. The switch letter is the second character, and
		/// any text after it is that switch's value.
		/// </summary>
		private static bool ParseArg(string[] arrArgs, out string strBasePath, out MainCmd eMainCmd,
			out InstallOpt eInstallOpt, out VerboseLevel eVerboseLevel, out bool bDebug, 
			out bool bNoRegistration, out SetupBase.VSVersionList eVSVersionList, out string strMakeFileName,
			out bool bVStudioCmd, out string strKey) 
		   {
		   bool bOk = true;

		   ////// Default result values
		   eMainCmd = MainCmd.None;
		   eInstallOpt = InstallOpt.None;
		   strBasePath = null;
		   // Same as -v3.
		   eVerboseLevel = VerboseLevel.Error | VerboseLevel.Warning | VerboseLevel.Info;
		   bDebug = false;
		   strMakeFileName = null;
		   // Zero means no -t was given; after the loop it is replaced by every known version.
		   eVSVersionList = 0;
		   bNoRegistration = false;
		   bVStudioCmd = false;
		   strKey = null;

		   ////// Find the good return object.
		   ////// Analysing each command option
		   foreach (string strArg in arrArgs) 
		      {
			  // Blank arguments are skipped. A lone "-", or text not starting with '-', is an
			  // error.
			  string strCommand = strArg.Trim();
			  if (strCommand != "") 
			     {
				 if ((strCommand[0] != '-') || (strCommand.Length < 2)) 
				    {
					Console.WriteLine("Error - All switch must begin with a '-X' where X is the switch");
					bOk = false;
				    } 
				 else 
				    {
					switch (strCommand[1]) 
					   {
						case 'i': case 'I':
						{
						if (eMainCmd == MainCmd.None) 
						   {
						   eMainCmd = MainCmd.Install;
						   // A '-' right after the letter, as in "-i-", sets bNoRegistration,
						   // which Main passes to the wizard and toolbox install and uninstall
						   // calls.
						   if ((strCommand.Length > 2) && (strCommand[2] == '-')) 
						      {
						      bNoRegistration = true;
						      }
						   } 
						else 
						   {
						   Console.WriteLine("Command specified twice");
						   bOk = false;
						   }
						break;     
						}
						case 'u': case 'U':
						{
						if (eMainCmd == MainCmd.None) 
						   {
						   eMainCmd = MainCmd.Uninstall;
						   if ((strCommand.Length > 2) && (strCommand[2] == '-')) 
						      {
						      bNoRegistration = true;
						      }
						   } 
						else 
						   {
						   Console.WriteLine("Command specified twice");
						   bOk = false;
						   }
						break;
						}
						case 't': 
						{
						if (eVSVersionList != 0) 
						   {
						   Console.WriteLine("-t already specified");
						   bOk = false;
						   } 
						else if (strCommand.Length < 3) 
						   {
						   Console.WriteLine("-t must be used with visual studio version specification");
						   } 
						else 
						   {
						   try 
						      {
						      // The text after "-t" must be names from SetupBase.VSVersionList;
						      // Enum.Parse also accepts a comma-separated list such as
						      // "-tVS2010,VS2012" and ORs the values. An unknown name throws and
						      // is reported as a bad specification.
						      eVSVersionList = (SetupBase.VSVersionList)Enum.Parse(typeof(SetupBase.VSVersionList), strCommand.Substring(2));
						      }
						   catch (Exception) 
						      {
						      Console.WriteLine("Bad visual studio version specification - " + strCommand.Substring(2));
						      bOk = false;
						      }
						   }
						break;
						}
						case 'c': case 'C':
						{
						// bVStudioCmd makes Main narrow the target versions to the installed ones
						// before cleaning the toolbox cache.
						if (eMainCmd == MainCmd.None) 
						   {
						   eMainCmd = MainCmd.CleanTBDCache;
						   bVStudioCmd = true;
						   } 
						else 
						   {
						   Console.WriteLine("Command specified twice");
						   bOk = false;
						   }
						bDebug = true;
						break;
						}
						case 'd': case 'D':
						{
						// Same as -i, including the trailing '-' form, but also sets bDebug, which
						// Main passes to the install methods.
						if (eMainCmd == MainCmd.None) 
						   {
						   eMainCmd = MainCmd.Install;
						   if ((strCommand.Length > 2) && (strCommand[2] == '-')) 
						      {
						      bNoRegistration = true;
						      }
						   } 
						else 
						   {
						   Console.WriteLine("Command specified twice");
						   bOk = false;
						   }
						bDebug = true;
						break;
						}
						case 'k': case 'K':
						{
						if (eMainCmd == MainCmd.None) 
						   {
						   if (strCommand.Length == 2) 
						      {
						      eMainCmd = MainCmd.ShowKey;
						      } 
						   else if ((strCommand.Length == 17) && (strCommand[2] == ':') && (strCommand[7] == '-') && (strCommand[12] == '-')) 
						      {
						      eMainCmd = MainCmd.SetKey;
						      strKey = strCommand.Substring(3);
						      }
						   else 
						      {
							  Console.WriteLine("Bad format for '-k' command. Must be '-k:XXXX-XXXX-XXXX");
							  bOk = false;
						      }
						   } 
						else 
						   {
						   Console.WriteLine("Command specified twice");
						   bOk = false;
						   }
						break;
						}
						case 'm': case 'M':
						{
						if (eMainCmd == MainCmd.None) 
						   {
						   eMainCmd = MainCmd.Make;
						   // The file name follows the letter directly, as in "-mwiz.mak", which
						   // gives "wiz.mak".
						   strMakeFileName = strCommand.Substring(2).Trim();
						   if (strMakeFileName == string.Empty) 
						      {
						      Console.WriteLine("-mMAKEFILE missing MAKEFILE");
						      bOk = false;
						      }
						   } 
						else 
						   {
						   Console.WriteLine("Command specified twice");
						   bOk = false;
						   }
						break;
						}
						case 'o': case 'O':
						{
						if (eInstallOpt != InstallOpt.None) 
						   {
						   Console.WriteLine("Command -o specified twice");
						   bOk = false;
						   } 
						else if (strCommand.Length < 3) 
						   {
						   Console.WriteLine("Command -o must have at least one parameter");
						   bOk = false;
						   } 
						else 
						   {
						   // Each letter after "-o" is read in turn, and the loop stops at the
						   // first unknown one. A and F assign rather than OR, so they discard
						   // letters before them while later letters add to them. "-oHF" ends as
						   // AllWithoutHelp, but "-oFH" ends as All.
						   for (int nIndex = 2, nCount = strCommand.Length; (nIndex < nCount) && bOk; nIndex++) 
						      {
							  switch (strCommand[nIndex]) 
							     {
								 case 'a': case 'A' : 
								     {
									 eInstallOpt = InstallOpt.All;
									 bVStudioCmd = true;
									 break;
								     }
								 case 'f': case 'F' :  // All except help
								     {
									 eInstallOpt = InstallOpt.AllWithoutHelp;
									 bVStudioCmd = true;
									 break;
								     }
								 case 'h': case 'H' :
								     {
									 eInstallOpt |= InstallOpt.HelpFile;
									 bVStudioCmd = true;
									 break;
								     }
								 // R is the only option that leaves bVStudioCmd alone, so "-oR" by
								 // itself keeps the target version list unfiltered.
								 case 'r': case 'R' : 
								     {
									 eInstallOpt |= InstallOpt.Registry;
									 break;
								     }
								 case 't': case 'T' :
								     {
									 eInstallOpt |= InstallOpt.Toolbox;
									 bVStudioCmd = true;
									 break;
								     }
								 case 'v': case 'V' :
								     {
									 eInstallOpt |= InstallOpt.Visualizer;
									 bVStudioCmd = true;
									 break;
								     }
								 case 'w': case 'W' :
								     {
									 eInstallOpt |= InstallOpt.WizardAddIn;
									 bVStudioCmd = true;
									 break;
								     }
								 default :
								     {
									 Console.WriteLine("Unknown option for -o Command '" + strCommand[nIndex] + "'");
									 bOk = false;
									 break;
								     }
							     }
						      }
						   }
						break;
						}
						case 'p' : case 'P': 
						{
						// No duplicate check, so a later -p replaces an earlier one. The path must
						// be rooted: "-pC:\Prod" passes, "-pProd" fails.
						strBasePath = strCommand.Substring(2).Trim();
						if (strBasePath == "") 
						    {
							Console.WriteLine("No path specified for -p switch");
							bOk = false;
						    } 
						else if (!Path.IsPathRooted(strBasePath))
						    {
							Console.WriteLine("The specified path must be absolute");
							bOk = false;
						    }
						break;
						}
						// Option to print verbose in console
						case 'v': case 'V':
						{
						// Exactly one digit from 0 to 4 must follow, as in "-v2".
						if ((strCommand.Length != 3) || (strCommand[2] < '0') || (strCommand[2] > '4')) 
						   {
						   Console.WriteLine("Bad verbose level specified");
						   bOk = false;
						   } 
						else 
						   {
						   switch (strCommand[2]) 
						      {
							  case '0' : 
							     {
								 eVerboseLevel = VerboseLevel.Quiet;
								 break;
							     }
							  case '1' :
							     {
								 eVerboseLevel = VerboseLevel.Error;
								 break;
							     }
							  case '2' :
							     {
								 eVerboseLevel = VerboseLevel.Error | VerboseLevel.Warning;
								 break;
							     }
							  case '3' :
							     {
								 eVerboseLevel = VerboseLevel.Error | VerboseLevel.Warning | VerboseLevel.Info;
								 break;
							     }
							  case '4' :
							     {
								 eVerboseLevel = VerboseLevel.Error | VerboseLevel.Warning | VerboseLevel.Info | VerboseLevel.Diagnostic;
								 break;
							     }
							 }
						   }
						break;
						}
						default:
						{
						Console.WriteLine("Unknown command " + strCommand);
						bOk = false;
						break;
						}
					   }
				    }
			     }
		      }

		   ////// Set the default target version to current version
		   if (eVSVersionList == 0) 
		      {
			  // Targets every version listed in SetupBase.m_vsInfo by ORing their masks. Main may
			  // narrow this later to installed versions.
			  SetupBase.VSInfo[] vsInfoList = SetupBase.m_vsInfo;
			  foreach (SetupBase.VSInfo vsInfo in vsInfoList) 
			     {
				 eVSVersionList |= vsInfo.m_eVersionMask;
			     }
		      }

		   ////// Set the default installation to all
		   if (eInstallOpt == InstallOpt.None) 
		      {
			  // No -o means the same as -oA.
			  eInstallOpt = InstallOpt.All;
		      }
		   // If no main command found error
		   if (eMainCmd == MainCmd.None) 
		      {
			  // Options with no command, such as a lone "-v4", fail so that Main prints the usage
			  // text.
			  bOk = false;
		      }

		   // Return the result
		   return bOk;
		   }

		/// <summary>
		/// Cuts the path at the first "\bin\sd" found, ignoring case, and keeps the part before it.
		/// For example, "C:\Prod\bin\sd" gives "C:\Prod". When no match is found, the whole path is
		/// returned unchanged.
		/// </summary>
		private static string GetDalteRiaPath(string strExePath) 
		   {
		   string strBasePath;

		   // Search the base path. Should start the search from back or should
		   // get rid of the sd.exe itself...
		   int nIndex = strExePath.IndexOf("\\bin\\sd", StringComparison.OrdinalIgnoreCase);
		   strBasePath = nIndex == -1 ? strExePath : strExePath.Substring(0, nIndex);

		   return strBasePath;
		   }

		private static void GetAssemblyInfo(out string strDalteRiaVersion, out string strCopyright, out string strRepIntVersion)
		   {
		   Assembly	myAssembly      = typeof(Program).Assembly;

		   object[]	lCopyRight      = myAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
		   object[]	lProductAttrib  = myAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
		   object[]	lFileVersAttrib = myAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);

		   strDalteRiaVersion = lProductAttrib  == null || lProductAttrib.Length  == 0 ? "Rep++"               : ((AssemblyProductAttribute)lProductAttrib[0]).Product;
		   strCopyright    = lCopyRight      == null || lCopyRight.Length      == 0 ? "Copyright Elvirio SQL Inc." : ((AssemblyCopyrightAttribute)lCopyRight[0]).Copyright;
		   strRepIntVersion= lFileVersAttrib == null || lFileVersAttrib.Length == 0 ? "8.3.0.0"      : ((AssemblyFileVersionAttribute)lFileVersAttrib[0]).Version;
		   }

		////// Main object
		[STAThread]
				private static void Main(string[] args)
		   {
		   // Stays false when there are no arguments or parsing fails, which gives exit code 1
		   // after the usage text.
		   bool bSuccess = false;

		   string strBasePath;
		   MainCmd eMainCmd;
		   InstallOpt eInstallOpt;
		   VerboseLevel eVerboseLevel;
		   string strKey;
		   string strMakeFile;
		   bool bDebug;
		   bool bNoRegistration;
		   bool bVStudioCmd;
		   SetupBase.VSVersionList eVSVersionList;

		   string strDalteRiaVersion, strCopyright, strRepIntVersion;
		   GetAssemblyInfo(out strDalteRiaVersion, out strCopyright, out strRepIntVersion);

		   string[] arrVerNumbers = strRepIntVersion.Split('.');
		   int nDalteRiaInternVers   = arrVerNumbers == null || arrVerNumbers.Length == 0 ? 8 : int.Parse(arrVerNumbers[0]); 

		   // Write welcome message
		   Console.WriteLine("\r\nSETUP - Setup for {0}\r\n{1}\r\n", strDalteRiaVersion, strCopyright);

		   // If we can parse and found the good argument
		   if ((args.Length > 0) && ParseArg(args, out strBasePath, out eMainCmd, out eInstallOpt, out eVerboseLevel, out bDebug, out bNoRegistration, out eVSVersionList, out strMakeFile, out bVStudioCmd, out strKey)) 
		      {
		      // If not base path found, we get the default from the one found in the 
		      // assembly path
		      string strSetupPath = Path.GetDirectoryName(typeof(Program).Assembly.Location);
		      // Without -p, the base path comes from the directory holding this assembly.
		      if (strBasePath == null) 
		         {
				strBasePath = GetDalteRiaPath(strSetupPath);
		         }

		      // Setup the log file
		      StreamWriter streamWriter;
		      try 
		        {
				// The path is relative to the current working directory, not the setup directory.
				// File.CreateText replaces any existing setup.log.
				streamWriter = File.CreateText(@".\setup.log");
				streamWriter.WriteLine("setup run on " + DateTime.Now);
				streamWriter.WriteLine("Arguments: " + string.Join(" ", args));
				streamWriter.WriteLine("------------------\r\n");
		        }
		      catch 
		         {
				Console.WriteLine("Unable to creates the setup.log file. Setup continue without log file.");
				// A null writer is allowed: LogSetup then writes only to the console.
				streamWriter = null;
		         }

		      // Create the log object
		      LogSetup log = new LogSetup(eVerboseLevel, streamWriter);

		      // Create the setup for this execution
		      SetupRegister setupRegister = new SetupRegister(log, strBasePath, nDalteRiaInternVers);
		      SetupAddIn setupAddIn = new SetupAddIn(log, strBasePath, nDalteRiaInternVers);
		      SetupHelp setupHelp = new SetupHelp(log, strBasePath, nDalteRiaInternVers);
		      SetupKey setupKey = new SetupKey(log, strBasePath, nDalteRiaInternVers);
		      SetupToolbox setupToolBox = new SetupToolbox(log, strBasePath, nDalteRiaInternVers);
		      SetupVisualizer setupVisualizer = new SetupVisualizer(log, strBasePath, nDalteRiaInternVers);
		      SetupWizard setupWizard = new SetupWizard(log, strBasePath, nDalteRiaInternVers);
		      SetupConfigFile setupConfig = new SetupConfigFile(log);

		      // Preparing setup try to find the configuration files
		      // Read all the configuration file
		      if (setupConfig.ReadConfigFiles(strBasePath, setupAddIn, setupToolBox, setupVisualizer, setupWizard)) 
		         {
				// Ok, get the information required
				SetupAddIn.AddInInfo[] addInInfoList = setupConfig.AddInInfoList;
				SetupToolbox.ToolboxInfo[] toolboxInfoList = setupConfig.ToolboxInfoList;
				SetupVisualizer.VisualizerInfo[] visualisersInfoList = setupConfig.VisualizerInfoList;
				SetupWizard.WizardInfo[] wizardInfoList = setupConfig.WizardInfoList;

				// Be sure that at least one setup info is found
				if ((addInInfoList.Length == 0) && (toolboxInfoList.Length == 0) && (visualisersInfoList.Length == 0) && (wizardInfoList.Length == 0)) 
				   {
				   Console.WriteLine("No configuration files found.");
				   bSuccess = false;
				   } 
				else 
				   {
				   // Ok, we can start main process
				   bSuccess = true;

				   // For Visual Studio commands keep only the installed target versions
				   if (bVStudioCmd) 
				      {
					  // Keeps only requested versions that are also installed. For example,
					  // requesting VS2010 and VS2012 with only VS2012 installed leaves VS2012.
					  eVSVersionList = eVSVersionList & SetupBase.BuildInstallVSList(log);
				      }

				   // Run the main command
				   switch (eMainCmd) 
				      {
					  // Each selected step runs even when an earlier one failed; any failure only
					  // clears bSuccess. The order is registry, visualizers, add-ins, wizards,
					  // toolbox, then help.
					  case MainCmd.Install :
					     {
						 // Register the levels
						 if ((eInstallOpt & InstallOpt.Registry) == InstallOpt.Registry) 
						    {
							if (!setupRegister.Register()) 
							   {
							   bSuccess = false;
							   }
						    }

                         // Ok, process visualisers
                         if ((eInstallOpt & InstallOpt.Visualizer) == InstallOpt.Visualizer)
                            {
                            if (!setupVisualizer.InstallVisualizer(visualisersInfoList, bDebug, eVSVersionList))
                               {
                               bSuccess = false;
                               }
                            }
                            
						 // If we want to install the Wizards & AddIns
						 if ((eInstallOpt & InstallOpt.WizardAddIn) == InstallOpt.WizardAddIn) 
						    {
						    if (!setupAddIn.InstallAddIns(addInInfoList, bDebug, eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    // Ok, process wizards
						    if (!setupWizard.InstallWizards(wizardInfoList, bDebug, bNoRegistration, eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    }

						 // Install the toolbox
						 if ((eInstallOpt & InstallOpt.Toolbox) == InstallOpt.Toolbox) 
						    {
						    if (!setupToolBox.InstallToolboxes(toolboxInfoList, bDebug, bNoRegistration, eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    }

						 // Install the help file
						 if ((eInstallOpt & InstallOpt.HelpFile) == InstallOpt.HelpFile) 
						    {
						    if (!setupHelp.RegisterHelp(eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    }
						 break;
					     }
					  // Runs in a different order from install: visualizers, add-ins, wizards,
					  // toolbox, registry, then help. As with install, every selected step runs
					  // and any failure clears bSuccess.
					  case MainCmd.Uninstall :
					     {
						 // If we want to uninstall the Visualizer
						 if ((eInstallOpt & InstallOpt.Visualizer) == InstallOpt.Visualizer) 
						    {
							if (!setupVisualizer.UninstallVisualizer(visualisersInfoList, eVSVersionList)) 
							   {
                               bSuccess = false;
							   }
						    }

						 // If we want to uninstall the Wizards & AddIns
						 if ((eInstallOpt & InstallOpt.WizardAddIn) == InstallOpt.WizardAddIn) 
						    {
						    if (!setupAddIn.UninstallAddIns(addInInfoList, eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    // Ok, process wizards
						    if (!setupWizard.UninstallWizards(wizardInfoList, bNoRegistration, eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    }

						 // Uninstall the toolbox
						 if ((eInstallOpt & InstallOpt.Toolbox) == InstallOpt.Toolbox) 
						    {
						    if (!setupToolBox.UninstallToolbox(toolboxInfoList, eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    }

						 // Unregister the keys
						 if ((eInstallOpt & InstallOpt.Registry) == InstallOpt.Registry) 
						    {
							if (!setupRegister.UnRegister()) 
							   {
							   bSuccess = false;
							   }
						    }

						 // Unregister the help file
						 if ((eInstallOpt & InstallOpt.HelpFile) == InstallOpt.HelpFile) 
						    {
						    if (!setupHelp.UnregisterHelp(eVSVersionList)) 
						       {
						       bSuccess = false;
						       }
						    }

						 break;
					     }
					  case MainCmd.ShowKey : 
					     {
                         // The key helper's result becomes the command's result.
                         bSuccess = setupKey.ShowKey();
                         if (!bSuccess) 
                            {
                            bSuccess = false;
                            }
						 break;
					     }
					  case MainCmd.SetKey : 
					     {
                         // Ok, save to the new value
                         // format checked in calling function
                         bSuccess = setupKey.SetKey(strKey);
                         if (!bSuccess) 
                            {
							bSuccess = false;
                            }
						 break;
					     }
					  case MainCmd.CleanTBDCache :
					     { 
						 bSuccess = setupToolBox.CleanVSToolboxCache(eVSVersionList);
						 break;
					     }
                                          case MainCmd.Make :
					     { 
						 // The make file is updated from the wizard entries read from the
						 // configuration files.
						 bSuccess = setupWizard.UpdateMakeFile(strMakeFile, wizardInfoList);
						 if (bSuccess)
						    {
						    if ((eVerboseLevel & VerboseLevel.Info) == VerboseLevel.Info) 
						       {
						       Console.WriteLine("Done");
						       }
						    }
						 break;
					     }
					  default:
					     {
						 if ((eVerboseLevel & VerboseLevel.Error) == VerboseLevel.Error) 
						    {
                            Console.WriteLine("Unknown command");
						    }
						 bSuccess = false;
						 break;
					     }
				      }

				   // Check the result
				   if (bSuccess) 
				      {
					  // The final verdict follows the same console filters as LogSetup: success
					  // needs Info, failure needs Error.
					  if ((eVerboseLevel & VerboseLevel.Info) == VerboseLevel.Info) 
					     {
						 Console.WriteLine("\r\nCommand succeed");
					     }
				      } 
				   else 
				      {
					  if ((eVerboseLevel & VerboseLevel.Error) == VerboseLevel.Error) 
					     {
										Console.WriteLine("\r\nAt least one step failed");
  					    }
				      }
				   }
				}
		      // Flushed and closed only after every helper has finished, since they all write
		      // through the shared LogSetup.
		      if (streamWriter != null) 
		         {
                 streamWriter.Flush();
                 streamWriter.Close();
		         }
		      } 
		   else 
		      {
		      ////// Bad command or Arguments specified, display command line parameters
		      Console.WriteLine(@"  setup -i|-u|-c|-k[:key] [-oINSTALLOPT] [-pDalteRiaPath] [-vVERBOSELEVEL] [-tVSTARGET]");
		      Console.WriteLine(@"    -i      Install");
		      Console.WriteLine(@"    -u      Uninstall");
		      Console.WriteLine(@"    -c      Clean Visual Studio Toolbox cache");
		      Console.WriteLine(@"    -k      Show the current key registration");
		      Console.WriteLine(@"    -k:KEY  Set the registration key (XXXX-XXXX-XXXX)");
		      Console.WriteLine(@"    -o      Installation/Uninstall option (default: -oA)");
		      Console.WriteLine(@"            A  All");
		      Console.WriteLine(@"            F  All except for help");
		      Console.WriteLine(@"            H  Help files");
		      Console.WriteLine(@"            R  Registry settings");
		      Console.WriteLine(@"            T  Toolbox");
		      Console.WriteLine(@"            V  Visualizer");
		      Console.WriteLine(@"            W  Wizard and AddIns");
		      Console.WriteLine(@"    -p      Specified Rep++ base path");
		      Console.WriteLine(@"    -v      Specified Verbose level");
		      Console.WriteLine(@"            0 Quiet");
		      Console.WriteLine(@"            1 Error only");
		      Console.WriteLine(@"            2 Error and warning only");
		      Console.WriteLine(@"            3 Error, warning and info (default)");
		      Console.WriteLine(@"            4 Diagnostic");
		      Console.WriteLine(@"    -t      Target specifics VStudio Version (VS2008,VS2010,VS2012,VS2013...)");
		      Console.WriteLine("");
		      }

		   // Return the correct return code for caller.
		   Environment.ExitCode = bSuccess ? 0 : 1;
		   }
	   }
   }

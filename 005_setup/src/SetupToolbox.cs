/*
 * Builds, installs and removes Visual Studio toolbox registrations for assemblies described in
 * XML. ParseToolboxXmlDoc turns child elements into ToolboxInfo records, and InstallToolboxes
 * walks each installed, requested Visual Studio version. For VS2008 it hands all matching
 * assemblies to Toolbox2008Utility in one batch. For later versions it builds one temporary VSIX
 * per framework from a template, holding a manifest plus a pkgdef and the assembly for each entry,
 * and runs VSIXInstaller on it. UninstallToolbox reverses both paths, both methods finish by
 * writing or deleting the AssemblyFolders registry keys, and CleanVSToolboxCache deletes cached
 * .tbd files.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Xml;

namespace setup
{
    /// <summary>
    /// Toolbox registration steps built on SetupBase, whose inherited members supply the logging,
    /// paths, version lookups and process runner used here.
    /// </summary>
    public class SetupToolbox : SetupBase
    {
        /// <summary>
        /// One toolbox entry read from an XML element; the constructor sets every public field
        /// once, and the install and uninstall loops read them directly.
        /// </summary>
        public class ToolboxInfo
        {
            /// <summary>
            /// Assembly file name with extension; it is looked up in the framework's public folder
            /// and copied into the package under the same name.
            /// </summary>
            public string m_strName;
            /// <summary>
            /// Public key token written into the pkgdef key; ParseToolboxXmlDoc stores the literal
            /// text "null" when the attribute is blank, so the key reads PublicKeyToken=null.
            /// </summary>
            public string m_strPubKeyToken;
            /// <summary>
            /// Flag set of Visual Studio versions; an entry applies to a version only when every
            /// bit of that version's mask is set here.
            /// </summary>
            public VSVersionList m_eSupportedVersion;
            /// <summary>
            /// Toolbox tab label in which $ver$ is replaced by the major version plus ".0"; a blank
            /// label makes CreatePackageDef write no pkgdef for the assembly.
            /// </summary>
            public string m_strTabName;
            /// <summary>
            /// When true, InstallToolboxes skips the entry, but UninstallToolbox still puts it in
            /// the VS2008 removal list.
            /// </summary>
            public bool m_bUninstallOnly;
            /// <summary>
            /// Flag set of frameworks; the assembly goes into the package of each framework whose
            /// mask is fully contained here.
            /// </summary>
            public NetFrameworkVersionList m_eFWSupported;
            public ToolItemType m_eToolItemType;

            public ToolboxInfo ( string strName, string strPubKeyToken, VSVersionList eSupportedVersion, string strTabName, bool bUninstallOnly,
                                 NetFrameworkVersionList eFWSupported, ToolItemType eType )
            {
                m_strName = strName;
                m_strPubKeyToken = strPubKeyToken;
                m_eSupportedVersion = eSupportedVersion;
                m_strTabName = strTabName;
                m_bUninstallOnly = bUninstallOnly;
                m_eFWSupported = eFWSupported;
                m_eToolItemType = eType;
            }
        }


        /// <summary>
        /// Only WPF changes the output, by adding the WPFControls value to the pkgdef; AspNet, WF
        /// and Other produce identical packages.
        /// </summary>
        public enum ToolItemType
        {
            AspNet,
            WF,
            WPF,
            Other
        }

        /// <summary>
        /// Performs the VS2008 toolbox install and removal, which work from a component list
        /// instead of a VSIX package.
        /// </summary>
        private Toolbox2008Utility m_tb2008Util;

        /// <summary>
        /// The inherited major version field drives the registry key names, package ids, manifest
        /// version and $ver$ tab substitution used throughout this class.
        /// </summary>
        public SetupToolbox (ILog log, string strBasePath, int iDalteRiaMajorVersion) :
            base (log, strBasePath, iDalteRiaMajorVersion)
        {
            m_tb2008Util = new Toolbox2008Utility( log );
        }

        /// <summary>
        /// Reads each element child of nodeAddInInfo as one toolbox entry, in document order,
        /// skipping text, comments and other non-element children. The first element with a missing
        /// or unparsable attribute aborts the whole parse: the error is logged after strErrorPrefix
        /// and null is returned, not a partial array. A node with no element children yields an
        /// empty array.
        /// </summary>
        public ToolboxInfo[] ParseToolboxXmlDoc ( XmlNode nodeAddInInfo, string strErrorPrefix )
        {
            string strFileName, strErrMsg;
            string strKey;
            VSVersionList eHostingSupported;
            string strTabName;
            bool bUninstallOnly;
            NetFrameworkVersionList eFWSupported;
            ToolItemType eAssType;
            ToolboxInfo[] rgResult = null;
            List<ToolboxInfo> listResult = new List<ToolboxInfo>();

            foreach ( XmlNode node in nodeAddInInfo.ChildNodes )
            {
                if ( node.NodeType == XmlNodeType.Element )
                {
                    XmlElement elem = (XmlElement)node;

                    // The && chain stops at the first failing parser, so strErrMsg holds that
                    // attribute's message when the else branch logs it.
                    if ( Utility.ParseXmlString( elem, "FileName", false, out strFileName, out strErrMsg ) &&
                         Utility.ParseXmlString( elem, "Key", true, out strKey, out strErrMsg ) &&
                         Utility.ParseXmlEnum<VSVersionList>( elem, "SupportedVersion", out eHostingSupported, out strErrMsg ) &&
                         Utility.ParseXmlString( elem, "TabName", true, out strTabName, out strErrMsg ) &&
                         Utility.ParseXmlBool( elem, "UninstallOnly", out bUninstallOnly, out strErrMsg ) &&
                         Utility.ParseXmlEnum<NetFrameworkVersionList>( elem, "FWSupports", out eFWSupported, out strErrMsg ) &&
                         Utility.ParseXmlEnum<ToolItemType>( elem, "Type", out eAssType, out strErrMsg ) )
                    {
                        // A blank or whitespace Key becomes the text "null" so the pkgdef key
                        // still carries a PublicKeyToken value.
                        if ( strKey.Trim() == "" )
                            strKey = "null";

                        listResult.Add( new ToolboxInfo( strFileName, strKey, eHostingSupported, strTabName, bUninstallOnly, eFWSupported, eAssType ) );
                    }
                    else
                    {
                        Log.LogError( strErrorPrefix + strErrMsg );
                        // Clearing the list is what makes the method return null for the whole
                        // document.
                        listResult = null;
                        break;
                    }
                }
            }

            if ( listResult != null )
                rgResult = listResult.ToArray();

            return ( rgResult );
        }

        /// <summary>
        /// Returns the HKLM paths that point a framework's assembly folder list at the public
        /// binaries folder. With major version 8 the number is padded to "08", so FW2_0 gives one
        /// key under AssemblyFolders ending in V08.20.000. FW4_0 gives two keys ending in
        /// V08.30.000, one under v4.0.30319 and one under v4.5.50709. Any other framework value
        /// throws ArgumentException.
        /// </summary>
        private string[] GetAssemblyFolderRegistryKey ( NetFrameworkVersion eFWVersion )
        {
            string[] rgResult;
            // A 4-byte IntPtr means a 32-bit process, which Windows already redirects to the
            // 32-bit registry view; a 64-bit process names Wow6432Node explicitly, so both land in
            // the same 32-bit view.
            string strKeyPrefix = (IntPtr.Size == 4) ? @"SOFTWARE\" : @"SOFTWARE\Wow6432Node\";

            switch ( eFWVersion )
            {
                case NetFrameworkVersion.FW2_0:
                    rgResult = new string[] { string.Format( @"{0}Microsoft\.NETFramework\AssemblyFolders\Rep++studio V{1}.20.000",
                                                             strKeyPrefix, m_iDalteRiaMajorVersion.ToString().PadLeft( 2, '0' ) ) };
                    break;
                case NetFrameworkVersion.FW4_0:
                    rgResult = new string[] { string.Format( @"{0}Microsoft\.NETFramework\v4.0.30319\AssemblyFoldersEx\Rep++studio V{1}.30.000",
                                                             strKeyPrefix, m_iDalteRiaMajorVersion.ToString().PadLeft( 2, '0' ) ),
                                              string.Format( @"{0}Microsoft\.NETFramework\v4.5.50709\AssemblyFoldersEx\Rep++studio V{1}.30.000",
                                                             strKeyPrefix, m_iDalteRiaMajorVersion.ToString().PadLeft( 2, '0' ) ) };
                    break;
                default:
                    throw ( new ArgumentException( "Unknown framework version", "eFWVersion" ) );
            }

            return (rgResult);
        }

        /// <summary>
        /// Writes (bRegister true) or deletes the assembly folder keys for every framework used by
        /// the Visual Studio versions in eVSVersionList. A failure on one key is logged and makes
        /// the result false, but the remaining keys are still processed. bDebug only selects which
        /// public path gets written when registering.
        /// </summary>
        private bool SetAssemblyFolderRegistration ( VSVersionList eVSVersionList, bool bRegister, bool bDebug )
        {
            bool bResult = true;
            string[] rgKeys;
            string strDalteRiaDir;
            List<NetFrameworkVersion> listFW = new List<NetFrameworkVersion>( 8 );
            RegistryKey hReg;

            foreach ( VSInfo info in m_vsInfo )
            {
                // A version counts only when all bits of its mask are present in the list.
                if ( ( eVSVersionList & info.m_eVersionMask ) == info.m_eVersionMask )
                {
                    NetFrameworkVersion eFWVersion = GetFWVersion( info.m_eVersion );
                    // Several Visual Studio versions can map to the same framework, so each
                    // framework is kept once and its keys are written or deleted only once.
                    if ( !listFW.Contains( eFWVersion ) )
                    {
                        listFW.Add( eFWVersion );
                    }
                }
            }

            foreach ( NetFrameworkVersion eFWVersion in listFW )
            {
                rgKeys = GetAssemblyFolderRegistryKey( eFWVersion );

                foreach ( string strKey in rgKeys )
                {
                    if ( bRegister )
                    {
                        strDalteRiaDir = GetDalteRiaPublicPath( eFWVersion, bDebug );

                        try
                        {
                            // CreateSubKey opens the key when it already exists, so a reinstall
                            // overwrites the default value instead of failing.
                            hReg = Registry.LocalMachine.CreateSubKey( strKey );
                            // The empty value name targets the key's default value, which holds
                            // the folder path.
                            hReg.SetValue( "", strDalteRiaDir, RegistryValueKind.String );
                            Log.LogDiag( string.Format( @"The key HKEY_LOCAL_MACHINE\{0} has been set to {1}", strKey, strDalteRiaDir ) );
                        }
                        catch ( Exception e )
                        {
                            Log.LogError( @"Unable to create the key 'HKEY_LOCAL_MACHINE\" + strKey + @"' - " + e.Message );
                            bResult = false;
                        }
                    }
                    else
                    {
                        // Opened only to test whether the key exists; a missing key is logged as a
                        // diagnostic and does not count as a failure.
                        hReg = Registry.LocalMachine.OpenSubKey( strKey );
                        if ( hReg == null )
                        {
                            Log.LogDiag( @"Key 'HKEY_LOCAL_MACHINE\" + strKey + @"' doesn't exist" );
                        }
                        else
                        {
                            // DeleteSubKey removes only a key without subkeys and throws
                            // otherwise; the catch reports that and keeps going with the next key.
                            hReg.Close();
                            try
                            {
                                Registry.LocalMachine.DeleteSubKey( strKey );
                            }
                            catch ( Exception e )
                            {
                                Log.LogError( @"Unable to delete the key 'HKEY_LOCAL_MACHINE\" + strKey + @"' - " + e.Message );
                                bResult = false;
                            }
                        }
                    }
                }
            }

            return ( bResult );
        }

        /// <summary>
        /// Builds the VSIX identifier from a fixed prefix, the framework enum name and a GUID for
        /// each Visual Studio version. Only major version 8 is handled, and any other throws
        /// NotImplementedException. Within version 8 only VS2010, VS2012 and VS2013 are accepted,
        /// and others throw ArgumentException. Example: FW4_0 with VS2012 gives the prefix, then
        /// "FW4_0.", then the VS2012 GUID. The manifest and /uninstall both use this id.
        /// </summary>
        private string GetPackageId ( NetFrameworkVersion eFWVersion, VSVersion eVersion )
        {
            string strResult = "DalteRia.Elvirio." + eFWVersion.ToString() + ".";

            switch ( m_iDalteRiaMajorVersion ) 
            {
                // Although it is written before case 8, this default label still catches only
                // values other than 8.
                default:
                    throw ( new NotImplementedException( "The Package id for Rep++ Version " + m_iDalteRiaMajorVersion.ToString() + " not implemented" ) );
                case 8:
                    switch ( eVersion )
                    {
                        case VSVersion.VS2010:
                            strResult += "d02a412a-99e6-41f0-b550-1a252347d04a";
                            break;
                        case VSVersion.VS2012:
                            strResult += "38686f7d-8f16-435f-ab4b-38ca34a4273e";
                            break;
                        case VSVersion.VS2013:
                            strResult += "b794505c-5d9a-408f-a7cd-784c05dcbd33";
                            break;
                        default:
                            throw ( new ArgumentException( "Bad Visual Studio version", "eVersion" ) );
                    }
                    break;
            }

            return ( strResult );
        }

        /// <summary>
        /// Writes extension.vsixmanifest into the package. Its identifier comes from GetPackageId,
        /// so unsupported version pairs throw here. The product version comes from
        /// GetVStudioVerNumber and the framework range from the two framework number helpers.
        /// References and Content stay empty, and the pkgdef and assembly files are added by
        /// CreatePackageDef and AddAssemblyToVSIX.
        /// </summary>
        private void CreateManifest ( VSIXHandler vsixHandler, NetFrameworkVersion eFWVersion, VSVersion eVersion )
        {
            StringBuilder builder;
            MemoryStream stream;
            string strPackageId = GetPackageId( eFWVersion, eVersion );
            string strVSVer;
            string strMinVer, strMaxVer;

            strVSVer = GetVStudioVerNumber( eVersion );
            strMinVer = GetFWVersionNumber( eFWVersion );
            strMaxVer = GetFWEndVersionNumber( eFWVersion );

            builder = new StringBuilder( 8192 );
            builder.AppendLine( @"<?xml version=""1.0"" encoding=""utf-8""?>" );
            builder.AppendLine( @"<Vsix Version=""1.0.0"" xmlns=""http://schemas.microsoft.com/developer/vsx-schema/2010"">" );
            builder.AppendLine( @"  <Identifier Id=""" + strPackageId + @""">" );
            builder.AppendLine( string.Format(@"    <Name>Rep++ Toolbox {0}</Name>", eFWVersion.ToString() ) );
            builder.AppendLine( @"    <Author>Elvirio SQL</Author>" );
            // Manifest version is the major version plus ".0", e.g. 8.0 for major version 8.
            builder.AppendLine( string.Format( @"    <Version>{0}</Version>", ( m_iDalteRiaMajorVersion.ToString() + ".0" ) ) );
            builder.AppendLine( @"    <Description xml:space=""preserve"">Rep++ Toolbox</Description>" );
            builder.AppendLine( @"    <Locale>1033</Locale>" );
            builder.AppendLine( @"    <MoreInfoUrl>http://www.elvirio.com</MoreInfoUrl>" );
            builder.AppendLine( @"    <License>licence.txt</License>" );
            builder.AppendLine( @"    <Icon>Elvirio.ico</Icon>" );
            builder.AppendLine( @"    <PreviewImage>Elvirio_Transparent_FullSize.png</PreviewImage>" );
            builder.AppendLine( @"    <SupportedProducts>" );
            builder.AppendLine( @"      <VisualStudio Version=""" + strVSVer + @""">" );
            builder.AppendLine( @"        <Edition>Ultimate</Edition>" );
            builder.AppendLine( @"        <Edition>Premium</Edition>" );
            builder.AppendLine( @"        <Edition>Pro</Edition>" );
            builder.AppendLine( @"        <Edition>Express_All</Edition>" );
            builder.AppendLine( @"      </VisualStudio>" );
            builder.AppendLine( @"    </SupportedProducts>" );
            builder.AppendLine( string.Format( @"    <SupportedFrameworkRuntimeEdition MinVersion=""{0}"" MaxVersion=""{1}"" />",
                                               strMinVer, strMaxVer ) );
            builder.AppendLine( @"  </Identifier>" );


            builder.AppendLine( @"  <References />" );
            builder.AppendLine( @"  <Content />" );
            builder.AppendLine( @"</Vsix>" );

            // Encoding.UTF8.GetBytes emits no byte order mark, and a MemoryStream built over a
            // byte array starts at position 0, so no rewind is needed here.
            stream = new MemoryStream( Encoding.UTF8.GetBytes( builder.ToString() ) );
            vsixHandler.AddFile( stream, "extension.vsixmanifest" );
        }

        /// <summary>
        /// Adds a pkgdef file that registers one assembly in a toolbox tab. The file name and the
        /// key name both come from the assembly name without extension. Example: Controls.dll
        /// becomes Controls.pkgdef with key [$RootKey$\ToolboxControlsInstaller\Controls,
        /// Version=..., Culture=neutral, PublicKeyToken=...]. The default value is the tab name,
        /// and Codebase points to the copy inside the package folder. A blank or whitespace tab
        /// name writes nothing.
        /// </summary>
        private void CreatePackageDef ( VSIXHandler vsixHandler, string strTabName, NetFrameworkVersion eFWVersion, ToolItemType eType,
                                        string strAssemblyName, string strPubKeyTok )
        {
            string strName, strShortName;
            byte[] data;
            string strText;
            string strVersion;
            MemoryStream stream;

            if ( strTabName.Trim() != "" )
            {
                // Example: tab "Controls $ver$" with major version 8 becomes "Controls 8.0".
                strTabName = strTabName.Replace( "$ver$", m_iDalteRiaMajorVersion.ToString() + ".0" );
            
                strShortName = System.IO.Path.GetFileNameWithoutExtension( strAssemblyName );
                strName = strShortName + ".pkgdef";

                // The Version in the key comes from the framework-specific assembly version, not
                // from the major version used elsewhere in this class.
                strVersion = GetDalteRiaAssemblyVersion( eFWVersion );

                strText = string.Format( "[$RootKey$\\ToolboxControlsInstaller\\{0}, Version={1}, Culture=neutral, PublicKeyToken={2}]\r\n",
                                         strShortName, strVersion, strPubKeyTok ) +
                         string.Format( "@=\"{0}\"\r\n", strTabName ) +
                         string.Format( "\"Codebase\"=\"$PackageFolder$\\{0}\"\r\n", strAssemblyName );
                if ( eType == ToolItemType.WPF )
                    strText += "\"WPFControls\"=\"1\"";

                // The text is encoded as UTF-16 little-endian and preceded by the FF FE byte order
                // mark written just below, giving a Unicode file.
                data = Encoding.Unicode.GetBytes( strText );
                stream = new MemoryStream( 32767 );
                stream.WriteByte( 0xFF );
                stream.WriteByte( 0xFE );
                stream.Write( data, 0, data.Length );
                // Rewinds after writing so the stream handed to AddFile starts at the byte order
                // mark instead of at its end.
                stream.Seek( 0, SeekOrigin.Begin );


                vsixHandler.AddFile( stream, strName );
            }
        }

        /// <summary>
        /// Makes a temporary VSIX from ToolboxTemplate.vsix in ZipPath and writes its manifest. It
        /// returns null when the template is missing, when CreateTmpFromTemplate gives null, or
        /// when anything throws, including GetPackageId rejecting the version pair. The caller
        /// treats null as failure for that Visual Studio and framework pair.
        /// </summary>
        private VSIXHandler CreateVSIXHandler ( NetFrameworkVersion eFWVersion, VSVersion eVersion )
        {
            VSIXHandler vsixHandler = null;
            string strTargetDir = ZipPath;
            string strVSIXTemplate = Path.Combine( strTargetDir, "ToolboxTemplate.vsix" );

            if ( !File.Exists( strVSIXTemplate ) )
                Log.LogError( "Cannot find the '" + strVSIXTemplate + "' file. Cannot register toolbox item" );
            else
            {
                try
                {
                    vsixHandler = VSIXHandler.CreateTmpFromTemplate( strVSIXTemplate );
                    if ( vsixHandler != null )
                    {
                        CreateManifest( vsixHandler, eFWVersion, eVersion );
                    }
                }
                catch ( Exception e )
                {
                    Log.LogError( "Error creating the vsix handler - " + e.Message );
                    vsixHandler = null;
                }
            }

            return ( vsixHandler );
        }

        /// <summary>
        /// Adds an assembly's pkgdef, then the assembly itself, taken from the framework's public
        /// folder (debug or release per bDebug) and stored under its own file name, which matches
        /// the pkgdef Codebase.
        /// </summary>
        private void AddAssemblyToVSIX ( VSIXHandler vsixHandler, string strFileName, string strPubKeyTok, string strTabName, ToolItemType eType,
                                         NetFrameworkVersion eFWVersion, VSVersion eVersion, bool bDebug )
        {
            string strBinFolder = GetDalteRiaPublicPath( eFWVersion, bDebug );
            string strAssemblyFilePath = System.IO.Path.Combine( strBinFolder, strFileName );

            CreatePackageDef( vsixHandler, strTabName, eFWVersion, eType, strFileName, strPubKeyTok );
            vsixHandler.AddFile( strAssemblyFilePath, strFileName );
        }
    
        /// <summary>
        /// Resolves $ver$ in a tab name for the VS2008 path; with major version 8, "$ver$" becomes
        /// "8.0". CreatePackageDef does the same replacement inline for VSIX packages.
        /// </summary>
        private string ReplaceTabNameTag ( string strTabName )
        {
            string strResult = strTabName.Replace( "$ver$", m_iDalteRiaMajorVersion.ToString() + ".0" );
            return ( strResult );
        }

        /// <summary>
        /// Routes one assembly to the right mechanism. For VS2008 it queues a component with the
        /// full path and resolved tab name into list2008Components for a later batch install, and
        /// vsixHandler is null in that case. Otherwise it writes into the package. It returns true
        /// on every path, and failures surface as exceptions that InstallToolboxes catches.
        /// </summary>
        private bool InstallToolbox ( VSIXHandler vsixHandler, List<Toolbox2008Utility.ToolboxComponent> list2008Components,
                                      string strFileName, string strPubKeyTok, 
                                      string strTabName, ToolItemType eType, NetFrameworkVersion eFWVersion, VSVersion eVersion, bool bDebug )
        {
            bool bResult = true;

            if ( eVersion == VSVersion.VS2008)
            {
                string strBinFolder = GetDalteRiaPublicPath( eFWVersion, bDebug );
                string strAssemblyFilePath = System.IO.Path.Combine( strBinFolder, strFileName ); 
                strTabName = ReplaceTabNameTag( strTabName );
                Toolbox2008Utility.ToolboxComponent toolboxComp = new Toolbox2008Utility.ToolboxComponent( strAssemblyFilePath, strTabName );

                list2008Components.Add( toolboxComp );
            }
            else
            {
                AddAssemblyToVSIX( vsixHandler, strFileName, strPubKeyTok, strTabName, eType, eFWVersion, eVersion, bDebug );
            }

            return ( bResult );
        }

        /// <summary>
        /// Runs VSIXInstaller.exe from the Common7\IDE folder of the given Visual Studio install
        /// and returns its exit status.
        /// </summary>
        private int ExecuteVSIXCommand ( VSVersion eVersion, string strArg )
        {
            int iResult;

            string strInstallerPath = System.IO.Path.Combine( GetVStudioBasePath( eVersion ), 
                                                              "Common7\\IDE\\VSIXInstaller.exe" );
            iResult = Execute( strInstallerPath, strArg );
            // A Unix exit status keeps 8 bits: give back VSIXInstaller's 1001 and 2003.
            foreach ( int iCode in new int[] { 1001, 2003 } )
                if ( iResult == ( iCode & 0xFF ) )
                    iResult = iCode;

            // The remapped values are the ones the install and uninstall methods test: 233 (1001 &
            // 0xFF) comes back as 1001 and 211 (2003 & 0xFF) as 2003, while any other status
            // passes through unchanged.
            return ( iResult );
        }

        /// <summary>
        /// Uninstalls, quietly and for all users, the VSIX whose id GetPackageId builds for this
        /// pair. Status 2003 is logged as not registered and counted as success. Any other nonzero
        /// status is warned about even when bSilent is set, and the method returns false. bSilent
        /// only suppresses the not-registered warning and the success message.
        /// </summary>
        private bool ExecuteVSIXUninstall ( NetFrameworkVersion eFWVersion, VSVersion eVersion, bool bSilent )
        {
            int iResult;
            string strPackageId = GetPackageId( eFWVersion, eVersion );

            iResult = ExecuteVSIXCommand( eVersion, string.Format( "/uninstall:{0} /admin /quiet", strPackageId ) );
            if ( iResult != 0 )
            {
                if ( iResult == 2003 )
                {
                    if ( !bSilent )
                        Log.LogWarning( string.Format( "{0}: The toolbox for {1} was not registred", eVersion.ToString(), eFWVersion.ToString() ) );
                    iResult = 0;
                }
                else
                {
                    Log.LogWarning( string.Format( "{0}: Unable to uninstall the Toolbox package for {1}. Status = {2}",
                                                   eVersion.ToString(), eFWVersion.ToString(), iResult.ToString() ) );

                }
            }
            else
            {
                if( !bSilent )
                    Log.LogInfo( string.Format( "{0}: The toolbox has been unregistred for {1}", eVersion.ToString(), eFWVersion.ToString() ) );
            }

            return ( iResult == 0 );
        }

        /// <summary>
        /// Installs a built VSIX for all users. If the installer returns 1001, the same package id
        /// is uninstalled silently and the install is retried after growing pauses. Only a final
        /// status of 0 returns true, and any other final status is logged as an error.
        /// </summary>
        private bool ExecuteVSIXInstall ( string strVSIXFileName, NetFrameworkVersion eFWVersion, VSVersion eVersion )
        {
            int iResult, iDelay;
            // The path is quoted so spaces in the temporary file name stay one argument.
            string strParams = string.Format( "/admin /quiet \"{0}\"", strVSIXFileName );

            iResult = ExecuteVSIXCommand( eVersion, strParams );

            if ( iResult == 1001 )
            {
                // If the silent uninstall fails, no retry happens and the 1001 status is reported
                // below.
                if ( ExecuteVSIXUninstall( eFWVersion, eVersion, true ) )
                {
                    // Pauses are 2, 4, 8 and 16 seconds, and after the 16-second attempt the delay
                    // becomes 32000 and the loop stops. That gives at most four retries and about
                    // 30 seconds of waiting, and a 0 status ends it sooner.
                    iDelay = 2000;
                    do
                    {
                        System.Threading.Thread.Sleep( iDelay );
                        iResult = ExecuteVSIXCommand( eVersion, strParams );
                        Log.LogDiag( "Second installation attempt returns: " + iResult.ToString() );
                        iDelay *= 2;
                    } while ( iResult != 0 && iDelay <= 16000 );
                }
            }

            if ( iResult != 0 )
                Log.LogError( "Unable to register the toolbox package for " + eVersion.ToString() + "/" + eFWVersion.ToString() +
                              ". Status = " + iResult.ToString() );

            return ( iResult == 0 );
        }

        /// <summary>
        /// Installs every entry not marked uninstall-only into each installed, requested Visual
        /// Studio version, then registers the assembly folder keys. VS2008 gets one batch through
        /// Toolbox2008Utility. Each later version gets one VSIX per framework, created for the
        /// first entry needing it and filled with every matching entry. The package is then closed
        /// and installed, or only built when bNoRegistration is set. Errors are logged and set the
        /// result false, and the remaining versions and entries continue.
        /// </summary>
        public bool InstallToolboxes ( ToolboxInfo[] tbInfos, bool bDebug, bool bNoRegistration, VSVersionList eVSVersionList )
        {
            bool bResult = true;
            string strVSIXFilePath, strAssemblyFilePath;
            string strAssemblyName;
            Dictionary<NetFrameworkVersion, VSIXHandler> vsixHandler;
            VSIXHandler currentHandler;
            List<Toolbox2008Utility.ToolboxComponent> list2008Components = null;
            // Keeps only requested versions that BuildInstallVSList reports; an empty result skips
            // all package work, and the registry step at the end then finds nothing to register.
            VSVersionList eVSInstallList = BuildInstallVSList() & eVSVersionList;

            if( eVSInstallList == 0 )
                Log.LogInfo( "No Visual Studio on which to install" );

            vsixHandler = new Dictionary<NetFrameworkVersion, VSIXHandler>( 16 );

            foreach ( VSInfo vsInfo in m_vsInfo )
            {
                // The map holds handlers for the current Visual Studio version only; those of the
                // previous version were disposed in its finally block.
                vsixHandler.Clear();

                if ( ( eVSInstallList & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask )
                {
                    // A non-null component list marks the VS2008 path, and it is also what sends
                    // InstallToolbox into its batch branch.
                    if( vsInfo.m_eVersion == VSVersion.VS2008 )
                        list2008Components = new List<Toolbox2008Utility.ToolboxComponent>( 64 );
                    else
                        list2008Components = null;

                    try
                    {
                        foreach ( ToolboxInfo info in tbInfos )
                        {
                            strAssemblyName = info.m_strName;

                            if ( !info.m_bUninstallOnly )
                            {
                                // The entry is used only when its supported versions include every
                                // bit of this Visual Studio version's mask.
                                if ( ( info.m_eSupportedVersion & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask &&
                                    ( eVSInstallList & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask )
                                {
                                    foreach ( NetFWInfo netFWInfo in m_netFWInfo )
                                    {
                                        if ( ( info.m_eFWSupported & netFWInfo.m_eVersionMask ) == netFWInfo.m_eVersionMask )
                                        {
                                            if ( list2008Components == null )
                                            {
                                                // A handler, or null after a failed creation, is
                                                // stored once per framework, so a failure is logged
                                                // once and later entries for that framework are
                                                // skipped by the test below.
                                                if ( !vsixHandler.TryGetValue( netFWInfo.m_eVersion, out currentHandler ) )
                                                {
                                                    currentHandler = ( vsInfo.m_eVersion == VSVersion.VS2008 ) ? new VSIXHandler() :
                                                                                                         CreateVSIXHandler( netFWInfo.m_eVersion, vsInfo.m_eVersion );
                                                    vsixHandler.Add( netFWInfo.m_eVersion, currentHandler );

                                                    if ( currentHandler == null )
                                                    {
                                                        Log.LogError( "Unable to register toolbox items for " + vsInfo.m_eVersion.ToString() + "/" + netFWInfo.m_eVersion.ToString() );
                                                        bResult = false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                currentHandler = null;
                                            }

                                            // Reached for every VS2008 entry, and for later
                                            // versions only when the framework's package exists.
                                            if ( list2008Components != null || currentHandler != null )
                                            {
                                                strAssemblyFilePath = GetDalteRiaPublicPath( netFWInfo.m_eVersion, bDebug );

                                                // An exception for one assembly is logged and marks
                                                // failure, and the loops go on with the next
                                                // framework or entry.
                                                try
                                                {
                                                    if ( !InstallToolbox( currentHandler, list2008Components, strAssemblyName,
                                                                          info.m_strPubKeyToken, info.m_strTabName, info.m_eToolItemType,
                                                                          netFWInfo.m_eVersion, vsInfo.m_eVersion, bDebug ) )
                                                    {
                                                        bResult = false;
                                                    }
                                                    else
                                                    {
                                                        Log.LogDiag( string.Format( "Toolbox file '{0}' has been installed for {1}/{2}",
                                                                     strAssemblyName, vsInfo.m_eVersion.ToString(), netFWInfo.m_eVersion.ToString() ) );
                                                    }
                                                }
                                                catch ( Exception e )
                                                {
                                                    Log.LogError( string.Format( "Unable to install the assembly file {0} in the toolbox - {1}",
                                                                                 strAssemblyName, e.Message ) );
                                                    bResult = false;
                                                }
                                            }
                                        }
                                    }
                                }                            
                            }
                        }

                        // VS2008 components are installed together, after every entry has been
                        // queued.
                        if ( list2008Components != null )
                        {
                            if ( !m_tb2008Util.InstallComponents( list2008Components ) )
                            {
                                bResult = false;
                            }
                            else
                            {
                                Log.LogInfo( "VS2008: The toolbox has been registred for FW2_0" );
                            }
                        }
                        else
                        {
                            // Null handlers left by failed creations are skipped here.
                            foreach ( NetFrameworkVersion eVersion in vsixHandler.Keys )
                            {
                                currentHandler = vsixHandler[eVersion];
                                if ( currentHandler != null )
                                {
                                    // The path is taken before Close, and the package is closed
                                    // before VSIXInstaller is pointed at that file.
                                    strVSIXFilePath = currentHandler.PackageName;
                                    currentHandler.Close();

                                    if ( bNoRegistration )
                                    {
                                        Log.LogInfo( string.Format( "File {0} created for {1}/{2}", strVSIXFilePath,
                                                                      vsInfo.m_eVersion.ToString(), eVersion.ToString() ) );
                                    }
                                    else
                                    {
                                        if ( !ExecuteVSIXInstall( strVSIXFilePath, eVersion, vsInfo.m_eVersion ) )
                                        {
                                            bResult = false;
                                        }
                                        else
                                        {
                                            Log.LogInfo( string.Format( "{0}: The toolbox has been registred for {1}",
                                                                        vsInfo.m_eVersion.ToString(), eVersion.ToString() ) );
                                        }                                    
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs even when an exception escapes the entry loop, so every handler of
                        // this version is disposed; this try has no catch, so such an exception
                        // then leaves InstallToolboxes.
                        foreach ( VSIXHandler handler in vsixHandler.Values )
                        {
                            if ( handler != null )
                                handler.Dispose();
                        }
                    }
                }
            }

            // Runs after all versions whatever the earlier failures and bNoRegistration, writing
            // the keys for the frameworks of every installed, requested version.
            if ( !SetAssemblyFolderRegistration( eVSInstallList, true, bDebug ) )
                bResult = false;

            return ( bResult );
        }

        /// <summary>
        /// Removes toolbox registrations from each installed, requested Visual Studio version. For
        /// VS2008 it rebuilds the component list from tbInfos, uninstall-only entries included, and
        /// asks Toolbox2008Utility to remove it. For later versions it uninstalls the package of
        /// every known framework, whatever tbInfos holds. It then deletes the assembly folder keys.
        /// VSIX uninstall results are logged but do not change the returned value.
        /// </summary>
        public bool UninstallToolbox ( ToolboxInfo[] tbInfos, VSVersionList eVSVersionList )
        {
            bool bResult = true;
            string strFileName, strTbPath, strCompPath;
            List<Toolbox2008Utility.ToolboxComponent> list2008comp;
            Toolbox2008Utility.ToolboxComponent Toolbox2008Comp;
            VSVersionList eUninstallList = BuildInstallVSList() & eVSVersionList;
            NetFrameworkVersion eFWVersion;

            if ( eUninstallList == 0 )
                Log.LogInfo( "No Visual Studio on which to uninstall" );

            list2008comp = new List<Toolbox2008Utility.ToolboxComponent>( 64 );

            foreach ( VSInfo vsInfo in m_vsInfo )
            {
                if ( ( eUninstallList & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask )
                {
                    if ( vsInfo.m_eVersion == VSVersion.VS2008 )
                    {
                        foreach ( ToolboxInfo info in tbInfos )
                        {
                            strFileName = info.m_strName;
                            if ( ( info.m_eSupportedVersion & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask &&
                                 ( eUninstallList & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask )
                            {
                                // bDebug is fixed to false here, so the component path uses the
                                // release public folder of VS2008's framework.
                                eFWVersion = GetFWVersion( vsInfo.m_eVersion );
                                strTbPath = GetDalteRiaPublicPath( eFWVersion, false );
                                strCompPath = System.IO.Path.Combine( strTbPath, strFileName );
                                if ( vsInfo.m_eVersion == VSVersion.VS2008 )
                                {
                                    Toolbox2008Comp = new Toolbox2008Utility.ToolboxComponent( strCompPath, ReplaceTabNameTag( info.m_strTabName ) );
                                    list2008comp.Add( Toolbox2008Comp );
                                }
                                
                                // This diagnostic is written when the entry is queued, before
                                // UninstallComponents runs.
                                Log.LogDiag( string.Format( "Toolbox file '{0}' has been removed", strFileName ) );
                            }
                        }

                        if ( !m_tb2008Util.UninstallComponents( list2008comp ) )
                        {
                            Log.LogWarning( "Unable to uninstall toolbox items for " + vsInfo.m_eVersion.ToString() );
                            bResult = false;
                        }
                        else
                        {
                            Log.LogInfo( "VS2008: The toolbox has been unregistred for FW2_0" );                            
                        }
                    }
                    else
                    {
                        // Every framework's package is targeted even if none was installed; for
                        // those, status 2003 is logged as a not-registered warning.
                        foreach ( NetFWInfo netFWInfo in m_netFWInfo )
			            {
				            ExecuteVSIXUninstall ( netFWInfo.m_eVersion, vsInfo.m_eVersion, false );
			            }
                    }
                }
            }

            // The false bDebug only affects registration paths, so it has no effect on key
            // deletion.
            if ( !SetAssemblyFolderRegistration( eUninstallList, false, false ) )
                bResult = false;

            return ( bResult );
        }

        /// <summary>
        /// Deletes every .tbd file directly in the given version's local application data folder
        /// and counts the deletions in iCount. Attributes are reset to Normal first so read-only
        /// files can be deleted. The first file that cannot be deleted stops the loop, leaving
        /// iCount at the number removed so far. A missing folder or any other error is logged and
        /// returns false.
        /// </summary>
        private bool CleanVSToolboxCache ( VSVersion eVersion, out int iCount )
        {
            bool bResult = true;
            string strPath;
            string[] list;

            iCount = 0;

            try
            {
                strPath = GetVStudioLocalAppDataPath( eVersion );
                list = Directory.GetFiles( strPath, "*.tbd", SearchOption.TopDirectoryOnly );

                foreach ( string strFile in list )
                {
                    try
                    {
                        File.SetAttributes( strFile, FileAttributes.Normal );
                        File.Delete( strFile );
                        Log.LogDiag( "Cache file '" + strFile + "' has been deleted." );
                        iCount++;
                    }
                    catch ( Exception e )
                    {
                        Log.LogError( string.Format( "Unable to delete the cache file {0} for {1} - {2}",
                                                     strFile, eVersion.ToString(), e.Message ) );
                        bResult = false;
                        break;
                    }
                }
            }
            catch ( Exception e )
            {
                Log.LogError( string.Format( "Unable to clean the cache for {0} - {1}", eVersion.ToString(), e.Message ) );
                bResult = false;
            }

            return ( bResult );
        }

        /// <summary>
        /// Cleans the toolbox cache of each installed, requested Visual Studio version. A failure
        /// for one version makes the result false, but the other versions are still cleaned, and
        /// the count is logged only for versions that succeeded.
        /// </summary>
        public bool CleanVSToolboxCache ( VSVersionList eVSVersionList )
        {
            bool bResult = true;
            VSVersionList eInstallVSList = BuildInstallVSList() & eVSVersionList;
            int iCount;

            foreach ( VSInfo vsInfo in m_vsInfo )
            {
                if ( ( eInstallVSList & vsInfo.m_eVersionMask ) == vsInfo.m_eVersionMask )
                {
                    if ( CleanVSToolboxCache( vsInfo.m_eVersion, out iCount ) )
                        Log.LogInfo( string.Format( "Toolbox cache of {0} emptied. {1} file(s) deleted", vsInfo.m_eVersion.ToString(), iCount.ToString() ) );
                    else
                        bResult = false;
                }
            }

            return ( bResult );
        }
    }
}

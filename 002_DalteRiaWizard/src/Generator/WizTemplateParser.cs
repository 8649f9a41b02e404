/*
 * Generates files into a Visual Studio project. The constructor gives templates the wizard
 * namespaces and the wizard, application and EnvDTE assemblies. SaveContentToFile resolves
 * relative output paths against the project path, and the helper's replacing mode decides whether
 * an existing file is overwritten. Written files are then added to the project.
 * GenerateFileInProject switches a clone to another project before generating, and FileExists
 * resolves paths the same way as saving.
 */
namespace DalteRia.Wizard.Generator
{
    using System;
    using System.Windows.Forms;
    using System.IO;
    using System.Reflection;

    using EnvDTE;

    using DalteRia.Toolkit.CodeGen;
    using DalteRia.Wizard.Generator.Info;
    using DalteRia.Wizard.Generator.Helper;

    public class WizTemplateParser<T, U> : TemplateParser<T, U>
        where T : ICloneable
        where U : HelperContainerDTE, ICloneable
    {
        public WizTemplateParser(T genInfo, U genHelper, string[] arrReferencedNamespaces, string[] arrReferencedAssemblies, bool bDebug)   // Constructor
            : base(genInfo, genHelper, arrReferencedNamespaces, arrReferencedAssemblies, bDebug)
        {
            AddUsing("DalteRia.Wizard.Generator");
            AddUsing("DalteRia.Wizard.Generator.Info");
            AddUsing("DalteRia.Wizard.Generator.Helper");

            AddAssembly(typeof(WizTemplateParser<T, U>).Assembly.Location);
            m_listReferencedAssembly.Add(typeof(DalteRia.Application).Assembly.Location);

            object dte = genHelper.DTEHelper.Dte;
            if (dte == null)
            {
                // With no DTE instance available, EnvDTE is loaded by its strong name so that
                // templates can still reference its location.
                Assembly asmDX = Assembly.Load(new AssemblyName("envdte, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
                if (asmDX != null)
                {
                    AddAssembly(asmDX.Location);
                }
            }
            else
            {
                // With a DTE instance, the assembly that defines its runtime type is referenced
                // instead.
                AddAssembly(dte.GetType().Assembly.Location);
            }
        }   // WizTemplateParser()

        protected WizTemplateParser(WizTemplateParser<T, U> source)  // Copy constructor
            : base(source)
        { }

        public override object Clone()
        {
            return new WizTemplateParser<T, U>(this);
        }   // Clone()

        protected override void SaveContentToFile(string strOutFileName, string strContent)
        {
            bool bSaveFile = false;
            U uHelpers = Helpers;
            HelperDTE helpDte = uHelpers.DTEHelper;

            if (!Path.IsPathRooted(strOutFileName))
            {
                // A relative name is resolved against the project folder, e.g. "Model\A.cs" with
                // project path "C:\P" becomes "C:\P\Model\A.cs".
                strOutFileName = Path.Combine(helpDte.ProjectPath, strOutFileName);
            }

            if (!File.Exists(strOutFileName))
            {
                // A missing file is always written, whatever the replacing mode.
                bSaveFile = true;
            }
            else
            {
                switch (helpDte.ReplacingMode)
                {
                    case ReplacingMode.AskBeforeReplace:
                        // The user is asked only when the new content differs, and the file is
                        // replaced only on Yes.
                        if (!Utility.IsFileContentTheSame(strOutFileName, strContent))
                        {
                            if (MessageBox.Show("The file " + strOutFileName + " already exists.\r\nDo you want ro replace it?", "Rep++ Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                bSaveFile = true;
                            }
                        }
                        break;

                    case ReplacingMode.ReplaceWithoutPrompt:
                        // The file is replaced without asking, but only when its content differs.
                        if (!Utility.IsFileContentTheSame(strOutFileName, strContent))
                        {
                            bSaveFile = true;
                        }
                        break;

                    default:
                    // NoReplace, and any value not listed, keeps the existing file.
                    case ReplacingMode.NoReplace:
                        break;
                }   // switch
            }   // if

            if (bSaveFile)
            {
                // The target folder is created first. After the base class writes the file, the
                // DTE helper adds it to the current project.
                Utility.EnsureFileFolderExists(strOutFileName);
                base.SaveContentToFile(strOutFileName, strContent);
                helpDte.AddFileToProject(strOutFileName);
            }   // if (bSaveFile)
        }   // SaveContentToFile

        public virtual void GenerateFileInProject(string strProjectName, string strFileName, string strOutFileName, params object[] arrGlbParams)
        {
            // ChangeProject is called on the helpers held by the clone, and generation runs
            // through the clone.
            WizTemplateParser<T, U> tpClone = (WizTemplateParser<T, U>)Clone();
            U uHelpers = tpClone.Helpers;
            if (uHelpers.DTEHelper.ChangeProject(strProjectName))
            {
                tpClone.GenerateFileInt(strFileName, strOutFileName, arrGlbParams);
            }
            else
            {
                // When ChangeProject reports failure, nothing is generated and an
                // ArgumentException names the project.
                throw new ArgumentException("Unknown project - " + strProjectName, "strProjectName");
            }
        }   // GenerateFileInProject()

        public virtual bool FileExists(string strFilePath)
        {
            bool bRet;
            if (!Path.IsPathRooted(strFilePath))
            {
                U uHelpers = Helpers;
                // Uses the same project-relative resolution as SaveContentToFile, so both agree on
                // which file is meant.
                strFilePath = Path.Combine(uHelpers.DTEHelper.ProjectPath, strFilePath);
            }
            bRet = File.Exists(strFilePath);
            return bRet;
        }   // FileExists()
    }
}

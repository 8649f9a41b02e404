/*
 * Collects generated output in memory instead of writing it to disk. Each piece is stored as a
 * ResultInfo in a list the caller supplies.
 */
namespace DalteRia.Wizard
{
    using System;

    using DalteRia.Wizard.Generator.Info;
    using DalteRia.Wizard.Generator.Helper;
    using System.Collections.Generic;

    public class EditorTemplateParser<T, U> : DalteRia.Wizard.Generator.WizTemplateParser<T, U>
        where T : ICloneable
        where U : HelperContainerDTE, ICloneable
    {
        private List<ResultInfo> m_listResultInfo;
        public List<ResultInfo> ResultInfoList
        {
            get
            {
                return m_listResultInfo;
            }
            private set
            {
                m_listResultInfo = value;
            }
        }   // ResultInfoList

        public EditorTemplateParser(T genInfo, U genHelper, string[] arrReferencedNamespaces, string[] arrReferencedAssemblies, bool bDebug, List<ResultInfo> listResultInfo)   // Constructor
            : base(genInfo, genHelper, arrReferencedNamespaces, arrReferencedAssemblies, bDebug)
        {
            // The list is not copied, so the caller sees every result added. It must not be null,
            // because SaveContentToFile inserts into it.
            ResultInfoList = listResultInfo;
        }   // EditorTempateParser()

        protected EditorTemplateParser(EditorTemplateParser<T, U> source)  // Copy constructor
            : base(source)
        {
            // The clone shares the same list reference, so output generated through clones lands
            // in the caller's list too.
            ResultInfoList = source.ResultInfoList;
        }

        public override object Clone()
        {
            return new EditorTemplateParser<T, U>(this);
        }   // Clone()

        protected override void SaveContentToFile(string strOutFileName, string strContent)
        {
            ResultInfo resInfo = new ResultInfo(strOutFileName, strContent);
            // Each new result goes to index 0, so the list ends up in reverse generation order:
            // the last file generated comes first.
            ResultInfoList.Insert(0, resInfo);
        }   // SaveContentToFile
    }
}

/*
 * Holds a file name and its text content, both set by the constructor; a list of these is passed
 * to CreateTemplateParser.
 */
namespace DalteRia.Wizard
{
    public class ResultInfo
    {
        public ResultInfo(string strFileName, string strContent)
        {
            FileName = strFileName;
            Content = strContent;
        }

        public string FileName
        {
            get;
            private set;
        }

        public string Content
        {
            get;
            private set;
        }
    }
}

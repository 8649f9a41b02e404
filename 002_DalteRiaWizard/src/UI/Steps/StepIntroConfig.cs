/*
 * Carries the intro description: the given text as is when bReplace is true, otherwise that text
 * formatted into the translated intro template, which the one-argument constructor always uses.
 */
namespace DalteRia.Wizard.UI.Steps
{
    public class StepIntroConfig : StepConfigBase
    {
        public const string StepDicEntryName = "StepIntroConfig";
        public string   DescText;
        
        public StepIntroConfig(string strDescText, bool bReplace)
        {
            DescText = bReplace? strDescText: string.Format(Translations.Intro_Description, strDescText);
        }
        public StepIntroConfig(string strDescText)
            : this(strDescText, false)
        {
        }
    }
}

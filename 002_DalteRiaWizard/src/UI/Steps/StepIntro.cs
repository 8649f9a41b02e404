/*
 * Intro page of the wizard: on ShowStep it shows a translated caption and the description from its
 * StepIntroConfig, which validation requires in the context under that name and type. A nested
 * RichTextBox subclass never keeps focus.
 */
using System;
using System.Windows.Forms;

namespace DalteRia.Wizard.UI.Steps
{
    public partial class StepIntro : StepBase
    {
        #region RichTextBoxWithoutSelection class handle focus error, avoid give the focus
        public class RichTextBoxWithoutSelection : RichTextBox
        {
            private const int WM_SETFOCUS = 0x7;
            private const int WM_KILLFOCUS = 0x8;

            protected override void WndProc(ref Message m)
            {
                // Rewriting the message before the base call makes the control handle every focus
                // gain as a focus loss.
                if (m.Msg == WM_SETFOCUS)
                    m.Msg = WM_KILLFOCUS;

                base.WndProc(ref m);
            } 
        }
        #endregion

        public StepIntro()
            : base(typeof(StepIntroConfig))
        {
            InitializeComponent();
        }


        //*********************************************************************
        #region IWizUIStepHandler implementation
        public override bool ValidatePrerequesite(out string strError)
        {
            bool bRes;
            bRes = m_wizUIEngine.ValidatePrerequesite(new string[] { "StepIntroConfig" }, new Type[] { typeof(StepIntroConfig) }, out strError);
            return bRes;
        }

        public override void ShowStep(bool bFoward)
        {
            base.ShowStep(bFoward);
            lblCaption.Text = Translations.Intro_Caption;
            lblDescription.Text = ((StepIntroConfig)StepConfig).DescText;
        }
        #endregion
    }
}

/*
 * Drives WizUIEngine directly, without the host, over step controls and a ContextDictionary
 * holding each step's configuration. A configuration can change a control's text with "name=text"
 * translations and hide controls. A configuration built as StepConfigBase(false) makes the engine
 * pass over that step. Both moving past the last step and passing over a step commit the step's
 * answer, here the replacing mode, into the context.
 */
using System.Windows.Forms;
using DalteRia.Wizard;
using DalteRia.Wizard.Generator.Info;
using DalteRia.Wizard.UI.Engine;
using DalteRia.Wizard.UI.Steps;
using Xunit;

namespace DalteRia.Tests
{
    /// <summary>The wizard dialog and its steps: texts, a wizard's configuration of a step, answers kept in the context.</summary>
    public class WizardStepTests
    {
        [Fact]
        public void StepShowsItsTextsWithTheWizardsConfigurationOverThem()
        {
            ContextDictionary ctx = new ContextDictionary();
            // The text given to the intro's configuration shows up in its description.
            ctx.Add(StepIntroConfig.StepDicEntryName, new StepIntroConfig("windows forms"));
            StepConfigBase replaceConfig = new StepConfigBase();
            // Each translation entry is a control name, an equals sign and the new text.
            replaceConfig.DefaultTranslation = new[] { "radAsk=Ask me first" };
            replaceConfig.ListOfControlToHide.Add("radReplace");
            ctx.Add("StepReplacingModeConfig", replaceConfig);
            StepIntro intro = new StepIntro();
            StepReplacingMode replacing = new StepReplacingMode();

            using (WizUIEngine engine = new WizUIEngine(new UserControl[] { intro, replacing }, ctx, null))
            {
                Assert.Equal(0, engine.CurrentStep);
                Assert.Contains("windows forms", intro.Controls.Find("lblDescription", true)[0].Text);

                Assert.Equal(SelectStepStatus.NoError, engine.SelectNextStep());
                Assert.Equal(1, engine.CurrentStep);
                Assert.Equal("Ask me first", replacing.Controls.Find("radAsk", true)[0].Text);
                // radNotReplace has no translation, so it keeps its own text.
                Assert.Equal("Do not replace existing files", replacing.Controls.Find("radNotReplace", true)[0].Text);
                Assert.False(replacing.Controls.Find("radReplace", true)[0].Visible);

                // Finish: the last step commits its answer into the context.
                Assert.Equal(SelectStepStatus.NoMoreStep, engine.SelectNextStep());
                // With no choice made, the replacing step commits asking before replacing.
                Assert.Equal(ReplacingMode.AskBeforeReplace, ctx[ContextDicEntryName.ReplacingModeEntry]);
            }
        }

        [Fact]
        public void HiddenStepIsCommittedAndPassedOver()
        {
            ContextDictionary ctx = new ContextDictionary();
            ctx.Add(StepIntroConfig.StepDicEntryName, new StepIntroConfig("WPF"));
            ctx.Add("StepReplacingModeConfig", new StepConfigBase(false));

            // The hidden step is first, so the engine starts on index 1.
            using (WizUIEngine engine = new WizUIEngine(new UserControl[] { new StepReplacingMode(), new StepIntro() }, ctx, null))
            {
                Assert.Equal(1, engine.CurrentStep);
                // Though never shown, the hidden step has already committed its default answer.
                Assert.Equal(ReplacingMode.AskBeforeReplace, ctx[ContextDicEntryName.ReplacingModeEntry]);
            }
        }
    }
}

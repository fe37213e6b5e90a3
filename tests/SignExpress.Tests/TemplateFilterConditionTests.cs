/*
 * Checks TemplateFilterCondition.IsFilterOut against the system template named "Full screen",
 * loaded through the TemplateProvider singleton. Each test runs its body inside _with_template,
 * which starts the provider, waits for its templates and hands over that one template. The tests
 * set flags on a fresh condition and expect true when the template would be hidden. ResetCondition
 * clears the earlier flags, so each check sees only the flags set after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using SignExpress.UI.Utility.Adapter;

namespace SignExpress.Tests
{
    /// <summary>
    /// The template selector's filter over the system template "Full screen": a 1920 x 1080
    /// empty layout with one zone, design type Retail.
    /// </summary>
    [Collection("app")]
    public class TemplateFilterConditionTests
    {
        /// <summary>
        /// Close runs in finally, so the shared provider is shut down even when the wait or the
        /// test body fails.
        /// </summary>
        private static void _with_template(Action<TaskFileInfo> test)
        {
            var provider = TemplateProvider.GetInstance();
            try
            {
                provider.Startup();
                // SpinUntil polls IsLoaded for up to 30000 ms. A false return fails the test
                // before First searches a list that may not be filled, and First throws if no
                // template has that name.
                Assert.True(SpinWait.SpinUntil(() => provider.IsLoaded, 30000), "templates did not load");
                test(provider.Templates.First(t => t.Name == "Full screen"));
            }
            finally
            {
                provider.Close();
            }
        }

        [Fact]
        public void OrientationAndResolutionFlagsHideOtherLayouts()
        {
            _with_template(template =>
            {
                var condition = new TemplateFilterCondition();
                // With no flag set, the template passes.
                Assert.False(condition.IsFilterOut(template));

                condition.IsPortrait = true;
                Assert.True(condition.IsFilterOut(template));

                // The layout's own orientation and resolution let it through.
                condition.ResetCondition();
                // ResetCondition has cleared IsPortrait, so only the accepted 1920 x 1080 size
                // applies, and the template passes.
                condition.SetAcceptLayout(new System.Drawing.Size(1920, 1080));
                Assert.False(condition.IsFilterOut(template));

                condition.ResetCondition();
                // The template does not match the IsHD flag, so setting that flag alone hides it.
                condition.IsHD = true;
                Assert.True(condition.IsFilterOut(template));
            });
        }

        [Fact]
        public void DesignTypeAloneHidesEmptyLayoutsUnlessAZoneCountIsChosen()
        {
            _with_template(template =>
            {
                var condition = new TemplateFilterCondition();
                // A design-type flag on its own hides this template, even though its design type
                // is Retail.
                condition.IsRetail = true;
                Assert.True(condition.IsFilterOut(template));

                // Choosing the template's own zone count of one lets it through.
                condition.IsZoneCount1 = true;
                Assert.False(condition.IsFilterOut(template));

                condition.IsZoneCount1 = false;
                // A zone count of two does not match the single zone, so the template is hidden
                // again.
                condition.IsZoneCount2 = true;
                Assert.True(condition.IsFilterOut(template));
            });
        }
    }
}

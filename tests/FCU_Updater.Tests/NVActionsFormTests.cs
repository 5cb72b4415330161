/*
 * Checks that the NV actions dialog turns the checked radio button into its command when OK is
 * pressed and gives no command on Cancel, clicking the buttons of a shown form directly.
 */
using FCU_Updater.Helpers;
using FCU_Updater.Widgets;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FCU_Updater.Tests
{
    public class NVActionsFormTests
    {
        /// <summary>
        /// Searches nested controls by Name, which for the radio buttons holds an index and caption
        /// text; Single fails if the name is missing or repeated.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void OkWithAnActionChosenGivesItsCommand()
        {
            using (var form = new NVActionsForm())
            {
                form.Show();
                Find<RadioButton>(form, "NVActionButton_3_Copy values from User to NV").Checked = true;
                Find<Button>(form, "BTN_OK").PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(SpecialCommands.COPY_FROM_USER_TO_NV, form.SelectedCommand);
            }
        }

        [Fact]
        public void CancelGivesNoCommand()
        {
            using (var form = new NVActionsForm())
            {
                form.Show();
                Find<RadioButton>(form, "NVActionButton_4_Set NV in Auto").Checked = true;
                Find<Button>(form, "BTN_Cancel").PerformClick();

                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                // Cancel leaves no command even though a radio button was checked.
                Assert.Null(form.SelectedCommand);
            }
        }
    }
}

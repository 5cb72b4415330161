using FCU_Updater.Helpers;
using FCU_Updater.Widgets;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FCU_Updater.Tests
{
    public class NVActionsFormTests
    {
        static T Find<T>(Control parent, string text) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find<T>(c, text) })).FirstOrDefault(c => c != null && c.Text == text);

        [Fact]
        public void OkWithAnActionChosenGivesItsCommand()
        {
            using (var form = new NVActionsForm())
            {
                form.Show();
                Find<RadioButton>(form, "Copy values from User to NV").Checked = true;
                Find<Button>(form, "Ok").PerformClick();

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
                Find<RadioButton>(form, "Set NV in Auto").Checked = true;
                Find<Button>(form, "Cancel").PerformClick();

                Assert.Equal(DialogResult.Cancel, form.DialogResult);
                Assert.Null(form.SelectedCommand);
            }
        }
    }
}

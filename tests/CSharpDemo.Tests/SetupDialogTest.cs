/*
 * Builds the setup dialog on a new, unopened camera and drives its mode radio buttons and exposure
 * spin box through private fields read by reflection. It checks the clamp on asynchronous exposure
 * and that each mode keeps and shows its own value and unit.
 */
using System.Reflection;
using System.Windows.Forms;
using TALTAVIA;
using Xunit;

namespace CSharpDemo.Tests
{
    public class SetupDialogTest
    {
        SYSALIOCamera cam = new SYSALIOCamera();

        T Control<T>(SetupDialog dialog, string name)
        {
            return (T)typeof(SetupDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
        }

        [Fact]
        public void AsyncExposureBelowTenIsRaisedToTen()
        {
            using (var dialog = new SetupDialog(ref cam))
            {
                Control<RadioButton>(dialog, "radioButtonAsync").Checked = true;
                Control<NumericUpDown>(dialog, "exp_numUpDown").Value = 5;
                // In async mode 5 is raised to the minimum of 10; in video mode 5 is kept.
                Assert.Equal(10, Control<NumericUpDown>(dialog, "exp_numUpDown").Value);

                Control<RadioButton>(dialog, "radioButtonVideo").Checked = true;
                Control<NumericUpDown>(dialog, "exp_numUpDown").Value = 5;
                Assert.Equal(5, Control<NumericUpDown>(dialog, "exp_numUpDown").Value);
            }
        }

        [Fact]
        public void EachModeShowsItsOwnExposure()
        {
            cam.Mode = SYSALIOCamera.ASYNC;
            cam.Exptime = 2500;
            using (var dialog = new SetupDialog(ref cam))
            {
                Assert.Equal(2500, Control<NumericUpDown>(dialog, "exp_numUpDown").Value);
                Assert.Equal("Exposure Time in µs", Control<GroupBox>(dialog, "groupBox4").Text);

                Control<RadioButton>(dialog, "radioButtonVideo").Checked = true;
                // Switching to video shows the camera's video exposure, 10, and the millisecond
                // unit.
                Assert.Equal(10, Control<NumericUpDown>(dialog, "exp_numUpDown").Value);
                Assert.Equal("Exposure Time in ms", Control<GroupBox>(dialog, "groupBox4").Text);

                Control<RadioButton>(dialog, "radioButtonAsync").Checked = true;
                // Switching back shows 2500 again, so the asynchronous value was not overwritten.
                Assert.Equal(2500, Control<NumericUpDown>(dialog, "exp_numUpDown").Value);
            }
        }
    }
}

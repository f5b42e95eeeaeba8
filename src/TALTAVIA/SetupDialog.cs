using System;
using System.Windows.Forms;

namespace TALTAVIA
{
    /// <summary>
    /// Dialog for camera settings
    /// </summary>
    public partial class SetupDialog : Form
    {
        private SYSALIO_ERROR.SYSALIOErrorMsg errmsg = new SYSALIO_ERROR.SYSALIOErrorMsg();

        /// <summary>
        /// Set up dialog
        /// </summary>
        /// <param name="cam">our camera object</param>
        public SetupDialog(ref SYSALIOCamera cam)
        {
            // The dialog keeps this reference, so OnSetCamera writes straight into the caller's
            // camera object and nothing is copied back.
            pcocam = cam;
            InitializeComponent();

            // get exptimes
            exptime_video = pcocam.Exptime_V;
            exptime_async = pcocam.Exptime_A;

            // set UI contorls by actual camera settings

            // modus setting
            if (pcocam.Mode == SYSALIOCamera.ASYNC)
            {
                radioButtonAsync.Checked = true;
                radioButtonVideo.Checked = false;
                // The spin box only accepts 1 to 65535, and setting Value raises OnExpChanged,
                // which raises anything below 10 to 10 while Async is checked.
                exp_numUpDown.Value = pcocam.Exptime_A;
                groupBox4.Text = "Exposure Time in µs";
            }
            else
            {
                radioButtonAsync.Checked = false;
                radioButtonVideo.Checked = true;
                exp_numUpDown.Value = pcocam.Exptime_V;
                groupBox4.Text = "Exposure Time in ms";
            }

            // trigger mode setting
            if (pcocam.TriggerMode == SYSALIOCamera.SW_TRIGGER)
            {
                radioButtonHWTrig.Checked = false;
                radioButtonSWTrig.Checked = true;
            }
            else
            {
                radioButtonHWTrig.Checked = true;
                radioButtonSWTrig.Checked = false;
            }

            // binning horizontal setting
            if (pcocam.HorizontalBinning == 2)
            {
                // These strings must match the designer's items "1" and "2", or nothing is
                // selected.
                comboBoxHbin.SelectedItem = "2";
            }
            else
            {
                comboBoxHbin.SelectedItem = "1";
            }

            // binning vertical setting
            if (pcocam.VerticalBinning == 2)
            {
                comboBoxVbin.SelectedItem = "2";
            }
            else
            {
                comboBoxVbin.SelectedItem = "1";
            }
        }

        /// <summary>
        /// handles setting of camera by the given settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSetCamera(object sender, EventArgs e)
        {
            // set modus
            if (radioButtonVideo.Checked)
            {
                // Mode must be set before Exptime, since the Exptime setter stores into the field
                // of the mode currently in force.
                pcocam.Mode = SYSALIOCamera.VIDEO;
                pcocam.Exptime = exptime_video;
            }
            else
            {
                pcocam.Mode = SYSALIOCamera.ASYNC;
                pcocam.Exptime = exptime_async;
            }

            // set trigger mode
            if (radioButtonSWTrig.Checked)
            {
                pcocam.TriggerMode = SYSALIOCamera.SW_TRIGGER;
            }
            else
            {
                pcocam.TriggerMode = SYSALIOCamera.HW_TRIGGER;
            }

            // set horizontal binning 
            if (comboBoxHbin.SelectedIndex == 1)
            {
                // Index 1 is the item "2".
                pcocam.HorizontalBinning = 2;
            }
            else
            {
                pcocam.HorizontalBinning = 1;
            }

            // set vertical binning 
            if (comboBoxVbin.SelectedIndex == 1)
            {
                pcocam.VerticalBinning = 2;
            }
            else
            {
                pcocam.VerticalBinning = 1;
            }

            // Nothing reaches the driver until this SetMode call. Pressing Close Dialog alone
            // applies nothing.
            pcocam.ArmCamera();
        }

        /// <summary>
        /// handles mode (shutter mode) change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAsync(object sender, EventArgs e)
        {
            if (radioButtonAsync.Checked) // type Async
            {
                exp_numUpDown.Value = exptime_async;
                groupBox4.Text = "Exposure Time in µs";
            }
            else                          // type Video
            {
                exp_numUpDown.Value = exptime_video;
                groupBox4.Text = "Exposure Time in ms";
            }
        }

        /// <summary>
        /// handle exposure time changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpChanged(object sender, EventArgs e)
        {
            // minimum exposure time in modus "Async" = 10 µs
            if (radioButtonAsync.Checked == true)
            {
                // This matches the Async lower limit of 10 µs in SYSALIOCamera.Exptime, which
                // throws below it.
                if (exp_numUpDown.Value < 10) exp_numUpDown.Value = 10;
            }
        }

        /// <summary>
        /// handle exposure time leave events
        /// visiting different exposure time ranges depending of chosen modus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpLeave(object sender, EventArgs e)
        {
            if (radioButtonAsync.Checked == true)
            {
                // The typed value is only stored when focus leaves the spin box. Each mode keeps
                // its own value, so toggling the mode restores it.
                exptime_async = (int)exp_numUpDown.Value;
            }
            else
            {
                exptime_video = (int)exp_numUpDown.Value;
            }
        }

        /// <summary>
        /// handle close click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseDialog(object sender, EventArgs e)
        {
            Close();
        }
    }
}

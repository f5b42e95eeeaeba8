using System;
using System.Windows.Forms;

using TALTAVIA;

namespace SYSALIO
{
    /// <summary>
    /// The camera setup dialog of the program: a TALTAVIA.SetupDialog that writes into the camera
    /// it was given
    /// </summary>
    public class PCODialog
    {
        private IntPtr owner_hwnd;
        private SYSALIOCamera pcocam;
        private SetupDialog dialog;

        public PCODialog(IntPtr hwnd, ref SYSALIOCamera cam)
        {
            owner_hwnd = hwnd;
            pcocam = cam;
        }

        public bool check_modal()
        {
            return true;
        }

        /// <summary>
        /// SetupDialog tells its owner of no change while it is open, so it is never modeless.
        /// </summary>
        public bool check_modeless()
        {
            return false;
        }

        /// <summary>
        /// Shows the dialog modally and returns 0 once it is closed. Without lastset the dialog
        /// starts from the camera's actual settings.
        /// </summary>
        public uint Open(bool modal, bool lastset)
        {
            if (lastset == false)
            {
                pcocam.GetCameraSettings();
            }
            Unload();
            dialog = new SetupDialog(ref pcocam);
            dialog.ShowDialog(Control.FromHandle(owner_hwnd) as Form);
            return 0;
        }

        public void Lock()
        {
            if (dialog != null) dialog.Enabled = false;
        }

        public void Unlock()
        {
            if (dialog != null) dialog.Enabled = true;
        }

        public void Close()
        {
            if (dialog != null) dialog.Close();
        }

        public void Unload()
        {
            if (dialog != null)
            {
                dialog.Close();
                dialog.Dispose();
                dialog = null;
            }
        }

        public bool IsClosing(int lparam)
        {
            return (dialog == null) || (dialog.Visible == false);
        }

        /// <summary>
        /// Arms the camera with the settings the dialog wrote into it.
        /// </summary>
        public uint getdia_and_setcam(bool lastset)
        {
            return pcocam.ArmCamera();
        }
    }
}

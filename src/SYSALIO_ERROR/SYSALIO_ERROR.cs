using System;
using System.Windows.Forms;

namespace SYSALIO_ERROR
{
    /// <summary>
    /// Shows the error codes the SYSALIO driver calls return
    /// </summary>
    public class SYSALIOErrorMsg
    {
        /// <summary>
        /// show a message box for an error code, nothing for 0
        /// </summary>
        /// <param name="function">name of the driver call that returned the code</param>
        /// <param name="err">the returned code</param>
        public void ShowSYSALIOError(string function, uint err)
        {
            if (err != 0)
            {
                MessageBox.Show(function + " returned error 0x" + string.Format("{0:X08}", err),
                                "SYSALIO error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

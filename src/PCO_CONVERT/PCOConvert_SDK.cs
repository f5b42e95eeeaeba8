/*
 * Wraps a native image-conversion library and its settings dialog, turning 16-bit raw camera
 * frames into 8-bit grey, 24-bit or 32-bit output images. PCO_Convert_Lib declares the native
 * entry points, and PCOConvert owns one black-and-white and one colour conversion handle plus one
 * dialog handle for each. The docolor flag picks which handle and dialog the conversion,
 * white-balance and dialog calls use, and use_color or use_bw switch it, swapping an open dialog
 * to the other kind. Callers must create a conversion handle with CreateBW or CreateColor and pick
 * an output depth with set_bpp before Convert produces anything. Close releases the dialogs first,
 * then the conversion handles, then the registration made by InitCrypt.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PCO_CONVERT
{
   /// <summary>
   /// Static P/Invoke declarations for the conversion DLL and the dialog DLL, all stdcall; the
   /// pointer overloads need an unsafe caller that keeps the buffers pinned for the whole call.
   /// </summary>
   public class PCO_Convert_Lib
   {
        /// <summary>
        /// The new conversion handle comes back through pHandle, and the return value is an error
        /// code where 0 means success, as CreateBW and CreateColor test it.
        /// </summary>
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_ConvertCreate(ref IntPtr pHandle, ref PCO_ConvertStructures.PCO_SensorInfo pSensorInfo, Int32 iConvertType);
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_ConvertDelete(IntPtr pHandle);
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_ConvertGet(IntPtr pHandle, ref PCO_ConvertStructures.PCO_Convert pConvert);
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_ConvertGetDisplay(IntPtr pHandle, ref PCO_ConvertStructures.PCO_Display pDisplay);
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_ConvertSetDisplay(IntPtr pHandle, ref PCO_ConvertStructures.PCO_Display pDisplay);

        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_GetMaxLimit(IntPtr pHandle, ref float r_max, ref float g_max, ref float b_max, Int32 color_temp, Int32 tint, Int32 output_bits);
        /// <summary>
        /// color_temp and tint are in/out; x_min, y_min, x_max and y_max bound the area of the
        /// width by height image that is sampled.
        /// </summary>
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern Int32 PCO_GetWhiteBalance(IntPtr pHandle, ref Int32 color_temp, ref Int32 tint, Int32 imode, Int32 width, Int32 height, ushort* b16, Int32 x_min, Int32 y_min, Int32 x_max, Int32 y_max);

        /// <summary>
        /// bufin must hold width * height ushort values and bufout must be large enough for the
        /// chosen output format, sized by set_sizes on the managed side.
        /// </summary>
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern Int32 PCO_Convert16TO8(IntPtr pHandle, Int32 imode, Int32 icolormode, Int32 width, Int32 height, ushort* rawImagePointer, byte* resultingImagePointer);
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern Int32 PCO_Convert16TO24(IntPtr pHandle, Int32 imode, Int32 icolormode, Int32 width, Int32 height, ushort* rawImagePointer, byte* resultingImagePointer);
        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern Int32 PCO_Convert16TOCOL(IntPtr pHandle, Int32 imode, Int32 icolormode, Int32 width, Int32 height, ushort* rawImagePointer, byte* resultingImagePointer);

        [DllImport("PCO_Conv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_ConvertSetSensorInfo(IntPtr pHandle, ref PCO_ConvertStructures.PCO_SensorInfo pSensorInfo);


        /// <summary>
        /// The title is marshalled as an ANSI null-terminated string, and the new dialog handle is
        /// written back through hLutDialog; hlut is the conversion handle whose settings the dialog
        /// edits.
        /// </summary>
        [DllImport("PCO_CDlg.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_OpenConvertDialog(ref IntPtr hLutDialog, IntPtr parent,
       [MarshalAs(UnmanagedType.LPStr)]
        String title, Int32 msg_id, IntPtr hlut, Int32 xpos, Int32 ypos);

        [DllImport("PCO_CDlg.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_CloseConvertDialog(IntPtr hLutDialog);

        /// <summary>
        /// The callers in this class read a zero hwnd as meaning that the dialog window no longer
        /// exists.
        /// </summary>
        [DllImport("PCO_CDlg.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_GetStatusConvertDialog(IntPtr hLutDialog, ref Int32 hwnd, ref Int32 status);

        [DllImport("PCO_CDlg.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_SetConvertDialog(IntPtr hLutDialog, IntPtr hLut);

        [DllImport("PCO_CDlg.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 PCO_GetConvertDialog(IntPtr hLutDialog, IntPtr hLut);

        [DllImport("PCO_CDlg.dll", CallingConvention = CallingConvention.StdCall)]
        unsafe public static extern Int32 PCO_SetDataToDialog(IntPtr hLutDialog, Int32 ixres, Int32 iyres, ushort* b16_image, byte* rgb_image);

    }
   /// <summary>
   /// Holds the conversion and dialog state for one camera handle; the methods are not
   /// synchronised, so an instance is meant to be used from one thread at a time.
   /// </summary>
   public class PCOConvert
   {
       public const Int32 PCO_BW_CONVERT = 1;
       public const Int32 PCO_COLOR_CONVERT = 2;
       public const Int32 PCO_PSEUDO_CONVERT = 3;
       public const Int32 PCO_COLOR16_CONVERT = 4;
       /// <summary>
       /// Bit 8, value 256; Convert ORs it into the mode only when bpp_out is 32.
       /// </summary>
       public const Int32 CONVERT_MODE_OUT_RGB32 = 1 << 8;

       /// <summary>
       /// Passed as msg_id when the black-and-white or colour dialog is opened, respectively.
       /// </summary>
       public const Int32 MSG_DIA_BW = 32868;
       public const Int32 MSG_DIA_COL = 32869;

       /// <summary>
       /// Chooses between the colour path (color_Handle, coldlg_Handle) and the black-and-white
       /// path (bw_Handle, bwdlg_Handle) in Convert, WhiteBalance, Open_Dlg, IsDlgOpen and
       /// SetDialogData.
       /// </summary>
       private bool docolor;
       /// <summary>
       /// Output depth in bits, one of 0, 8, 24 or 32; 0 until set_bpp succeeds, and while it is 0
       /// Convert returns without converting.
       /// </summary>
       private Int32 bpp_out;
       private Int32 width;
       private Int32 height;
       private Int32 dlgpos_x;
       private Int32 dlgpos_y;
       private IntPtr bw_Handle = IntPtr.Zero;
       private IntPtr bwdlg_Handle = IntPtr.Zero;
       private IntPtr color_Handle = IntPtr.Zero;
       private IntPtr coldlg_Handle = IntPtr.Zero;
       private IntPtr camera_Handle = IntPtr.Zero;
       private IntPtr parent = IntPtr.Zero;
       private int cryptnum = -1;
       /// <summary>
       /// Managed staging copy of an output image, filled by SetDialogData and reallocated whenever
       /// set_sizes runs with a nonzero bpp_out.
       /// </summary>
       private byte[] imagedata;

       /// <summary>
       /// Only stores the camera handle and defaults; no native object is created here, so CreateBW
       /// or CreateColor must follow before any conversion or dialog call.
       /// </summary>
       public PCOConvert(IntPtr hcam)
       {
           camera_Handle = hcam;
           bpp_out = 0;
           dlgpos_x = dlgpos_y = 100;
           use_bw();
           set_sizes(640, 480);
       }

       /// <summary>
       /// Close zeroes each handle it frees, so an earlier explicit Close makes this call do no
       /// native work.
       /// </summary>
       ~PCOConvert()
       {
           Close();
       }
       /// <summary>
       /// Returns the registration number, or a negative value on failure. Each instance keeps its
       /// own number, and -1 means that nothing needs to be removed in Close.
       /// </summary>
       public int InitCrypt(String name)
       {
           // gets the module handle of our application and registers it with the crypt library

           IntPtr hm = IntPtr.Zero;
           hm = PCO_Crypt_Lib.GetModuleHandle(name);

           // The name is sent as ASCII bytes with an explicit terminating zero for the native
           // call.
           byte[] ptr = Encoding.ASCII.GetBytes(name + "\0");
           cryptnum = PCO_Crypt_Lib.SetAppNameHandle(ptr, hm);

           return cryptnum;
       }

       public void Close()
       {
           // Dialogs were opened with the conversion handles, so they are closed before those
           // handles are deleted.
           Close_Dlg();
           if (bw_Handle != IntPtr.Zero)
           {
               PCO_Convert_Lib.PCO_ConvertDelete(bw_Handle);
               bw_Handle = IntPtr.Zero;
           }
           if (color_Handle != IntPtr.Zero)
           {
               PCO_Convert_Lib.PCO_ConvertDelete(color_Handle);
               color_Handle = IntPtr.Zero;
           }
           if (cryptnum >= 0)
           {
               PCO_Crypt_Lib.RemoveAppName(cryptnum);
               cryptnum = -1;
           }
       }

       /// <summary>
       /// Replaces any existing black-and-white handle with a new one built from fixed sensor
       /// settings and an identity colour matrix; returns the native error code, 0 on success.
       /// </summary>
       public Int32 CreateBW()
       {
           Int32 err = 0;

           if (bw_Handle != IntPtr.Zero)
           {
               PCO_Convert_Lib.PCO_ConvertDelete(bw_Handle);
               bw_Handle = IntPtr.Zero;
           }

           PCO_ConvertStructures.PCO_SensorInfo strSensorInfo = new PCO_ConvertStructures.PCO_SensorInfo();

           // The native side receives the struct size in wSize, taken from its marshalled layout.
           strSensorInfo.wSize = (UInt16)Marshal.SizeOf(strSensorInfo);
           strSensorInfo.wDummy = 0;

           // Conversion 
           strSensorInfo.iConversionFactor = 0;
           strSensorInfo.iDataBits = 12;
           strSensorInfo.iSensorInfoBits = 1;
           strSensorInfo.iDarkOffset = 30;
           strSensorInfo.dwzzDummy0 = 0;
       
           // Color matrix
           strSensorInfo.strColorCoeff.da11 = 1.0;
           strSensorInfo.strColorCoeff.da12 = 0.0;
           strSensorInfo.strColorCoeff.da13 = 0.0;
           strSensorInfo.strColorCoeff.da21 = 0.0;
           strSensorInfo.strColorCoeff.da22 = 1.0;
           strSensorInfo.strColorCoeff.da23 = 0.0;
           strSensorInfo.strColorCoeff.da31 = 0.0;
           strSensorInfo.strColorCoeff.da32 = 0.0;
           strSensorInfo.strColorCoeff.da33 = 1.0;

           strSensorInfo.iCamNum = 0;
           strSensorInfo.hCamera = camera_Handle;

          
           
           // On success the native call writes the new handle into bw_Handle.
           err = PCO_Convert_Lib.PCO_ConvertCreate(ref bw_Handle, ref strSensorInfo, PCO_BW_CONVERT);
           
           // On failure the handle is forced back to zero so that Close, Open_Dlg and the other
           // checks treat it as absent.
           if (err != 0)
           {
               bw_Handle = IntPtr.Zero;
           }
           return err;
       }

       /// <summary>
       /// Same sensor setup as CreateBW, but builds a colour conversion handle and stores it in
       /// color_Handle.
       /// </summary>
       public Int32 CreateColor()
       {
           Int32 err = 0;

           if (color_Handle != IntPtr.Zero)
           {
               PCO_Convert_Lib.PCO_ConvertDelete(color_Handle);
               color_Handle = IntPtr.Zero;
           }

           PCO_ConvertStructures.PCO_SensorInfo strSensorInfo = new PCO_ConvertStructures.PCO_SensorInfo();

           strSensorInfo.wSize = (UInt16)Marshal.SizeOf(strSensorInfo);
           strSensorInfo.wDummy = 0;

           // Conversion 
           strSensorInfo.iConversionFactor = 0;
           strSensorInfo.iDataBits = 12;
           strSensorInfo.iSensorInfoBits = 1;
           strSensorInfo.iDarkOffset = 30;
           strSensorInfo.dwzzDummy0 = 0;
       
           // Color matrix
           strSensorInfo.strColorCoeff.da11 = 1.0;
           strSensorInfo.strColorCoeff.da12 = 0.0;
           strSensorInfo.strColorCoeff.da13 = 0.0;
           strSensorInfo.strColorCoeff.da21 = 0.0;
           strSensorInfo.strColorCoeff.da22 = 1.0;
           strSensorInfo.strColorCoeff.da23 = 0.0;
           strSensorInfo.strColorCoeff.da31 = 0.0;
           strSensorInfo.strColorCoeff.da32 = 0.0;
           strSensorInfo.strColorCoeff.da33 = 1.0;

           strSensorInfo.iCamNum = 0;
           strSensorInfo.hCamera = camera_Handle;
           
           err = PCO_Convert_Lib.PCO_ConvertCreate(ref color_Handle, ref strSensorInfo, PCO_COLOR_CONVERT);
           
           if (err != 0)
           {
               color_Handle = IntPtr.Zero;
           }
           return err;
       }

       /// <summary>
       /// Remembers parent for later reopening by use_color and use_bw, closes the dialog of the
       /// other mode, then opens the dialog for the current mode at the position set by DlgPos.
       /// </summary>
       public int Open_Dlg(IntPtr parent_in)
       {
           int err = 0;

           parent = parent_in;

            if (docolor)
            {
                if (bwdlg_Handle != IntPtr.Zero)
                {
                    PCO_Convert_Lib.PCO_CloseConvertDialog(bwdlg_Handle);
                    bwdlg_Handle = IntPtr.Zero;
                }

                // If CreateColor has not succeeded, color_Handle is still zero when it is handed
                // to the dialog here.
                err = PCO_Convert_Lib.PCO_OpenConvertDialog(ref coldlg_Handle, parent, "Convert Dialog Color", MSG_DIA_COL, color_Handle, dlgpos_x, dlgpos_y);
            }
            else
            {
                if (coldlg_Handle != IntPtr.Zero)
                {
                    PCO_Convert_Lib.PCO_CloseConvertDialog(coldlg_Handle);
                    coldlg_Handle = IntPtr.Zero;
                }

                err = PCO_Convert_Lib.PCO_OpenConvertDialog(ref bwdlg_Handle, parent, "Convert Dialog BW", MSG_DIA_BW, bw_Handle, dlgpos_x, dlgpos_y);
            }
             return err;
       }

       /// <summary>
       /// Closes both dialogs; each handle is cleared whether or not its window still exists, and
       /// the result is that of the last close actually called, or 0.
       /// </summary>
       public int Close_Dlg()
       {
           int err = 0;
           int hwnd, status;
           if (bwdlg_Handle != IntPtr.Zero)
            {
                hwnd = status = 0;
                PCO_Convert_Lib.PCO_GetStatusConvertDialog(bwdlg_Handle, ref hwnd, ref status);
                // A zero hwnd means the window is already gone, so only the stored handle is
                // cleared.
                if (hwnd != 0) err = PCO_Convert_Lib.PCO_CloseConvertDialog(bwdlg_Handle);
                bwdlg_Handle = IntPtr.Zero;
            }
           if (coldlg_Handle != IntPtr.Zero)
            {
                hwnd = status = 0;
                PCO_Convert_Lib.PCO_GetStatusConvertDialog(coldlg_Handle, ref hwnd, ref status);
                if (hwnd != 0) err = PCO_Convert_Lib.PCO_CloseConvertDialog(coldlg_Handle);
                coldlg_Handle = IntPtr.Zero;
            }
            return err;
       }
       /// <summary>
       /// Black-and-white half of Close_Dlg, used by use_color before it reopens a dialog in colour
       /// mode.
       /// </summary>
       public int Close_Dlg_BW()
       {
           int err = 0;
           int hwnd, status;
           hwnd = status = 0;
           if (bwdlg_Handle != IntPtr.Zero)
           {
               PCO_Convert_Lib.PCO_GetStatusConvertDialog(bwdlg_Handle, ref hwnd, ref status);
               if (hwnd != 0) err = PCO_Convert_Lib.PCO_CloseConvertDialog(bwdlg_Handle);
               bwdlg_Handle = IntPtr.Zero;
           }
           return err;
       }

       /// <summary>
       /// Colour half of Close_Dlg, used by use_bw before it reopens a dialog in black-and-white
       /// mode.
       /// </summary>
       public int Close_Dlg_Col()
       {
           int err = 0;
           int hwnd, status;
           hwnd = status = 0;
           if (coldlg_Handle != IntPtr.Zero)
           {
               PCO_Convert_Lib.PCO_GetStatusConvertDialog(coldlg_Handle, ref hwnd, ref status);
               if (hwnd != 0) err = PCO_Convert_Lib.PCO_CloseConvertDialog(coldlg_Handle);
               coldlg_Handle = IntPtr.Zero;
           }
           return err;
       }

       /// <summary>
       /// Checks only whether a handle is stored for the current mode, not whether its window still
       /// exists.
       /// </summary>
       public bool IsDlgOpen()
       {
           if (docolor)
           {
               if (coldlg_Handle != IntPtr.Zero) return true;
           }
           else
           {
               if (bwdlg_Handle != IntPtr.Zero) return true;
           }
           return false;
       }

       /// <summary>
       /// Negative coordinates fall back to 100, so (-5, 300) gives (100, 300); the position
       /// applies to the next Open_Dlg.
       /// </summary>
       public void DlgPos(Int32 xpos, Int32 ypos)
       {
           if (xpos >= 0) dlgpos_x = xpos;
           else dlgpos_x = 100;
           if (ypos >= 0) dlgpos_y = ypos;
           else dlgpos_y = 100;
       }
       /// <summary>
       /// Pulls the dialog's settings into the black-and-white handle, then reads its display
       /// settings and writes them back; the result is the code of the last call.
       /// </summary>
       public int Get_and_Set_BW()
       {
           int err = 0;
           PCO_ConvertStructures.PCO_Display strDisplay = new PCO_ConvertStructures.PCO_Display();

           strDisplay.wSize = (UInt16)Marshal.SizeOf(strDisplay); 
           err = PCO_Convert_Lib.PCO_GetConvertDialog(bwdlg_Handle, bw_Handle);
           err = PCO_Convert_Lib.PCO_ConvertGetDisplay(bw_Handle, ref strDisplay);
           err = PCO_Convert_Lib.PCO_ConvertSetDisplay(bw_Handle, ref strDisplay);
           return err;
       }
       /// <summary>
       /// Colour counterpart of Get_and_Set_BW, using coldlg_Handle and color_Handle.
       /// </summary>
       public int Get_and_Set_Col()
       {
        int err = 0;
        PCO_ConvertStructures.PCO_Display strDisplay = new PCO_ConvertStructures.PCO_Display();

        strDisplay.wSize = (UInt16)Marshal.SizeOf(strDisplay);
        err = PCO_Convert_Lib.PCO_GetConvertDialog(coldlg_Handle, color_Handle);
        err = PCO_Convert_Lib.PCO_ConvertGetDisplay(color_Handle, ref strDisplay);
        err = PCO_Convert_Lib.PCO_ConvertSetDisplay(color_Handle, ref strDisplay);
        return err;
       }

       /// <summary>
       /// Applies the same scale range to both conversion handles and refreshes any open dialog;
       /// for example Set(0, 4095) gives both handles iScale_min 0 and iScale_max 4095.
       /// </summary>
       public int Set(Int32 min,Int32 max)
       {
            int err = 0;
            PCO_ConvertStructures.PCO_Display strDisplay = new PCO_ConvertStructures.PCO_Display();

            strDisplay.wSize = (UInt16)Marshal.SizeOf(strDisplay);

            // Reading the current display first keeps every other display field unchanged when
            // only the scale limits are written.
            err = PCO_Convert_Lib.PCO_ConvertGetDisplay(color_Handle, ref strDisplay);
            strDisplay.iScale_min = min;
            strDisplay.iScale_max = max;
            err = PCO_Convert_Lib.PCO_ConvertSetDisplay(color_Handle, ref strDisplay);
            if (coldlg_Handle != IntPtr.Zero)
            {
                err = PCO_Convert_Lib.PCO_SetConvertDialog(coldlg_Handle, color_Handle);
            }

            // The same struct is reused, and this read refills it from the black-and-white handle
            // before its limits are set.
            err = PCO_Convert_Lib.PCO_ConvertGetDisplay(bw_Handle, ref strDisplay);
            strDisplay.iScale_min = min;
            strDisplay.iScale_max = max;
            err = PCO_Convert_Lib.PCO_ConvertSetDisplay(bw_Handle, ref strDisplay);
            if (bwdlg_Handle != IntPtr.Zero)
            {
                err = PCO_Convert_Lib.PCO_SetConvertDialog(bwdlg_Handle, bw_Handle);
            }
            return err;
       }

       /// <summary>
       /// Only acts in colour mode; in black-and-white mode it returns 0 without touching any
       /// handle.
       /// </summary>
       unsafe public int WhiteBalance(ushort* bufin)
       {
        int err = 0;
        if (docolor)
        {
            Int32 color_temp, tint;
            // Starting values passed in by reference; the native call replaces them with the
            // computed balance.
            color_temp = tint = 50;
            PCO_ConvertStructures.PCO_Display strDisplay = new PCO_ConvertStructures.PCO_Display();

            strDisplay.wSize = (UInt16)Marshal.SizeOf(strDisplay);

            // Samples the image with a 20-pixel border removed: at 640 by 480 the area runs from
            // (20, 20) to (620, 460).
            err = PCO_Convert_Lib.PCO_GetWhiteBalance(color_Handle, ref color_temp, ref tint, 0, width, height, bufin, 20, 20, width-20, height-20);
            // The display and the open colour dialog are updated only when the measurement
            // succeeded.
            if (err == 0)
            {
                err = PCO_Convert_Lib.PCO_ConvertGetDisplay(color_Handle, ref strDisplay);
                strDisplay.iColor_temp = color_temp;
                strDisplay.iColor_tint = tint;
                err = PCO_Convert_Lib.PCO_ConvertSetDisplay(color_Handle, ref strDisplay);
                if (coldlg_Handle != IntPtr.Zero)
                {
                    err = PCO_Convert_Lib.PCO_SetConvertDialog(coldlg_Handle, color_Handle);
                }
            }
        }
        return err;
       }

       /// <summary>
       /// Uses the size last given to set_sizes, so bufin and bufout must match those dimensions.
       /// </summary>
       unsafe public void Convert(ushort* bufin, byte* bufout)
       {
           Convert(width, height, bufin, bufout); 
       }

       /// <summary>
       /// Native result codes are not returned, so a failed conversion is silent to the caller.
       /// </summary>
       unsafe public void Convert(int Width,int Height,ushort* bufin, byte* bufout)
       {
        int mode = 0;

        // No output depth chosen yet, so nothing is written to bufout.
        if (bpp_out == 0) return;
        // Only the 32-bit case sets the RGB32 flag; 24-bit output keeps mode 0.
        if (bpp_out == 32) mode |= CONVERT_MODE_OUT_RGB32;

        if (docolor)
        {
            // The colour path does not push data to the colour dialog here; SetDialogData does
            // that.
            PCO_Convert_Lib.PCO_Convert16TOCOL(color_Handle, mode, 0, Width, Height, bufin, bufout);
        }
        else
        {
            // The 8-bit conversion always gets mode 0; 24 and 32 bits go through the 24-bit call,
            // with the RGB32 flag selecting 32-bit output.
            if (bpp_out == 8) PCO_Convert_Lib.PCO_Convert16TO8(bw_Handle, 0, 0, Width, Height, bufin, bufout);
            else PCO_Convert_Lib.PCO_Convert16TO24(bw_Handle, mode, 0, Width, Height, bufin, bufout);
            // Keeps an open black-and-white dialog showing the frame just converted.
            if (bwdlg_Handle != IntPtr.Zero)
            {
                PCO_Convert_Lib.PCO_SetDataToDialog(bwdlg_Handle, Width, Height, bufin, bufout);
            }
        }
       }

       /// <summary>
       /// Copies the output image into imagedata and hands it with the raw frame to the dialog of
       /// the current mode, if one is open.
       /// </summary>
       public unsafe void SetDialogData(IntPtr bufin, IntPtr bufout)
       {
           // Pins imagedata so its address stays valid during the native call.
           fixed (byte* data = imagedata)
           {
               // Copies imagedata.Length bytes, so bufout must hold at least the size set_sizes
               // allocated for the current width, height and depth.
               Marshal.Copy(bufout, imagedata, 0, imagedata.Length);
               if (docolor)
               {
                   if (coldlg_Handle != IntPtr.Zero)
                   {
                       PCO_Convert_Lib.PCO_SetDataToDialog(coldlg_Handle, width, height, (ushort*)bufin, data);
                   }
               }
               else
               {
                   if (bwdlg_Handle != IntPtr.Zero)
                   {
                       PCO_Convert_Lib.PCO_SetDataToDialog(bwdlg_Handle, width, height, (ushort*)bufin, data);
                   }
               }
           }
       }



       /// <summary>
       /// Switches to colour only if CreateColor has succeeded; otherwise the mode is left
       /// unchanged.
       /// </summary>
       public void use_color()
       {
           if (color_Handle != IntPtr.Zero)
           {
               docolor = true;
               if (bwdlg_Handle != IntPtr.Zero)
               {
                   int hwnd,status;
                   hwnd = status = 0;
                   PCO_Convert_Lib.PCO_GetStatusConvertDialog(bwdlg_Handle, ref hwnd, ref status);
                   // An existing black-and-white window is replaced by a colour dialog, because
                   // Open_Dlg now sees docolor set.
                   if (hwnd != 0)
                   {
                       Close_Dlg_BW();
                       Open_Dlg(parent);
                   }
               }
           }
       }

       /// <summary>
       /// Always switches to black-and-white, and replaces an existing colour window with a
       /// black-and-white dialog.
       /// </summary>
       public void use_bw()
       {
           docolor = false;
           if (coldlg_Handle != IntPtr.Zero)
           {
               int hwnd, status;
               hwnd = status = 0;
               PCO_Convert_Lib.PCO_GetStatusConvertDialog(coldlg_Handle, ref hwnd, ref status);
               if (hwnd != 0)
               {
                   Close_Dlg_Col();
                   Open_Dlg(parent);
               }
           }
       }

       /// <summary>
       /// Any depth other than 8, 24 or 32 is ignored and leaves bpp_out and the buffer unchanged.
       /// </summary>
       public void set_bpp(Int32 bpp)
       {
           switch (bpp)
           {
               case 8:
                   break;
               case 24:
                   break;
               case 32:
                   break;
               default:
                   return;
           }
           bpp_out = bpp;
           // Reallocates imagedata for the new depth at the current size.
           set_sizes(width, height);
       }

       /// <summary>
       /// imagedata is sized only for the current bpp_out. The constructor calls this while bpp_out
       /// is still 0, so nothing is allocated then; set_bpp calls it again for the new depth.
       /// </summary>
       public void set_sizes(Int32 Width,Int32 Height)
       {
           width = Width;
           height = Height;
           // Grey output uses one byte per pixel: 640 by 480 gives 307200 bytes.
           if (bpp_out == 8)
           {
               imagedata = new byte[width * height];
           }
           if (bpp_out == 24)
           {
               // The next three lines compute width mod 4, which is the number of bytes that pads
               // a row of width * 3 bytes to a multiple of 4. For example, width 641 gives
               // 641/4*4 = 640, so dummy is 1 and the buffer is (1923 + 1) * height bytes.
               Int32 dummy = width / 4;
               dummy = dummy * 4;
               dummy = width - dummy;  // check for 4 bytes alignement
               imagedata = new byte[(width * 3 + dummy) * height];
           }
           // 32-bit output uses four bytes per pixel with no row padding: 640 by 480 gives 1228800
           // bytes.
           if (bpp_out == 32)
           {
               imagedata = new byte[width * height * 4];
           }
       }
   }
}

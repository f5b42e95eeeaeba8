using System;

namespace TALTAVIA
{
    /// <summary>
    /// Encapsulating SYSALIO pf_cam.dll
    /// </summary>
    public class SYSALIOCamera
    {
        #region Constructor
        /// <summary>
        /// create a SYSALIOCamera object
        /// </summary>
        public SYSALIOCamera()
        {
            // This gives ArmCamera usable values even if GetCameraSettings is never called.
            SetDefaultValues();
        }
        #endregion

        #region Accessors
        /// <summary>
        /// get the library name
        /// </summary>
        /// <returns></returns>
        public string GetLibname()
        {
            return SYSALIO_SDK_LibWrapper.camlib_name;
        }
        #endregion

        #region Operators 
        /// <summary>
        /// Open given camera number
        /// </summary>
        /// <param name="number">the camera number</param>
        /// <returns>error code</returns>
        public uint Open(int number)
        {
            uint err = 0;
            IntPtr hdriver = new IntPtr();


            err = SYSALIO_SDK_LibWrapper.InitBoard(number, ref hdriver);
            errmsg.ShowSYSALIOError("InitBoard", err);
            if (err == 0)
            {
                // The handle is stored only on success. The CCD type query below still runs on
                // whatever handle is current.
                boardNum = number;
                cameraHandle = hdriver;
            }

            // get camera type (CCD or CMOS?)
            SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_CCDTYPE, ref ccdtype);

            return err;
        }

        /// <summary>
        /// Close actually opened camera
        /// </summary>
        /// <returns>error code</returns>
        public uint Close()
        {
            // The driver takes the handle by reference. The handle is cleared only when CloseBoard
            // reports success.
            uint err = SYSALIO_SDK_LibWrapper.CloseBoard(ref cameraHandle);
            errmsg.ShowSYSALIOError("CloseBoard", err);
            if (err == 0)
            {
                cameraHandle = IntPtr.Zero;
            }
            return err;
        }

        /// <summary>
        /// Informs about type of camera, Video or Async and the actual exposure time
        /// </summary>
        /// <param name="desc">the string with informations about the camera and its settings</param>
        /// <returns>error code</returns>
        public uint GetDescription(ref string desc)
        {
            uint err;
            int val = 0;

            desc = "";

            desc = desc + "Camera:" + Environment.NewLine;

            err = SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_CCDTYPE, ref val);
            if (err == 0)
            {
                desc = desc + "Type ";
                // For example, val 33 is shown as "0x21".
                desc = desc + "0x" + string.Format("{0:X02}", val);
                desc = desc + ": ";
                // Each sensor pair differs only in bit 0, the colour flag tested below, so 33
                // prints HiRes and Color. Unknown types print no name but still get the colour
                // check.
                switch (val)
                {
                    case 0:
                    case 1:                        // --- ICX074 parallel
                        desc = desc + " VGA ICX074 ";
                        break;
                    case 8:
                    case 9:                        // --- ICX414 parallel
                        desc = desc + " VGA ICX414 ";
                        break;
                    case 16:
                    case 17:                       // --- SVGA ICX085 parallel
                        desc = desc + " SVGA ICX085 ";
                        break;
                    case 32:
                    case 33:                       // --- HiRes ICX205 parallel
                        desc = desc + " HiRes ICX0205 ";
                        break;
                    case 96:
                    case 97:                        // --- QE ICX285 parallel
                        desc = desc + " QE ICX285 ";
                        break;
                    default:
                        break;
                }

                if ((val & 1) == 1)
                {
                    desc = desc + " Color ";
                }
                desc = desc + Environment.NewLine;
            }
            // Each later query runs only if all earlier ones succeeded, so the returned code is
            // the first failure.
            if (err == 0)
            {
                err = SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_EXTMODE, ref val);
                if (err == 0)
                {
                    if ((val & 1) == 1)
                    {
                        desc = desc + "Feature: Double Shutter";
                        desc = desc + Environment.NewLine;
                    }
                }

            }
            if (err == 0)
            {
                err = SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_CCDXSIZE, ref val);
                if (err == 0)
                {
                    // The x size is kept as text because val is reused for the y query.
                    string xsize = string.Format("{0}", val);
                    err = SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_CCDYSIZE, ref val);
                    if (err == 0)
                    {
                        string ysize = string.Format("{0}", val);
                        desc = desc + "Resolution: ";
                        desc = desc + xsize;
                        desc = desc + " x ";
                        desc = desc + ysize;
                        desc = desc + Environment.NewLine;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// Start the camera
        /// </summary>
        /// <returns>error code</returns>
        public uint Start()
        {
            uint err;

            err = SYSALIO_SDK_LibWrapper.StartCamera(cameraHandle);
            errmsg.ShowSYSALIOError("StartCamera", err);

            return err;
        }

        /// <summary>
        /// Stops the camera
        /// </summary>
        /// <returns>error code</returns>
        public uint Stop()
        {
            uint err;

            err = SYSALIO_SDK_LibWrapper.StopCamera(cameraHandle);
            errmsg.ShowSYSALIOError("StopCamera", err);

            return err;
        }

        /// <summary>
        /// default setup for camera
        /// </summary>
        public void SetDefaultValues()
        {
            explevel = 0;
            gain = 0;
            offset = 0;
            shift = 0;
            mode = VIDEO | SW_TRIGGER;
            bit_pix = 12;
            // A stored 0 means binning 1 (see HorizontalBinning).
            hbin = vbin = 0;
            // Video times are in ms and async times in µs, so both defaults equal 10 ms.
            exptime_video = 10;         // = 10ms
            exptime_async = 10000;      // = 10000µs
            exptime = 10;               // default = 10ms
        }

        /// <summary>
        /// get actual camera settings
        /// </summary>
        /// <returns>error code</returns>
        public uint GetCameraSettings()
        {
            // get actual camera modus and trigger set
            uint err = SYSALIO_SDK_LibWrapper.GetMode(cameraHandle, ref mode, ref explevel, ref exptime,
                                      ref hbin, ref vbin, ref gain, ref offset, ref bit_pix, ref shift);
            errmsg.ShowSYSALIOError("Get_Mode", err);

            // The driver's exposure time is copied into the field for the reported mode, so the
            // Exptime getters follow the camera.
            if ((mode & 0xF0) == ASYNC) exptime_async = exptime;
            if ((mode & 0xF0) == VIDEO) exptime_video = exptime;

            return err;
        }

        /// <summary>
        /// set given values for camera
        /// </summary>
        /// <returns></returns>
        public uint ArmCamera()
        {
            uint err;

            // Exptime is 0 only when the mode bits match neither VIDEO nor ASYNC. In that case the
            // last exptime is sent unchanged.
            if (Exptime != 0) exptime = Exptime;

            err = SYSALIO_SDK_LibWrapper.SetMode(cameraHandle, mode, explevel, exptime,
                                             hbin, vbin, gain, offset, bit_pix, shift);
            errmsg.ShowSYSALIOError("SetMode", err);

            return err;
        }

        /// <summary>
        /// gives an trigger signal
        /// </summary>
        /// <returns></returns>
        public uint SendTrigger()
        {
            uint err = 0;

            // is trigger mode selected?
            if ((mode & 1) == 1)
            {
                // Bit 0 is SW_TRIGGER. In HW trigger mode nothing is sent and 0 is returned.
                err = SYSALIO_SDK_LibWrapper.TriggerCamera(cameraHandle);
                errmsg.ShowSYSALIOError("TriggerCamera", err);
            }

            return err;
        }

        /// <summary>
        /// cancel all open (allocated) buffers
        /// </summary>
        /// <returns></returns>
        public uint CancelBuffers()
        {
            uint err = 0;

            err = SYSALIO_SDK_LibWrapper.RemoveAllBuffers(cameraHandle);
            errmsg.ShowSYSALIOError("RemoveAllBuffers", err);

            return err;
        }

        /// <summary>
        /// get an image or picture from camera
        /// send a trigger and actually awaiting picture
        /// </summary>
        /// <param name="buf">result buffer for awaiting picture</param>
        /// <returns>error code</returns>
        public uint GetImage(SYSALIOBuffer buf)
        {
            uint err = 0;

            // A stopped camera returns the same code as the status failures below, and the buffer
            // is not touched.
            if (!IsRunning)
            {
                return 0x80004000;
            }

            System.Threading.ManualResetEvent waiter = buf.Picevent;

            // add buffer into list
            err = buf.Add();
            if (err != 0)
            {
                return err;
            }

            // send trigger signal
            err = SendTrigger();

            // In default video mode the wait is 1000 + 10 = 1010 ms. Whether an image arrived is
            // judged from buf.Status, not from WaitOne's result.
            waiter.WaitOne(ima_timeout + Exptime_ms);

            // Success needs bits 12 to 15 clear and bit 1 set in the buffer status.
            if ((buf.Status & 0xF000) != 0)
            {
                return 0x80004000;
            }
            if ((buf.Status & 2) == 0)
            {
                return 0x80004000;
            }
            return err;
        }

        /// <summary>
        /// parameter for camera's timeout behaviour
        /// </summary>
        /// <param name="timeout">timeout in ms</param>
        public void SetImageTimeout(Int32 timeout)
        {
            // The value is in ms and is added to Exptime_ms in GetImage.
            ima_timeout = timeout;
        }
        #endregion

        #region Properties
        /// <summary>
        /// shows state of camera running
        /// </summary>
        public bool IsRunning
        {
            get
            {
                int status = 0;
                // The return code is ignored. If the query fails, status stays 0 and the property
                // reads false.
                SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_BOARD_STATUS, ref status);
                if ((status & 1) == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// checks if camera is a color camera
        /// </summary>
        public bool IsColor
        {
            get
            {
                // Bit 0 of the type read in Open is the colour flag.
                if ((ccdtype & 1) == 1) return true;
                return false;
            }
        }

        /// <summary>
        /// x - size of camera
        /// </summary>
        public int CCDSize_X
        {
            get
            {
                int val = 0;
                // Returns 0 when the query fails, so callers cannot tell a failure from a zero
                // size.
                if (SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_CCDXSIZE, ref val) == 0)
                {
                    return val;
                }

                return 0;
            }
        }

        /// <summary>
        /// y - size of camera
        /// </summary>
        public int CCDSize_Y
        {
            get
            {
                int val = 0;
                if (SYSALIO_SDK_LibWrapper.GetBoardVal(cameraHandle, PCC_VAL_CCDYSIZE, ref val) == 0)
                {
                    return val;
                }

                return 0;
            }
        }

        /// <summary>
        /// Get / set Mode of camera (Usually VIDEO or ASYNC)
        /// </summary>
        public int Mode
        {
            // The getter gives 0x30 (VIDEO) or 0x10 (ASYNC) for valid modes, without the trigger
            // bit.
            get { return (mode & 0x30); }
            set
            {
                if (((value & 0xF0) != VIDEO) && ((value & 0xF0) != ASYNC))
                {
                    throw new ArgumentOutOfRangeException("Mode");
                }
                // This clears bits 4 to 7 and keeps the trigger bit, e.g. 0x31 set to ASYNC
                // becomes 0x11. Bits above 15 are cleared as well.
                mode &= 0xFF0F;
                mode |= (value & 0x30);
            }
        }

        /// <summary>
        /// Get / set Trigger of CCD or CMOS camera
        /// </summary>
        public int TriggerMode
        {
            get { return (mode & 1); }
            set
            {
                if (((value & 0xF) != SW_TRIGGER) && ((value & 0xF) != HW_TRIGGER))
                {
                    throw new ArgumentOutOfRangeException("Trigger");
                }

                // This clears bit 0, e.g. 0x31 set to HW_TRIGGER becomes 0x30. Bits above 15 are
                // also cleared.
                mode &= 0xFFFE;

                mode |= (value & 1);
            }
        }

        /// <summary>
        /// Get / set exposure time of camera using modus
        /// </summary>
        public int Exptime
        {
            get
            {
                // The value is in the unit of the current mode: ms for VIDEO, µs for ASYNC.
                if ((mode & 0xF0) == VIDEO)
                {
                    return exptime_video;
                }
                else if ((mode & 0xF0) == ASYNC)
                {
                    return exptime_async;
                }
                return 0;
            }
            set
            {
                if ((mode & 0xF0) == VIDEO)
                {
                    // VIDEO accepts 1 to 65535 ms and ASYNC accepts 10 to 65535 µs. A mode
                    // matching neither stores nothing.
                    if ((value < 1) || (value > 0xFFFF))
                    {
                        throw new ArgumentOutOfRangeException("Exptime");
                    }
                    exptime_video = value;
                }
                else if ((mode & 0xF0) == ASYNC)
                {
                    if ((value < 10) || (value > 0xFFFF))
                    {
                        throw new ArgumentOutOfRangeException("Exptime");
                    }
                    exptime_async = value;
                }
            }
        }

        /// <summary>
        /// Get / set exposure time of camera in milliseconds
        /// </summary>
        public int Exptime_ms
        {
            get
            {
                if ((mode & 0xF0) == VIDEO)
                {
                    return exptime_video;
                }
                else if ((mode & 0xF0) == ASYNC)
                {
                    // Integer division: 10000 µs gives 10 ms, and 999 µs gives 0.
                    return (exptime_async / 1000);
                }
                return 0;
            }
            set
            {
                if ((mode & 0xF0) == VIDEO)
                {
                    if ((value < 1) || (value > 0xFFFF))
                    {
                        throw new ArgumentOutOfRangeException("Exptime");
                    }
                    exptime_video = value;
                }
                else if ((mode & 0xF0) == ASYNC)
                {
                    // The limit of 65 keeps the µs value within 65535, since 65 × 1000 = 65000 and
                    // 66 would overflow it.
                    if ((value < 1) || (value > 65))
                    {
                        throw new ArgumentOutOfRangeException("Exptime");
                    }
                    exptime_async = value * 1000;
                }
            }
        }

        /// <summary>
        /// read only
        /// </summary>
        public int Exptime_V { get { return exptime_video; } }

        /// <summary>
        /// read only
        /// </summary>
        public int Exptime_A { get { return exptime_async; } }

        /// <summary>
        /// horizontal binning: interpolation is not supported
        /// </summary>
        public int HorizontalBinning
        {
            get
            {
                // A driver value of 1 means binning 2. Any other value reads as 1.
                if (hbin == 1)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                // Only 1 and 2 are accepted. They are stored as driver values 0 and 1.
                if (value == 1)
                {
                    hbin = 0;
                }
                else if (value == 2)
                {
                    hbin = 1;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("HorizontalBinning");
                }
            }
        }

        /// <summary>
        /// vertical binning: interpolation is not supported
        /// </summary>
        public int VerticalBinning
        {
            get
            {
                if (vbin == 1)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                if (value == 1)
                {
                    vbin = 0;
                }
                else if (value == 2)
                {
                    vbin = 1;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("VerticalBinning");
                }
            }
        }
        #endregion

        #region Attributes
        // camera settings
        private int boardNum;       // board number
        private int ccdtype;        // CCD or CMOS camera
        private int mode;           // camera mode register

        #region Async or Video camera
        /// <summary>
        /// VIDEO contains ASYNC's bit 0x10, so both are always compared after masking with 0xF0,
        /// never tested bit by bit.
        /// </summary>
        public static int VIDEO = 0x30;
        public static int ASYNC = 0x10;
        #endregion

        #region Trigger modes
        public static int SW_TRIGGER = 0x0001;
        public static int HW_TRIGGER = 0x0000;
        #endregion

        private int explevel;   // camera exposure level     (legacy mode)
        /// <summary>
        /// This is the value sent by SetMode. ArmCamera refreshes it from the per-mode field first.
        /// </summary>
        private int exptime;    // actual camera exposure time
        private int hbin;       // actual horizontal binning
        private int vbin;       // actual vertical binning
        private int gain;       // custom gain register
        private int offset;     // gamma offset              (used for VGA cameras only)
        private int bit_pix;    // actual A/D conversion bit pixel resolution
        private int shift;      // digital image alignment   (legacy mode)

        // camera constants
        public static int PCC_VAL_BOARD_INFO = 0;
        public static int PCC_VAL_BOARD_STATUS = 1;
        public static int PCC_VAL_CCDXSIZE = 2;
        public static int PCC_VAL_CCDYSIZE = 3;
        public static int PCC_VAL_MODE = 4;
        public static int PCC_VAL_EXPTIME = 5;
        public static int PCC_VAL_EXPLEVEL = 6;
        public static int PCC_VAL_BINNING = 7;
        public static int PCC_VAL_AGAIN = 8;
        public static int PCC_VAL_BITPIX = 9;
        public static int PCC_VAL_SHIFT = 10;
        public static int PCC_VAL_OFFSET = 11;
        public static int PCC_VAL_LASTEXP = 12;
        public static int PCC_VAL_EXTMODE = 13;
        public static int PCC_VAL_CCDTYPE = 14;

        #region exposure times setting
        // exposure times of camera depending on modus
        private int exptime_video;
        private int exptime_async;
        #endregion
        #endregion

        #region Instances
        SYSALIO_ERROR.SYSALIOErrorMsg errmsg = new SYSALIO_ERROR.SYSALIOErrorMsg();
        /// <summary>
        /// The handle is zero until Open succeeds and is reset to zero by a successful Close.
        /// </summary>
        public IntPtr cameraHandle = new IntPtr(0);
        #endregion

        #region Variables
        private Int32 ima_timeout = 1000;
        #endregion
    }
}

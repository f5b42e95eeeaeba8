/*
 * Declares the constants, name tables, fixed-layout structures and P/Invoke entry points for
 * working with a camera board through the native sen_cam library. Control starts at initboard,
 * which writes a driver handle into the caller's IntPtr. Every later call in SYSALIO_SENSDK_LIB
 * takes that handle by value, until closeboard receives it by reference. The structures are passed
 * by ref to the GET_* functions, which fill them in place, and their sequential Pack = 1 layouts
 * fix every field offset. Each import returns a UInt32 from the native side that no code here
 * checks or interprets.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SYSALIO
{
    public class SYSALIO_SencamStructures
    {
        /// <summary>
        /// Sets the length of the inline tab array in CAM_SETTINGS: 400 ints, so 1600 bytes sit
        /// inside the struct rather than behind a pointer.
        /// </summary>
        private const int MAXTAB = 400;

        /// <summary>
        /// Sets the element count of the strTimeLimits array in SC_Camera_Description, so 16
        /// entries of 28 bytes take 448 bytes inline.
        /// </summary>
        public const int SC_DESC_LIMITS_NUM = 16;
        /// <summary>
        /// Sets the number of UInt16 entries in wBinVertTab (16 entries, 32 bytes).
        /// </summary>
        public const int SC_DESC_VERTTAB_NUM = 16;
        /// <summary>
        /// Sets the number of UInt16 entries in wBinHorzTab (4 entries, 8 bytes).
        /// </summary>
        public const int SC_DESC_HORZTAB_NUM = 4;

        /// <summary>
        /// Indexed by the cam_typ number, so each constant below (NOCAM 0 to FASTEXPQE 8) gives its
        /// own name.
        /// </summary>
        public static string[] CAMTYPE_NAMES = new string[]{
                        "No camera",
                        "Fast Exposure",
                        "Long Exposure",
                        "OEM",
                        "TEST",
                        "DICAM PRO",
                        "Long Exposure special",
                        "Long Exposure QE",
                        "Fast Exposure QE"
                        };

        /// <summary>
        /// Indexed directly by a sensor code such as the CCD constants below:
        /// CCDTYPE_NAMES[CCD285QE] is CCDTYPE_NAMES[17], which is "CCD285QE". Codes with no name
        /// map to a single space, for example 6, 7 and 8. The table ends at index 40, so a code
        /// above 40 (or below 0) throws IndexOutOfRangeException instead of returning a blank.
        /// </summary>
        public static string[] CCDTYPE_NAMES = new string[]{
                        " ",                            // 0
                        "CCD74 ",                       // 1
                        "CCD74 Color",                  // 2
                        "CCD85 ",                       // 3
                        "CCD85 Color",                  // 4
                        "CCD85 special",                // 5
                        " ",                            // 6
                        " ",                            // 7
                        " ",                            // 8                   
                        "CCD205Q",                      // 9
                        "CCD205QS",                     // 10
                        "CCD205F",                      // 11                   
                        " ",                            // 12
                        " ",                            // 13
                        " ",                            // 14
                        " ",                            // 15
                        " ",                            // 16                   
                        "CCD285QE",                     // 17
                        "CCD285QE Color",               // 18
                        " ",                            // 19
                        " ",                            // 20
                        "CCD285CT",                     // 21                   
                        " ",                            // 22
                        "CCD285QEF",                    // 23
                        "CCD285QEF Color",              // 24
                        "CCD285QED",                    // 25
                        "CCD285QED Color",              // 26
                        " ",                            // 27
                        " ",                            // 28
                        " ",                            // 29
                        " ",                            // 30
                        " ",                            // 31
                        " ",                            // 32
                        "CCDTIEM285",                   // 33
                        " ",                            // 34
                        "CCDE2V97",                     // 35
                        " ",                            // 36
                        "CCDTIUV285",                   // 37
                        " ",                            // 38
                        "CCDTIUG285",                   // 39
                        " "                             // 40
                        };

        /// <summary>
        /// Camera type codes that match the positions in CAMTYPE_NAMES: CAMTYPE_NAMES[LONGEXPQE]
        /// reads index 7 and yields "Long Exposure QE".
        /// </summary>
        public const int NOCAM = 0;
        public const int FASTEXP = 1;
        public const int LONGEXP = 2;
        public const int OEM = 3;
        public const int TEST = 4;
        public const int DICAM = 5;
        public const int LONGEXPI = 6;
        public const int LONGEXPQE = 7;
        public const int FASTEXPQE = 8;

        /// <summary>
        /// The submode groups that follow reuse the same small numbers (DOUBLE and VIDEO are both
        /// 1, QE_FAST equals FASTEXPQE at 8), so a bare value cannot show which group it belongs
        /// to.
        /// </summary>
        public const int M_LONG = 0;
        public const int M_FAST = 1;
        public const int M_DICAM = 5;

        public const int NORMALFAST = 0;
        public const int DOUBLE = 1;
        public const int DOUBLEL = 2;
        public const int FMODU = 3;
        public const int TRIPLE = 4;
        public const int CYCLE = 5;
        public const int ABB = 6;
        public const int QUAD = 7;
        public const int QUADT = 8;
        public const int QUADL = 9;

        public const int NORMALLONG = 0;
        public const int VIDEO = 1;
        public const int MECHSHUT = 2;
        public const int MECHSHUTV = 3;
        public const int BINNING32 = 4;
        public const int FASTFRAME = 5;
        public const int DOUBLELONG = 6;

        public const int QE_FAST = 8;
        public const int QE_DOUBLE = 9;

        public const int ASYNC_INT = 16;
        public const int ASYNC_INT_D = 17;
        public const int ASYNC_EXT = 18;
        public const int ASYNC_EXT_D = 19;

        public const int EM_FAST = 20;
        public const int EM_FAST_V = 21;
        public const int EM_FAST_M = 22;
        public const int EM_FAST_MV = 23;

        public const int DPSINGLE = 0;
        public const int DPMULTI = 1;
        public const int DPDOUBLE = 2;

        /// <summary>
        /// Sensor codes, each one an index into CCDTYPE_NAMES. All of them lie between 1 and 39,
        /// inside the table's 41 entries.
        /// </summary>
        public const int CCD74 = 1;
        public const int CCD74C = 2;
        public const int CCD85 = 3;
        public const int CCD85C = 4;
        public const int CCD85i = 5;
        public const int CCD205Q = 9;
        public const int CCD205QS = 10;
        public const int CCD205F = 11;
        public const int CCD285QE = 17;
        public const int CCD285QEC = 18;
        public const int CCD285CT = 21;
        public const int CCD285QEF = 23;
        public const int CCD285QEFC = 24;
        public const int CCD285QED = 25;
        public const int CCD285QEDC = 26;
        public const int CCDTIEM285 = 33;
        public const int CCDE2V97 = 35;
        public const int CCDTIUV285 = 37;
        public const int CCDTIUG285 = 39;

        public const int CAM_STOPPED = 255;
        public const int CAM_CONT = 0;
        public const int CAM_SINGLE = 4;

        /// <summary>
        /// Has Pack = 1, so no padding is inserted. Nine ints follow the handle, which makes the
        /// struct 40 bytes in a 32-bit process and 44 bytes in a 64-bit one, because IntPtr changes
        /// size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct CAM_PARAM
        {
            public IntPtr hdriver;
            public int boardnr;
            public int boardtyp;
            public int boardrev;
            public int cam_typ;
            public int cam_ccd;
            public int cam_id;
            public int ccdwidth;
            public int ccdheight;
            public int bit_pix;
        }

        /// <summary>
        /// Is 1652 bytes in total: nine ints (36 bytes) come before tab and four after it (16
        /// bytes), around the 1600-byte table.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct CAM_SETTINGS
        {
            public int submode;

            public int aoixmin;
            public int aoixmax;
            public int aoiymin;
            public int aoiymax;
            public int vbin;
            public int hbin;
            public int trig;
            public int gain;
            /// <summary>
            /// ByValArray makes the marshaler copy exactly MAXTAB elements between the managed
            /// array and the inline native storage each time the struct crosses the call.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAXTAB, ArraySubType = UnmanagedType.I4)]
            public int[] tab;
            public int blacklines;
            public int multiply_val;
            public int nominal_temp;
            public int minimal_ccdtemp;
        }

        /// <summary>
        /// Holds five ints followed by four floats, 36 bytes in total. get_cam_values fills it on
        /// each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct CAM_VALUES
        {
            public int runcoc;
            public int pic_in_buf;
            public int ccdtemp;
            public int eletemp;
            public int readtime;	// its the accumulated image read time, so we have the frames/sec, ms
            public float coctime;		// loop exposures time, ms
            public float beltime;		// loop illumination time, ms
            public float exptime;		// exposure time, ms
            public float deltime;		// delay time, ms
        }

        /// <summary>
        /// Holds three ints packed into 12 bytes. No import declared here takes this structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct DICAM_SET
        {
            public int pulser;
            public int mindelpulser;
            public int dicam_wait;
        }


        /// <summary>
        /// Comes to 620 bytes under Pack = 1: 56 bytes of header and binning tables, 8 of dynamic
        /// range, ADC and pattern fields, 448 of time limits, then flags, power-down values, caps
        /// words and the 80-byte reserved block. Any added, removed or resized field moves every
        /// later offset. get_camera_desc then reads the wrong bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct SC_Camera_Description
        {
            /// <summary>
            /// Is the first field, a 16-bit size slot placed ahead of every descriptive field.
            /// </summary>
            public UInt16 wSize;
            public UInt16 wCameraTypeDESC;
            public UInt16 wSensorTypeDESC;
            public UInt16 wCameraMode;
            //Resolution
            public UInt16 wMaxHorzResDESC;
            public UInt16 wMaxVertResDESC;
            public UInt16 wRoiHorStepsDESC;
            public UInt16 wRoiVertStepsDESC;
            /// <summary>
            /// The marshaler copies exactly SC_DESC_HORZTAB_NUM (4) UInt16 values here and
            /// SC_DESC_VERTTAB_NUM (16) for the vertical table.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SC_DESC_HORZTAB_NUM, ArraySubType = UnmanagedType.U2)]
            public UInt16[] wBinHorzTab;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SC_DESC_VERTTAB_NUM, ArraySubType = UnmanagedType.U2)]
            public UInt16[] wBinVertTab;
            public UInt16 wDynResDESC;
            public UInt16 wNumADCsDESC;

            //Pattern   
            public UInt16 wColorPatternDESC;
            public UInt16 wPatternTypeDESC;

            //timing  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SC_DESC_LIMITS_NUM, ArraySubType = UnmanagedType.Struct)]
            public SC_TimeLimits_Description[] strTimeLimits;

            //Infrared capabilities
            public UInt16 wIRDESC;

            //Double image capabilities
            public UInt16 wDoubleImageDESC;

            public UInt16 wPowerDownModeDESC;
            /// <summary>
            /// Occupies two bytes between wPowerDownModeDESC and the UInt32 that follows, so
            /// dwPowerdownMinWakeup starts at offset 520 rather than 518.
            /// </summary>
            public UInt16 wDummy;
            public UInt32 dwPowerdownMinWakeup;
            public UInt32 dwPowerdownMinTime;

            //Offset regulation capabilities
            public UInt16 wOffsetRegulationDESC;

            //FPGA Version
            public UInt16 wFPGAVersion;

            //CamGeneralCapsDESC
            public UInt32 dwGeneralCapsDESC1;

            /// <summary>
            /// Ends the capability words at offset 540. The 20 reserved UInt32 values that follow
            /// fill the last 80 bytes up to 620.
            /// </summary>
            public UInt32 dwGeneralCapsDESC2;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20, ArraySubType = UnmanagedType.U4)]
            public UInt32[] dwReservedDESC;
        }

        /// <summary>
        /// Is 28 bytes: two UInt16 fields followed by six UInt32 limits. SC_Camera_Description
        /// embeds sixteen of these back to back as strTimeLimits.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct SC_TimeLimits_Description
        {
            public UInt16 wSize;
            public UInt16 wCameraSubmode;
            public UInt32 dwMinDelayDESC;
            public UInt32 dwMaxDelayDESC;
            public UInt32 dwMinDelayStepDESC;
            public UInt32 dwMinExposureDESC;
            public UInt32 dwMaxExposureDESC;
            public UInt32 dwMinExposureStepDESC;
        }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to this assembly, and it holds only static extern
    /// declarations into the native library.
    /// </summary>
    class SYSALIO_SENSDK_LIB
    {
        /// <summary>
        /// Is used only by the initboard import. The other imports name "sen_cam.dll" directly,
        /// which on Windows resolves to the same library because the loader appends .dll when no
        /// extension is given.
        /// </summary>
        public const string camlib_name = "sen_cam";

        #region COC
        /// <summary>
        /// The handle is passed by ref so the native code can write the new driver handle into the
        /// caller's variable. That value is what every other call here expects.
        /// </summary>
        [DllImport(camlib_name, EntryPoint = "INITBOARD", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 initboard(int board, ref IntPtr hdriver);

        /// <summary>
        /// Takes the handle by reference, unlike the rest of the imports, so the native side can
        /// change the caller's variable as it closes the board.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "CLOSEBOARD", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 closeboard(ref IntPtr hdriver);

        [DllImport("sen_cam.dll", EntryPoint = "SETUP_CAMERA", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 setup_camera(IntPtr hdriver);

        [DllImport("sen_cam.dll", EntryPoint = "RUN_COC", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 run_coc(IntPtr hdriver, int mode);

        [DllImport("sen_cam.dll", EntryPoint = "STOP_COC", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 stop_coc(IntPtr hdriver, int mode);

        /// <summary>
        /// The byte[] timevalues is marshaled as a pointer to its first element. The managed array
        /// must therefore already exist and be large enough for whatever the native side reads.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "SET_COC", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 set_coc(IntPtr hdriver, int mode, int trig, int roixmin, int roixmax, int roiymin, int roiymax, int hbin, int vbin, byte[] timevalues);

        /// <summary>
        /// tablength is passed by ref, so the native side can both read the caller's value and
        /// write a new one back, while the mode, trigger, ROI and binning arguments are all in/out.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "TEST_COC", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 test_coc(IntPtr hdriver, ref int mode, ref int trig, ref int roixmin, ref int roixmax, ref int roiymin, ref int roiymax, ref int hbin, ref int vbin, byte[] tab, ref int tablength);

        /// <summary>
        /// Unlike test_coc, tablength goes in by value here, so the caller states the size of tab
        /// and receives no length back.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "GET_COC_SETTING", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_coc(IntPtr hdriver, ref int mode, ref int trig, ref int roixmin, ref int roixmax, ref int roiymin, ref int roiymax, ref int hbin, ref int vbin, byte[] tab, int tablength);

        /// <summary>
        /// Returns five values through ref ints. The caller's variables must be initialized before
        /// the call, as C# requires for ref arguments.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "GETSIZES", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 GetSizes(IntPtr hdriver, ref int ccdxsize, ref int ccdysize, ref int actualxsize, ref int actualysize, ref int bit_pix);

        /// <summary>
        /// Passes CAM_PARAM by ref, so the native library fills the caller's struct in place.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "GET_CAM_PARAM", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_cam_param(IntPtr hdriver, ref SYSALIO_SencamStructures.CAM_PARAM param);

        [DllImport("sen_cam.dll", EntryPoint = "GET_CAM_VALUES", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_cam_values(IntPtr hdriver, ref SYSALIO_SencamStructures.CAM_VALUES val);

        [DllImport("sen_cam.dll", EntryPoint = "GET_CAM_SETTINGS", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_cam_settings(IntPtr hdriver, ref SYSALIO_SencamStructures.CAM_SETTINGS set);

        [DllImport("sen_cam.dll", EntryPoint = "GET_STATUS", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_status(IntPtr hdriver, ref int camtyp, ref int eletemp, ref int ccdtemp);

        [DllImport("sen_cam.dll", EntryPoint = "CLEAR_BOARD_BUFFER", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 clear_board_buffer(IntPtr hdriver);

        /// <summary>
        /// b12 is a raw pointer that the native side writes into. The memory it points to must be
        /// allocated or pinned by the caller and must stay valid until the call returns.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "READ_IMAGE_12BIT", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 read_image_12bit(IntPtr hdriver, int mode, int width, int height, IntPtr b12);

        /// <summary>
        /// timeout is passed straight through as an int. How the native side uses it is not visible
        /// here.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "WAIT_FOR_IMAGE", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 wait_for_image(IntPtr hdriver, int timeout);
        
        /// <summary>
        /// Fills a caller-supplied byte buffer of len bytes rather than returning a string, so the
        /// caller must decode the bytes itself.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "GET_DIALOG_DLLNAME", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_dialog_dllname(IntPtr hdriver, byte[] name, int len);


        //Camera
        [DllImport("sen_cam.dll", EntryPoint = "GET_CAMERA_DESC", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 get_camera_desc(IntPtr hdriver, ref SYSALIO_SencamStructures.SC_Camera_Description strCamDesc);

        #endregion

        #region Buffer

        /// <summary>
        /// bufnr, hPicEvent and adr are all ref, so the native side can hand back a buffer number,
        /// an event handle and a buffer address in the caller's variables.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "ALLOCATE_BUFFER_EX", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 AllocateBufferEx(IntPtr hdriver, ref int bufnr, int size, ref IntPtr hPicEvent, ref IntPtr adr);

        /// <summary>
        /// Takes the buffer number that AllocateBufferEx returned through bufnr.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "FREE_BUFFER", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 FreeBuffer(IntPtr hdriver, int sBufNr);

        /// <summary>
        /// Every argument is a plain int, so size, offset and data are copied by value and nothing
        /// is written back.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "ADD_BUFFER_TO_LIST", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 AddBuffer(IntPtr hdriver, int bufnr, int size, int offset, int data);

        [DllImport("sen_cam.dll", EntryPoint = "REMOVE_BUFFER_FROM_LIST", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 RemoveBuffer(IntPtr hdriver, int bufnr);

        /// <summary>
        /// Takes only the driver handle, applying to the whole list rather than one buffer number
        /// as RemoveBuffer does.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "REMOVE_ALL_BUFFERS_FROM_LIST", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 RemoveAllBuffers(IntPtr hdriver);

        /// <summary>
        /// stat is passed by ref, so only a single int is handed over even though len is also
        /// supplied.
        /// </summary>
        [DllImport("sen_cam.dll", EntryPoint = "GETBUFFER_STATUS", CallingConvention = CallingConvention.StdCall)]
        static public extern UInt32 GetBufferStatus(IntPtr hdriver, int bufnr, int mode, ref int stat, int len);

        #endregion
    }
}

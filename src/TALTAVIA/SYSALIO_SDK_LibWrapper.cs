using System;
using System.Runtime.InteropServices;

namespace TALTAVIA
{
    /// <summary>
    /// The SYSALIO camera dynamic linked library encapsulating class
    /// <para>SDK version V1.50 - 01.12.2009</para>
    /// </summary>
    class SYSALIO_SDK_LibWrapper
    {
        /// <summary>
        /// The name of the library to be linked dynamically
        /// </summary>
        public const string camlib_name = "pf_cam";

        #region DLL functions

        /**
         * \~english
         * \aref InitBoard
         * Initializes/opens single sysalio.camera and returns handle
         * \b "driver_handle" shall be used to select/identify this camera within the entire software.
         * @param board selects the cameras slot starting with 0 
         * @param driver_handle returns camera handle (integer number) to address cameras in the whole software).
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam", EntryPoint = "INITBOARD", CallingConvention = CallingConvention.StdCall)]
        public static extern uint InitBoard(int board, ref IntPtr driver_handle);

        /**
         * \~english
         * \aref CloseBoard
         * Close sysalio.camera by using handle.
         * @param driver_handle is used to search for opened PCOGETDRIVERHANDLE.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
        */
        [DllImport("pf_cam.dll", EntryPoint = "CLOSEBOARD", CallingConvention = CallingConvention.StdCall)]
        public static extern uint CloseBoard(ref IntPtr driver_handle);

        // Camera values

        /**
         * \~english
         * \aref GetBoardVal
         * Get detailed value of sysalio.camera, attached to driver resource.
         * @param driver_handle is used to search for opened PCOGETDRIVERHANDLE.
         * @param pcc_val is a constant value (PCC_VAL_XXX), e.g. PCC_VAL_BOARD_INFO.
            <p> A table with all available constants is listed in \ref GetBoardVal. </p>
         * @param data specify if the requested PCC_VAL_XXX is active.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "GETBOARDVAL", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetBoardVal(IntPtr driver_handle, int pcc_val, ref int data);

        // Camera settings

        /**
         * \~english
         * \aref SetMode
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param mode a constant value (PCC_MODE_XXX), practically use |-operator to combine multiple constants.
         * @param explevel used for internal system test.
         * @param exptime a constant value (PCC_EXPTIME_XXX), e.g. PCC_EXPTIME_2ms.
         * @param hbin horizontal binning; parameter currently available for external mode VGA cameras only.
         * @param vbin vertical binning parameter currently available for external mode VGA cameras only.
         * @param gain SYSALIO custom gain; a constant value.
         * @param offset set gamma mode parameter currently available for external mode VGA cameras.
         * @param bit_pix set internal A/D conversion resolution currently available for external mode VGA camera only.
         * @param shift used for internal system test.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "SETMODE", CallingConvention = CallingConvention.StdCall)]
        public static extern uint SetMode(IntPtr driver_handle, int mode,
                                          int explevel, int exptime,
                                          int hbin, int vbin,
                                          int gain, int offset,
                                          int bit_pix,
                                          int shift);
        /**
         * \~english
         * \aref GetMode
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param mode a constant value (PCC_MODE_XXX), practically use |-operator to combine multiple constants.
         * @param explevel used for internal system test.
         * @param exptime a constant value (PCC_EXPTIME_XXX), e.g. PCC_EXPTIME_2ms.
         * @param hbin horizontal binning; parameter currently available for external mode VGA cameras only.
         * @param vbin vertical binning parameter currently available for external mode VGA cameras only.
         * @param gain SYSALIO custom gain; a constant value.
         * @param offset set gamma mode parameter currently available for external mode VGA cameras.
         * @param bit_pix set internal A/D conversion resolution currently available for external mode VGA camera only.
         * @param shift used for internal system test.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "GETMODE", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetMode(IntPtr driver_handle,
                                          ref int mode, ref int explevel,
                                          ref int exptime,
                                          ref int hbin, ref int vbin,
                                          ref int gain,
                                          ref int offset,
                                          ref int bit_pix,
                                          ref int shift);

        /**
         * \~english
         * \aref GetSizes
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param ccdxsize the x size of the ccd of the camera.
         * @param ccdysize the y size of the ccd of the camera.
         * @param actualxsize the activated x size of the ccd of the camera.
         * @param actualysize the activated y size of the ccd of the camera.
         * @param bit_pix camera resolution.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "GETSIZES", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetSizes(IntPtr driver_handle,
                                           ref int ccdxsize, ref int ccdysize,
                                           ref int actualxsize, ref int actualysize,
                                           ref int bit_pix);
        
        // Camera controller

        /**
         * \~english
         * \aref StartCamera
         * @param driver_handle is used to select/identify this camera within the entire software.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "START_CAMERA", CallingConvention = CallingConvention.StdCall)]
        public static extern uint StartCamera(IntPtr driver_handle);

        /**
         * \~english
         * \aref StopCamera
         * @param driver_handle is used to select/identify this camera within the entire software.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "STOP_CAMERA", CallingConvention = CallingConvention.StdCall)]
        public static extern uint StopCamera(IntPtr driver_handle);

        /**
         * \~english
         * \aref TriggerCamera
         * @param driver_handle is used to select/identify this camera within the entire software.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "TRIGGER_CAMERA", CallingConvention = CallingConvention.StdCall)]
        public static extern uint TriggerCamera(IntPtr driver_handle);    // for software trigger shutter mode

        // Buffer handling

        /**
         * \~english
         * \aref AllocateBufferEx
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param bufnr shall be used to manage the buffer-list.
         * @param size size in bytes.
         * @param adr is the address for the coresponding buffer.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "ALLOCATE_BUFFER_EX", CallingConvention = CallingConvention.StdCall)]
        public static extern uint AllocateBufferEx(IntPtr driver_handle, ref int bufnr, int size, ref IntPtr hPicEvent, ref IntPtr adr);

        /**
         * \~english
         * \aref FreeBuffer
         * @param driver_handle is used to select this camera amongst multipe connected cameras.
         * @param sBufNr is the address of the image buffer where the next image (single picture) is stored in.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
       */
        [DllImport("pf_cam.dll", EntryPoint = "FREE_BUFFER", CallingConvention = CallingConvention.StdCall)]
        public static extern uint FreeBuffer(IntPtr driver_handle, int sBufNr);

        // Transfer functions

        /**
         * \~english
         * \aref AddToList
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param bufnr shall be used to manage the buffer-list.
         * @param size the number of bytes to be transferred.
         * @param offset pointer offset in bytes.
         * @param data destination pointer (within the application)
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "ADD_BUFFER_TO_LIST", CallingConvention = CallingConvention.StdCall)]
        public static extern uint AddBuffer(IntPtr driver_handle, int bufnr, int size, int offset, int data);

        /**
         * \~english
         * \aref RemoveBuffer
         * Note: This function does not wait until the transfer is compleate.
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param bufnr shall be used to manage the buffer-list.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
        */
        [DllImport("pf_cam.dll", EntryPoint = "REMOVE_BUFFER_FROM_LIST", CallingConvention = CallingConvention.StdCall)]
        public static extern uint RemoveBuffer(IntPtr driver_handle, int bufnr);

        /**
         * \~english
         * \aref RemoveAllBuffers
         * Note: This function does not wait until the transfer is compleate.
         * @param driver_handle is used to select/identify this camera within the entire software.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "REMOVE_ALL_BUFFERS_FROM_LIST", CallingConvention = CallingConvention.StdCall)]
        public static extern uint RemoveAllBuffers(IntPtr driver_handle);

        /**
         * \~english
         * \aref GetBufferStatus
         * @param driver_handle is used to select/identify this camera within the entire software.
         * @param bufnr shall be used to manage the buffer-list.
         * \return 0 if no error occurred, if an error occured please refer to SYSALIO_ERROR.cs.
         */
        [DllImport("pf_cam.dll", EntryPoint = "GETBUFFER_STATUS", CallingConvention = CallingConvention.StdCall)]
        public static extern uint GetBufferStatus(IntPtr driver_handle, int bufnr, int mode, ref int stat, int len);
        #endregion
    }
}

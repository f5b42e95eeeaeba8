using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace TALTAVIA
{
    /// <summary>
    /// One image buffer of the SYSALIO driver, holding a 16-bit frame of the camera's actual size
    /// </summary>
    public class SYSALIOBuffer
    {
        #region Constructor
        /// <summary>
        /// create a buffer for an opened camera
        /// </summary>
        /// <param name="cameraHandle">handle of the opened camera</param>
        public SYSALIOBuffer(IntPtr cameraHandle)
        {
            hcam = cameraHandle;
        }
        #endregion

        #region Operators
        /// <summary>
        /// Allocate a buffer for the actual image size. A buffer of that size is kept.
        /// </summary>
        /// <returns>error code</returns>
        public uint Allocate()
        {
            int ccdxsize = 0, ccdysize = 0, actualxsize = 0, actualysize = 0;

            uint err = SYSALIO_SDK_LibWrapper.GetSizes(hcam, ref ccdxsize, ref ccdysize,
                                                       ref actualxsize, ref actualysize, ref bit_pix);
            errmsg.ShowSYSALIOError("GetSizes", err);
            if (err != 0)
            {
                return err;
            }
            if ((buf != IntPtr.Zero) && (actualxsize == Width) && (actualysize == Height))
            {
                return 0;
            }
            Free();

            IntPtr hPicEvent = IntPtr.Zero;
            IntPtr adr = IntPtr.Zero;
            bufnr = -1;
            err = SYSALIO_SDK_LibWrapper.AllocateBufferEx(hcam, ref bufnr, actualxsize * actualysize * 2, ref hPicEvent, ref adr);
            errmsg.ShowSYSALIOError("AllocateBufferEx", err);
            if (err == 0)
            {
                buf = adr;
                Width = actualxsize;
                Height = actualysize;
                Picevent = new ManualResetEvent(false);
                Picevent.SafeWaitHandle = new SafeWaitHandle(hPicEvent, false);
            }
            return err;
        }

        /// <summary>
        /// free the buffer
        /// </summary>
        /// <returns>error code</returns>
        public uint Free()
        {
            uint err = 0;

            if (buf != IntPtr.Zero)
            {
                err = SYSALIO_SDK_LibWrapper.FreeBuffer(hcam, bufnr);
                errmsg.ShowSYSALIOError("FreeBuffer", err);
                buf = IntPtr.Zero;
                Width = Height = 0;
            }
            return err;
        }

        /// <summary>
        /// add the buffer to the driver's queue, the next image is written into it
        /// </summary>
        /// <returns>error code</returns>
        public uint Add()
        {
            uint err = SYSALIO_SDK_LibWrapper.AddBuffer(hcam, bufnr, Width * Height * 2, 0, 0);
            errmsg.ShowSYSALIOError("AddBuffer", err);

            return err;
        }

        /// <summary>
        /// 8-bit grey image with 3 bytes a pixel
        /// </summary>
        /// <param name="outbuf">first row of the image</param>
        /// <param name="stride">bytes a row</param>
        public void SimpleConvert_24(IntPtr outbuf, int stride)
        {
            SimpleConvert(outbuf, stride, 3);
        }

        /// <summary>
        /// 8-bit grey image with 4 bytes a pixel
        /// </summary>
        /// <param name="outbuf">first row of the image</param>
        /// <param name="stride">bytes a row</param>
        public void SimpleConvert_32(IntPtr outbuf, int stride)
        {
            SimpleConvert(outbuf, stride, 4);
        }

        /// <summary>
        /// smallest and largest pixel of the frame
        /// </summary>
        public unsafe void Get_MinMax(ref int min, ref int max)
        {
            ushort* pix = (ushort*)buf.ToPointer();

            min = 0xFFFF;
            max = 0;
            for (int i = 0; i < Width * Height; i++)
            {
                if (pix[i] < min) min = pix[i];
                if (pix[i] > max) max = pix[i];
            }
        }

        private unsafe void SimpleConvert(IntPtr outbuf, int stride, int bytes)
        {
            // The bit depth's top 8 bits become the grey value, e.g. 12 bit is shifted by 4.
            int shift = bit_pix - 8;

            for (int y = 0; y < Height; y++)
            {
                ushort* src = (ushort*)buf.ToPointer() + y * Width;
                byte* dst = (byte*)outbuf.ToPointer() + y * stride;
                for (int x = 0; x < Width; x++)
                {
                    byte grey = (byte)(src[x] >> shift);
                    for (int b = 0; b < bytes; b++)
                    {
                        dst[x * bytes + b] = grey;
                    }
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// status of the buffer: 0x2 image done, 0x4 in the driver's queue, 0xF000 error flags
        /// </summary>
        public int Status
        {
            get
            {
                int stat = 0;
                SYSALIO_SDK_LibWrapper.GetBufferStatus(hcam, bufnr, 0, ref stat, sizeof(int));
                return stat;
            }
        }
        #endregion

        #region Attributes
        /// <summary>
        /// set by the driver when an image was written into the buffer
        /// </summary>
        public ManualResetEvent Picevent;
        /// <summary>
        /// address of the frame
        /// </summary>
        public IntPtr buf = IntPtr.Zero;
        public int Width;
        public int Height;

        private IntPtr hcam;
        private int bufnr = -1;
        private int bit_pix;
        #endregion

        #region Instances
        SYSALIO_ERROR.SYSALIOErrorMsg errmsg = new SYSALIO_ERROR.SYSALIOErrorMsg();
        #endregion
    }
}

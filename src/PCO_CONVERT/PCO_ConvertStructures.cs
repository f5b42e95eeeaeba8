/*
 * Declares the value records passed to the native converter and dialog calls. Sequential layout
 * with default packing makes the field order and sizes here the byte layout the native side reads.
 * Adding, removing or reordering a field shifts every later offset. The sensor record carries the
 * nine-coefficient colour record inline, not as a pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace PCO_CONVERT
{
    /// <summary>
    /// The structures handed to the converter and dialog libraries, laid out as the native side
    /// reads them.
    /// </summary>
    public class PCO_ConvertStructures
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct PCO_ColorCoeff
        {
            public double da11, da12, da13;
            public double da21, da22, da23;
            public double da31, da32, da33;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PCO_SensorInfo
        {
            public UInt16 wSize;
            public UInt16 wDummy;
            public Int32 iConversionFactor;
            public Int32 iDataBits;
            public Int32 iSensorInfoBits;
            public Int32 iDarkOffset;
            public UInt32 dwzzDummy0;
            public PCO_ColorCoeff strColorCoeff;
            public Int32 iCamNum;
            public IntPtr hCamera;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PCO_Display
        {
            public UInt16 wSize;
            public UInt16 wDummy;
            public Int32 iScale_min;
            public Int32 iScale_max;
            public Int32 iColor_temp;
            public Int32 iColor_tint;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PCO_Convert
        {
            public UInt16 wSize;
            public UInt16 wDummy;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PCO_ConvDlg_Message
        {
            public UInt16 wCommand;
            /// <summary>
            /// With default packing, two bytes of padding sit after wCommand, so iXPos starts at
            /// offset 4 and the record is 12 bytes long.
            /// </summary>
            public Int32 iXPos;
            public Int32 iYPos;
        }
    }
}

/*
 * Tests the camera and buffer classes against the driver. Property setters are checked for their
 * ranges and for keeping each mode's own exposure, and opened cameras are armed, started and read
 * back. Dispose stops and closes the camera only when a test opened it. Tests that queue buffers
 * cancel them before returning.
 */
using System;
using TALTAVIA;
using Xunit;

namespace CSharpDemo.Tests
{
    /// <summary>
    /// SYSALIOCamera and SYSALIOBuffer over the camera of stubs/.
    /// </summary>
    public class SYSALIOCameraTest : IDisposable
    {
        readonly SYSALIOCamera cam = new SYSALIOCamera();

        public void Dispose()
        {
            if (cam.cameraHandle != IntPtr.Zero)
            {
                cam.Stop();
                cam.Close();
            }
        }

        SYSALIOBuffer OpenArmed()
        {
            // Arming comes before Allocate, which sizes the buffer from the driver's actual image
            // size.
            Assert.Equal(0u, cam.Open(0));
            Assert.Equal(0u, cam.ArmCamera());
            var buf = new SYSALIOBuffer(cam.cameraHandle);
            Assert.Equal(0u, buf.Allocate());
            return buf;
        }

        [Fact]
        public void GetDescriptionNamesSensorColourAndResolution()
        {
            Assert.Equal(0u, cam.Open(0));
            string desc = "";
            Assert.Equal(0u, cam.GetDescription(ref desc));
            Assert.Contains("Type 0x21", desc);
            Assert.Contains("HiRes", desc);
            Assert.Contains("Color", desc);
            Assert.Contains("Resolution: 1280 x 1024", desc);
        }

        [Fact]
        public void GetImageGrabsWhileRunningAndFailsWhenStopped()
        {
            SYSALIOBuffer buf = OpenArmed();
            // Before Start, the grab fails with this code instead of waiting for an image.
            Assert.Equal(0x80004000u, cam.GetImage(buf));

            Assert.Equal(0u, cam.Start());
            Assert.Equal(0u, cam.GetImage(buf));
            Assert.Equal(2, buf.Status & 2);
            // Cancelling takes the queued buffer back from the driver before Dispose stops and
            // closes the camera.
            cam.CancelBuffers();
        }

        [Fact]
        public void HardwareTriggerGrabsNoImage()
        {
            cam.TriggerMode = SYSALIOCamera.HW_TRIGGER;
            SYSALIOBuffer buf = OpenArmed();
            Assert.Equal(0u, cam.Start());
            // With hardware trigger and no trigger arriving, no image is written, so the grab
            // returns the same error and the done bit stays clear.
            Assert.Equal(0x80004000u, cam.GetImage(buf));
            Assert.Equal(0, buf.Status & 2);
            cam.CancelBuffers();
        }

        [Fact]
        public void ArmCameraSendsTheExposureOfTheCurrentMode()
        {
            Assert.Equal(0u, cam.Open(0));
            // Exptime writes the value of the current mode: 20 goes to the video value, then,
            // after switching to async, 5000 goes to the async value.
            cam.Exptime = 20;
            cam.Mode = SYSALIOCamera.ASYNC;
            cam.Exptime = 5000;
            Assert.Equal(0u, cam.ArmCamera());
            Assert.Equal(0u, cam.GetCameraSettings());
            Assert.Equal(SYSALIOCamera.ASYNC, cam.Mode);
            Assert.Equal(5000, cam.Exptime_A);

            cam.Mode = SYSALIOCamera.VIDEO;
            Assert.Equal(0u, cam.ArmCamera());
            Assert.Equal(0u, cam.GetCameraSettings());
            // Arming in video mode sends the video value, 20, which the camera then reports back.
            Assert.Equal(20, cam.Exptime_V);
        }

        [Fact]
        public void ModeKeepsTheTriggerBitAndRejectsOtherModes()
        {
            cam.Mode = SYSALIOCamera.ASYNC;
            Assert.Equal(SYSALIOCamera.ASYNC, cam.Mode);
            Assert.Equal(SYSALIOCamera.SW_TRIGGER, cam.TriggerMode);
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.Mode = 0x20);
            Assert.Equal(SYSALIOCamera.ASYNC, cam.Mode);
        }

        [Fact]
        public void TriggerModeKeepsTheModeAndRejectsOtherTriggers()
        {
            cam.TriggerMode = SYSALIOCamera.HW_TRIGGER;
            Assert.Equal(SYSALIOCamera.HW_TRIGGER, cam.TriggerMode);
            Assert.Equal(SYSALIOCamera.VIDEO, cam.Mode);
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.TriggerMode = 2);
            Assert.Equal(SYSALIOCamera.HW_TRIGGER, cam.TriggerMode);
        }

        [Fact]
        public void ExptimeRangeFollowsTheMode()
        {
            cam.Exptime = 1;
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.Exptime = 0);
            // In video mode 1 to 0xFFFF is accepted; 0 and 0x10000 are rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.Exptime = 0x10000);
            Assert.Equal(1, cam.Exptime_V);

            cam.Mode = SYSALIOCamera.ASYNC;
            // In async mode the lower bound rises to 10, while the video value stays at 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.Exptime = 9);
            cam.Exptime = 10;
            Assert.Equal(10, cam.Exptime_A);
            Assert.Equal(1, cam.Exptime_V);
        }

        [Fact]
        public void Exptime_msConvertsAsyncMicroseconds()
        {
            cam.Exptime_ms = 65;
            Assert.Equal(65, cam.Exptime_V);

            cam.Mode = SYSALIOCamera.ASYNC;
            cam.Exptime = 2999;
            // In async mode, reading Exptime_ms divides the microseconds by 1000 and truncates:
            // 2999 reads as 2.
            Assert.Equal(2, cam.Exptime_ms);
            cam.Exptime_ms = 65;
            // Writing multiplies by 1000, so 65 gives 65000; 66 and 0 are rejected.
            Assert.Equal(65000, cam.Exptime_A);
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.Exptime_ms = 66);
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.Exptime_ms = 0);
        }

        [Fact]
        public void BinningTakesOneOrTwo()
        {
            cam.HorizontalBinning = 2;
            cam.VerticalBinning = 2;
            Assert.Equal(2, cam.HorizontalBinning);
            Assert.Equal(2, cam.VerticalBinning);
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.HorizontalBinning = 3);
            // Each axis accepts only 1 or 2, and each is set independently of the other.
            Assert.Throws<ArgumentOutOfRangeException>(() => cam.VerticalBinning = 0);
            cam.HorizontalBinning = 1;
            Assert.Equal(1, cam.HorizontalBinning);
            Assert.Equal(2, cam.VerticalBinning);
        }

        [Fact]
        public unsafe void BufferKeepsItsSizeAndConvertsTheTopBits()
        {
            SYSALIOBuffer buf = OpenArmed();
            IntPtr frame = buf.buf;
            Assert.Equal(0u, buf.Allocate());
            // The actual size is unchanged, so Allocate keeps the existing buffer and its address.
            Assert.Equal(frame, buf.buf);

            ushort* pix = (ushort*)frame.ToPointer();
            pix[0] = 0xFFF;
            pix[1] = 0x7F;
            pix[buf.Width] = 0x120;
            // Four bytes of padding make the row length differ from Width * 3, so the second row
            // is checked at the stride offset.
            int stride = buf.Width * 3 + 4;
            byte[] image = new byte[stride * buf.Height];
            fixed (byte* p = image)
            {
                buf.SimpleConvert_24((IntPtr)p, stride);
            }
            // The results match a shift of 4, a 12-bit depth: 0xFFF gives 0xFF, 0x7F gives 0x07
            // and 0x120 gives 0x12, each written to all three bytes of its pixel.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x07, 0x07, 0x07 }, new ArraySegment<byte>(image, 0, 6));
            Assert.Equal(new byte[] { 0x12, 0x12, 0x12 }, new ArraySegment<byte>(image, stride, 3));
        }
    }
}

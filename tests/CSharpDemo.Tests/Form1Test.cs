/*
 * Drives Form1 the way a user would: each test clicks buttons through PerformClick, pumps the
 * message queue, then reads the form's private fields by reflection to check the camera, buffer,
 * converter and bitmap they hold. xUnit builds a new instance per test, so each test gets its own
 * form, shown by the constructor and closed by Dispose. The setup test answers a modal dialog from
 * a timer, and the grab-thread tests wait on frames counted in an overridden WndProc.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PCO_CONVERT;
using TALTAVIA;
using Xunit;

namespace CSharpDemo.Tests
{
    /// <summary>
    /// The jobs of Form1, through its own handlers on a real window under Xvfb, with the camera of
    /// stubs/.
    /// </summary>
    public class Form1Test : IDisposable
    {
        /// <summary>
        /// Message number the grab thread posts to the form for each frame; the tests use it only
        /// to count frames.
        /// </summary>
        const int WM_APP_pic = 0x80C8;

        /// <summary>
        /// Form1 that counts the frames the grab thread posts to it.
        /// </summary>
        class CountingForm1 : Form1
        {
            public int posted;

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_APP_pic) posted++;
                // The count is taken before the base call, so Form1 still handles every frame
                // message as usual.
                base.WndProc(ref m);
            }
        }

        readonly CountingForm1 form = new CountingForm1();

        public Form1Test()
        {
            form.Show();
            // Show creates the window handle, and DoEvents lets the load and paint messages run,
            // so the controls exist before the first click.
            Application.DoEvents();
        }

        public void Dispose()
        {
            form.Close();
        }

        T Field<T>(string name)
        {
            // Looks up on Form1, not CountingForm1, because reflection with these flags finds only
            // fields declared on the given type; a misspelled name yields null, and the GetValue
            // call then throws.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        void Click(string button)
        {
            Field<Button>(button).PerformClick();
            // PerformClick runs the handler synchronously; DoEvents then processes anything the
            // handler posted, such as repaints, before the test checks.
            Application.DoEvents();
        }

        /// <summary>
        /// Each property reads the field anew, so it always returns what the form holds at that
        /// moment.
        /// </summary>
        SYSALIOCamera Camera { get { return Field<SYSALIOCamera>("pcocam"); } }
        SYSALIOBuffer Buffer { get { return Field<SYSALIOBuffer>("pcobuf"); } }
        PCOConvert Converter { get { return Field<PCOConvert>("pcoconv"); } }
        Bitmap Image { get { return Field<Bitmap>("imagebmp"); } }

        void OpenStartGrab()
        {
            Click("buttonOpen");
            Click("buttonStart");
            Click("buttonGrab");
        }

        /// <summary>
        /// Whether any sampled pixel is other than black, and whether any has colour.
        /// </summary>
        void Pixels(out bool lit, out bool colour)
        {
            lit = colour = false;
            // Samples every 37th row and 41st column; for a 1280 x 1024 image that is 28 rows by
            // 32 columns, 896 pixels in all.
            for (int y = 0; y < Image.Height; y += 37)
            {
                for (int x = 0; x < Image.Width; x += 41)
                {
                    Color c = Image.GetPixel(x, y);
                    lit |= (c.R | c.G | c.B) != 0;
                    colour |= (c.R != c.G) || (c.G != c.B);
                }
            }
        }

        [Fact]
        public void OpenCameraShowsResolutionAndCloseReleasesIt()
        {
            Click("buttonOpen");
            Assert.Contains("pf_cam SensorRes.: 1280 x 1024", form.Text);
            Assert.Contains("ActualRes.: 1280 x 1024", form.Text);
            Assert.True(Field<Button>("buttonStart").Enabled);
            Assert.False(Field<Button>("buttonGrab").Enabled);
            Assert.True(Field<CheckBox>("checkBoxColor").Enabled);

            Click("buttonOpen");
            Assert.Equal(IntPtr.Zero, Camera.cameraHandle);
            Assert.False(Field<Button>("buttonStart").Enabled);
            Assert.False(Field<CheckBox>("checkBoxColor").Enabled);
            Assert.Equal("Open Camera", Field<Button>("buttonOpen").Text);
        }

        [Fact]
        public void SetupDialogBinningResizesBufferAndBitmaps()
        {
            Click("buttonOpen");
            // ShowDialog inside the setup click blocks until the dialog closes, so the dialog is
            // driven from this timer, whose Tick runs within the modal message loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open is SetupDialog)
                    {
                        timer.Stop();
                        Func<string, object> control = name => typeof(SetupDialog)
                            .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                        ((ComboBox)control("comboBoxHbin")).SelectedIndex = 1;
                        ((ComboBox)control("comboBoxVbin")).SelectedIndex = 1;
                        ((Button)control("buttonSet")).PerformClick();
                        ((Button)control("buttonClose")).PerformClick();
                        return;
                    }
                }
            };
            timer.Start();
            Click("buttonSetup");

            // Binning 2 in both directions halves 1280 x 1024 to 640 x 512, and the buffer, both
            // bitmaps and the title must all follow.
            Assert.Equal(640, Buffer.Width);
            Assert.Equal(512, Buffer.Height);
            Assert.Equal(new Size(640, 512), Image.Size);
            Assert.Equal(new Size(640, 512), Field<Bitmap>("imagebmp_2").Size);
            Assert.Contains("ActualRes.: 640 x 512", form.Text);
        }

        [Fact]
        public void StartAndStopCamera()
        {
            Click("buttonOpen");
            Click("buttonStart");
            Assert.True(Camera.IsRunning);
            Assert.True(Field<Button>("buttonGrab").Enabled);
            Click("buttonStart");
            Assert.False(Camera.IsRunning);
            Assert.False(Field<Button>("buttonGrab").Enabled);
        }

        [Fact]
        public void GrabImageShowsTheConvertedFrame()
        {
            Click("buttonOpen");
            Click("buttonStart");
            bool lit, colour;
            Pixels(out lit, out colour);
            Assert.False(lit);

            Click("buttonGrab");
            Pixels(out lit, out colour);
            Assert.True(lit);
        }

        /// <summary>
        /// Calls the driver export directly with the form's camera handle, outside the wrapper
        /// classes, to ask about buffers the form no longer holds.
        /// </summary>
        [DllImport("pf_cam", EntryPoint = "GETBUFFER_STATUS")]
        static extern uint GetBufferStatus(IntPtr driver_handle, int bufnr, int mode, ref int stat, int len);

        [Fact]
        public void GrabThreadPostsFramesAndFreesItsBuffers()
        {
            Click("buttonOpen");
            Click("buttonStart");
            Click("buttonGrabThread");
            Assert.Equal("Stop Grab Thread", Field<Button>("buttonGrabThread").Text);
            // A ten-second deadline makes a stalled grab thread fail the test instead of hanging
            // it.
            DateTime end = DateTime.Now.AddSeconds(10);
            while ((form.posted < 2) && (DateTime.Now < end))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Click("buttonGrabThread");

            Assert.True(form.posted >= 2);
            int min = 0, max = 0;
            Buffer.Get_MinMax(ref min, ref max);
            Assert.True(max > 0);
            // pcobuf holds the driver's buffer 0, the thread's four ring buffers were 1 to 4.
            int stat = 0;
            for (int bufnr = 1; bufnr <= 4; bufnr++)
            {
                // Each call must return a non-zero code, which shows that the thread gave every
                // ring buffer back to the driver when it stopped.
                Assert.NotEqual(0u, GetBufferStatus(Camera.cameraHandle, bufnr, 0, ref stat, sizeof(int)));
            }
            Assert.Equal(IntPtr.Zero, Field<IntPtr>("my_hwnd"));
        }

        [Fact]
        public void ClosingWhileTheGrabThreadRunsStopsItAndClosesTheCamera()
        {
            Click("buttonOpen");
            Click("buttonStart");
            Click("buttonGrabThread");
            // Closing the form while the thread still runs must both end the thread and close the
            // camera; Dispose later calls Close again on the already closed form.
            form.Close();

            Assert.Equal(IntPtr.Zero, Field<IntPtr>("my_hwnd"));
            Assert.Equal(IntPtr.Zero, Camera.cameraHandle);
        }

        [Fact]
        public void AutoRangeSetsTheFramesMinAndMax()
        {
            OpenStartGrab();
            Click("buttonAutoRange");

            int min = 0, max = 0;
            Buffer.Get_MinMax(ref min, ref max);
            var display = new PCO_ConvertStructures.PCO_Display();
            // The converter's private handle is read so that the display record can be fetched
            // straight from the library, which must return 0.
            IntPtr bw = (IntPtr)typeof(PCOConvert).GetField("bw_Handle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Converter);
            Assert.Equal(0, PCO_Convert_Lib.PCO_ConvertGetDisplay(bw, ref display));
            Assert.True(max > min);
            Assert.Equal(min, display.iScale_min);
            Assert.Equal(max, display.iScale_max);
        }

        [Fact]
        public void ConvertDialogOpensAndCloses()
        {
            Click("buttonOpen");
            Click("buttonConvDia");
            Assert.True(Converter.IsDlgOpen());
            Assert.Equal("Close Convert Dialog", Field<Button>("buttonConvDia").Text);
            Click("buttonConvDia");
            Assert.False(Converter.IsDlgOpen());
        }

        [Fact]
        public void ColorConvertShowsColourOnlyWhenChecked()
        {
            OpenStartGrab();
            bool lit, colour;
            // Setting Checked alone, with no new grab, must change the shown bitmap, so the form
            // reconverts the held frame when the box changes.
            Field<CheckBox>("checkBoxColor").Checked = true;
            Pixels(out lit, out colour);
            Assert.True(colour);

            Field<CheckBox>("checkBoxColor").Checked = false;
            Pixels(out lit, out colour);
            Assert.True(lit);
            Assert.False(colour);
        }

        [Fact]
        public void ScrollbarsShowOnlyForALargeFrameAtOneToOne()
        {
            Assert.False(Field<HScrollBar>("hScrollBar1").Visible);
            Click("buttonOpen");
            // At one-to-one the 1280 x 1024 frame needs both scrollbars; stretch mode hides them
            // again.
            Assert.True(Field<HScrollBar>("hScrollBar1").Visible);
            Assert.True(Field<VScrollBar>("vScrollBar1").Visible);

            Field<RadioButton>("radioButtonStretch").Checked = true;
            Assert.False(Field<HScrollBar>("hScrollBar1").Visible);
            Assert.False(Field<VScrollBar>("vScrollBar1").Visible);
        }
    }
}

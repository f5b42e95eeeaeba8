/*
 * Runs a Windows Forms camera viewer: it opens a camera through SYSALIOCamera, captures raw frames
 * of two bytes per pixel into SYSALIOBuffer memory, converts them into a 24- or 32-bit Bitmap and
 * paints that into a PictureBox, either 1:1 with scroll bars or stretched. The buttons unlock in
 * order: opening arms the camera, allocates pcobuf and sets up the PCOConvert converter; then come
 * optional setup, start, and either single grabs or a background grab thread. The grab thread
 * cycles four buffers and alternates between two bitmaps, and posts a window message so the UI
 * thread repaints. The setup and converter dialogs report back through window messages, which
 * WndProc handles by re-reading settings, resizing buffers or re-converting the last frame kept in
 * pcobuf. When no converter could be created, SimpleConvert on the buffer is used instead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using PCO_CONVERT;
using SYSALIO;
using TALTAVIA;

namespace CSharpDemo
{
    public class Form1 : Form
    {

        /// <summary>
        /// Set by the UI thread to ask GrabThreadProc to leave its loop; it is also one of the
        /// handles in the thread's WaitAny array, so it wakes a waiting thread at once.
        /// </summary>
        static ManualResetEvent thread_stop = new ManualResetEvent(false);
        /// <summary>
        /// Set by GrabThreadProc as its very last step, after buffers are freed and my_hwnd is
        /// cleared; the UI thread blocks on it before showing the final image or closing the
        /// camera.
        /// </summary>
        static ManualResetEvent thread_wait = new ManualResetEvent(false);

        /// <summary>
        /// Posted by the grab thread after each converted frame; WndProc answers it with a repaint
        /// on the UI thread.
        /// </summary>
        const uint WM_APP_pic = 0x80C8;
        /// <summary>
        /// Compared in WndProc against messages from the camera setup dialog, which was given this
        /// window's handle.
        /// </summary>
        const int WM_APP_setup = 0x806E;
        const int WM_APP_conv_bw = PCOConvert.MSG_DIA_BW;
        const int WM_APP_conv_col = PCOConvert.MSG_DIA_COL;

        /// <summary>
        /// Values of the wCommand field in converter dialog messages, checked in WndProc.
        /// </summary>
        const int ID_DLG_CLOSE = 1;
        const int ID_DLG_CHANGED = 2;
        const int ID_COL_WHITEBAL = 0x10;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.Button buttonGetDescription;
        private System.Windows.Forms.Button buttonSetup;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonGrab;
        private System.Windows.Forms.Button buttonGrabThread;
        private System.Windows.Forms.Button buttonAutoRange;
        private System.Windows.Forms.RadioButton radioButtonStretch;
        private System.Windows.Forms.RadioButton radioButton1_1;
        private System.Windows.Forms.Button buttonConvDia;
        private System.Windows.Forms.CheckBox checkBoxColor;
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.ComponentModel.IContainer components = null;

        private TALTAVIA.SYSALIOBuffer pcobuf; 
        private SYSALIO.PCODialog pcodiacam;
        private PCO_CONVERT.PCOConvert pcoconv;

        /// <summary>
        /// Both flags are passed to PCODialog.Open; diacam_modal also selects the modal or modeless
        /// branch in OnOpenSetup.
        /// </summary>
        private static bool diacam_modal = true;
        private static bool diacam_lastset = false;

        /// <summary>
        /// imagebmp is the bitmap filled by ShowImage and by the grab thread on alternate frames;
        /// imagebmp_2 is the other half of the grab thread's double buffer. Both always have the
        /// size of pcobuf once a camera is open.
        /// </summary>
        private Bitmap imagebmp;
        private Bitmap imagebmp_2;

        /// <summary>
        /// Bit 0x10 of actbmp is set once imagebmp_2 holds a finished frame and bit 0x01 once
        /// imagebmp does; dispbmp chooses which bitmap Paint draws (0 is imagebmp, 1 is imagebmp_2)
        /// and which one the grab thread writes (the other one).
        /// </summary>
        int actbmp = 0;
        int dispbmp = 0;


        
        /// <summary>
        /// Queues a message to the window and returns without waiting, so the grab thread never
        /// blocks on the UI thread.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr PostMessage(
              IntPtr hWnd,
              uint Msg,
              IntPtr wParam,
              IntPtr lParam);

        /// <summary>
        /// Raw copy of count bytes; used to move a frame from a ring buffer into pcobuf.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);


        /// <summary>
        /// Holds the form handle only while the grab thread runs; a non-zero value makes ShowImage
        /// and HandleScroll leave the bitmaps and repaints to the thread.
        /// </summary>
        private IntPtr my_hwnd = IntPtr.Zero;

        /// <summary>
        /// In milliseconds: passed to SetImageTimeout and added to the exposure time for every
        /// image wait, e.g. 1000 + 50 ms exposure gives a 1050 ms wait.
        /// </summary>
        private int grab_timeout = 1000;

        // image bits per pixel
        // valid values: 24, 32
        private int image_bpp = 32;


        /// <summary>
        /// Standard designer dispose: releases the designer components container, then the base
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

         
        private SYSALIOCamera pcocam = new SYSALIOCamera();

        //Construct
        public Form1()
        {
           
            // Every button except Open starts disabled; OnOpenCamera enables them step by step
            // once the camera is open and armed.
            InitializeComponent();

            buttonGrab.Enabled = false;
            buttonGrabThread.Enabled = false;
            buttonSetup.Enabled = false;
            buttonStart.Enabled = false;
            buttonGetDescription.Enabled = false;
            buttonAutoRange.Enabled = false;
            buttonConvDia.Enabled = false;

        }

        /// <summary>
        /// Designer-built layout and event wiring. Both scroll bars are children of pictureBox1,
        /// docked right and bottom, so they cover part of the picture area, which is why
        /// pictureBox1_Paint subtracts their sizes. Both bars share HandleScroll. Only
        /// radioButton1_1 has a CheckedChanged handler, but the two radio buttons share groupBox4,
        /// so toggling either one fires it.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.GroupBox groupBox1, groupBox2, groupBox3, groupBox4;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.checkBoxColor = new System.Windows.Forms.CheckBox();
            this.buttonAutoRange = new System.Windows.Forms.Button();
            this.buttonConvDia = new System.Windows.Forms.Button();
            this.buttonGrab = new System.Windows.Forms.Button();
            this.buttonGrabThread = new System.Windows.Forms.Button();
            this.buttonSetup = new System.Windows.Forms.Button();
            this.buttonOpen = new System.Windows.Forms.Button();
            this.buttonGetDescription = new System.Windows.Forms.Button();
            this.buttonStart = new System.Windows.Forms.Button();
            this.radioButtonStretch = new System.Windows.Forms.RadioButton();
            this.radioButton1_1 = new System.Windows.Forms.RadioButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox2 = new System.Windows.Forms.GroupBox();
            groupBox3 = new System.Windows.Forms.GroupBox();
            groupBox4 = new System.Windows.Forms.GroupBox();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pictureBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxColor
            // 
            this.checkBoxColor.AutoSize = true;
            this.checkBoxColor.Enabled = false;
            this.checkBoxColor.Location = new System.Drawing.Point(16, 99);
            this.checkBoxColor.Name = "checkBoxColor";
            this.checkBoxColor.Size = new System.Drawing.Size(87, 17);
            this.checkBoxColor.TabIndex = 8;
            this.checkBoxColor.Text = "ColorConvert";
            this.checkBoxColor.UseVisualStyleBackColor = true;
            this.checkBoxColor.CheckedChanged += new System.EventHandler(this.OnCheckColor);
            // 
            // buttonAutoRange
            // 
            this.buttonAutoRange.Location = new System.Drawing.Point(6, 59);
            this.buttonAutoRange.Name = "buttonAutoRange";
            this.buttonAutoRange.Size = new System.Drawing.Size(123, 32);
            this.buttonAutoRange.TabIndex = 2;
            this.buttonAutoRange.Text = "Auto Range";
            this.buttonAutoRange.Click += new System.EventHandler(this.OnAutoRange);
            // 
            // buttonConvDia
            // 
            this.buttonConvDia.Location = new System.Drawing.Point(6, 21);
            this.buttonConvDia.Name = "buttonConvDia";
            this.buttonConvDia.Size = new System.Drawing.Size(123, 32);
            this.buttonConvDia.TabIndex = 7;
            this.buttonConvDia.Text = "Open Convert Dialog";
            this.buttonConvDia.Click += new System.EventHandler(this.OnOpenConvDia);
            // 
            // buttonGrab
            // 
            this.buttonGrab.Location = new System.Drawing.Point(6, 20);
            this.buttonGrab.Name = "buttonGrab";
            this.buttonGrab.Size = new System.Drawing.Size(123, 32);
            this.buttonGrab.TabIndex = 5;
            this.buttonGrab.Text = "Grab Image";
            this.buttonGrab.Click += new System.EventHandler(this.OnGrabImage);
            // 
            // buttonGrabThread
            // 
            this.buttonGrabThread.Location = new System.Drawing.Point(6, 57);
            this.buttonGrabThread.Name = "buttonGrabThread";
            this.buttonGrabThread.Size = new System.Drawing.Size(123, 32);
            this.buttonGrabThread.TabIndex = 8;
            this.buttonGrabThread.Text = "Start Grab Thread";
            this.buttonGrabThread.UseVisualStyleBackColor = true;
            this.buttonGrabThread.Click += new System.EventHandler(this.buttonGrabThread_Click);
            // 
            // buttonSetup
            // 
            this.buttonSetup.Location = new System.Drawing.Point(6, 91);
            this.buttonSetup.Name = "buttonSetup";
            this.buttonSetup.Size = new System.Drawing.Size(123, 32);
            this.buttonSetup.TabIndex = 7;
            this.buttonSetup.Text = "Setup Camera";
            this.buttonSetup.Click += new System.EventHandler(this.OnOpenSetup);
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(6, 19);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(123, 32);
            this.buttonOpen.TabIndex = 0;
            this.buttonOpen.Text = "Open Camera";
            this.buttonOpen.Click += new System.EventHandler(this.OnOpenCamera);
            // 
            // buttonGetDescription
            // 
            this.buttonGetDescription.Location = new System.Drawing.Point(6, 55);
            this.buttonGetDescription.Name = "buttonGetDescription";
            this.buttonGetDescription.Size = new System.Drawing.Size(123, 32);
            this.buttonGetDescription.TabIndex = 1;
            this.buttonGetDescription.Text = "GetDescription";
            this.buttonGetDescription.Click += new System.EventHandler(this.OnGetDescription);
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(6, 128);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(123, 32);
            this.buttonStart.TabIndex = 6;
            this.buttonStart.Text = "Start Camera";
            this.buttonStart.Click += new System.EventHandler(this.OnStartCamera);
            // 
            // radioButtonStretch
            // 
            this.radioButtonStretch.AutoSize = true;
            this.radioButtonStretch.Location = new System.Drawing.Point(16, 45);
            this.radioButtonStretch.Name = "radioButtonStretch";
            this.radioButtonStretch.Size = new System.Drawing.Size(102, 17);
            this.radioButtonStretch.TabIndex = 1;
            this.radioButtonStretch.TabStop = true;
            this.radioButtonStretch.Text = "Fit to PictureBox";
            this.radioButtonStretch.UseVisualStyleBackColor = true;
            // 
            // radioButton1_1
            // 
            this.radioButton1_1.AutoSize = true;
            this.radioButton1_1.Location = new System.Drawing.Point(16, 21);
            this.radioButton1_1.Name = "radioButton1_1";
            this.radioButton1_1.Size = new System.Drawing.Size(72, 17);
            this.radioButton1_1.TabIndex = 0;
            this.radioButton1_1.TabStop = true;
            this.radioButton1_1.Text = "Image 1:1";
            this.radioButton1_1.UseVisualStyleBackColor = true;
            this.radioButton1_1.CheckedChanged += new System.EventHandler(this.OnDisplayChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Controls.Add(this.vScrollBar1);
            this.pictureBox1.Controls.Add(this.hScrollBar1);
            this.pictureBox1.Location = new System.Drawing.Point(156, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(640, 480);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.vScrollBar1.Location = new System.Drawing.Point(622, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(16, 462);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.Visible = false;
            this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.HandleScroll);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.BackColor = System.Drawing.Color.Green;
            this.hScrollBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.hScrollBar1.Location = new System.Drawing.Point(0, 462);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(638, 16);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.Visible = false;
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.HandleScroll);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(this.checkBoxColor);
            groupBox1.Controls.Add(this.buttonAutoRange);
            groupBox1.Controls.Add(this.buttonConvDia);
            groupBox1.Location = new System.Drawing.Point(12, 289);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(139, 120);
            groupBox1.TabIndex = 9;
            groupBox1.TabStop = false;
            groupBox1.Text = "Image Convert Options";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(this.buttonGrab);
            groupBox2.Controls.Add(this.buttonGrabThread);
            groupBox2.Location = new System.Drawing.Point(12, 185);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(139, 98);
            groupBox2.TabIndex = 10;
            groupBox2.TabStop = false;
            groupBox2.Text = "Image Grab";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(this.buttonSetup);
            groupBox3.Controls.Add(this.buttonOpen);
            groupBox3.Controls.Add(this.buttonGetDescription);
            groupBox3.Controls.Add(this.buttonStart);
            groupBox3.Location = new System.Drawing.Point(12, 12);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(139, 167);
            groupBox3.TabIndex = 11;
            groupBox3.TabStop = false;
            groupBox3.Text = "Camera Control";
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(this.radioButtonStretch);
            groupBox4.Controls.Add(this.radioButton1_1);
            groupBox4.Location = new System.Drawing.Point(12, 415);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new System.Drawing.Size(139, 76);
            groupBox4.TabIndex = 12;
            groupBox4.TabStop = false;
            groupBox4.Text = "Image Display Options";
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(805, 504);
            this.Controls.Add(groupBox4);
            this.Controls.Add(groupBox3);
            this.Controls.Add(groupBox2);
            this.Controls.Add(groupBox1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "C#_Demo";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pictureBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {
            System.Drawing.Imaging.PixelFormat pformat;
            // Chooses the bitmap format from image_bpp; any value other than 24 gives 32-bit.
            if (image_bpp == 24)
            {
                pformat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            }
            else
            {
                pformat = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
            }

            imagebmp = new Bitmap(pictureBox1.Width,pictureBox1.Height, pformat);
            
            // Fills the first bitmap with a gray ramp that repeats every 256 columns: column 300
            // gives 300 & 0xff = 44 in each of the three colour bytes.
            for(int j=0; j < imagebmp.Height; j++)
            {
                for (int i = 0; i < imagebmp.Width; i++)
                {
                    int color = (i & 0xff) | ((i & 0xff) << 8) | ((i & 0xff) << 16);
                    imagebmp.SetPixel(i, j, Color.FromArgb(color));
                }
            }

           // The second bitmap is left empty; it only gets content from the grab thread.
           imagebmp_2 = new Bitmap(pictureBox1.Width, pictureBox1.Height, pformat);

           // Selecting 1:1 display fires OnDisplayChanged, and the explicit ShowScrollBars call
           // sets up the bars for the initial bitmap size.
           radioButtonStretch.Checked = false;
           radioButton1_1.Checked = true;
           
           ShowScrollBars();
        }
        

        private void OnOpenCamera(object sender, System.EventArgs e)
        {   
            uint res = 0;
  
            // The button text holds the open/closed state, so this handler both opens and closes
            // the camera.
            if (buttonOpen.Text == "Open Camera")
            {                             
                res = pcocam.Open(0);               	 // last direct used to access interface board, normally set 0!

                // If Open fails, nothing is changed and the other buttons stay disabled.
                if (res == 0)
                {
                    buttonStart.Enabled = true;
                    buttonGetDescription.Enabled = true;
                    buttonSetup.Enabled = true;
                   
                    // The sequence is stop, load default values, set the timeout and arm again; an
                    // arm failure closes the camera, so no buffer or converter exists for an
                    // unarmed camera.
                    res = pcocam.Stop();               // be sure that camera is not running

                    buttonStart.Text = "Start Camera";

                    pcocam.SetDefaultValues();         // arms camera with default values

                    pcocam.SetImageTimeout(grab_timeout); // set global image timeout for camera access functions

                    res = pcocam.ArmCamera();            // arm camera again to activate the input by diakont

                    if (res == 0)
                    {
                        // Adjust_Buffersize must run before SetupConvert, because SetupConvert
                        // passes pcobuf.Width and Height to the converter. At this point pcoconv
                        // is null, so Adjust_Buffersize skips its own set_sizes call.
                        pcobuf = new TALTAVIA.SYSALIOBuffer(pcocam.cameraHandle);

                        Adjust_Buffersize();                  // allocate capture buffer according to maximum CCD ROI (resolution) or ROI given in dialog

                        SetupConvert();

                        buttonOpen.Text = "Close Camera";

                        // Colour conversion can only be chosen for a colour camera whose converter
                        // was created; SetupConvert leaves pcoconv null if InitCrypt throws.
                        if ((pcocam.IsColor == true) && (pcoconv != null))
                        {
                            checkBoxColor.Enabled = true;
                        }
                        else
                        {
                            checkBoxColor.Enabled = false;
                        }
                        pictureBox1.Refresh();
                    }
                    else
                    {
                        CloseCamera();
                        return;
                    }
                }
            }
            else  //buttonOpen.Text == "Close Camera"
            {

                // Closing also restores the plain window title that Adjust_Buffersize had extended
                // with resolutions.
                CloseCamera();
                               
                buttonOpen.Text = "Open Camera";
                this.Text = "C#_Demo ";
            }
        }

        /// <summary>
        /// Tears down in reverse order of setup: converter, setup dialog, then the camera, stopped
        /// before its buffer is freed and the handle is closed. Each step is skipped when its
        /// object is already gone, so calling this twice, as OnClosing may, only resets the buttons
        /// again.
        /// </summary>
        private void CloseCamera()
        {
            FreeConvert();
            
            if (pcodiacam != null)
            {
                pcodiacam.Unload();                 // unload dialog dynamic link library, close the file
                pcodiacam = null;
            }
            if (pcocam.cameraHandle != IntPtr.Zero)
            {
                pcocam.Stop();							// stop camera in case it is running
                if (pcobuf != null)
                {
                    pcobuf.Free();
                    pcobuf = null;
                }
                pcocam.Close();                           // be sure to release camera resources
            }

            buttonGrab.Enabled = false;
            buttonGrabThread.Enabled = false;
            buttonStart.Enabled = false;
            buttonConvDia.Enabled = false;
            buttonGetDescription.Enabled = false;
            buttonAutoRange.Enabled = false;
            buttonSetup.Enabled = false;
            checkBoxColor.Enabled = false;

            buttonOpen.Enabled = true;
        }

        
        void SetupConvert()
        {
            // If InitCrypt throws, pcoconv becomes null and the convert buttons stay disabled;
            // ShowImage and the grab thread then fall back to SimpleConvert.
            pcoconv = new PCOConvert(pcocam.cameraHandle);
            try
            {
                pcoconv.InitCrypt(pcocam.GetLibname());
            }
            catch (Exception)
            {
                pcoconv = null;
                return;
            }
           
            // A black-and-white converter is always created; a colour one only for colour cameras
            // and the supported bit depths.
            pcoconv.CreateBW();
            if (pcocam.IsColor)
            {
                if ((image_bpp == 24) || (image_bpp == 32))
                {
                    pcoconv.CreateColor();
                }
            }
            
            pcoconv.set_bpp(image_bpp);
            pcoconv.set_sizes(pcobuf.Width, pcobuf.Height);
            buttonConvDia.Enabled = true;
            buttonAutoRange.Enabled = true;
        }
        
        /// <summary>
        /// Close is called once and the reference cleared, so later null checks treat the converter
        /// as absent.
        /// </summary>
        void FreeConvert()
        {
            if (pcoconv != null)
            {
                pcoconv.Close();
                pcoconv = null;
            }
        }
        

        protected override unsafe void WndProc(ref Message m)
        {

            // Repaint requested by GrabThreadProc; Refresh runs here on the UI thread, which owns
            // the control.
            if (m.Msg == WM_APP_pic)
            {
                pictureBox1.Refresh();
            }

            // The setup dialog passes its state in LParam: when IsClosing reports closing, the
            // dialog is closed and the button text reset; otherwise the new dialog values are
            // applied to the camera and the buffer and bitmaps resized to match.
            if (m.Msg == WM_APP_setup)
            {
                if (pcodiacam != null)
                {
                    if (pcodiacam.IsClosing((int)m.LParam))
                    {
                        pcodiacam.Close();
                        buttonSetup.Text = "Setup Camera";
                    }
                    else
                    {
                        pcodiacam.getdia_and_setcam(true);						// if changed than save as last settings
                        Adjust_Buffersize();
                    }
                }
            }

            // LParam points to a PCO_ConvDlg_Message marshalled into the managed struct; a changed
            // command stores the dialog position, reads the new black-and-white settings and
            // re-converts the last image.
            if (m.Msg == WM_APP_conv_bw)
            {
                PCO_ConvertStructures.PCO_ConvDlg_Message msg = (PCO_ConvertStructures.PCO_ConvDlg_Message)m.GetLParam(typeof(PCO_ConvertStructures.PCO_ConvDlg_Message));

                if (msg.wCommand == ID_DLG_CHANGED)
                {
                    pcoconv.DlgPos(msg.iXPos, msg.iYPos);
                    pcoconv.Get_and_Set_BW();
                    ShowImage();
                }
                if (msg.wCommand == ID_DLG_CLOSE)
                {
                    pcoconv.Close_Dlg_BW();
                    buttonConvDia.Text = "Open Convert Dialog";
                }
            }

            // Same handling for the colour dialog, plus a white-balance command that works on the
            // raw 16-bit data in pcobuf before redisplay.
            if (m.Msg == WM_APP_conv_col)
            {
                PCO_ConvertStructures.PCO_ConvDlg_Message msg = (PCO_ConvertStructures.PCO_ConvDlg_Message)m.GetLParam(typeof(PCO_ConvertStructures.PCO_ConvDlg_Message));

                unsafe
                {
                    if (msg.wCommand == ID_COL_WHITEBAL)
                    {
                        pcoconv.WhiteBalance((ushort*)pcobuf.buf);
                        ShowImage();
                    }
                    if (msg.wCommand == ID_DLG_CHANGED)
                    {
                        pcoconv.DlgPos(msg.iXPos, msg.iYPos);
                        pcoconv.Get_and_Set_Col();
                        ShowImage();
                    }
                    if (msg.wCommand == ID_DLG_CLOSE)
                    {
                        pcoconv.Close_Dlg_Col();
                        buttonConvDia.Text = "Open Convert Dialog";

                    }
                }
            }

            // All messages, handled or not, still go to the base window procedure.
            base.WndProc(ref m);
        }
        

        private void OnGetDescription(object sender, System.EventArgs e)
        {           
            uint res;
            string ptext = "";

            // The description text is shown only when the call returns 0; the dialog title is the
            // library name.
            res = pcocam.GetDescription(ref ptext);
           
            if (res == 0)
            {               
                MessageBox.Show(ptext, pcocam.GetLibname(), MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            }
        }

        private void OnOpenSetup(object sender, System.EventArgs e)
        {
            // The button text tracks whether a modeless dialog is open; the second click closes
            // it.
            if (buttonSetup.Text == "Setup Camera")
            {
                if (pcodiacam == null)
                {
                    pcodiacam = new PCODialog(this.Handle, ref pcocam);
                }
                // diacam_modal is always true here, so the modal branch runs. After a successful
                // modal Open the buffer is resized to the settings chosen; the button text is left
                // unchanged.
                if (diacam_modal == true)
                {
                    // When the dialog kind is unavailable the reference is dropped without Unload,
                    // while a failed Open below calls Unload first.
                    if (pcodiacam.check_modal() == false)
                    {
                        MessageBox.Show("Sorry no modal dialog avaiable", pcocam.GetLibname(), MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                        pcodiacam = null;
                        return;
                    }
                    if (pcodiacam.Open(diacam_modal, diacam_lastset) == 0)
                    {
                        Adjust_Buffersize();
                    }
                    else
                    {
                        pcodiacam.Unload();
                        pcodiacam = null;
                        return;
                    }
                }
                else
                {
                    if (pcodiacam.check_modeless() == false)
                    {
                        MessageBox.Show("Sorry no modeless dialog avaiable", pcocam.GetLibname(), MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                        pcodiacam = null;
                        return;
                    }
                    // A modeless dialog stays open; further changes arrive as WM_APP_setup
                    // messages in WndProc.
                    if (pcodiacam.Open(diacam_modal, diacam_lastset) == 0)
                    {
                        	buttonSetup.Text = "Close Camera Dialog";
                        	if (pcocam.IsRunning == true)
                            {
                                pcodiacam.Lock();                      // lock camera settings according to camera running state
                            }
                    }
                    else
                    {
                        pcodiacam.Unload();
                        pcodiacam = null;
                        return;
                    }
                }
            }
            else
            {
                   pcodiacam.Close();
                   buttonSetup.Text = "Setup Camera";
            }
        }

        private void OnStartCamera(object sender, System.EventArgs e)
        {
            uint res;
             
            // Starting enables both grab buttons and disables setup, because settings cannot
            // change while the camera runs; stopping reverses this. Buttons change only when the
            // camera call returns 0.
            if (buttonStart.Text == "Start Camera")
            {
                 res = pcocam.Start();		// run camera in case it is not running
                 if (res == 0)
                 {
                     if (pcodiacam != null)
                     {
                         pcodiacam.Lock();                      // lock camera settings according to camera running state
                     }
                     buttonGrab.Enabled = true;
                     buttonGrabThread.Enabled = true;
                     buttonSetup.Enabled = false;
                     buttonStart.Text = "Stop Camera";
                 }
            }
            else
            {
                 res = pcocam.Stop();		// stop camera in case it is running
                 if (res == 0)
                 {
                   if (pcodiacam != null)
                     {
                         pcodiacam.Unlock();                      // unlock camera settings according to camera not running state
                     }
                   buttonGrab.Enabled = false;
                   buttonGrabThread.Enabled = false;
                   buttonSetup.Enabled = true;

                   buttonStart.Text = "Start Camera";
                 }
            }
        }

        private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
				// A running grab thread is stopped and waited for first, so it has freed its ring
				// buffers before CloseCamera stops and closes the camera.
				if (buttonGrabThread.Text == "Stop Grab Thread")
				{
					thread_stop.Set();
					thread_wait.WaitOne();
				}
                CloseCamera();
        }

        void Adjust_Buffersize()
        {
			System.Drawing.Imaging.PixelFormat pformat;

			
			// After Allocate, pcobuf.Width and Height give the current capture size; the bitmaps
			// are rebuilt only when that differs from the current bitmap size.
			pcobuf.Allocate();
            
            
            // Example: a 1392 x 1040 buffer against the 640 x 480 startup bitmaps makes both
            // bitmaps 1392 x 1040 and black, and in 1:1 mode both scroll bars appear. With equal
            // sizes the old bitmaps and their content stay.
            if ((pcobuf.Width != imagebmp.Width) || (pcobuf.Height != imagebmp.Height))
            {

                if (image_bpp == 24)
                {
                    pformat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }
                else
                {
                    pformat = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
                }

                imagebmp.Dispose();
                imagebmp_2.Dispose();
                imagebmp = new Bitmap(pcobuf.Width, pcobuf.Height, pformat);
                imagebmp_2 = new Bitmap(pcobuf.Width, pcobuf.Height, pformat);

                Graphics g = Graphics.FromImage(imagebmp);
                g.Clear(Color.Black);
                g.Dispose();
                g = Graphics.FromImage(imagebmp_2);
                g.Clear(Color.Black); 
                g.Dispose();
                if (pcoconv != null)
                {
                    pcoconv.set_sizes(pcobuf.Width, pcobuf.Height);
                }
                ShowScrollBars();
                pictureBox1.Refresh();
            }

            // The title is refreshed on every call, with sensor size from the camera and actual
            // size from the buffer.
            string s;
            s = "C#_Demo ";
            s += pcocam.GetLibname();
            s += " SensorRes.: ";
            s += string.Format("{0}", pcocam.CCDSize_X) + " x " + string.Format("{0}", pcocam.CCDSize_Y);
            s += "    ";
            s += "ActualRes.: ";
            s += string.Format("{0}", pcobuf.Width) + " x " + string.Format("{0}", pcobuf.Height);
            this.Text = s;
        }

        private void OnGrabImage(object sender, System.EventArgs e)
        {

            // The thread button is disabled for the duration of the blocking grab.
            buttonGrabThread.Enabled = false;
            ManualResetEvent picevent = pcobuf.Picevent;
            // Queues pcobuf with the driver, triggers one exposure and waits up to timeout plus
            // exposure time. The status is read whether or not the event fired, so a timeout shows
            // up as the "no image" message.
            int waittime = grab_timeout + pcocam.Exptime_ms;
            pcobuf.Add();															// add image to camera	(camera internal buffer is added to driver queue!)			
            pcocam.SendTrigger();													// trigger next image
            picevent.WaitOne(waittime);
 
            // Error bits in 0xf000 are checked before bit 0x2, which has to be set for a frame to
            // be displayed.
            if ((pcobuf.Status & 0xf000) != 0)
            {
                string s = "Image error flags set status: " + String.Format("{0:X08}", pcobuf.Status);
                MessageBox.Show(s, "CsharpDemo Image ERROR information", MessageBoxButtons.OKCancel, MessageBoxIcon.Stop);
            }
            else
            {
                if ((pcobuf.Status & 0x00000002) == 0)
                {
                    string s = "No Image grabbed status: " + String.Format("{0:X08}", pcobuf.Status);
                    MessageBox.Show(s, "CsharpDemo Image ERROR information", MessageBoxButtons.OKCancel, MessageBoxIcon.Stop);
                }
                else
                {
                    ShowImage();
                }
            }
            
            // Cancels whatever is still queued, so pcobuf is never left in the driver queue after
            // a single grab.
            pcocam.CancelBuffers();
            buttonGrabThread.Enabled = true;
        }


        private void buttonGrabThread_Click(object sender, EventArgs e)
        {
            // Starting resets both events and stores the window handle before the thread starts,
            // since the thread reads my_hwnd to post repaints. Single grab, auto range and
            // start/stop are disabled meanwhile.
            if (buttonGrabThread.Text == "Start Grab Thread")
            {
                buttonGrabThread.Text = "Stop Grab Thread";
                buttonGrab.Enabled = false;
                buttonAutoRange.Enabled = false;
                buttonStart.Enabled = false;
                // start thread
                thread_stop.Reset();
                thread_wait.Reset();
                my_hwnd = this.Handle;

                Thread t = new System.Threading.Thread(GrabThreadProc);
                t.Name = "GrabThread";
                t.Start();
            }
            else
            {
                // Stopping blocks until the thread signals thread_wait. By then the thread has
                // copied its last frame into pcobuf and cleared my_hwnd, so ShowImage draws that
                // frame.
                thread_stop.Set();
                thread_wait.WaitOne();
                ShowImage();
                buttonGrabThread.Text = "Start Grab Thread";
                buttonGrab.Enabled = true;
                // Auto range is enabled again only when a converter exists, as SetupConvert does.
                if (pcoconv!=null)
                {
                    buttonAutoRange.Enabled = true;
                }
                buttonStart.Enabled = true;
            }
        }


        unsafe private void GrabThreadProc()
        {
            uint res = 0;
            int stat = 0;
            int size_x;
            int size_y;
            int act_buf_last = 0;
            const int ringbuffer_size = 4;
            // The wait time is fixed when the thread starts; an exposure change during the run
            // does not affect it.
            int res_time = grab_timeout + pcocam.Exptime_ms;

            SYSALIOBuffer[] pcobufs = new SYSALIOBuffer[ringbuffer_size];
            WaitHandle[] waith = new WaitHandle[ringbuffer_size + 1];

            // Each ring buffer is allocated with the current camera settings; on the first failure
            // the loop stops, capture is skipped, and cleanup frees only the buffers that were
            // created.
            for (int i = 0; i < ringbuffer_size; i++)
            {
                pcobufs[i] = new SYSALIOBuffer(pcocam.cameraHandle);
                res = pcobufs[i].Allocate();
                if (res != 0)
                {
                    break;
                }
            }

            if (res == 0)
            {
                // The wait array holds the four image events followed by thread_stop, so WaitAny
                // wakes on any finished frame, on a stop request or after res_time.
                for (int i = 0; i < ringbuffer_size; i++)
                {
                    waith[i] = pcobufs[i].Picevent;
                }
                waith[ringbuffer_size] = thread_stop;

                size_x = pcobufs[0].Width;
                size_y = pcobufs[0].Height;

                int fi = 0;

                // All four buffers are queued before the first trigger.
                for (int i = 0; i < ringbuffer_size; i++)
                {
                    res = pcobufs[i].Add();                 // add all ring buffers
                }

                res = pcocam.SendTrigger();                 // trigger for first image

                fi = 0;
                while (true)
                {
                    
                    // The return value of WaitAny is not used; the status scan below decides what
                    // happened.
                    WaitHandle.WaitAny(waith, res_time);

                    // The next exposure is triggered straight after waking, so the camera can
                    // expose while this frame is converted.
                    res = pcocam.SendTrigger();				// trigger camera next image

                    // Starting at fi, checks up to four buffers in ring order. Buffers without bit
                    // 0x2 move fi on, with wrap; the first ready one is converted and displayed
                    // and the scan ends. A ready buffer with error bits in 0xf000 ends the scan
                    // with no display.
                    for (int i = 0; i < ringbuffer_size; i++)
                    {

                       stat = pcobufs[fi].Status;

                        if ((stat & 0x00000002) == 0)
                        {
                            fi = fi + 1;
                            if (fi >= ringbuffer_size)
                            {
                                fi = 0;
                            }
                           continue;
                        }

                        if ((stat & 0xf000) != 0)
                        {
                            break;
                        }
                        
                        Rectangle rec = new Rectangle(0, 0, size_x, size_y);
                        IntPtr buf = pcobufs[fi].buf;
                        act_buf_last = fi;
                        // Writes into the bitmap that Paint is not drawing. Clearing bit 0x10
                        // first keeps Paint on imagebmp while imagebmp_2 is being filled; setting
                        // it afterwards lets the next paint switch over.
                        if (dispbmp == 0)
                        {
                            actbmp = actbmp & (~0x10);
                            System.Drawing.Imaging.BitmapData bmpdata = imagebmp_2.LockBits(rec, System.Drawing.Imaging.ImageLockMode.ReadWrite, imagebmp_2.PixelFormat);
                            IntPtr pni = bmpdata.Scan0;

                            if (pcoconv == null)
                            {
                                if (image_bpp == 24)
                                { 
                                    pcobufs[fi].SimpleConvert_24(pni, bmpdata.Stride);
                                }
                                else if (image_bpp == 32)
                                {
                                    pcobufs[fi].SimpleConvert_32(pni, bmpdata.Stride);
                                }
                            }
                            else
                            {
                                // While the converter dialog is open, the raw frame is also copied
                                // into pcobuf (two bytes per pixel, e.g. 640 x 480 x 2 = 614400
                                // bytes) so the dialog sees the current raw and converted data.
                                pcoconv.Convert((ushort*)buf, (byte*)pni.ToPointer());
                                if (pcoconv.IsDlgOpen() == true)
                                {
                                    // last image is needed for dialog, copy back in
                                    CopyMemory(pcobuf.buf, buf, (uint)(size_x * size_y * 2));
                                    pcoconv.SetDialogData(pcobuf.buf, pni);
                                }
                            }
                            actbmp = actbmp | 0x10;
                            imagebmp_2.UnlockBits(bmpdata);
                        }
                        else
                        {
                            // Mirror of the branch above for imagebmp, with bit 0x01 marking it
                            // finished.
                            actbmp = actbmp & (~0x01);
                            System.Drawing.Imaging.BitmapData bmpdata = imagebmp.LockBits(rec, System.Drawing.Imaging.ImageLockMode.ReadWrite, imagebmp.PixelFormat);
                            IntPtr pni = bmpdata.Scan0;

                            if (pcoconv == null)
                            {
                                if (image_bpp == 24)
                                   { 
                                    pcobufs[fi].SimpleConvert_24(pni, bmpdata.Stride);
                                   }
                                else if (image_bpp == 32)
                                    {
                                    pcobufs[fi].SimpleConvert_32(pni, bmpdata.Stride);
                                    }
                            }
                            else
                            {
                                pcoconv.Convert((ushort*)buf, (byte*)pni.ToPointer());
                                if (pcoconv.IsDlgOpen() == true)
                                {
                                    // last image is needed for dialog, copy back in
                                    CopyMemory(pcobuf.buf, buf, (uint)(size_x * size_y * 2));
                                    pcoconv.SetDialogData(pcobuf.buf, pni);
                                }
                            }
                            actbmp = actbmp | 0x01;
                            imagebmp.UnlockBits(bmpdata);
                        }

                        // Only one frame is shown per wake-up; the repaint happens on the UI
                        // thread through WndProc.
                        PostMessage(my_hwnd, WM_APP_pic, IntPtr.Zero, IntPtr.Zero);
                       
                       
                        break;
                    } // end for ringbuffer_size

                    // Non-blocking check of the stop request, made once per pass after any
                    // display.
                    if (thread_stop.WaitOne(0) == true)
                    {
                        break;
                    }
                    // Starting at fi, every buffer whose status has bit 0x4 clear is queued again
                    // and counted. fi then moves forward by that count, and if it passes the end
                    // it becomes 0, not the remainder. Example: fi 1 with two re-queued buffers
                    // gives 3; fi 3 with two gives 0.
                    int ab = fi;
                    int ringcnt = 0;
                    for (int i = 0; i < ringbuffer_size; i++)
                    {
                        stat = pcobufs[ab].Status;

                        if ((stat & 0x00000004) == 0)
                        {
 
                            res = pcobufs[ab].Add();		// re-use buffer which was not in use								
                            ringcnt++;
                        }
                        ab++;
                        if (ab >= ringbuffer_size)
                        {
                            ab = 0;
                        }

                    }
                    fi = fi + ringcnt;
                    if (fi >= ringbuffer_size)
                    {
                        fi = 0;
                    }
                   
                } // end while(true)

                // Keeps the last displayed raw frame in pcobuf, so ShowImage, auto range and the
                // converter dialog can still work on it after the thread ends.
                CopyMemory(pcobuf.buf, pcobufs[act_buf_last].buf, (uint)(size_x * size_y * 2));
                dispbmp = 0;
                actbmp = 0;
                

            }
            // Resetting both flags sends Paint back to imagebmp, which ShowImage refills after the
            // stop.
            dispbmp = 0;
            actbmp = 0;

            // Cancels queued buffers before freeing them, so the driver holds none of the freed
            // memory.
            res = pcocam.CancelBuffers();
            for (int i = 0; i < ringbuffer_size; i++)
            {
                if (pcobufs[i] != null)
                {
                    pcobufs[i].Free();
                }
            }

            // my_hwnd is cleared before thread_wait is set, so a UI thread released by the event
            // already sees the thread as stopped.
            my_hwnd = IntPtr.Zero;
            thread_wait.Set();
        }


        private void OnOpenConvDia(object sender, System.EventArgs e)
        {
            if (buttonConvDia.Text == "Open Convert Dialog")
            {
                // The dialog gets this window's handle, so its changes come back as WM_APP_conv
                // messages. If it opened, it gets the raw buffer and the pixels of imagebmp, which
                // stays locked only for that call.
                if (pcoconv.Open_Dlg(this.Handle) == 0)
                {
                    buttonConvDia.Text = "Close Convert Dialog";
                    if (pcoconv.IsDlgOpen() == true)
                    {
                        System.Drawing.Imaging.BitmapData bmpdata;

			
                        Rectangle rec = new Rectangle(0, 0, imagebmp.Width, imagebmp.Height);
                        bmpdata = imagebmp.LockBits(rec, System.Drawing.Imaging.ImageLockMode.ReadWrite, imagebmp.PixelFormat);
                        IntPtr pni = bmpdata.Scan0;
                        pcoconv.SetDialogData(pcobuf.buf, pni);
                        imagebmp.UnlockBits(bmpdata);
                    }
                }
            }
            else
            {
                // Closes whichever converter dialog is open; a close from inside the dialog
                // instead resets the button text in WndProc.
                pcoconv.Close_Dlg();
                buttonConvDia.Text = "Open Convert Dialog";

            }
        }

        private void OnAutoRange(object sender, System.EventArgs e)
        {
            int max, min;

            max = min = 0;
            // Min and max come from the last raw frame in pcobuf and become the converter's
            // display range; without a converter the image is only redrawn.
            pcobuf.Get_MinMax(ref min, ref max);

            if (pcoconv != null)
            {
                pcoconv.Set(min, max);
            }
            ShowImage();
        }

        unsafe private void ShowImage() // show last image
        {
            // Skips when no buffer memory exists, and while the grab thread runs, because the
            // thread then owns both bitmaps.
            if (pcobuf.buf != IntPtr.Zero)
            {
                if (my_hwnd == IntPtr.Zero)
                {
                    System.Drawing.Imaging.BitmapData bmpdata;

                    Rectangle rec = new Rectangle(0, 0, imagebmp.Width, imagebmp.Height);
                    bmpdata = imagebmp.LockBits(rec, System.Drawing.Imaging.ImageLockMode.ReadWrite, imagebmp.PixelFormat);
                    IntPtr pni = bmpdata.Scan0;
                    // Converts the raw frame into imagebmp with the converter if there is one,
                    // else with SimpleConvert for 24 or 32 bpp. Setting dispbmp to 0 makes Paint
                    // draw this bitmap.
                    if (pcoconv == null)
                    {
                        if (image_bpp == 24)
                        {
                            pcobuf.SimpleConvert_24(pni, bmpdata.Stride);
                        }
                        else if (image_bpp == 32)
                        {
                            pcobuf.SimpleConvert_32(pni, bmpdata.Stride);
                        }
                    }
                    else
                    {
                        pcoconv.Convert((ushort*)pcobuf.buf, (byte*)pni.ToPointer());
                        if (pcoconv.IsDlgOpen() == true)
                        {
                            pcoconv.SetDialogData(pcobuf.buf, pni);
                        }
                    }
                    dispbmp = 0;
                    imagebmp.UnlockBits(bmpdata);

                    pictureBox1.Refresh();
                }
            }
        }



        /// <summary>
        /// The source rectangle comes from the scroll bar values and the target from the box,
        /// reduced by any visible scroll bar. Example: a 1280 x 1024 image in the 640 x 480 box
        /// with both bars of 16 pixels draws the 624 x 464 region starting at the scroll position,
        /// unscaled.
        /// </summary>
        private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int h, w, x,y;

            Rectangle rr;

            SolidBrush brr = new SolidBrush(Color.Black);
            
            y = vScrollBar1.Value;
            x = hScrollBar1.Value;
            Rectangle destRect = new Rectangle(0, 0, pictureBox1.Width, pictureBox1.Height);

            h = pictureBox1.Height;
            if (hScrollBar1.Visible == true)
            {
                h -= hScrollBar1.Height;
                destRect.Height -= hScrollBar1.Height;
            }

            w = pictureBox1.Width;
            if (vScrollBar1.Visible == true)
            {
                w -= vScrollBar1.Width;
                destRect.Width -= vScrollBar1.Width;
            }

            if ((hScrollBar1.Visible == true) && (vScrollBar1.Visible == true))
            {
                rr = new Rectangle(x, y, w, h);
            }
            else if (hScrollBar1.Visible == true)
            {
                rr = new Rectangle(x, 0, w, h);
            }
            else if (vScrollBar1.Visible == true)
            {
                rr = new Rectangle(0, y, w, h);
            }
            else
            {
                // Without scroll bars the whole image is the source; in stretch mode
                // ShowScrollBars always hides them, so the image is scaled to the box.
                rr = new Rectangle(0, 0, imagebmp.Width, imagebmp.Height);
            }

            Rectangle rrDest = destRect;

            // In 1:1 mode a smaller image is not enlarged: the uncovered strips are filled black
            // and both rectangles shrink to the image size. Example: 320 x 240 in 640 x 480 blacks
            // out x 320 to 640 and y 240 to 480.
            if (radioButtonStretch.Checked != true)
            {
                if (imagebmp.Width < destRect.Width)
                {
                    g.FillRectangle(brr, imagebmp.Width, 0, destRect.Width - imagebmp.Width, destRect.Height);
                    rrDest.Width = imagebmp.Width;
                    rr.Width = imagebmp.Width;
                }
                if (imagebmp.Height < destRect.Height)
                {
                    g.FillRectangle(brr, 0, imagebmp.Height, destRect.Width, destRect.Height - imagebmp.Height);
                    rrDest.Height = imagebmp.Height;
                    rr.Height = imagebmp.Height;

                }
            }
            brr.Dispose();


            // Ping-pong with the grab thread: after drawing one bitmap, Paint switches to the
            // other only when the thread has marked the other one finished through its bit in
            // actbmp.
            if (dispbmp == 0)
            {
              
                g.DrawImage(imagebmp, rrDest, rr, GraphicsUnit.Pixel);
                g.Flush();
                if ((actbmp & 0x10) == 0x10)
                {
                    dispbmp = 1;
                }
               
            }
            else
            {
                g.DrawImage(imagebmp_2, rrDest, rr, GraphicsUnit.Pixel);

                if ((actbmp & 0x01) == 0x01)
                {
                    dispbmp = 0;
                }
            }


        }

        /// <summary>
        /// Scroll bars depend on the display mode, so they are rebuilt before the repaint.
        /// </summary>
        private void OnDisplayChanged(object sender, System.EventArgs e)
        {
            ShowScrollBars();
            pictureBox1.Refresh();
        }


        private void HandleScroll(object sender, System.EventArgs e)
        {
            // While the grab thread runs, the next posted repaint already uses the new scroll
            // position.
            if (my_hwnd == IntPtr.Zero)
            {
                pictureBox1.Refresh();
            }
        }

        /// <summary>
        /// In stretch mode both bars stay hidden. In 1:1 mode each bar shows when the image is
        /// larger than the box, with a range of the overflow, widened by the other bar's thickness
        /// when that bar is visible. LargeChange is a tenth and SmallChange a twentieth of that
        /// range; LargeChange is then added to Maximum, because a scroll bar's Value stops at
        /// Maximum - LargeChange + 1. Example: 1280 x 1024 in 640 x 480 with 16-pixel bars gives
        /// 656, LargeChange 65, Maximum 721 horizontally and 560, 56, 616 vertically.
        /// </summary>
        void ShowScrollBars()
        {
            hScrollBar1.Visible = false;
            vScrollBar1.Visible = false;
            if (radioButtonStretch.Checked != true)
            {
                vScrollBar1.Minimum = 0;
                hScrollBar1.Minimum = 0;

                if (imagebmp.Width > pictureBox1.Width)
                {
                    hScrollBar1.Visible = true;
                    hScrollBar1.Maximum = imagebmp.Width - pictureBox1.Width;
                }
                if (imagebmp.Height > pictureBox1.Height)
                {
                    vScrollBar1.Visible = true;
                    vScrollBar1.Maximum = imagebmp.Height - pictureBox1.Height;
                }
                if (vScrollBar1.Visible == true)
                {
                    hScrollBar1.Maximum = hScrollBar1.Maximum + vScrollBar1.Width;
                }
                hScrollBar1.LargeChange = hScrollBar1.Maximum / 10;
                hScrollBar1.SmallChange = hScrollBar1.Maximum / 20;
                hScrollBar1.Maximum = hScrollBar1.Maximum + hScrollBar1.LargeChange;

                if (hScrollBar1.Visible == true)
                {
                    vScrollBar1.Maximum = vScrollBar1.Maximum + hScrollBar1.Height;
                }

                vScrollBar1.LargeChange = vScrollBar1.Maximum / 10;
                vScrollBar1.SmallChange = vScrollBar1.Maximum / 20;
                vScrollBar1.Maximum = vScrollBar1.Maximum + vScrollBar1.LargeChange;
            }
        }

        /// <summary>
        /// The checkbox is enabled only when a colour converter exists, so pcoconv is set here; the
        /// last frame is converted again in the new mode.
        /// </summary>
        private void OnCheckColor(object sender, System.EventArgs e)
        {
            if (checkBoxColor.Checked == true)
            {
                pcoconv.use_color();
            }
            else
            {
                pcoconv.use_bw();
            }
            ShowImage();
        }

    }
}

using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TALTAVIA
{
    partial class SetupDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonVideo = new System.Windows.Forms.RadioButton();
            this.radioButtonAsync = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonSWTrig = new System.Windows.Forms.RadioButton();
            this.radioButtonHWTrig = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.comboBoxVbin = new System.Windows.Forms.ComboBox();
            this.comboBoxHbin = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonSet = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.exp_numUpDown = new System.Windows.Forms.NumericUpDown();
            this.buttonClose = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.exp_numUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonVideo);
            this.groupBox1.Controls.Add(this.radioButtonAsync);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(134, 84);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Camera Mode";
            // 
            // radioButtonVideo
            // 
            this.radioButtonVideo.AutoSize = true;
            this.radioButtonVideo.Location = new System.Drawing.Point(12, 51);
            this.radioButtonVideo.Name = "radioButtonVideo";
            this.radioButtonVideo.Size = new System.Drawing.Size(52, 17);
            this.radioButtonVideo.TabIndex = 1;
            this.radioButtonVideo.TabStop = true;
            this.radioButtonVideo.Text = "Video";
            this.radioButtonVideo.UseVisualStyleBackColor = true;
            // 
            // radioButtonAsync
            // 
            this.radioButtonAsync.AutoSize = true;
            this.radioButtonAsync.Location = new System.Drawing.Point(12, 28);
            this.radioButtonAsync.Name = "radioButtonAsync";
            this.radioButtonAsync.Size = new System.Drawing.Size(91, 17);
            this.radioButtonAsync.TabIndex = 0;
            this.radioButtonAsync.TabStop = true;
            this.radioButtonAsync.Text = "Async Shutter";
            this.radioButtonAsync.UseVisualStyleBackColor = true;
            this.radioButtonAsync.CheckedChanged += new System.EventHandler(this.OnAsync);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButtonSWTrig);
            this.groupBox2.Controls.Add(this.radioButtonHWTrig);
            this.groupBox2.Location = new System.Drawing.Point(152, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(134, 84);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Trigger Mode";
            // 
            // radioButtonSWTrig
            // 
            this.radioButtonSWTrig.AutoSize = true;
            this.radioButtonSWTrig.Location = new System.Drawing.Point(12, 51);
            this.radioButtonSWTrig.Name = "radioButtonSWTrig";
            this.radioButtonSWTrig.Size = new System.Drawing.Size(79, 17);
            this.radioButtonSWTrig.TabIndex = 1;
            this.radioButtonSWTrig.TabStop = true;
            this.radioButtonSWTrig.Text = "SW-Trigger";
            this.radioButtonSWTrig.UseVisualStyleBackColor = true;
            // 
            // radioButtonHWTrig
            // 
            this.radioButtonHWTrig.AutoSize = true;
            this.radioButtonHWTrig.Location = new System.Drawing.Point(12, 28);
            this.radioButtonHWTrig.Name = "radioButtonHWTrig";
            this.radioButtonHWTrig.Size = new System.Drawing.Size(80, 17);
            this.radioButtonHWTrig.TabIndex = 0;
            this.radioButtonHWTrig.TabStop = true;
            this.radioButtonHWTrig.Text = "HW-Trigger";
            this.radioButtonHWTrig.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.comboBoxVbin);
            this.groupBox3.Controls.Add(this.comboBoxHbin);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Location = new System.Drawing.Point(292, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(134, 84);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Binning";
            // 
            // comboBoxVbin
            // 
            this.comboBoxVbin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxVbin.FormattingEnabled = true;
            this.comboBoxVbin.Items.AddRange(new object[] {
            "1",
            "2"});
            this.comboBoxVbin.Location = new System.Drawing.Point(64, 50);
            this.comboBoxVbin.Name = "comboBoxVbin";
            this.comboBoxVbin.Size = new System.Drawing.Size(49, 21);
            this.comboBoxVbin.TabIndex = 7;
            // 
            // comboBoxHbin
            // 
            this.comboBoxHbin.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHbin.FormattingEnabled = true;
            this.comboBoxHbin.Items.AddRange(new object[] {
            "1",
            "2"});
            this.comboBoxHbin.Location = new System.Drawing.Point(64, 27);
            this.comboBoxHbin.Name = "comboBoxHbin";
            this.comboBoxHbin.Size = new System.Drawing.Size(49, 21);
            this.comboBoxHbin.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "vertical";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "horizontal";
            // 
            // buttonSet
            // 
            this.buttonSet.Location = new System.Drawing.Point(164, 112);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new System.Drawing.Size(102, 39);
            this.buttonSet.TabIndex = 4;
            this.buttonSet.Text = "Set Camera";
            this.buttonSet.UseVisualStyleBackColor = true;
            this.buttonSet.Click += new System.EventHandler(this.OnSetCamera);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.exp_numUpDown);
            this.groupBox4.Location = new System.Drawing.Point(13, 103);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(133, 54);
            this.groupBox4.TabIndex = 3;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Exposure Time";
            // 
            // exp_numUpDown
            // 
            this.exp_numUpDown.Location = new System.Drawing.Point(11, 20);
            this.exp_numUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.exp_numUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.exp_numUpDown.Name = "exp_numUpDown";
            this.exp_numUpDown.Size = new System.Drawing.Size(91, 20);
            this.exp_numUpDown.TabIndex = 0;
            this.exp_numUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.exp_numUpDown.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.exp_numUpDown.ValueChanged += new System.EventHandler(this.OnExpChanged);
            this.exp_numUpDown.Leave += new System.EventHandler(this.OnExpLeave);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(301, 112);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(102, 39);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close Dialog";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.OnCloseDialog);
            // 
            // SetupDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 173);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.buttonSet);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialog";
            this.Text = "SetupDialog";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.exp_numUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private SYSALIOCamera pcocam;

        // exposure times in dependency to camera modes
        private int exptime_video;
        private int exptime_async;

        #region controls and variables

        private GroupBox groupBox1;
        private RadioButton radioButtonAsync;
        private RadioButton radioButtonVideo;
        private GroupBox groupBox2;
        private RadioButton radioButtonSWTrig;
        private RadioButton radioButtonHWTrig;
        private GroupBox groupBox3;
        private Label label2;
        private Label label1;
        private GroupBox groupBox4;
        private NumericUpDown exp_numUpDown;
        private Button buttonSet;
        private Button buttonClose;
        private ComboBox comboBoxHbin;
        private ComboBox comboBoxVbin;

        #endregion
    }
}

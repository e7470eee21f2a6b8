namespace BMPconvert {
    partial class Form1 {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.button1 = new System.Windows.Forms.Button();
            this.webBrowser2 = new System.Windows.Forms.WebBrowser();
            this.SDmode = new System.Windows.Forms.CheckBox();
            this.TransparencyImages = new System.Windows.Forms.CheckBox();
            this.NoWarn = new System.Windows.Forms.CheckBox();
            this.TransparencyText = new System.Windows.Forms.CheckBox();
            this.FixedBackground = new System.Windows.Forms.CheckBox();
            this.button2 = new System.Windows.Forms.Button();
            this.rb_res320240 = new System.Windows.Forms.RadioButton();
            this.rb_res800480 = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rb_res640480 = new System.Windows.Forms.RadioButton();
            this.rb_res480272 = new System.Windows.Forms.RadioButton();
            this.cb_RGB = new System.Windows.Forms.CheckBox();
            this.cbRelativePath = new System.Windows.Forms.CheckBox();
            this.SymbolPath = new System.Windows.Forms.Label();
            this.cb_LargeMemory = new System.Windows.Forms.CheckBox();
            this.text = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(800, 480);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(891, 12);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Open file";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // webBrowser2
            // 
            this.webBrowser2.Location = new System.Drawing.Point(10, 12);
            this.webBrowser2.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser2.Name = "webBrowser2";
            this.webBrowser2.ScrollBarsEnabled = false;
            this.webBrowser2.Size = new System.Drawing.Size(875, 565);
            this.webBrowser2.TabIndex = 4;
            this.webBrowser2.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser2_DocumentCompleted);
            // 
            // SDmode
            // 
            this.SDmode.AutoSize = true;
            this.SDmode.Location = new System.Drawing.Point(891, 97);
            this.SDmode.Name = "SDmode";
            this.SDmode.Size = new System.Drawing.Size(71, 17);
            this.SDmode.TabIndex = 5;
            this.SDmode.Text = "uSD-card";
            this.SDmode.UseVisualStyleBackColor = true;
            this.SDmode.CheckedChanged += new System.EventHandler(this.SDmode_CheckedChanged);
            // 
            // TransparencyImages
            // 
            this.TransparencyImages.AutoSize = true;
            this.TransparencyImages.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.TransparencyImages.Location = new System.Drawing.Point(891, 120);
            this.TransparencyImages.Name = "TransparencyImages";
            this.TransparencyImages.Size = new System.Drawing.Size(165, 17);
            this.TransparencyImages.TabIndex = 6;
            this.TransparencyImages.Text = "Use Transparency for Images";
            this.TransparencyImages.UseVisualStyleBackColor = true;
            this.TransparencyImages.CheckedChanged += new System.EventHandler(this.TransparencyImages_CheckedChanged);
            // 
            // NoWarn
            // 
            this.NoWarn.AutoSize = true;
            this.NoWarn.Location = new System.Drawing.Point(891, 166);
            this.NoWarn.Name = "NoWarn";
            this.NoWarn.Size = new System.Drawing.Size(88, 17);
            this.NoWarn.TabIndex = 7;
            this.NoWarn.Text = "No Warnings";
            this.NoWarn.UseVisualStyleBackColor = true;
            this.NoWarn.CheckedChanged += new System.EventHandler(this.NoWarn_CheckedChanged);
            // 
            // TransparencyText
            // 
            this.TransparencyText.AutoSize = true;
            this.TransparencyText.Location = new System.Drawing.Point(891, 143);
            this.TransparencyText.Name = "TransparencyText";
            this.TransparencyText.Size = new System.Drawing.Size(152, 17);
            this.TransparencyText.TabIndex = 8;
            this.TransparencyText.Text = "Use Transparency for Text";
            this.TransparencyText.UseVisualStyleBackColor = true;
            this.TransparencyText.CheckedChanged += new System.EventHandler(this.TransparencyText_CheckedChanged);
            // 
            // FixedBackground
            // 
            this.FixedBackground.AutoSize = true;
            this.FixedBackground.Location = new System.Drawing.Point(891, 189);
            this.FixedBackground.Name = "FixedBackground";
            this.FixedBackground.Size = new System.Drawing.Size(198, 17);
            this.FixedBackground.TabIndex = 9;
            this.FixedBackground.Text = "Use Same Background for All Pages";
            this.FixedBackground.UseVisualStyleBackColor = true;
            this.FixedBackground.CheckedChanged += new System.EventHandler(this.FixedBackground_CheckedChanged);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(891, 41);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 50);
            this.button2.TabIndex = 10;
            this.button2.Text = "Send to uSD-card";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // rb_res320240
            // 
            this.rb_res320240.AutoSize = true;
            this.rb_res320240.Checked = true;
            this.rb_res320240.Location = new System.Drawing.Point(13, 19);
            this.rb_res320240.Name = "rb_res320240";
            this.rb_res320240.Size = new System.Drawing.Size(66, 17);
            this.rb_res320240.TabIndex = 11;
            this.rb_res320240.TabStop = true;
            this.rb_res320240.Text = "320x240";
            this.rb_res320240.UseVisualStyleBackColor = true;
            // 
            // rb_res800480
            // 
            this.rb_res800480.AutoSize = true;
            this.rb_res800480.Location = new System.Drawing.Point(13, 88);
            this.rb_res800480.Name = "rb_res800480";
            this.rb_res800480.Size = new System.Drawing.Size(66, 17);
            this.rb_res800480.TabIndex = 12;
            this.rb_res800480.Text = "800x480";
            this.rb_res800480.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rb_res640480);
            this.groupBox1.Controls.Add(this.rb_res480272);
            this.groupBox1.Controls.Add(this.rb_res800480);
            this.groupBox1.Controls.Add(this.rb_res320240);
            this.groupBox1.Location = new System.Drawing.Point(897, 268);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(146, 112);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select Target Resolution";
            this.groupBox1.Visible = false;
            // 
            // rb_res640480
            // 
            this.rb_res640480.AutoSize = true;
            this.rb_res640480.Location = new System.Drawing.Point(13, 65);
            this.rb_res640480.Name = "rb_res640480";
            this.rb_res640480.Size = new System.Drawing.Size(66, 17);
            this.rb_res640480.TabIndex = 14;
            this.rb_res640480.Text = "640x480";
            this.rb_res640480.UseVisualStyleBackColor = true;
            // 
            // rb_res480272
            // 
            this.rb_res480272.AutoSize = true;
            this.rb_res480272.Location = new System.Drawing.Point(13, 42);
            this.rb_res480272.Name = "rb_res480272";
            this.rb_res480272.Size = new System.Drawing.Size(66, 17);
            this.rb_res480272.TabIndex = 13;
            this.rb_res480272.Text = "480x272";
            this.rb_res480272.UseVisualStyleBackColor = true;
            // 
            // cb_RGB
            // 
            this.cb_RGB.AutoSize = true;
            this.cb_RGB.Location = new System.Drawing.Point(891, 386);
            this.cb_RGB.Name = "cb_RGB";
            this.cb_RGB.Size = new System.Drawing.Size(49, 17);
            this.cb_RGB.TabIndex = 14;
            this.cb_RGB.Text = "RGB";
            this.cb_RGB.UseVisualStyleBackColor = true;
            this.cb_RGB.Visible = false;
            // 
            // cbRelativePath
            // 
            this.cbRelativePath.AutoSize = true;
            this.cbRelativePath.Location = new System.Drawing.Point(12, 583);
            this.cbRelativePath.Name = "cbRelativePath";
            this.cbRelativePath.Size = new System.Drawing.Size(262, 17);
            this.cbRelativePath.TabIndex = 15;
            this.cbRelativePath.Text = "Use fixed symbol path (relative to execution folder)";
            this.cbRelativePath.UseVisualStyleBackColor = true;
            this.cbRelativePath.CheckedChanged += new System.EventHandler(this.cbRelativePath_CheckedChanged);
            // 
            // SymbolPath
            // 
            this.SymbolPath.AutoSize = true;
            this.SymbolPath.Location = new System.Drawing.Point(280, 584);
            this.SymbolPath.Name = "SymbolPath";
            this.SymbolPath.Size = new System.Drawing.Size(13, 13);
            this.SymbolPath.TabIndex = 16;
            this.SymbolPath.Text = "..";
            this.SymbolPath.Visible = false;
            // 
            // cb_LargeMemory
            // 
            this.cb_LargeMemory.AutoSize = true;
            this.cb_LargeMemory.Location = new System.Drawing.Point(891, 212);
            this.cb_LargeMemory.Name = "cb_LargeMemory";
            this.cb_LargeMemory.Size = new System.Drawing.Size(161, 17);
            this.cb_LargeMemory.TabIndex = 17;
            this.cb_LargeMemory.Text = "Large Memory (STM32F405)";
            this.cb_LargeMemory.UseVisualStyleBackColor = true;
            this.cb_LargeMemory.CheckedChanged += new System.EventHandler(this.cb_LargeMemory_CheckedChanged);
            // 
            // text
            // 
            this.text.AutoSize = true;
            this.text.Location = new System.Drawing.Point(909, 227);
            this.text.Name = "text";
            this.text.Size = new System.Drawing.Size(159, 13);
            this.text.TabIndex = 18;
            this.text.Text = "firmware v2.95 or newer needed";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1098, 602);
            this.Controls.Add(this.text);
            this.Controls.Add(this.cb_LargeMemory);
            this.Controls.Add(this.SymbolPath);
            this.Controls.Add(this.cbRelativePath);
            this.Controls.Add(this.cb_RGB);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.FixedBackground);
            this.Controls.Add(this.TransparencyText);
            this.Controls.Add(this.NoWarn);
            this.Controls.Add(this.TransparencyImages);
            this.Controls.Add(this.SDmode);
            this.Controls.Add(this.webBrowser2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public System.Windows.Forms.PictureBox pictureBox1;
        public System.Windows.Forms.WebBrowser webBrowser2;
        private System.Windows.Forms.CheckBox SDmode;
        private System.Windows.Forms.CheckBox TransparencyImages;
        private System.Windows.Forms.CheckBox NoWarn;
        private System.Windows.Forms.CheckBox TransparencyText;
        private System.Windows.Forms.CheckBox FixedBackground;
        public System.Windows.Forms.Button button1;
        public System.Windows.Forms.Button button2;
        private System.Windows.Forms.RadioButton rb_res320240;
        private System.Windows.Forms.RadioButton rb_res800480;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox cb_RGB;
        private System.Windows.Forms.CheckBox cbRelativePath;
        private System.Windows.Forms.Label SymbolPath;
        private System.Windows.Forms.RadioButton rb_res480272;
        private System.Windows.Forms.RadioButton rb_res640480;
        private System.Windows.Forms.CheckBox cb_LargeMemory;
        private System.Windows.Forms.Label text;
    }
}

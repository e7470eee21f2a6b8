namespace TalreVex
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private DalsavelWebBrowser webBrowser1;
        private System.Windows.Forms.Timer timer1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.webBrowser1 = new DalsavelWebBrowser();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1280, 768);
            this.Controls.Add(this.webBrowser1);
            this.Name = "Form1";
            this.Text = "Graphics editor";
            // 
            // webBrowser1
            // 
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(200, 200);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = this.ClientSize;
            this.webBrowser1.TabIndex = 0;
            this.ResumeLayout(false);
        }
    }
}

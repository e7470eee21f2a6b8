using System;
using System.Drawing;
using System.Windows.Forms;

namespace BMPconvert {
    /// <summary>
    /// Warning window that shows a message beside the picture it is about.
    /// </summary>
    public partial class Form2 : Form {
        public Form2() {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the window without waiting for it. A picture that cannot be loaded leaves only the
        /// message.
        /// </summary>
        public void Show(string message, string imageFile) {
            label1.Text = message;
            try {
                pictureBox1.Image = Image.FromFile(imageFile);
            }
            catch {
            }
            Show();
        }
    }
}

/*
 * Runs the converter's main window. The user picks either a single image, which is converted at
 * once on the UI thread, or an HTML page, whose linked pages are processed one after another on a
 * worker thread and then packed with button images and Modbus settings into binary files under the
 * executable's UserFiles folder. button1_Click first clears the UserFiles and TemporaryFiles
 * folders, sets the page size, collects the links and assigns short file names, then starts
 * ConversionThread. That thread polls each page's HTMLtoImage state and, when no page reports
 * Error, calls CreateDatFileForDisplay. The CheckedChanged handlers copy the options into static
 * fields and GlobalVar; they are saved to HTMLtoDISPLAY.ini on closing and restored on load, and
 * button2_Click copies the results to a removable drive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Globalization;

namespace BMPconvert {
    public partial class Form1 : Form {
        /// <summary>
        /// Links found by LinkFinder in the opened page. button1_Click sets them before the worker
        /// starts, and ConversionThread and CreateDatFileForDisplay then read them. Entry 0
        /// supplies the name used for the output files.
        /// </summary>
        private static AttributeList LinkList;
        /// <summary>
        /// Folder of the last opened file, including its trailing backslash. It is passed to every
        /// HTMLtoImage the worker creates.
        /// </summary>
        public static string strProjectPath = "";
        /// <summary>
        /// The mode flags below are static copies of the check boxes, filled in by the boxes'
        /// CheckedChanged handlers, so the worker and the other classes can read them without
        /// touching the controls.
        /// </summary>
        public static bool SDCardMode = false;
        public static bool TransparentImagesMode = false;
        public static bool TransparentTextMode = false;
        public static bool FixedBackgroundMode = false;
        /// <summary>
        /// Full path of the chosen fixed background image, or empty when there is none. It is
        /// written to the ini file on closing and read back on load.
        /// </summary>
        public static string FixedBackgroundImageName = "";
        /// <summary>
        /// Stays false until Form1_Load has finished, so check box changes made while restoring
        /// settings do not open file dialogs.
        /// </summary>
        public static bool Initialized = false;
        /// <summary>
        /// Start of the current conversion in milliseconds on DateTime's tick scale (Ticks divided
        /// by TicksPerMillisecond).
        /// </summary>
        public static long startmilliseconds;
        /// <summary>
        /// Instance used for single images opened directly and for the fixed background image.
        /// </summary>
        private ImageConverter ImageConverter = new ImageConverter();
        public string VersionString = "Version: 1.57 - 17.3.2020";
        /// <summary>
        /// Counters for GetNextStr. FirstLetter is the index of the next first character, and -1 in
        /// SecondLetter or ThirdLetter means that position is not used yet, so the first names are
        /// one character long.
        /// </summary>
        private static int FirstLetter = 0;
        private static int SecondLetter = -1;
        private static int ThirdLetter = -1;
        /// <summary>
        /// Base names, without extension, of the files in the project and symbols folders.
        /// NextShortName skips any generated name found in this list.
        /// </summary>
        private static List<string> ProjectFileNames = new List<string>();

        public Form1() {
            // At 96 DPI a 12-pixel Tahoma font reports 12 × 72 / 96 = 9 points; at 120 DPI it
            // reports 7.2. Any value other than 9 therefore triggers the scaling warning. The
            // warning does not stop start-up.
            System.Drawing.Font testFont = new System.Drawing.Font("Tahoma", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            if(testFont.SizeInPoints != 9) {
                MessageBox.Show("Fonts will be handled incorrectly if 125% or 150% fonts are used!\r\n" +
                                "Change Font setting from Windows Control Panel.");
            }
            InitializeComponent();
            Text = "HTML to Multi Display / Room Display Converter - " + VersionString;
            // Manufacturer mode depends only on whether this marker file exists. It reveals the
            // resolution group and the RGB box, which are hidden otherwise.
            if(File.Exists(@"c:\temp\manufacturer.txt")) {
                GlobalVar.ManufacturerMode = true;
                Text = Text + " - Manufacturer Mode";
                groupBox1.Visible = true;
                cb_RGB.Visible = true;
            }
            // Executable folder without a trailing backslash, which is why every path built from
            // it begins with a backslash.
            GlobalVar.m_strExeFolder = Path.GetDirectoryName(Application.ExecutablePath);
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        // event handler for button click
        private void button1_Click(object sender, EventArgs e) {
            // Clears the browser before a new run starts.
            webBrowser2.Navigate("about:blank");
            // Outside manufacturer mode the resolution buttons are hidden, so the page size is 320
            // × 240 whichever button is checked.
            if(rb_res320240.Checked || !GlobalVar.ManufacturerMode) {
                GlobalVar.PageWidth = 320;
                GlobalVar.PageHeight = 240;
            }
            else if(rb_res480272.Checked) {
                GlobalVar.PageWidth = 480;
                GlobalVar.PageHeight = 272;
            }
            else if(rb_res640480.Checked) {
                GlobalVar.PageWidth = 640;
                GlobalVar.PageHeight = 480;
            }
            else {
                GlobalVar.PageWidth = 800;
                GlobalVar.PageHeight = 480;
            }
            // The RGB option is read once per run, here.
            GlobalVar.RGBmode = cb_RGB.Checked;
            OpenFileDialog dialog = new OpenFileDialog();
            // The template page must sit next to the executable. Without it the open dialog is
            // never shown.
            if(!File.Exists(GlobalVar.m_strExeFolder + @"\HTMLtoImage.htm")) {
                MessageBox.Show("HTMLtoImage.htm not found! " +
                                "HTMLtoImage.htm and HTMLtoDISPLAY.exe have to be located in same folder. " +
                                "Converter cannot be executed without HTMLtoImage.htm.");
                return;
            }
            if(dialog.ShowDialog() == DialogResult.OK) {
                string strPath = dialog.FileName;
                strProjectPath = strPath.Substring(0, strPath.LastIndexOf('\\') + 1);
                try {
                    // The file type is decided by substring, not by the final extension: the
                    // lower-cased path only has to contain .png, .gif or .jpg somewhere. Such
                    // images are converted on the spot and the log is shown straight away.
                    if(strPath.ToLower().Contains(".png") || strPath.ToLower().Contains(".gif") || strPath.ToLower().Contains(".jpg")) {
                        GlobalVar.Log = new StringBuilder();
                        webBrowser2.Visible = false;
                        ImageConverter.ConvertImage(strPath, true);
                        MessageBox.Show(GlobalVar.Log.ToString());
                    }
                    else if(strPath.Contains(".htm")) {
                        webBrowser2.Visible = true;
                        // Same folder as strProjectPath, but stored in GlobalVar where the other
                        // classes read it.
                        if(strPath.Contains('\\')) {
                            int length1 = strPath.LastIndexOf('\\');
                            GlobalVar.m_strProjectFolder = strPath.Substring(0, length1 + 1);
                        }
                        else
                            GlobalVar.m_strProjectFolder = "";
                        GlobalVar.Log = new StringBuilder();

                        // Success drops to 0 when the user declines to clear either output folder,
                        // and then none of the conversion steps run.
                        int Success = 1;
                        // With NoWarnMode on, the contents of an existing folder are deleted
                        // without asking. The box offers only Yes and No.
                        if(Directory.Exists(GlobalVar.m_strExeFolder + @"\UserFiles\")) {
                            if(GlobalVar.NoWarnMode)
                                RecursiveDelete(GlobalVar.m_strExeFolder + @"\UserFiles\", true);
                            else {
                                switch(MessageBox.Show(@"\UserFiles folder already exist." + "\r\n" +
                                                       @"All files in \UserFiles folder will be deleted!", "Do you want to continue?", MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
                                case DialogResult.Yes:
                                    RecursiveDelete(GlobalVar.m_strExeFolder + @"\UserFiles\", true);
                                    break;
                                case DialogResult.No:
                                    Success = 0;
                                    break;
                                default:
                                    break;
                                }
                            }
                        }
                        // The temporary folder is checked only when the first question was
                        // answered Yes or was not asked.
                        if(Success == 1 && Directory.Exists(GlobalVar.m_strExeFolder + @"\TemporaryFiles\")) {
                            if(GlobalVar.NoWarnMode)
                                RecursiveDelete(GlobalVar.m_strExeFolder + @"\TemporaryFiles\", true);
                            else {
                                switch(MessageBox.Show(@"\TemporaryFiles folder already exist." + "\r\n" +
                                                       @"All files in \TemporaryFiles folder will be deleted!?", "Do you want to continue?", MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
                                case DialogResult.Yes:
                                    RecursiveDelete(GlobalVar.m_strExeFolder + @"\TemporaryFiles\", true);
                                    break;
                                case DialogResult.No:
                                    Success = 0;
                                    break;
                                default:
                                    break;
                                }
                            }
                        }

                        if(Success == 1) {
                            // The button stays disabled until ConversionThread calls EnableButton
                            // at its end. The catch below re-enables it only for failures that
                            // happen before the thread starts.
                            button1.Enabled = false;
                            // Resets the timing counters so the figures for this run start from
                            // zero.
                            GlobalVar.stopWatch.Reset();
                            startmilliseconds = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                            GlobalVar.ImageConversionTime = 0;
                            GlobalVar.CreateObjectsTime = 0;
                            // Creates both folders before anything writes into them; this does
                            // nothing if they already exist.
                            Directory.CreateDirectory(GlobalVar.m_strExeFolder + @"\TemporaryFiles\");
                            Directory.CreateDirectory(GlobalVar.m_strExeFolder + @"\UserFiles\");
                            // Replaces the device lists with empty ones so no entries from an
                            // earlier run remain. GenerateModbusMasterDefinition reads and
                            // rewrites them later.
                            GlobalVar.ModbusDevices = new List<ModbusDevice>();
                            GlobalVar.ManualModbusDevices = new List<ModbusDevice>();
                            LinkFinder finder = new LinkFinder();
                            // In SD-card mode no short names are assigned, so ShortLinks is left
                            // as the new empty list and CreateDatFileForDisplay uses the m24_ name
                            // for the main page.
                            LinkList = finder.SearchForLinks(strPath);
                            GlobalVar.ShortLinks = new AttributeList();
                            if(!SDCardMode)
                                GenerateShortNames(LinkList);
                            // Both calls run on the UI thread with the fresh LinkList, before the
                            // worker starts.
                            finder.GenerateModbusLinkFile();
                            MCUConverter mCUConverter = new MCUConverter();
                            mCUConverter.CreateInitFile(LinkList, GlobalVar.ManufacturerMode);
                            // The pages are processed on a separate thread so the UI thread's
                            // message loop stays free to raise events such as webBrowser2's
                            // DocumentCompleted while the worker waits.
                            Thread t = new Thread(ConversionThread);
                            t.Start();
                        }
                        else {
                            MessageBox.Show("Program Aborted!");
                        }
                    }
                    else {
                        MessageBox.Show("Error! Only .png .gif .jpg and .htm files are supported");
                    }
                }
                catch(Exception ex) {
                    // Any exception before the thread starts is reported here and the button
                    // re-enabled. Exceptions raised inside ConversionThread are not caught by this
                    // block.
                    MessageBox.Show(ex.Message);
                    MessageBox.Show("Program Aborted!");
                    button1.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Gives each link whose name does not start with dyn a short name, stored in ShortLinks
        /// under the link's value. Only the call for index 0 passes Init, so the counters and the
        /// reserved names are reset once per run and the names then follow GetNextStr's order.
        /// </summary>
        private static void GenerateShortNames(AttributeList list) {
            // sort link order / main page should be first
            for(int i = 0; i < list.Count; i++) {
                if(!list[i].Name.StartsWith("dyn")) {
                    GlobalVar.ShortLinks.Set(list[i].Value, NextShortName(i == 0));
                }
            }
        }

        /// <summary>
        /// Returns the next generated name that matches no reserved base name. With Init, the
        /// counters restart and the reserved list is rebuilt from the project folder and the
        /// symbols folder. The comparison is exact and case-sensitive, while generated names are
        /// always lower case.
        /// </summary>
        public static string NextShortName(bool Init) {
            string newName;

            if(Init) {
                FirstLetter = 0;
                SecondLetter = -1;
                ThirdLetter = -1;
                ProjectFileNames = new List<string>();
                // read all filenames from the project folder. A listing may end its folder part in
                // '/' (Mono), so both separators end it.
                string[] files = Directory.GetFiles(GlobalVar.m_strProjectFolder);
                string[] filesSym;
                // The relative symbols path is relative to the executable's folder, as the pages
                // resolve it, not to the current directory.
                if(GlobalVar.UseRelativePath)
                    filesSym = Directory.GetFiles(Path.Combine(GlobalVar.m_strExeFolder, GlobalVar.m_strRelativeSymbolsPath));
                else
                    filesSym = Directory.GetFiles(GlobalVar.m_strProjectFolder + @"\symbols");
                foreach(string file in files) {
                    string shortfile = "";
                    // The folder part is cut off at the last separator; with none, LastIndexOfAny
                    // gives -1 and the whole name is kept. A file such as aa.png in the symbols
                    // folder reserves aa, so that name is skipped.
                    shortfile = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    shortfile = Path.GetFileNameWithoutExtension(shortfile);
                    ProjectFileNames.Add(shortfile);
                }
                // read all filenames from the project/symbols folder
                foreach(string file in filesSym) {
                    string shortfile = "";
                    shortfile = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    shortfile = Path.GetFileNameWithoutExtension(shortfile);
                    ProjectFileNames.Add(shortfile);
                }
            }
            // Draws names until one is free. Every draw advances the counters, so a skipped name
            // is never offered again.
            newName = GetNextStr();
            while(ProjectFileNames.Contains(newName)) {
                newName = GetNextStr();
            }
            return newName;
        }

        /// <summary>
        /// Counts in base 36 over a–z and then 0–9, with the first character changing fastest.
        /// Draws 1 to 36 give a to 9. The 37th draw carries into SecondLetter and gives aa, then
        /// ba, ca and so on. After 36 × 36 two-character names, ThirdLetter starts and the next
        /// name is aaa.
        /// </summary>
        private static string GetNextStr() {
            string ShortName = "";
            string letters = "abcdefghijklmnopqrstuvwxyz0123456789";
            // The carry happens at the start of a call, before a character is read. After the
            // post-increment below, FirstLetter may equal letters.Length until the next call.
            if(FirstLetter >= letters.Length) {
                SecondLetter++;
                FirstLetter = 0;
            }
            if(SecondLetter >= letters.Length) {
                ThirdLetter++;
                SecondLetter = 0;
            }
            // FirstLetter is post-incremented, so it already points at the next name's first
            // character.
            ShortName += letters[FirstLetter++];
            if(SecondLetter >= 0)
                ShortName += letters[SecondLetter];
            if(ThirdLetter >= 0)
                ShortName += letters[ThirdLetter];
            return ShortName;
        }

        // main conversion thread started by button1_Click event handler
        private void ConversionThread() {
            string returnStr = "";
            // Pages run strictly one after another. A new HTMLtoImage is created for the next link
            // only after the previous one reports Finished or Error, and its state is polled every
            // 10 ms. After an Error the remaining links are skipped, but the loop still runs to
            // the end.
            for(int i = 0; i < LinkList.Count; i++) {
                if(returnStr != "Error") {
                    HTMLtoImage pagePtr = new HTMLtoImage(strProjectPath, LinkList[i].Value);
                    returnStr = pagePtr.GetState();
                    while(returnStr != "Finished" && returnStr != "Error") {
                        Thread.Sleep(10);
                        returnStr = pagePtr.GetState();
                    }
                }
            }
            // The output files are written only when no page failed; the message boxes are shown
            // from this worker thread. EnableButton runs in every case.
            if(returnStr != "Error") {
                MCUConverter.WriteIEC(); // MCU Converter
                if(CreateDatFileForDisplay())
                    MessageBox.Show("Conversion Completed. Using " + GlobalVar.UsedProjectSpace + "% of project space. Check Log.txt for status report.");
                else
                    MessageBox.Show("Program Aborted!");
            }
            EnableButton();
        }

        /// <summary>
        /// Called from the worker thread. Invoke blocks until the UI thread has run this same
        /// method, which then takes the else branch.
        /// </summary>
        public void EnableButton() {
            // Test if the caller is another thread ...
            if(this.InvokeRequired) {
                // .. and if yes, then execute the new method on the main thread.
                this.Invoke((Action)EnableButton);
            }
            else {
                button1.Enabled = true;
            }

        }
        // event triggered when a page is loaded, then trigger getImage() in htmltoimage class for each link
        private void webBrowser2_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            // Forwards the finished-load event to HTMLtoImage's static DocumentLoaded. This runs
            // on the UI thread while ConversionThread polls the page states.
            HTMLtoImage.DocumentLoaded();
        }

        /////////////////////////////////////////////////////////////////////////////////////////

        public void UpdateTextbox2(string text) {
            // Test if the caller is another thread ...
            if(this.InvokeRequired) {
                // .. and if yes, then execute the new method on the main thread.
                this.Invoke((Action<string>)UpdateTextbox2, new object[] { text });
            }
            else {
                // Appending only on the UI thread keeps writes to the shared StringBuilder, which
                // is not thread-safe, in one thread. Invoke waits until the append is done.
                GlobalVar.Log.Append(text);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        //  convert custom buttons
        private void ConvertButton(string FileName, int width, int height) {
            // Looks for the image in the project's Buttons folder and skips a missing file
            // silently. An image whose size differs from width × height, for example 70 × 40 for a
            // 65 × 35 button, is resized first.
            try {
                ImageConverter Converter = new ImageConverter();
                string BtnFolder = GlobalVar.m_strProjectFolder + @"Buttons\";
                if(File.Exists(BtnFolder + FileName)) {
                    UpdateTextbox2("Adding Custom Button " + FileName + "\r\n");
                    string SourceFile = BtnFolder + FileName;
                    using(System.Drawing.Bitmap image = new System.Drawing.Bitmap(SourceFile)) {
                        if(image.Width != width || image.Height != height) {
                            UpdateTextbox2("Resizing " + FileName + " (button size is " + width + " x " + height + " + pixels)\r\n");
                            // The resized copy is converted in place of the original, under the
                            // same name.
                            SourceFile = GlobalVar.m_strExeFolder + @"\TemporaryFiles\" + FileName;
                            using(System.Drawing.Bitmap resized = Converter.ResizeImage(image, width, height))
                                resized.Save(SourceFile, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                    // Converts either the original file or the resized copy, passing false where
                    // user-chosen images are converted with true.
                    Converter.ConvertImage(SourceFile, false);
                }
            }
            catch(Exception e) {
                throw e;
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        // modbus master definition
        private void GenerateModbusMasterDefinition() {
            // Builds M24_RegisterList.bin from the devices collected automatically plus those
            // defined in ModbusMasterSettings.txt. Nothing is written at all when that file is
            // missing or the operating mode is SLAVE.
            try {
                if(!File.Exists(GlobalVar.m_strProjectFolder + "ModbusMasterSettings.txt")) {
                    return;
                }
                else {
                    if(GlobalVar.OperatingMode == "SLAVE")
                        return;
                }
                // define default starting values
                byte schBaud = 2;
                // Defaults: baud code 2 (38400 in the table below), bits code 0 (8N1), combining
                // on, and at most 100 registers per combined read. Each stays in force until a
                // settings line changes it.
                byte schBits = 0;
                UInt16 schTimeOut = 100;
                UInt16 schSendDelay = 50;
                bool schCombine = true;
                UInt16 schMaxRegsInOne = 100;
                bool UseAutoGenerated = true;
                StreamReader reader = null;
                try {
                    // read ModbusMasterSettings.txt
                    reader = new StreamReader(GlobalVar.m_strProjectFolder + "ModbusMasterSettings.txt", Encoding.UTF8);
                    string text = "";
                    // Each line is upper-cased, so keys and values match in any letter case. Empty
                    // lines, lines starting with :: and lines with an unknown key are ignored.
                    while(!reader.EndOfStream) {
                        text = reader.ReadLine();
                        text = text.ToUpper();
                        if(!text.StartsWith("::") && text != "") {
                            if(text.StartsWith("BAUD")) {
                                // Codes 0 to 5 stand for 9600, 19200, 38400, 57600, 115200 and
                                // 4800. The first substring that matches wins, and an unlisted
                                // rate keeps the previous code.
                                if(text.Contains("9600"))
                                    schBaud = 0;
                                else if(text.Contains("19200"))
                                    schBaud = 1;
                                else if(text.Contains("38400"))
                                    schBaud = 2;
                                else if(text.Contains("57600"))
                                    schBaud = 3;
                                else if(text.Contains("115200"))
                                    schBaud = 4;
                                else if(text.Contains("4800"))
                                    schBaud = 5;
                            }
                            else if(text.StartsWith("BITS")) {
                                // Framing codes follow the same scheme: 8N1 is 0, 8E1 1, 8O1 2,
                                // 8N2 3, 8E2 4 and 8O2 5.
                                if(text.Contains("8N1"))
                                    schBits = 0;
                                else if(text.Contains("8E1"))
                                    schBits = 1;
                                else if(text.Contains("8O1"))
                                    schBits = 2;
                                else if(text.Contains("8N2"))
                                    schBits = 3;
                                else if(text.Contains("8E2"))
                                    schBits = 4;
                                else if(text.Contains("8O2"))
                                    schBits = 5;
                            }
                            else if(text.StartsWith("COMBINE")) {
                                // Any COMBINE value that does not contain FALSE must be a number.
                                // COMBINE=50 keeps combining on with at most 50 registers per
                                // read, while COMBINE=TRUE throws and ends parsing through the
                                // catch below.
                                if(text.Contains("FALSE"))
                                    schCombine = false;
                                else
                                    schMaxRegsInOne = UInt16.Parse(text.Substring(text.IndexOf('=') + 1));
                            }
                            else if(text.StartsWith("TIMEOUT")) {
                                // A global timeout. It is later applied to every automatically
                                // collected device, but not to manual ones.
                                schTimeOut = UInt16.Parse(text.Substring(text.IndexOf('=') + 1));
                            }
                            else if(text.StartsWith("SENDDELAY")) {
                                schSendDelay = UInt16.Parse(text.Substring(text.IndexOf('=') + 1));
                            }
                            else if(text.StartsWith("MODBUSDEVICES=MANUAL")) {
                                // Manual mode drops the automatically collected devices and skips
                                // deduplication and combining, so only manual definitions reach
                                // the file.
                                UseAutoGenerated = false;
                                GlobalVar.ModbusDevices = new List<ModbusDevice>();
                            }
                            else if(text.StartsWith("MODBUSDEVICE=")) {
                                // MODBUSDEVICE=ADDRESS:1,TYPE:HOLDING,READREG:1,WRITEREG:1,COUNT:10,TIMEOUT:5000
                                ModbusDevice device = new ModbusDevice();
                                // Tokens after = are split on commas, may come in any order, and
                                // unknown tokens are ignored. STARTREG sets both the read and the
                                // write register, and a later READREG or WRITEREG overrides one of
                                // them. TYPE tokens are matched with Contains: HOLDING gives 8,
                                // INPUT 9, COIL 10, DISCRETE 11 and SINGLEREG 15.
                                string[] Parameters = text.Substring(text.IndexOf('=') + 1).Split(',');
                                foreach(string TempStr in Parameters) {
                                    string TempStrTrim = TempStr.Trim();
                                    if(TempStrTrim.StartsWith("ADDRESS:")) {
                                        device.DeviceAddress = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("STARTREG:")) {
                                        device.DeviceReadReg = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                        device.DeviceWriteReg = device.DeviceReadReg;
                                    }
                                    else if(TempStrTrim.StartsWith("COUNT:")) {
                                        device.DeviceRegCount = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.Contains("TYPE:HOLDING"))
                                        device.DeviceType = 8;
                                    else if(TempStrTrim.Contains("TYPE:INPUT"))
                                        device.DeviceType = 9;
                                    else if(TempStrTrim.Contains("TYPE:COIL"))
                                        device.DeviceType = 10;
                                    else if(TempStrTrim.Contains("TYPE:DISCRETE"))
                                        device.DeviceType = 11;
                                    else if(TempStrTrim.Contains("TYPE:SINGLEREG"))
                                        device.DeviceType = 15;
                                    else if(TempStrTrim.StartsWith("TIMEOUT:")) {
                                        device.DeviceTimeout = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("READREG:")) {
                                        device.DeviceReadReg = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("WRITEREG:")) {
                                        // A separate write register turns combining off for the
                                        // whole file, not only for this device.
                                        device.DeviceWriteReg = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                        schCombine = false;
                                    }
                                }
                                // Manual devices are kept in their own list. They are written
                                // after the automatic ones and are not touched by deduplication,
                                // combining or the default timeout.
                                GlobalVar.ManualModbusDevices.Add(device);
                            }
                            else if(text.StartsWith("SENDTEMPERATURE=")) {
                                // A temperature send is type 12 with one register. Only ADDRESS,
                                // STARTREG or WRITEREG, and TIMEOUT are read from its tokens.
                                ModbusDevice device = new ModbusDevice();
                                // SENDTEMPERATURE=ADDRESS:1,WRITEREG:1,TIMEOUT:5000
                                string[] Parameters = text.Substring(text.IndexOf('=') + 1).Split(',');
                                device.DeviceType = 12;
                                device.DeviceRegCount = 1;
                                foreach(string TempStr in Parameters) {
                                    string TempStrTrim = TempStr.Trim();
                                    if(TempStrTrim.StartsWith("ADDRESS:")) {
                                        device.DeviceAddress = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("STARTREG:") || TempStrTrim.StartsWith("WRITEREG:")) {
                                        device.DeviceWriteReg = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("TIMEOUT:")) {
                                        device.DeviceTimeout = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                }
                                GlobalVar.ManualModbusDevices.Add(device);
                            }
                            else if(text.StartsWith("SENDREGISTERS=")) {
                                ModbusDevice device = new ModbusDevice();
                                // SENDREGISTERS=ADDRESS:1,WRITEREG:1,COUNT:1,SOURCEREG:1,TIMEOUT:5000,SENDIF:SCH1=1
                                string[] Parameters = text.Substring(text.IndexOf('=') + 1).Split(',');
                                // SENDREGISTERS starts as type 13, and the final type depends on
                                // token order. COUNT:SINGLE then FIXEDVALUE gives 16 then 17;
                                // FIXEDVALUE then COUNT:SINGLE gives 14 then 17. A SOURCEREG that
                                // follows turns 14 or 17 back into 13.
                                device.DeviceType = 13;
                                foreach(string TempStr in Parameters) {
                                    string TempStrTrim = TempStr.Trim();
                                    if(TempStrTrim.StartsWith("ADDRESS:")) {
                                        device.DeviceAddress = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("STARTREG:") || TempStrTrim.StartsWith("WRITEREG:")) {
                                        device.DeviceWriteReg = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("TIMEOUT:")) {
                                        device.DeviceTimeout = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("COUNT:")) {
                                        // COUNT:SINGLE also forces the register count to 1.
                                        if(TempStrTrim == "COUNT:SINGLE") {
                                            if(device.DeviceType == 14)
                                                device.DeviceType = 17;
                                            else
                                                device.DeviceType = 16;
                                            device.DeviceRegCount = 1;
                                        }
                                        else
                                            device.DeviceRegCount = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                    else if(TempStrTrim.StartsWith("SOURCEREG:")) {
                                        if(device.DeviceType == 14 || device.DeviceType == 17)
                                            device.DeviceType = 13;
                                        string strTemp = TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1);
                                        // A dotted source names a register on another device. For
                                        // example, 2.100.COIL reads register 100 of address 2 as
                                        // type 10, while 2.100 alone keeps the holding default.
                                        // The address goes through byte.Parse, so a value above
                                        // 255 throws and ends parsing.
                                        if(strTemp.Contains('.')) {
                                            string[] SourceParts = strTemp.Split('.');
                                            device.DeviceReadAddress = byte.Parse(SourceParts[0]);
                                            device.DeviceSourceReg = UInt16.Parse(SourceParts[1]);
                                            device.DeviceReadType = 8; // default holding
                                            // Without a third part, SourceParts[2] throws; the
                                            // exception is caught, so the holding default stays.
                                            try {
                                                if(SourceParts[2].ToUpper().Contains("COIL")) device.DeviceReadType = 10;
                                                else if(SourceParts[2].ToUpper().Contains("DISCRETE")) device.DeviceReadType = 11;
                                                else if(SourceParts[2].ToUpper().Contains("INPUT")) device.DeviceReadType = 9;
                                            }
                                            catch { }
                                        }
                                        else {
                                            device.DeviceSourceReg = UInt16.Parse(strTemp);
                                        }
                                    }
                                    else if(TempStrTrim.StartsWith("SENDIF:")) {
                                        // Packs the schedule number and the value into one word.
                                        // SCH1=1 has the letters of TIMESCH trimmed from both
                                        // ends, leaving 1, so the word is (1 << 8) + 1 = 257;
                                        // TIMESCH3=0 gives 768.
                                        string[] strTemp = TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1).Split('=');
                                        strTemp[0] = strTemp[0].Trim(new char[] { 'T', 'I', 'M', 'E', 'S', 'C', 'H' });
                                        device.DeviceTimeSchStatement = UInt16.Parse(strTemp[0]);
                                        device.DeviceTimeSchStatement <<= 8;
                                        device.DeviceTimeSchStatement += UInt16.Parse(strTemp[1]);
                                    }
                                    else if(TempStrTrim.StartsWith("FIXEDVALUE:")) {
                                        // The fixed value is stored in DeviceSourceReg,
                                        // overwriting any SOURCEREG number read earlier in the
                                        // same line.
                                        if(device.DeviceType == 16)
                                            device.DeviceType = 17;
                                        else
                                            device.DeviceType = 14;
                                        device.DeviceSourceReg = UInt16.Parse(TempStrTrim.Substring(TempStrTrim.IndexOf(':') + 1));
                                    }
                                }
                                GlobalVar.ManualModbusDevices.Add(device);
                            }
                        }
                    }
                    reader.Close();
                    reader.Dispose();
                }
                catch {
                    // On a parse failure, the values read so far stay in effect and the register
                    // list is still written below; the rest of the file is not read.
                    if(reader != null)
                        reader.Close();
                    GlobalVar.Log.AppendLine("ModbusMasterSettings.txt parse error");
                    if(!GlobalVar.NoWarnMode)
                        MessageBox.Show("ModbusMasterSettings.txt parse error");
                }
                // Deduplication, sorting and combining apply only to the automatically collected
                // list.
                if(UseAutoGenerated) {
                    // remove same devices / duplicates
                    for(int i = 0; i < GlobalVar.ModbusDevices.Count; i++) {
                        // Two devices count as the same when address, format, count, read and
                        // write register, timeout and type all match. j advances only when nothing
                        // is removed, because Remove shifts the next item into slot j.
                        for(int j = i + 1; j < GlobalVar.ModbusDevices.Count; ) {
                            if(GlobalVar.ModbusDevices[i].DeviceAddress == GlobalVar.ModbusDevices[j].DeviceAddress &&
                                GlobalVar.ModbusDevices[i].DeviceFormat == GlobalVar.ModbusDevices[j].DeviceFormat &&
                                GlobalVar.ModbusDevices[i].DeviceRegCount == GlobalVar.ModbusDevices[j].DeviceRegCount &&
                                GlobalVar.ModbusDevices[i].DeviceReadReg == GlobalVar.ModbusDevices[j].DeviceReadReg &&
                                GlobalVar.ModbusDevices[i].DeviceTimeout == GlobalVar.ModbusDevices[j].DeviceTimeout &&
                                GlobalVar.ModbusDevices[i].DeviceType == GlobalVar.ModbusDevices[j].DeviceType &&
                                GlobalVar.ModbusDevices[i].DeviceWriteReg == GlobalVar.ModbusDevices[j].DeviceWriteReg) {
                                GlobalVar.ModbusDevices.Remove(GlobalVar.ModbusDevices[j]); // remove copy
                            }
                            else
                                j++;
                        }
                        // The default timeout is set only after i's duplicates are gone, so the
                        // comparison above still used the devices' own timeouts.
                        GlobalVar.ModbusDevices[i].DeviceTimeout = schTimeOut; // apply default timeout
                    }
                    // sort according to address&format&type / read reg addr
                    GlobalVar.ModbusDevices = GlobalVar.ModbusDevices
                        .OrderBy(y => y.DeviceAddress)
                        .ThenBy(z => z.DeviceType)
                        .ThenBy(å => å.DeviceReadReg)
                        .ToList();
                    // Sorting by address, type and read register puts every merge candidate after
                    // the device it joins, with start registers in ascending order.
                    if(schCombine) // combine if schCombine = 1
                    {
                        // try to attach consecutive register definitions
                        for(int i = 0; i < GlobalVar.ModbusDevices.Count; i++) {
                            // The first pass appends a device that starts exactly where i ends: i
                            // at register 10 with 5 registers and j at 15 with 3 become one read
                            // of 8. Because j stays put after a removal, a further block at 18
                            // with 2 is then tested against the grown i and merged too, giving 10.
                            for(int j = i + 1; j < GlobalVar.ModbusDevices.Count; ) {
                                if(GlobalVar.ModbusDevices[i].DeviceAddress == GlobalVar.ModbusDevices[j].DeviceAddress &&
                                    GlobalVar.ModbusDevices[i].DeviceReadReg + GlobalVar.ModbusDevices[i].DeviceRegCount == GlobalVar.ModbusDevices[j].DeviceReadReg &&
                                    GlobalVar.ModbusDevices[i].DeviceType == GlobalVar.ModbusDevices[j].DeviceType &&
                                    GlobalVar.ModbusDevices[i].DeviceRegCount + GlobalVar.ModbusDevices[j].DeviceRegCount <= schMaxRegsInOne &&
                                    GlobalVar.ModbusDevices[j].DeviceType != 12 && // not temperature
                                    GlobalVar.ModbusDevices[j].DeviceType != 13 && // not write registers
                                    GlobalVar.ModbusDevices[j].DeviceType != 14 && // not write fixed value
                                    GlobalVar.ModbusDevices[j].DeviceType != 15) { // not single register
                                    GlobalVar.ModbusDevices[i].DeviceRegCount += GlobalVar.ModbusDevices[j].DeviceRegCount;
                                    GlobalVar.ModbusDevices.Remove(GlobalVar.ModbusDevices[j]);
                                }
                                else
                                    j++;
                            }
                        }
                        for(int i = 0; i < GlobalVar.ModbusDevices.Count; i++) // merge devices that fit in one read
                        {
                            for(int j = i + 1; j < GlobalVar.ModbusDevices.Count; ) {
                                // The second pass also bridges gaps. With a limit of 100, i at 10
                                // with 4 and j at 30 with 5 become one read of 30 − 10 + 5 = 25
                                // registers; with a limit of 20 they stay apart. The type tests on
                                // j also cover i, since both types must be equal.
                                if(GlobalVar.ModbusDevices[i].DeviceAddress == GlobalVar.ModbusDevices[j].DeviceAddress &&
                                    GlobalVar.ModbusDevices[j].DeviceReadReg - GlobalVar.ModbusDevices[i].DeviceReadReg + GlobalVar.ModbusDevices[j].DeviceRegCount <= schMaxRegsInOne &&
                                    GlobalVar.ModbusDevices[i].DeviceType == GlobalVar.ModbusDevices[j].DeviceType &&
                                    GlobalVar.ModbusDevices[j].DeviceType != 12 && // not temperature
                                    GlobalVar.ModbusDevices[j].DeviceType != 13 && // not write registers
                                    GlobalVar.ModbusDevices[j].DeviceType != 14 && // not write fixed value
                                    GlobalVar.ModbusDevices[j].DeviceType != 15) { // not single register
                                    // The span is computed as int and cast back to UInt16; the
                                    // test above keeps it within schMaxRegsInOne. A range that
                                    // lies inside i's keeps i's count.
                                    GlobalVar.ModbusDevices[i].DeviceRegCount = Math.Max(GlobalVar.ModbusDevices[i].DeviceRegCount, (UInt16)(GlobalVar.ModbusDevices[j].DeviceReadReg - GlobalVar.ModbusDevices[i].DeviceReadReg + GlobalVar.ModbusDevices[j].DeviceRegCount));
                                    GlobalVar.ModbusDevices.Remove(GlobalVar.ModbusDevices[j]);
                                }
                                else
                                    j++;
                            }
                        }
                    }
                }
                // Create M24_RegisterList.bin
                M24_BinWriter writer = new M24_BinWriter(GlobalVar.m_strExeFolder + @"\UserFiles\" + "M24_RegisterList.bin");
                // Each record is written field by field in this fixed order. The global send delay
                // appears in every record, and the last word holds the read address in the high
                // byte and the read type in the low byte: address 2 with type 10 gives 2 × 256 +
                // 10 = 522.
                foreach(ModbusDevice element in GlobalVar.ModbusDevices) {
                    writer.Write(element.DeviceType);
                    writer.Write(element.DeviceTimeout);
                    writer.Write(element.DeviceAddress);
                    writer.Write(element.DeviceReadReg);
                    writer.Write(element.DeviceRegCount);
                    writer.Write(schSendDelay);
                    writer.Write(element.DeviceSourceReg);
                    writer.Write(element.DeviceWriteReg);
                    writer.Write(element.DeviceTimeSchStatement);
                    UInt16 tempReg = element.DeviceReadAddress;
                    tempReg <<= 8;
                    tempReg += element.DeviceReadType;
                    writer.Write(tempReg);
                }
                // Manual devices follow the automatic ones, in the order they appear in the file.
                foreach(ModbusDevice element in GlobalVar.ManualModbusDevices) {
                    writer.Write(element.DeviceType);
                    writer.Write(element.DeviceTimeout);
                    writer.Write(element.DeviceAddress);
                    writer.Write(element.DeviceReadReg);
                    writer.Write(element.DeviceRegCount);
                    writer.Write(schSendDelay);
                    writer.Write(element.DeviceSourceReg);
                    writer.Write(element.DeviceWriteReg);
                    writer.Write(element.DeviceTimeSchStatement);
                    UInt16 tempReg = element.DeviceReadAddress;
                    tempReg <<= 8;
                    tempReg += element.DeviceReadType;
                    writer.Write(tempReg);
                }
                // The serial settings go last as one word, framing code high and baud code low.
                // 8E1 (1) at 19200 (1) gives 257; the defaults give 2.
                UInt16 Config = schBits;
                Config <<= 8;
                Config += schBaud;
                writer.WriteBgColor(Config); // MODBUSBAUD and MODBUSBITS
                writer.Close();
            }
            catch(Exception e) {
                // Errors here are always shown, even in NoWarnMode.
                MessageBox.Show(e.Message);
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        //      generate custom buttons 
        private void GenerateCustomButtons() {
            // Fifteen fixed button images, all 65 × 35 except the last, which is 135 × 35. Missing
            // files are skipped inside ConvertButton, but the first conversion that throws ends
            // the whole list at this catch.
            try {
                ConvertButton("DalsavelButton0.png", 65, 35);
                ConvertButton("DalsavelButton1.png", 65, 35);
                ConvertButton("DalsavelButton2.png", 65, 35);
                ConvertButton("DalsavelButton3.png", 65, 35);
                ConvertButton("DalsavelButton4.png", 65, 35);
                ConvertButton("DalsavelButton5.png", 65, 35);
                ConvertButton("DalsavelButton6.png", 65, 35);
                ConvertButton("DalsavelButton7.png", 65, 35);
                ConvertButton("DalsavelButton8.png", 65, 35);
                ConvertButton("DalsavelButton9.png", 65, 35);
                ConvertButton("DalsavelButtonCancel.png", 65, 35);
                ConvertButton("DalsavelButtonDot.png", 65, 35);
                ConvertButton("DalsavelButtonPlusMinus.png", 65, 35);
                ConvertButton("DalsavelButtonBackSpace.png", 65, 35);
                ConvertButton("DalsavelButtonOk.png", 135, 35);
            }
            catch(Exception err) {
                MessageBox.Show("Could not convert all custom buttons: " + err.Message);
            }
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        // create USBobject.dat file
        public bool CreateDatFileForDisplay() {
            // Writes the files the display needs once the pages are converted, and returns false
            // if any step failed. Outside manufacturer mode, success also requires the temporary
            // folder cleanup at the end.
            bool success = true;
            try {
                DatFileMaker DatFile = new DatFileMaker(GlobalVar.m_strExeFolder + @"\TemporaryFiles\");
                // Only the text before the first dot is kept, so my.page.htm gives my.
                string[] namearr = LinkList[0].Value.Split('.'); // first name is main.htm -> main
                // Slashes and backslashes in the date become dots so the suffix can appear in file
                // names.
                string append = " - " + DateTime.Today.ToShortDateString();
                append = append.Replace('\\', '.');
                append = append.Replace('/', '.');
                // Name plus suffix is capped at 49 characters; with a 13-character suffix, a
                // 40-character name is cut to 36.
                if(namearr[0].Length > 49 - append.Length)
                    namearr[0] = namearr[0].Substring(0, (49 - append.Length));
                //  create index.bin
                M24_BinWriter index = new M24_BinWriter(GlobalVar.m_strExeFolder + @"\UserFiles\" + "index.bin");

                // Uses m24_<name>.bin unless ShortLinks maps the main page, matched
                // case-insensitively as <name>.HTM, to a short name; main.htm mapped to a gives
                // a.bin.
                string mPageFileName = "m24_" + namearr[0].ToLower() + ".bin";
                for(int i = 0; i < GlobalVar.ShortLinks.Count; i++) {
                    if(GlobalVar.ShortLinks[i].Name.ToUpper() == namearr[0].ToUpper() + ".HTM") {
                        mPageFileName = GlobalVar.ShortLinks[i].Value;
                        mPageFileName += ".bin";
                        break;
                    }
                }
                // index.bin holds the main page's file name, followed by the title with the date
                // suffix.
                index.Write(mPageFileName);
                index.Write(namearr[0] + append);
                index.Close();

                // generate custom buttons
                GenerateCustomButtons();
                // generate modbus master definition
                GenerateModbusMasterDefinition();

                // The optional text files are copied byte for byte under .bin names.
                if(File.Exists(GlobalVar.m_strProjectFolder + @"\serial.txt")) {
                    File.Copy(GlobalVar.m_strProjectFolder + @"\serial.txt", GlobalVar.m_strExeFolder + @"\UserFiles\" + "Serial.bin");
                    GlobalVar.Log.Append("serial.txt copied\r\n");
                }
                if(File.Exists(GlobalVar.m_strProjectFolder + @"\timeschsetup.txt")) {
                    File.Copy(GlobalVar.m_strProjectFolder + @"\timeschsetup.txt", GlobalVar.m_strExeFolder + @"\UserFiles\" + "timeschsetup.bin");
                    GlobalVar.Log.Append("timeschsetup.txt copied\r\n");
                }
                // In SD-card mode the .bin sizes are summed first. Under 256 KiB (262144 bytes),
                // everything goes into the internal package as in normal mode. Otherwise only
                // files whose paths contain tahoma and the button images go in, and the other
                // files reach the display through the SD-card package below.
                if(SDCardMode) {
                    long size = 0;
                    foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles")) {
                        if(newPath.Contains(".bin")) {
                            FileInfo f1 = new FileInfo(newPath);
                            size += f1.Length;
                        }
                    }
                    foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles\BinImages")) {
                        if(newPath.Contains(".bin")) {
                            FileInfo f1 = new FileInfo(newPath);
                            size += f1.Length;
                        }
                    }
                    if(size < (256 * 1024)) {
                        // index.bin is added first, and the loop skips any path ending in
                        // index.bin so it is not added twice.
                        DatFile.AddFile(GlobalVar.m_strExeFolder + @"\UserFiles\" + "index.bin");
                        foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles")) {
                            if(newPath.EndsWith(".bin") && !newPath.EndsWith("index.bin"))
                                DatFile.AddFile(newPath);
                        }
                        foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles\BinImages")) {
                            if(newPath.Contains(".bin"))
                                DatFile.AddFile(newPath);
                        }
                    }
                    else {
                        foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles")) {
                            if(newPath.Contains(".bin") && newPath.Contains("tahoma"))
                                DatFile.AddFile(newPath);
                        }
                        foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles\BinImages")) {
                            if(newPath.Contains(".bin") && newPath.Contains("DalsavelButton"))
                                DatFile.AddFile(newPath);
                        }
                    }
                }
                else {
                    DatFile.AddFile(GlobalVar.m_strExeFolder + @"\UserFiles\" + "index.bin");
                    foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles")) {
                        if(newPath.EndsWith(".bin") && !newPath.EndsWith("index.bin"))
                            DatFile.AddFile(newPath);
                    }
                    foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles\BinImages")) {
                        if(newPath.Contains(".bin"))
                            DatFile.AddFile(newPath);
                    }
                }
                FileInfo f = new FileInfo(GlobalVar.m_strExeFolder + @"\TemporaryFiles\" + "Data.bin");
                // The usage is truncated to a whole percent. With the normal limit of 260096
                // bytes, a Data.bin of 130048 bytes gives 50.
                GlobalVar.UsedProjectSpace = (int)((double)f.Length / GlobalVar.MaxInternalMemory * 100);
                GlobalVar.Log.Append("Project data is using " + GlobalVar.UsedProjectSpace + "% of project space");
                // Spaces become underscores in both names. The PASSTH-10- file is an exact copy
                // and overwrites any existing file of that name.
                string DatFileName = GlobalVar.m_strExeFolder + @"\UserFiles\" + "MULTI-DISP.dat-" + namearr[0].Replace(' ', '_') + append.Replace(' ', '_');
                string DatFileCopyName = GlobalVar.m_strExeFolder + @"\UserFiles\" + "PASSTH-10-MULTI-DISP.dat-" + namearr[0].Replace(' ', '_') + append.Replace(' ', '_');
                success = DatFile.SaveFile(DatFileName);
                if(File.Exists(DatFileName)) {
                    File.Copy(DatFileName, DatFileCopyName, true);
                }
                if(SDCardMode) {
                    // The SD-card package takes every .bin in UserFiles plus the MULTI-DISP.dat
                    // file. The search string includes the backslash, so the PASSTH-10- copy is
                    // left out. BinImages files keep their subfolder prefix inside the package.
                    DatFile = new DatFileMaker(GlobalVar.m_strExeFolder + @"\TemporaryFiles\", true);
                    foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles")) {
                        if(newPath.EndsWith(".bin") || newPath.Contains("\\MULTI-DISP.dat")) {
                            DatFile.AddFile(newPath);
                        }
                    }
                    foreach(string newPath in Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles\BinImages")) {
                        if(newPath.Contains(".bin")) {
                            DatFile.AddFile(newPath, @"BinImages\");
                        }
                    }
                    // SaveFileLarge is evaluated before success in the &&, so it runs even after
                    // an earlier failure.
                    success = DatFile.SaveFileLarge(GlobalVar.m_strExeFolder + @"\UserFiles\" + "MULTI-DISP.dat-UpdateSDCard_" + namearr[0].Replace(' ', '_') + append.Replace(' ', '_')) && success;
                }
                // save log
                FileStream logfile = new FileStream(GlobalVar.m_strExeFolder + @"\UserFiles\" + "Log.txt", FileMode.Create);
                // The log is written last so it includes the usage line and everything the steps
                // above logged.
                StreamWriter writer = new StreamWriter(logfile, Encoding.Default);
                writer.Write(GlobalVar.Log);
                writer.Close();
                logfile.Close();
            }
            catch(Exception e) {
                // Failures are logged and, unless NoWarnMode is on, shown. Log.txt is not written
                // on this path.
                success = false;
                GlobalVar.Log.AppendLine(e.Message);
                if(!GlobalVar.NoWarnMode)
                    MessageBox.Show(e.Message);
            }
            // Outside manufacturer mode the temporary files are cleared. RecursiveDelete comes
            // first in the &&, so it runs even when success is already false.
            if(!GlobalVar.ManufacturerMode)
                success = RecursiveDelete(GlobalVar.m_strExeFolder + @"\TemporaryFiles\", true) && success;
            return success;
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        private static bool IsDirectoryEmpty(string path) {
            // Returns true only when the folder has neither files nor subfolders; a missing folder
            // makes the Directory calls throw.
            var subDirs = Directory.GetDirectories(path);
            var files = Directory.GetFiles(path);
            if(subDirs.Length == 0 && files.Length == 0)
                return true;
            return false;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        //  Recursively delete a directory
        private static bool RecursiveDelete(string dir, bool DeleteSubDirectories) {
            // Deletes every file in dir and, with DeleteSubDirectories set, in all nested folders,
            // but leaves the folders themselves. Files that cannot be deleted are skipped silently
            // and the nested calls' results are ignored, so true only means that dir existed and
            // could be listed. A missing dir shows a message box and returns false.
            Boolean result = false;
            try {
                //  Check if the directory exists before deleting it
                if(!Directory.Exists(dir)) {
                    result = false;
                    throw new DirectoryNotFoundException(dir + " cannot be found! Please retry your request");
                }
                foreach(string fileName in Directory.GetFiles(dir)) {
                    try {
                        File.Delete(fileName);
                    }
                    catch {
                    }
                }
                if(DeleteSubDirectories) {
                    foreach(string subdirectory in Directory.GetDirectories(dir))
                        RecursiveDelete(subdirectory, DeleteSubDirectories);
                }
                result = true;
            }
            catch(Exception e) {
                result = false;
                MessageBox.Show(e.Message);
            }
            return result;
        }

        private void SDmode_CheckedChanged(object sender, EventArgs e) {
            // These handlers only copy the box state into the flag, and they also fire when
            // Form1_Load restores a box that differs from its default.
            SDCardMode = SDmode.Checked;
        }

        private void NoWarn_CheckedChanged(object sender, EventArgs e) {
            GlobalVar.NoWarnMode = NoWarn.Checked;
        }

        private void TransparencyText_CheckedChanged(object sender, EventArgs e) {
            TransparentTextMode = TransparencyText.Checked;
        }

        private void TransparencyImages_CheckedChanged(object sender, EventArgs e) {
            TransparentImagesMode = TransparencyImages.Checked;
        }

        private void FixedBackground_CheckedChanged(object sender, EventArgs e) {
            FixedBackgroundMode = FixedBackground.Checked;
            // While settings are being loaded only the flag is set; Form1_Load converts the stored
            // image itself.
            if(!Initialized)
                return;
            if(FixedBackgroundMode) {
                OpenFileDialog dialog = new OpenFileDialog();
                // Cancelling unchecks the box, which raises this handler again. That nested call
                // takes the else branch and clears the preview and the stored name.
                if(dialog.ShowDialog() != DialogResult.OK) // if user did not selected any file
                {
                    FixedBackgroundMode = false;
                    FixedBackground.Checked = false;
                    return;
                }
                string strPath = dialog.FileName;
                try {
                    // This extension test does not lower-case the path, so a name with only .PNG
                    // is refused and the box unchecked.
                    if(strPath.Contains(".png") || strPath.Contains(".gif") || strPath.Contains(".jpg")) {
                        GlobalVar.Log = new StringBuilder();
                        // Converts the image straight away with a fresh log. A conversion error
                        // also unchecks the box.
                        ImageConverter.ConvertImage(strPath, true);
                        FixedBackgroundImageName = strPath;
                    }
                    else {
                        FixedBackgroundMode = false;
                        FixedBackground.Checked = false;
                    }
                }
                catch {
                    FixedBackgroundMode = false;
                    FixedBackground.Checked = false;
                }
            }
            else {
                pictureBox1.Image = null;
                pictureBox1.Invalidate();
                FixedBackgroundImageName = "";
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
            // The saved resolution is 320x240 when that button is checked and 800x480 otherwise.
            if(rb_res320240.Checked) {
                GlobalVar.PageWidth = 320;
                GlobalVar.PageHeight = 240;
            }
            else {
                GlobalVar.PageWidth = 800;
                GlobalVar.PageHeight = 480;
            }
            // Writes one key = value line per setting. Form1_Load relies on the exact spacing,
            // since it skips two characters after '=', and on RelativeSymbolsPath coming before
            // UseRelativeSymbolsPath.
            string TextToFile = "";
            TextToFile += "SDCardMode = " + SDCardMode.ToString() + "\r\n";
            TextToFile += "TransparentImagesMode = " + TransparentImagesMode.ToString() + "\r\n";
            TextToFile += "TransparentTextMode = " + TransparentTextMode.ToString() + "\r\n";
            TextToFile += "NoWarnMode = " + GlobalVar.NoWarnMode.ToString() + "\r\n";
            TextToFile += "FixedBackgroundImageName = " + FixedBackgroundImageName + "\r\n";
            TextToFile += "Resolution = " + GlobalVar.PageWidth + "x" + GlobalVar.PageHeight + "\r\n";
            TextToFile += "SetValueSaveRegRangeStart = " + GlobalVar.SetValueSaveRegRangeStart + "\r\n";
            TextToFile += "SetValueSaveRegRangeEnd = " + GlobalVar.SetValueSaveRegRangeEnd + "\r\n";
            TextToFile += "RelativeSymbolsPath = " + GlobalVar.m_strRelativeSymbolsPath + "\r\n";
            TextToFile += "UseRelativeSymbolsPath = " + cbRelativePath.Checked + "\r\n";
            // Written as hex with a 0x prefix, which Form1_Load strips before parsing with
            // HexNumber.
            TextToFile += "SDCardAllocSize = 0x" + GlobalVar.SDCardAllocSize.ToString("X") + "\r\n";
            TextToFile += "LargeMemory = " + cb_LargeMemory.Checked.ToString() + "\r\n";
            // Write errors are ignored and the window closes either way.
            try {
                FileStream fs3 = new FileStream(GlobalVar.m_strExeFolder + @"\HTMLtoDISPLAY.ini", FileMode.Create);
                StreamWriter writer = new StreamWriter(fs3, Encoding.Default);
                writer.Write(TextToFile);
                writer.Close();
                fs3.Close();
            }
            catch {
            }
        }

        private void Form1_Load(object sender, EventArgs e) {
            try {
                // A missing or unreadable ini file lands in the outer catch and leaves every
                // default in place; Initialized is set afterwards in any case.
                StreamReader reader = new StreamReader(GlobalVar.m_strExeFolder + @"\HTMLtoDISPLAY.ini", Encoding.Default);
                string text = reader.ReadToEnd();
                reader.Close();
                // Splitting on \n leaves a trailing \r on each line, which is why values are
                // tested with Contains or trimmed. Setting a box's Checked here raises its
                // CheckedChanged handler when the state changes, and that handler fills the
                // matching flag.
                foreach(string text1 in text.Split('\n')) {
                    if(text1.StartsWith("SDCardMode")) {
                        SDmode.Checked = text1.ToLower().Contains("true");
                    }
                    else if(text1.StartsWith("TransparentImagesMode")) {
                        TransparencyImages.Checked = text1.ToLower().Contains("true");
                    }
                    else if(text1.StartsWith("TransparentTextMode")) {
                        TransparencyText.Checked = text1.ToLower().Contains("true");
                    }
                    else if(text1.StartsWith("NoWarnMode")) {
                        NoWarn.Checked = text1.ToLower().Contains("true");
                    }
                    else if(text1.StartsWith("FixedBackgroundImageName")) {
                        // Each part of the line that names a .jpg, .png or .gif is trimmed and, if
                        // the file exists, converted and used as the fixed background. Because
                        // Initialized is still false, FixedBackground_CheckedChanged opens no
                        // dialog.
                        foreach(string s1 in text1.Split('=')) {
                            if(s1.ToLower().Contains(".jpg") || s1.ToLower().Contains(".png") || s1.ToLower().Contains(".gif")) {
                                string s2 = s1.Trim();
                                if(File.Exists(s2)) {
                                    ImageConverter.ConvertImage(s2, true);
                                    FixedBackgroundImageName = s2;
                                    FixedBackground.Checked = true;
                                }
                            }
                        }
                    }
                    else if(text1.StartsWith("Resolution")) {
                        // Only these two resolutions are restored; any other value leaves the
                        // default.
                        if(text1.Contains("320x240")) {
                            rb_res320240.Checked = true;
                            GlobalVar.PageWidth = 320;
                            GlobalVar.PageHeight = 240;
                        }
                        else if(text1.Contains("800x480")) {
                            rb_res800480.Checked = true;
                            GlobalVar.PageWidth = 800;
                            GlobalVar.PageHeight = 480;
                        }
                    }
                    else if(text1.StartsWith("SetValueSaveRegRangeStart")) {
                        try {
                            // IndexOf('=') + 2 skips the space written after '=', and Int32.Parse
                            // accepts the trailing \r. SetValueSaveRegRangeStart = 100 gives 100;
                            // values outside 1 to 998 are ignored.
                            int temp = Int32.Parse(text1.Substring(text1.IndexOf('=') + 2));
                            if(temp > 0 && temp < 999)
                                GlobalVar.SetValueSaveRegRangeStart = temp;
                        }
                        catch { }
                    }
                    else if(text1.StartsWith("SetValueSaveRegRangeEnd")) {
                        try {
                            int temp = Int32.Parse(text1.Substring(text1.IndexOf('=') + 2));
                            // The end of the range accepts 1 to 1000.
                            if(temp > 0 && temp <= 1000)
                                GlobalVar.SetValueSaveRegRangeEnd = temp;
                        }
                        catch { }
                    }
                    else if(text1.StartsWith("RelativeSymbolsPath")) {
                        try {
                            // Trim removes the trailing \r so the path can later be combined with
                            // the executable folder.
                            GlobalVar.m_strRelativeSymbolsPath = text1.Substring(text1.IndexOf('=') + 2).Trim();
                        }
                        catch { }
                    }
                    else if(text1.StartsWith("UseRelativeSymbolsPath")) {
                        // The handler is detached while the box is set, so restoring the setting
                        // does not open the folder dialog. The path shown comes from
                        // RelativeSymbolsPath, read earlier in the file.
                        cbRelativePath.CheckedChanged -= new System.EventHandler(this.cbRelativePath_CheckedChanged);
                        cbRelativePath.Checked = text1.ToLower().Contains("true");
                        cbRelativePath.CheckedChanged += new System.EventHandler(this.cbRelativePath_CheckedChanged);
                        GlobalVar.UseRelativePath = cbRelativePath.Checked;
                        if(cbRelativePath.Checked) {
                            SymbolPath.Visible = true;
                            SymbolPath.Text = GlobalVar.m_strRelativeSymbolsPath;
                        }
                    }
                    else if(text1.StartsWith("SDCardAllocSize")) {
                        try {
                            string temp = text1.Substring(text1.IndexOf('=') + 2);
                            try {
                                // Accepts 0x-prefixed hex, as written on closing, or plain
                                // decimal, so 0x8000 and 32768 give the same value. A bad number
                                // shows a message and keeps the previous value.
                                if(temp.StartsWith("0x")) {
                                    temp = temp.Substring(2);
                                    GlobalVar.SDCardAllocSize = UInt32.Parse(temp.Trim(), NumberStyles.HexNumber);
                                }
                                else
                                    GlobalVar.SDCardAllocSize = UInt32.Parse(temp.Trim());
                            }
                            catch {
                                MessageBox.Show("failed");
                            }
                        }
                        catch { }
                    }
                    else if(text1.StartsWith("LargeMemory")) {
                        // Changing this box runs cb_LargeMemory_CheckedChanged, which sets
                        // MaxInternalMemory.
                        cb_LargeMemory.Checked = text1.ToLower().Contains("true");
                    }
                }

            }
            catch { }
            Initialized = true;
        }

        private void button2_Click(object sender, EventArgs e) {
            // Copies the results to the first removable drive whose root already has a UserFiles
            // folder; drives without one are passed over. Existing files there are deleted first,
            // then the UserFiles files, except the SD update package, and the BinImages files are
            // copied.
            foreach(DriveInfo info in DriveInfo.GetDrives()) {
                try {
                    if(info.DriveType == DriveType.Removable && Directory.Exists(info.Name + @"UserFiles\")) {
                        // RecursiveDelete empties the folders but leaves them in place, so the
                        // copies below land in existing folders.
                        RecursiveDelete(info.Name + @"UserFiles", true);
                        string[] files = Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles");
                        string[] imgfiles;
                        foreach(string fi in files) {
                            // Substring from the last backslash keeps the leading separator, so
                            // ...\UserFiles\index.bin becomes E:\UserFiles\index.bin on a drive
                            // named E:\.
                            if(!fi.Contains("MULTI-DISP.dat-UpdateSDCard_"))
                                File.Copy(fi, info.Name + @"UserFiles" + fi.Substring(fi.LastIndexOf('\\')));
                        }
                        imgfiles = Directory.GetFiles(GlobalVar.m_strExeFolder + @"\UserFiles\BinImages");
                        if(!Directory.Exists(info.Name + @"UserFiles\BinImages"))
                            Directory.CreateDirectory(info.Name + @"UserFiles\BinImages");
                        foreach(string fi in imgfiles) {
                            File.Copy(fi, info.Name + @"UserFiles\BinImages" + fi.Substring(fi.LastIndexOf('\\')));
                        }
                        // The count matches the files copied: the UserFiles entries other than the
                        // SD update package, plus all BinImages files.
                        int count = files.Count(fi => !fi.Contains("MULTI-DISP.dat-UpdateSDCard_")) + imgfiles.Length;
                        MessageBox.Show(count + " files copied to drive " + info.Name);
                        return;
                    }
                }
                catch(Exception ex) {
                    // An error on one drive is reported and the search moves on. If no later drive
                    // succeeds, the not-found message appears as well.
                    MessageBox.Show(ex.Message);
                }
            }
            MessageBox.Show("No uSD-card found!");
        }

        private string GetRelativePath(String BasePath, String AbsolutePath) {
            // Matches leading components case-insensitively, then adds ..\ for each remaining base
            // component. Base C:\Tools\Conv and target C:\Tools\Symbols share C:\Tools\ (9
            // characters); the rest of the base, \Conv, yields one ..\, giving ..\Symbols. With no
            // shared component, as on another drive, the target comes back unchanged. An empty
            // base is replaced by the current directory.
            char ch = Path.DirectorySeparatorChar;
            if(String.IsNullOrWhiteSpace(BasePath))
                BasePath = Directory.GetCurrentDirectory();
            String result = "";
            String prefix = "";
            String[] partsB = BasePath.Split(ch);
            String[] partsA = AbsolutePath.Split(ch);
            for(int i = 0; i < partsB.Length & i < partsA.Length; i++) {
                if(partsB[i].ToLower() != partsA[i].ToLower()) break;
                prefix += partsB[i] + ch;
            }
            if(prefix.Length > 0) {
                // Substring starts one character early so the separator is included; the empty
                // pieces this produces are skipped.
                foreach(var str in BasePath.Substring(prefix.Length - 1).Split(ch))
                    if(!String.IsNullOrEmpty(str))
                        result += ".." + ch;
            }
            result += AbsolutePath.Substring(prefix.Length);
            return result;
        }

        private void cbRelativePath_CheckedChanged(object sender, EventArgs e) {
            if(cbRelativePath.Checked) {
                // The chosen folder is stored relative to the executable folder, which is how
                // NextShortName combines it later. A folder on another drive is stored as its
                // absolute path.
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.Description = "Browse for symbols folder";
                dialog.SelectedPath = GlobalVar.m_strExeFolder;
                if(dialog.ShowDialog() != DialogResult.OK) // if user did not selected any folder
                {
                    // Unchecking here re-enters this handler, whose else branch hides the label
                    // and clears UseRelativePath.
                    cbRelativePath.Checked = false; // cancel relative path
                    return;
                }
                string relativePath = "";
                try {
                    relativePath = GetRelativePath(GlobalVar.m_strExeFolder, dialog.SelectedPath);
                    SymbolPath.Visible = true;
                    SymbolPath.Text = relativePath;
                    GlobalVar.m_strRelativeSymbolsPath = relativePath;
                    GlobalVar.UseRelativePath = true;
                }
                catch {
                    // If the relative path cannot be built, the box is unchecked and the flag
                    // cleared.
                    cbRelativePath.Checked = false;
                    GlobalVar.UseRelativePath = false;
                }
            }
            else { // user decided to cancel relative path
                SymbolPath.Visible = false;
                GlobalVar.UseRelativePath = false;
            }
        }

        private void cb_LargeMemory_CheckedChanged(object sender, EventArgs e) {
            if(cb_LargeMemory.Checked) {
                // The limit is the memory size minus 4 × 512 = 2048 bytes: 784384 bytes with the
                // box checked, 260096 otherwise. CreateDatFileForDisplay divides Data.bin's size
                // by this value to get the usage percentage.
                GlobalVar.MaxInternalMemory = 768 * 1024 - 4 * 512;
            }
            else
                GlobalVar.MaxInternalMemory = 256 * 1024 - 4 * 512;
        }

        private void button3_Click(object sender, EventArgs e) {
            Form2 form = new Form2();
            form.Show("kkukk", @"c:\temp\Connector.JPG");
        }
    }
}

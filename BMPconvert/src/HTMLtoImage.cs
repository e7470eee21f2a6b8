/*
 * Renders an HTML page in the main form's second web browser, which hosts the HTMLtoImage.htm
 * script page, and turns it into screen-captured PNG images, a reduced HTML file and an object
 * text file in the TemporaryFiles folder. The constructor loads the script page. While a run is
 * active, each DocumentLoaded call starts a 100 ms timer whose tick runs HandleLoadedDocument,
 * which moves the shared m_strMode from Start to RemoveDynamic to RemoveStatic and then Finished,
 * or to Error. Start copies and rewrites the source page and asks the script to read it. Each
 * later step re-polls through the timer until the script's GetLoadMode reports Done, then captures
 * the browser through the GDI wrappers and CaptureScreen and writes the outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BMPconvert
{
    /// <summary>
    /// Instances start a run, report its state and handle the timer's ticks; all run state lives in
    /// static fields shared by every instance.
    /// </summary>
    public class HTMLtoImage
    {
        /// <summary>
        /// Polling timer shared by all steps; HandleLoadedDocument stops it on entry and restarts
        /// it only while the script page is still loading.
        /// </summary>
        static private Timer timer1 = new Timer();
        /// <summary>
        /// Name of the page to convert, relative to m_strWorkingPath; also used at the end to
        /// locate the object text file.
        /// </summary>
        static private String FileToProcess = "";
        /// <summary>
        /// Step of the run: Start, RemoveDynamic, RemoveStatic, Finished or Error; returned by
        /// GetState and handed to the script page through ReadFile.
        /// </summary>
        static private string m_strMode;
        /// <summary>
        /// Concatenated directly with file names and src values, so it needs its trailing path
        /// separator.
        /// </summary>
        static private string m_strWorkingPath;
        /// <summary>
        /// Full path of the rewritten copy in TemporaryFiles; set only after the copy succeeds, and
        /// all output names are derived from it.
        /// </summary>
        static private string m_FileName;
        /// <summary>
        /// Gates DocumentLoaded so page loads outside a run start no timer; cleared when the run
        /// finishes.
        /// </summary>
        static bool initialized = false;

        /// <summary>
        /// The navigation is asynchronous; the run proceeds once DocumentLoaded is called and the
        /// timer ticks, and mode Start makes that first tick perform the copy.
        /// </summary>
        public HTMLtoImage(String WorkingPath, String FileName)
        {
            m_strWorkingPath = WorkingPath;
            initialized = true;
            Program.MainForm.webBrowser2.Url = new Uri(GlobalVar.m_strExeFolder + "\\HTMLtoImage.htm");
            FileToProcess = FileName;
            timer1.Tick += new EventHandler(timer1_Tick);
            m_strMode = "Start";
        }

        /// <summary>
        /// Finished and Error are the end states this class sets.
        /// </summary>
        public string GetState()
        {
            return m_strMode;
        }

        /// <summary>
        /// Collects each short background file name handed out when not in SD-card mode.
        /// </summary>
        static private List<string> UsedBgNames = new List<string>();

        /// <summary>
        /// Copies the source page line by line into TemporaryFiles with image paths made absolute,
        /// then hands the copy to the script page and starts the RemoveDynamic step. On a read or
        /// write failure it shows the message, sets Error and returns before touching the browser.
        /// </summary>
        static public void ConvertHTMLToImage(string FileName)
        {
            object[] args;
            System.IO.StreamReader source = null;
            System.IO.StreamWriter destination = null;

            // Path including Filename
            try
            {
                // A source that declares UTF-8 is read as UTF-8, any other with the system ANSI code
                // page; a byte order mark wins over both.
                Encoding SourceEncoding = System.IO.File.ReadAllText(m_strWorkingPath + FileName, Encoding.Default).ToUpper().Contains("CHARSET=UTF-8") ? Encoding.UTF8 : Encoding.Default;
                source
                    = new System.IO.StreamReader(m_strWorkingPath + FileName, SourceEncoding);
                // Output is always UTF-8, so a UTF-8 meta tag is inserted when the source declares
                // none.
                destination
                    = new System.IO.StreamWriter(
                    new System.IO.FileStream(GlobalVar.m_strExeFolder + "\\TemporaryFiles\\" + FileName, System.IO.FileMode.Create), Encoding.UTF8);

                // Set once a line holds the exact, case-sensitive charset=UTF-8; unlike the
                // encoding test above, a differently cased declaration does not count, so the meta
                // tag is still added.
                bool GotChar = false;

                while (source.EndOfStream == false)
                {
                    String sourceString = source.ReadLine();
                    // Strips a leading ./ so the working-path prefix added below yields working
                    // path plus name, e.g. src="./a.png" becomes src="a.png" first.
                    if (sourceString.Contains(" src=\"./"))
                    {
                        sourceString = sourceString.Replace(" src=\"./", " src=\"");
                    }

                    if (GlobalVar.UseRelativePath)
                    {
                        // In relative mode the word SYMBOLS at the start of a src is replaced by
                        // the executable folder plus the relative symbols path, e.g.
                        // src="SYMBOLS/x.png" becomes src="<exe folder>\<relative path>/x.png"; a
                        // line with such a src gets no working-path prefix on its other src
                        // values, since the branches exclude each other.
                        if (sourceString.Contains(" src=\"SYMBOLS"))
                            sourceString = sourceString.Replace(" src=\"SYMBOLS", " src=\"" + GlobalVar.m_strExeFolder + "\\" + GlobalVar.m_strRelativeSymbolsPath);
                        else if (sourceString.Contains(" src=\""))
                            sourceString = sourceString.Replace(" src=\"", " src=\"" + m_strWorkingPath);
                    }
                    else
                    {
                        // Without relative mode every src on the line, SYMBOLS ones included, is
                        // prefixed with the working path.
                        if (sourceString.Contains(" src=\""))
                            sourceString = sourceString.Replace(" src=\"", " src=\"" + m_strWorkingPath);
                    }

                    // The background image keeps its file in DalsavelSrc instead of src, so it
                    // needs the same prefix.
                    if (sourceString.Contains("id=DalsavelBackground"))
                    {
                        sourceString = sourceString.Replace(" DalsavelSrc=\"", " DalsavelSrc=\"" + m_strWorkingPath);
                    }

                    if (sourceString.Contains("charset=UTF-8"))
                    {
                        GotChar = true;
                    }
                    // The meta tag goes directly before the line holding </HEAD>, which is then
                    // written unchanged even if it holds id="MenuCSS"; other lines with
                    // id="MenuCSS" are dropped from the copy.
                    if (sourceString.Contains("</HEAD>") && (GotChar == false))
                    {
                        destination.WriteLine("<META content=\"text/html; charset=UTF-8\" http-equiv=Content-Type>");
                        destination.WriteLine(sourceString);
                    }
                    else if (sourceString.Contains("id=\"MenuCSS\"") == false)
                        destination.WriteLine(sourceString);
                }

                // Closing flushes the copy before the browser is asked to read it.
                source.Close();
                destination.Close();
            }
            catch (Exception ex)
            {
                // Without a complete copy there is nothing to load; the conversion stops here.
                if (source != null)
                    source.Close();
                if (destination != null)
                    destination.Close();
                MessageBox.Show(ex.Message);
                m_strMode = "Error";
                return;
            }
            m_FileName = GlobalVar.m_strExeFolder + "\\TemporaryFiles\\" + FileName;
            
            args = new object[1];
            // The copy's path and folder reach the script page as attributes on its body element.
            Program.MainForm.webBrowser2.Document.Body.SetAttribute("FileName", m_FileName);
            Program.MainForm.webBrowser2.Document.Body.SetAttribute("WorkPath", GlobalVar.m_strExeFolder + "\\TemporaryFiles\\");
            // Set before the script calls so the mode handed to ReadFile below is RemoveDynamic.
            m_strMode = "RemoveDynamic";
            // With a fixed background the script shows the named image and no background capture
            // follows; otherwise the script is given a name, which Convert(0) later asks for
            // through GetBgName when saving the captured background.
            if (Form1.FixedBackgroundMode)
            {
                args[0] = Form1.FixedBackgroundImageName;
                Program.MainForm.webBrowser2.Document.InvokeScript("SetBgImage", args);
            }
            else
            {
                Program.MainForm.webBrowser2.Document.InvokeScript("ResetBgImage");
                int Index = m_FileName.LastIndexOf('\\') + 1;
                string BgFileName = m_FileName.Substring(Index, m_FileName.Length - Index);
                // Built from the copy's name without extension: "page1.htm" gives
                // "M24_page1_bg.png".
                BgFileName = "M24_" + BgFileName.Substring(0, BgFileName.LastIndexOf('.')) + "_bg.png";

                // Outside SD-card mode the name is replaced by the next short name from Form1 and
                // remembered in UsedBgNames.
                if (!Form1.SDCardMode)
                {
                    BgFileName = Form1.NextShortName(false) + ".png";
                    UsedBgNames.Add(BgFileName);
                }
                args[0] = BgFileName;
                Program.MainForm.webBrowser2.Document.InvokeScript("SetBgName", args);
            }
            args[0] = m_strMode;
            // Starts the script's first pass; its completion is seen later through GetLoadMode.
            Program.MainForm.webBrowser2.Document.InvokeScript("ReadFile", args);
        }

        /// <summary>
        /// Builds Size characters picked from lowercase letters and digits, with a new Random
        /// created on each call.
        /// </summary>
        private static string RandomString(int Size)
        {
            Random random = new Random();
            string input = "abcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, Size)
                .Select(x => input[random.Next(0, input.Length)]).ToArray());
        }

        /// <summary>
        /// Advances the run by one step per call, dispatching on m_strMode. It first checks the
        /// script page's version and passes the page size, then performs the copy in Start, or, in
        /// either Remove step, restarts the timer to poll again in 100 ms or processes the finished
        /// page.
        /// </summary>
        static public void HandleLoadedDocument()
        {
            timer1.Stop();
            // A script page whose GetVersion is not "6" ends the run; the message appears only on
            // the first such failure, since mode stays Error afterwards.
            if (Program.MainForm.webBrowser2.Document.InvokeScript("GetVersion").ToString() != "6")
            {
                if (m_strMode != "Error")
                    MessageBox.Show("HTMLtoDISLAY.htm version does not match. Aborting.");
                m_strMode = "Error";
                return;
            }
            // The page size goes to the script on every call, before any step runs; Capture and
            // GenerateObjectTXT use the same GlobalVar size.
            object[] args = new object[2];
            args[0] = GlobalVar.PageWidth;
            args[1] = GlobalVar.PageHeight;

            Program.MainForm.webBrowser2.Document.InvokeScript("SetResolution", args);

            // Read before the mode test; the Start step ignores it.
            string DocStatus = Program.MainForm.webBrowser2.Document.InvokeScript("GetLoadMode").ToString();
            
            if (m_strMode == "Start")
            {
                ConvertHTMLToImage(FileToProcess);
                return;
            }
            
            if (m_strMode == "RemoveDynamic")
            {
                if (DocStatus != "Done")
                {
                    timer1.Interval = 100;
                    timer1.Start();
                }
                else
                {
                    ProcessPage();
                }
                return;
            }

            if (m_strMode == "RemoveStatic")
            {
                if (DocStatus != "Done")
                {
                    timer1.Interval = 100;
                    timer1.Start();

                }
                else
                {
                    ProcessPage();
                    // Rebuilds the object text path from FileToProcess; it matches ObjectTXTPath
                    // in ProcessPage because the copy keeps the source name: "page1.htm" gives
                    // TemporaryFiles\M24_page1.txt.
                    int ext = FileToProcess.LastIndexOf('.');
                    MCUConverter.CreateObjects(GlobalVar.m_strExeFolder + "\\TemporaryFiles\\M24_" + FileToProcess.Substring(0, ext) + ".txt");
                    // Clearing initialized keeps later page loads from restarting the timer;
                    // Finished replaces the Start that ProcessPage has just set.
                    initialized = false;
                    m_strMode = "Finished";
                }
                return;
            }
        }

        /// <summary>
        /// Schedules HandleLoadedDocument 100 ms later while a run is active; outside a run it does
        /// nothing.
        /// </summary>
        static public void DocumentLoaded()
        {
            if (initialized)
            {
                timer1.Interval = 100;
                timer1.Start();
            }
        }

        void timer1_Tick(object sender, EventArgs e)
        {

            // Checking Enabled drops a tick after the timer was stopped; in Error mode ticks do
            // nothing.
            if (timer1.Enabled && (m_strMode != "Error"))
            {
                HandleLoadedDocument();
            }
        }

        /// <summary>
        /// Acts only when the script reports Done. In RemoveDynamic it captures the background
        /// unless a fixed one is used and asks the script for the RemoveStatic pass; in
        /// RemoveStatic it resets mode to Start, optionally takes a screenshot and writes the
        /// reduced HTML and object text from the script's current body.
        /// </summary>
        static private void ProcessPage()
        {
            object[] args = new object[1];
            if (Program.MainForm.webBrowser2.Document.InvokeScript("GetLoadMode").ToString() == "Done")
            {
                if (m_strMode == "RemoveDynamic")
                {
                    // remove dynamic elements
                    if (!Form1.FixedBackgroundMode)
                        Convert(0);
                    // Mode is set before ReadFile so the next HandleLoadedDocument call waits for
                    // and processes the static pass.
                    m_strMode = "RemoveStatic";
                    args[0] = "RemoveStatic";
                    Program.MainForm.webBrowser2.Document.InvokeScript("ReadFile", args);
                    return;
                }
                else if (m_strMode == "RemoveStatic")
                {
                    m_strMode = "Start";

                    string ReducedHTMPath="";
                    string ObjectTXTPath="";

                    // Manufacturer mode also saves a full-page screenshot under the name
                    // Convert(1) builds.
                    if (GlobalVar.ManufacturerMode)
                        Convert(1);

                    int Index = m_FileName.LastIndexOf('\\');
                    // Both paths start from the same string, so one extension index serves both:
                    // "page1.htm" gives "M24_page1.htm" in ReducedHTMPath and "M24_page1.txt" in
                    // ObjectTXTPath.
                    ReducedHTMPath = ObjectTXTPath = GlobalVar.m_strExeFolder + "\\TemporaryFiles\\M24_" + m_FileName.Substring(Index + 1);
                    int ext = ReducedHTMPath.LastIndexOf('.');
                    ReducedHTMPath = ReducedHTMPath.Substring(0, ext) + ".htm";
                    ObjectTXTPath = ObjectTXTPath.Substring(0, ext) + ".txt";
                    // Each generator fetches GetDocumentBody itself, so both see the page as the
                    // RemoveStatic pass left it.
                    GenerateReducedHTML(ReducedHTMPath);
                    GenerateObjectTXT(ObjectTXTPath);

                }
            }
        }

        /// <summary>
        /// Writes the script's document body between &lt;HTML&gt; and &lt;/HTML&gt; lines, breaking
        /// it after every '&gt;': "&lt;P&gt;Hi&lt;/P&gt;" gives the lines "&lt;P&gt;" and
        /// "Hi&lt;/P&gt;", and text after the last '&gt;' becomes the final line.
        /// </summary>
        static private void GenerateReducedHTML(string DestFileName)
        {
            string HTMLCode = Program.MainForm.webBrowser2.Document.InvokeScript("GetDocumentBody").ToString();
            string opstring;
            int endoftag;

            System.IO.FileStream fwrite = new System.IO.FileStream(DestFileName, System.IO.FileMode.Create);
            System.IO.StreamWriter dest = new System.IO.StreamWriter(fwrite, Encoding.UTF8);
            dest.WriteLine("<HTML>");
            while (HTMLCode.Length > 0)
            {
                endoftag = HTMLCode.IndexOf('>');
                if (endoftag < 0)
                {
                    opstring = HTMLCode;
                    HTMLCode = "";
                }
                else
                {
                    opstring = HTMLCode.Substring(0, endoftag + 1);
                    HTMLCode = HTMLCode.Substring(endoftag + 1);
                }
                dest.WriteLine(opstring);
            }
            dest.WriteLine("</HTML>");
            dest.Close();
            fwrite.Close();
        }

        /// <summary>
        /// Writes one line per top-level element of the script's body: a DIV and everything nested
        /// in it are joined into one line, the body becomes BGCOLOR, the background image BGIMAGE,
        /// and text DIVs, bar DIVs, images and inputs become OBJECT lines with a running number.
        /// Any other DIV becomes an empty line, and DrawingRect and &lt;/BODY&gt; lines are
        /// skipped.
        /// </summary>
        static private void GenerateObjectTXT(string DestFileName)
        {
            string HTMLCode = Program.MainForm.webBrowser2.Document.InvokeScript("GetDocumentBody").ToString();
            string opstring;
            int endoftag;

            System.IO.FileStream fwrite = new System.IO.FileStream(DestFileName, System.IO.FileMode.Create);
            System.IO.StreamWriter dest = new System.IO.StreamWriter(fwrite, Encoding.UTF8);
            int Layer = 0; // counts layers in DIV elements (inner DIV clauses)
            // Running number of OBJECT lines, starting at 1 and shared by all object kinds in
            // document order.
            int IndexNr = 1;

            bool NoPageSizedElement = true;
            // A background image is written only when no inline style spans exactly the page size,
            // in either WIDTH/HEIGHT order; at 480 by 272 it looks for "WIDTH: 480px; HEIGHT:
            // 272px;".
            if (HTMLCode.Contains("WIDTH: " + GlobalVar.PageWidth.ToString() + "px; HEIGHT: " + GlobalVar.PageHeight.ToString() + "px;")
                || HTMLCode.Contains("HEIGHT: " + GlobalVar.PageHeight.ToString() + "px; WIDTH: " + GlobalVar.PageWidth.ToString() + "px;"))
                NoPageSizedElement = false;

            while (HTMLCode.Length > 0)
            {
                endoftag = HTMLCode.IndexOf('>');
                if (endoftag < 0)
                {
                    opstring = HTMLCode;
                    HTMLCode = "";
                }
                else
                {
                    opstring = HTMLCode.Substring(0, endoftag + 1);
                    HTMLCode = HTMLCode.Substring(endoftag + 1);
                }
                // Only an opening tag raises Layer here; the inner loop then collects pieces until
                // the matching </DIV> brings it back to 0.
                if (opstring.Contains("<DIV"))
                    Layer++;
                
                string firstLine = opstring.Trim();

                // Nested DIVs raise and lower Layer, so "<DIV a><DIV b>x</DIV></DIV>" is gathered
                // into a single line with each piece trimmed.
                while (Layer > 0)
                {
                    endoftag = HTMLCode.IndexOf('>');
                    if (endoftag < 0)
                    {
                        opstring = HTMLCode;
                        HTMLCode = "";
                    }
                    else
                    {
                        opstring = HTMLCode.Substring(0, endoftag + 1);
                        HTMLCode = HTMLCode.Substring(endoftag + 1);
                    }
                    if (opstring.Contains("<DIV"))
                        Layer++;
                    if (opstring.Contains("</DIV"))
                        Layer--;

                    firstLine += opstring.Trim();
                }

                // BGCOLOR and BGIMAGE lines end in 0 instead of a running number.
                if (firstLine.Contains("<BODY"))
                {
                    firstLine = firstLine.Replace("<BODY", "<BGCOLOR");
                    firstLine += "0";
                }
                else if (firstLine.Contains("id=DalsavelBackground"))
                {
                    firstLine = firstLine.Replace("<IMG", "<BGIMAGE");
                    firstLine += "0";
                }
                else if (firstLine.Contains("<DIV"))
                {
                    // Split[0] is whatever precedes the outer DIV, Split[1] the outer DIV's
                    // attributes and text up to the first inner DIV, and each later entry one
                    // inner DIV.
                    string[] Split = firstLine.Split(new string[] { "<DIV" }, StringSplitOptions.None);
                    firstLine = "<OBJECT" + Split[1];
                    firstLine = firstLine.TrimEnd(new char[] { '>' });
                    // Text objects carry one inner DIV per text entry; its TextText, TextColor and
                    // TextValue attributes get a 0-based suffix, so the first inner DIV gives
                    // TextText0 and the next TextText1.
                    if (firstLine.Contains("DalsavelType=\"DalsavelText\""))
                    {
                        for (int i = 2; i < Split.Length; i++)
                        {
                            Split[i] = Split[i].Substring(0, Split[i].IndexOf('>'));
                            Split[i] = Split[i].Replace("TextText", "TextText" + (i - 2).ToString());
                            Split[i] = Split[i].Replace("TextColor", "TextColor" + (i - 2).ToString());
                            Split[i] = Split[i].Replace("TextValue", "TextValue" + (i - 2).ToString());

                            // Splitting on quotes puts each attribute name just before its value:
                            // in ' TextText0="Hi"' the segment ' TextText0=' is followed by 'Hi',
                            // appended as TextText0="Hi".
                            string[] secondSplit = Split[i].Split(new char[] { '"' });
                            for (int j=0;j<secondSplit.Length;j++)
                            {
                                if (secondSplit[j].Contains("TextText"))
                                    firstLine = firstLine + " " + secondSplit[j] + "\"" + secondSplit[j+1] + "\"";
                                else if (secondSplit[j].Contains("TextColor"))
                                    firstLine = firstLine + " " + secondSplit[j] + "\"" + secondSplit[j + 1] + "\"";
                                else if (secondSplit[j].Contains("TextValue"))
                                    firstLine = firstLine + " " + secondSplit[j] + "\"" + secondSplit[j + 1] + "\"";
                            }
                        }
                        // The outer tag is closed after the collected attributes, and the object's
                        // number follows it.
                        firstLine = firstLine + ">" + IndexNr.ToString();
                        IndexNr++;
                    }
                    else if (firstLine.Contains("DalsavelType=\"DalsavelBar\""))
                    {
                        // A bar needs exactly three inner DIVs, read in order as maximum, middle
                        // and minimum; each value is the text between its DIV's '>' and the next
                        // '<', e.g. ' x>100</DIV>' gives 100. A wrong count is reported, yet the
                        // line is still written and numbered.
                        if (Split.Length != 5)
                        {
                            MessageBox.Show("Invalid DalsavelBar element");
                        }
                        else
                        {
                            int startOffset, length;
                            startOffset = Split[2].IndexOf('>') + 1;
                            length = Split[2].IndexOf('<') - Split[2].IndexOf('>') - 1;
                            firstLine = firstLine + " MaxValue=\"" + Split[2].Substring(startOffset, length) + "\"";
                            startOffset = Split[3].IndexOf('>') + 1;
                            length = Split[3].IndexOf('<') - Split[3].IndexOf('>') - 1;
                            firstLine = firstLine + " MiddleValue=\"" + Split[3].Substring(startOffset, length) + "\"";
                            startOffset = Split[4].IndexOf('>') + 1;
                            length = Split[4].IndexOf('<') - Split[4].IndexOf('>') - 1;
                            firstLine = firstLine + " MinValue=\"" + Split[4].Substring(startOffset, length) + "\"";
                        }
                        firstLine = firstLine + ">" + IndexNr.ToString();
                        IndexNr++;
                    }
                    else
                        firstLine = "";
                }
                else if (firstLine.Contains("<IMG"))
                {
                    // Images and inputs keep their attributes, and the number is appended after
                    // the closing '>'.
                    firstLine = firstLine.Replace("<IMG", "<OBJECT");
                    firstLine += IndexNr.ToString();
                    IndexNr++;
                }
                else if (firstLine.Contains("<INPUT"))
                {
                    firstLine = firstLine.Replace("<INPUT", "<OBJECT");
                    firstLine += IndexNr.ToString();
                    IndexNr++;
                }

                firstLine = firstLine.Trim();
                // DrawingRect lines and the closing body tag are left out; a BGIMAGE line is kept
                // only if no page-sized element was found.
                if (!firstLine.Contains("id=DrawingRect") && !firstLine.Contains("</BODY>"))
                {
                    if (!firstLine.Contains("<BGIMAGE") || NoPageSizedElement)
                        dest.WriteLine(firstLine);
                }
            }
            dest.Close();
            fwrite.Close();
        }

        /// <summary>
        /// Captures the browser at page size into TemporaryFiles: mode 1 names the file from the
        /// page, "page1.htm" giving "M24_page1_screenshot.png", and any other mode uses the name
        /// the script returns from GetBgName. Failures are shown in a message box and not passed
        /// on.
        /// </summary>
        static private void Convert(int mode)
        {
            //
            // Convert HTML to PNG
            //
            try
            {
                int Index = m_FileName.LastIndexOf('\\') + 1;
                string PNGName = m_FileName.Substring(Index, m_FileName.Length - Index);
                if (mode == 1)
                {
                    PNGName = "M24_" + PNGName.Substring(0, PNGName.LastIndexOf('.')) + "_screenshot.png";
                }
                else
                {
                    PNGName = Program.MainForm.webBrowser2.Document.InvokeScript("GetBgName").ToString();
                }
                PNGName = GlobalVar.m_strExeFolder + "\\TemporaryFiles\\" + PNGName;

                Capture(Program.MainForm.webBrowser2, PNGName, GlobalVar.PageWidth, GlobalVar.PageHeight);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Convert error: " + ex.Message);
            }
        }

        /// <summary>
        /// Captures the page shown in another browser, the graphics editor's, into the PNG file
        /// sTable[1], sTable[2] pixels wide and sTable[3] high. Errors are shown as in Convert(int).
        /// </summary>
        static public void Convert(String[] sTable, WebBrowser browser)
        {
            try
            {
                // sTable[0] is not read; width and height must parse as integers, else the
                // FormatException is shown as a convert error.
                Capture(browser, sTable[1], int.Parse(sTable[2]), int.Parse(sTable[3]));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Convert error: " + ex.Message);
            }
        }

        /// <summary>
        /// Grabs screen pixels, so the browser must be on screen and uncovered; the area starts at
        /// the browser's client origin in screen coordinates, shifted by 12 and 17 pixels.
        /// </summary>
        static private void Capture(WebBrowser browser, string PNGName, int Width, int Height)
        {
            Point Pnt = new Point(0, 0);
            Pnt = browser.PointToScreen(Pnt);
            // A null bitmap from GetDesktopImage makes Save throw, which both Convert overloads
            // report.
            using (Bitmap DigitalImage = CaptureScreen.GetDesktopImage(
                Pnt.X + 12, Pnt.Y + 17, Width, Height))
            {
                DigitalImage.Save(PNGName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }

    /// <summary>
    /// Declarations of the GDI functions CaptureScreen uses.
    /// </summary>
    public class PlatformInvokeGDI32
    {
        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern IntPtr DeleteDC(IntPtr hDc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern IntPtr DeleteObject(IntPtr hDc);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern bool BitBlt(
            IntPtr hdcDest,	 	// handle to destination DC
            int xDest,				// x-coord of destination upper-left corner
            int yDest,				// y-coord of destination upper-left corner
            int wDest,				// width of destination rectangle
            int hDest,				// height of destination rectangle
            IntPtr hdcSource,	// handle to source DC
            int xSrc,				// x-coordinate of source upper-left corner
            int ySrc,				// y-coordinate of source upper-left corner
            int RasterOp			// raster operation code
            );

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(
            IntPtr hdc,		// handle to DC
            int nWidth,		// width of bitmap, in pixels
            int nHeight		// height of bitmap, in pixels
            );

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(
            IntPtr hdc 	// handle to DC
            );

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(
            IntPtr hdc, 	// handle to DC
            IntPtr bmp 	// handle to bitmap
            );

        /// <summary>
        /// Raster operation that copies source pixels unchanged to the destination.
        /// </summary>
        public const int SRCCOPY = 0x00CC0020; // BitBlt dwRop parameter
    }

    /// <summary>
    /// Declarations of the window and device context functions CaptureScreen uses.
    /// </summary>
    public class PlatformInvokeUSER32
    {
        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        /// <summary>
        /// The window whose DC is in screen coordinates, as the capture point is.
        /// </summary>
        public static IntPtr GetWindow()
        {
            return GetDesktopWindow();
        }
    }

    /// <summary>
    /// A width and height in pixels.
    /// </summary>
    public struct SIZE
    {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// Copies a rectangle of the screen into a managed Bitmap through GDI.
    /// </summary>
    public class CaptureScreen
    {
        /// <summary>
        /// Copies the w by h screen area starting at (x, y) into a new Bitmap, or returns null when
        /// GDI cannot create the bitmap. The memory DC holds the new bitmap while BitBlt copies
        /// into it; the old selection is restored before the DC is deleted, and the GDI bitmap is
        /// deleted once FromHbitmap has made the managed copy, so the caller owns only the returned
        /// Bitmap.
        /// </summary>
        public static Bitmap GetDesktopImage(int x, int y, int w, int h)
        {
            SIZE size;
            IntPtr hBitmap;

            IntPtr hDC = PlatformInvokeUSER32.GetDC(PlatformInvokeUSER32.GetWindow());
            IntPtr hMemDC = PlatformInvokeGDI32.CreateCompatibleDC(hDC);

            size.cx = w;
            size.cy = h;

            hBitmap = PlatformInvokeGDI32.CreateCompatibleBitmap(hDC, size.cx, size.cy);

            if (hBitmap != IntPtr.Zero)
            {
                IntPtr hOld = PlatformInvokeGDI32.SelectObject(hMemDC, hBitmap);
                PlatformInvokeGDI32.BitBlt(hMemDC, 0, 0, size.cx, size.cy, hDC, x, y, PlatformInvokeGDI32.SRCCOPY);
                PlatformInvokeGDI32.SelectObject(hMemDC, hOld);
                PlatformInvokeGDI32.DeleteDC(hMemDC);
                PlatformInvokeUSER32.ReleaseDC(PlatformInvokeUSER32.GetDesktopWindow(), hDC);

                Bitmap bmp = Bitmap.FromHbitmap(hBitmap);
                PlatformInvokeGDI32.DeleteObject(hBitmap);

                GC.Collect();

                return bmp;
            }

            return null;
        }
    }
}

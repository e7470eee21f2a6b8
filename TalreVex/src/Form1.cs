/*
 * Hosts the HTML graphics editor in a browser control and carries out what the page asks for: file
 * dialogs, reading and writing the setup ini, saving pages as Windows-1252 or UTF-8, and building
 * per-language translation files. Traffic goes both ways. Each JS_callback_ method takes a string
 * array, pulls any page data it needs through ext_ script functions via InvokeScript, and pushes
 * results back with further ext_ calls. JS_callback_ReadSetupFile fills the settings fields. Other
 * methods use them: the manufacturer name in dialog filters and m_sDefaultFolder in
 * JS_callback_SavePictureTranslations, so the setup must be read first. On close, the page's dirty
 * flag decides whether to offer a save through JS_callback_SaveFile.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Reflection;
using System.Drawing;
using BMPconvert;

namespace TalreVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Folder and file name of the current page. They are set from the page's "folder#name"
        /// replies or from callback arguments before each dialog or save, and each dialog starts
        /// from them.
        /// </summary>
        public String m_sCurrentFolder;
        public String m_sCurrentFileName;
        /// <summary>
        /// The version and release text are used only in the window title built by
        /// JS_callback_ReadSetupFile.
        /// </summary>
        public String m_sVersion = "8.8";
        public String m_sReleaseDate = "14.01.2016";

        /// <summary>
        /// JS_callback_ReadSetupFile fills these settings from the ini and sends them back to the
        /// page. m_sDefaultFolder is also the root that JS_callback_SavePictureTranslations reads
        /// and writes under, so it is null until the setup has been read.
        /// </summary>
        public String m_sLanguage;
        public String m_sDefaultFolder;
        public String m_sDefaultFile;
        public String m_sSymbolFolder;
        /// <summary>
        /// Starts as a built-in name, can be replaced by a ManufacturerName line in the ini, and
        /// appears in the title and in the open and save dialog filters.
        /// </summary>
        public String m_sManufacturerName = "Selrofen";
        public bool m_bUseSaveCommand;
        public bool m_bAutoOpenDalsavelIndex;

        /// <summary>
        /// Loads the editor page from a resource inside DalsavelHTMLresource.dll in the
        /// executable's folder, then starts the resize poll.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            String sExeFolder = GetExeFolder();
            String sFilePath = sExeFolder + "\\DalsavelHTMLresource.dll";

            // The browser gets a reference back to this form before any page is loaded.
            webBrowser1.m_MyForm = this;

            webBrowser1.Navigate("res://" + sFilePath + "/Editmain.htm");

            // A 100 ms poll keeps the browser sized to the client area, because the designer gives
            // the browser a fixed size and no docking.
            timer1.Interval = 100;
            timer1.Start();
        }

        //***************************************************

        public String InvokeScript(String sCmd)
        {
            // The script's return value is cast to String. A null result stays null, and a result
            // of any other type throws InvalidCastException.
            return (String)webBrowser1.Document.InvokeScript(sCmd);
        }
        //***************************************************
        public String InvokeScript(String sCmd, String sArg)
        {
            // Wraps the one argument in an object array so the script function receives it as its
            // single parameter.
            return InvokeScript(sCmd, new object[1]{sArg});
        }
        //***************************************************
        public String InvokeScript(String sCmd, Object[] objArray)
        {
            return (String)webBrowser1.Document.InvokeScript(sCmd, objArray);
        }
        //***************************************************
        public void JS_callback_FileExists(String[] sTable)
        {
            // sTable[1] is the path to test. The page gets 1 or 0 for existence, together with
            // FileInfo's read-only flag.
            int nState = 0;
            if (File.Exists(sTable[1]))
            {
                nState = 1;
            }
            FileInfo inf = new FileInfo(sTable[1]);

            InvokeScript("ext_FileExistsFlag", new object []{nState, inf.IsReadOnly});
        }
        //***************************************************
        public void JS_callback_SaveDalsavelIndex(String[] sTable)
        {
            String sFileName = sTable[1];
            // A sTable[2] of exactly "coding=0" selects code page 1252, and any other value writes
            // UTF-8. The text comes from the page, not from the arguments.
            bool bNonUnicode = (sTable[2] == "coding=0");
            String sData = InvokeScript("ext_GetSaveDalsavelIndexData");
            if (bNonUnicode)
            {
                using (StreamWriter sw = new StreamWriter(sFileName, false, Encoding.GetEncoding(1252)))
                {
                    sw.Write(sData);
                }
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(sFileName, false, Encoding.UTF8))
                {
                    sw.Write(sData);
                }
            }
            // Tells the page the write finished. If the write throws, this call is never reached.
            InvokeScript("ext_SaveDalsavelIndexDone");
        }
        //***************************************************
        public void JS_callback_SaveSetupFile(String[] sTable)
        {
            // Overwrites the whole ini with the page's lines. Elements from index 1 on are written
            // one per line, and element 0 is skipped.
            String sFname = GetIniFilePath();
            using (StreamWriter sw = new StreamWriter(sFname))
            {
                for (int i = 1; i < sTable.Length; i++)
                {
                    sw.WriteLine(sTable[i]);
                }

                // A name that differs from the built-in default was read from the ini earlier, and
                // appending it here keeps it in the rewritten file.
                if (!m_sManufacturerName.Equals("Selrofen"))
                 {
                     sw.WriteLine("ManufacturerName=" + m_sManufacturerName);
                 }
            }
        }

        //***************************************************
        public String GetExeFolder()
        {
            // Uses the executing assembly's location, so the result is the folder holding the exe:
            // C:\App\bin\TalreVex.exe gives C:\App\bin.
            Assembly assembly = Assembly.GetExecutingAssembly();
            return Path.GetDirectoryName(assembly.Location);
        }
        //***************************************************
        public String GetIniFilePath()
        {
            // GetDirectoryName on the exe folder steps one level up, so an exe folder of
            // C:\App\bin gives C:\App\Data\HTMLEditSetup.ini.
            String sFileFolder = GetExeFolder();
            String sFname = Path.GetDirectoryName(sFileFolder) + "\\Data\\HTMLEditSetup.ini";
            return sFname;
        }

        //***************************************************
        public void JS_callback_SavePictureTranslations(String[] sTable)
        {
            String sCount = "0";
            String sFolder;
            int nCount;
            String[] sResults;
            int j;
            String sContent;

            // Arguments are "key=value" strings. Only LanguageCount is used, and if it appears
            // more than once the last one wins.
            foreach (String sWord in sTable)
            {
                String[] localIni = sWord.Split(new char[] { '=' });
                if (localIni[0] == "LanguageCount")
                {
                    sCount = localIni[1];
                }
            }

            // A missing or non-numeric count leaves nCount at 0, and nothing is written.
            int.TryParse(sCount, out nCount);

            if (nCount == 0)
            {
                return;
            }
            try
            {
                for (j = 0; j < nCount; j++)
                {
                    // Creates one output folder per language index under the default folder:
                    // WWW_L0, WWW_L1 and so on. CreateDirectory does nothing if the folder already
                    // exists.
                    sFolder = Path.Combine(m_sDefaultFolder, "WWW_L" + j);
                    Directory.CreateDirectory(sFolder);

                    // Only top-level .htm files of the default folder are listed, so files already
                    // written into the WWW_L folders are not read again.
                    sResults = Directory.GetFiles(m_sDefaultFolder, "*.htm", SearchOption.TopDirectoryOnly);

                    foreach (String s in sResults)
                    {

                        // The test runs on the lowercased full path. Translations.htm is skipped,
                        // and so is any file whose path contains "translations".
                        if (!s.ToLower().Contains("translations"))
                        {
                            sContent = "";
                            using (StreamReader srr = new StreamReader(s))
                            {
                                sContent = srr.ReadToEnd();
                            }

                            // The page's GetTranslationsByIndex returns the content rewritten for
                            // the language index passed as the third argument.
                            sContent = InvokeScript("GetTranslationsByIndex", new object[] { sContent, 0, j });

                            // Swaps the default folder in the path for the language folder:
                            // C:\Pics\a.htm with j = 1 becomes C:\Pics\WWW_L1\a.htm.
                            String sNewFile = s.Replace(m_sDefaultFolder, sFolder);
                            // Output is always written in code page 1252, whatever encoding the
                            // source file had.
                            File.WriteAllText(sNewFile, sContent, Encoding.GetEncoding(1252));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the work for all remaining languages and files, not just the
                // current one.
                MessageBox.Show("Failed to save different Language pictures, message : " + e.Message);
            }

            MessageBox.Show("Translations are done!");
        }
        //***************************************************

        public void JS_callback_SaveLanguageFile(String[] sTable)
        {
            String sDefaultFolder = "";
            String sTemp;

            // DefaultFolder is read from the ini here, not taken from m_sDefaultFolder. With no
            // such line the folder stays empty, and Path.Combine yields the relative name
            // Translations.htm.
            String sLangFile = GetIniFilePath();
            String sFdata = InvokeScript("ext_SaveLanguage_GetData");

            using (StreamReader sr = new StreamReader(sLangFile))
            {
                while ((sTemp = sr.ReadLine()) != null)
                {
                    sTable = sTemp.Split(new char[] { '=' });
                    if (sTable[0] == "DefaultFolder")
                    {
                        sDefaultFolder = sTable[1];
                    }
                }
            }
            // Entries are '$'-separated, each name#text0¤text1¤..., one text per language;
            // ReadLanguageFile rebuilds this same format, ending each entry in '$', so the empty
            // piece after the last one is skipped.
            String[] Src_Table = sFdata.Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);

            String sFilePath = Path.Combine(sDefaultFolder, "Translations.htm");

            // The previous file is copied to Translations_Back1.htm, overwriting any older copy,
            // so only one backup is kept.
            if (File.Exists(sFilePath))
            {
                File.Copy(sFilePath, sFilePath.Replace(".htm", "_Back1.htm"), true);
            }

            using (StreamWriter sw = new StreamWriter(sFilePath, false, Encoding.UTF8))
            {
                sw.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
                sw.WriteLine("<head>");
                sw.WriteLine("\t<title>HTMLEdit Language file</title>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");
                sw.WriteLine("<script type=\"text/javascript\">");
                sw.WriteLine("");

                foreach (String s in Src_Table)
                {
                    // The part before '#' is the variable name. The part after it is split on '¤'
                    // into one text per language.
                    String[] sNewTable = s.Split(new char[] { '#' });

                    String[] sText = sNewTable[1].Split(new char[] { '¤' });

                    String sVarName = sNewTable[0];

                    int index = 0;
                    foreach (String line in sText)
                    {

                        // Each text becomes a labelled line. The entry "TXT_Ok#OK¤Okay" writes
                        // L0:var TXT_Ok = "OK"; and then L1:var TXT_Ok = "Okay";.
                        sw.WriteLine( "L" + index + ":var " + sVarName + " = \"" + line + "\";");
                        index++;
                    }

                    // JS_callback_ReadLanguageFile uses this blank line to close the entry.
                    sw.WriteLine("");
                }
                sw.WriteLine("</script>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
            }
        }

        //***************************************************

        public void JS_callback_ReadLanguageFile(String[] sTable)
        {
            bool bFileExists = false;
            String sDefaultFolder = "";
            // PictureLanguage defaults to "0" when the ini has no such line.
            String sPicturelanguage = "0";
            
            // Builds the same '$'-separated name#text¤text table that JS_callback_SaveLanguageFile
            // splits.
            String String_Tables = "";

            String sLangFile = GetIniFilePath();
            String sTemp;

            using (StreamReader sr = new StreamReader(sLangFile))
            {
                while ((sTemp = sr.ReadLine()) != null)
                {
                    sTable = sTemp.Split(new char[] { '=' });
                    if (sTable[0] == "DefaultFolder")
                    {
                        sDefaultFolder = sTable[1];
                    }

                    if (sTable[0] == "PictureLanguage")
                    {
                        sPicturelanguage = sTable[1];
                    }
                }
            }

            String sFilePath = Path.Combine(sDefaultFolder, "Translations.htm");
            
            if (File.Exists(sFilePath))
            {
                bFileExists = true;

                String sLine;
                String sVariables = "";
                String sValues = "";
                String sConnect = "";
                bool bNextLine = false;

                using (StreamReader sr = new StreamReader(sFilePath, Encoding.UTF8))
                {
                    int iStartIndex = 0;
                    int iLength = 0;
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        // An entry starts on a line that is longer than two characters, does not
                        // begin with //, and contains L0.
                        if (sLine.Length > 2 && sLine.Substring(0, 2) != "//" && sLine.Contains("L0")  )
                        {
                            bNextLine = true;
                            iStartIndex = 0;
                            iLength = 0;
                            sConnect = "";

                            // The name lies between "VAR " and the space before "=". In L0:var
                            // TXT_Ok = "OK"; the name starts at 7 and "=" is at 14, so the length
                            // is 14 - 1 - 7 = 6, giving TXT_Ok.
                            iStartIndex = sLine.ToUpper().IndexOf("VAR ") + "VAR ".Length;
                            iLength = sLine.ToUpper().IndexOf("=") - 1 - iStartIndex;
                            sVariables = sLine.Substring(iStartIndex, iLength);

                            sConnect += (sVariables + "#");

                            // The text is everything between the first and last double quote on
                            // the line.
                            iStartIndex = sLine.IndexOf('"') + 1;
                            iLength = sLine.LastIndexOf('"') - iStartIndex;

                            sValues = sLine.Substring(iStartIndex, iLength);
                            sConnect += sValues;
                        }
                        else if (sLine.ToLower().Contains(":var"))
                        {
                            // Later language lines of the same entry each append "¤text", in file
                            // order.
                            iStartIndex = sLine.IndexOf('"') + 1;
                            iLength = sLine.LastIndexOf('"') - iStartIndex;
                            sValues = sLine.Substring(iStartIndex, iLength);
                            sConnect += ("¤" + sValues);
                        }
                        else if (String.IsNullOrEmpty(sLine))
                        {
                            // A blank line closes the open entry with '$'. Further blank lines add
                            // nothing because bNextLine has been cleared.
                            if (bNextLine)
                            {
                                String_Tables += ( sConnect + "$");
                                bNextLine = false;
                            }
                        }
                    }
                }
            }
            else
            {
                bFileExists = false;
                // With no translations file, the page gets the flag "false" and a fixed non-empty
                // placeholder instead of a table.
                String_Tables = "tyhjaa taynna";

            }

            // The existence flag is sent as the text "true" or "false", not as a boolean.
            InvokeScript("ext_ReadLanguageFile", new object[] { bFileExists.ToString().ToLower(), sPicturelanguage, String_Tables });

        }
        //***************************************************

        public void JS_callback_ReadSetupFile(String[] sTable)
        {
            String sFname = GetIniFilePath();
            String temp;
            // Collects up to 100 SymbolGroup values into sGroup, in file order.
            int nMaxLim = 100;
            int nCount = 0;
            String[] sGroup = new String[nMaxLim];
            // The defaults are reset on every call: the default folder is the exe folder, the
            // symbol folder is its Symbols subfolder, and both options are off.
            m_sLanguage = "";
            m_sDefaultFolder = GetExeFolder();
            m_sDefaultFile = "";
            m_sSymbolFolder = Path.Combine(GetExeFolder(),"Symbols");
            bool bSymbolFolder = false;
            m_bUseSaveCommand = false;
            m_bAutoOpenDalsavelIndex = false;

            try
            {
                // If the ini is missing, the user may create an empty one. Answering No leaves it
                // missing, the reader below throws, and the catch shows a message and keeps the
                // defaults.
                if (!File.Exists(sFname))
                {
                    DialogResult d = MessageBox.Show("HTMLEditSetup.ini file does not exist, do you want create Default?  path:" + sFname, "Notice!", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (d == DialogResult.Yes)
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(sFname)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(sFname));
                        }
                        FileStream fs = File.Create(sFname);
                        fs.Close();
                        Thread.Sleep(500);
                        
                    }
                }
                using (StreamReader sr = new StreamReader(sFname))
                {
                    while ((temp = sr.ReadLine()) != null)
                    {
                        // Each line is split at every '='. The value is only the part between the
                        // first and second '=', and a later line with the same key overrides an
                        // earlier one.
                        sTable = temp.Split(new char[] { '=' });
                        if (sTable[0] == "Language")
                        {
                            m_sLanguage = sTable[1];
                        }
                        if (sTable[0] == "DefaultFolder")
                        {
                            m_sDefaultFolder = sTable[1];
                        }
                        if (sTable[0] == "DefaultFile")
                        {
                            m_sDefaultFile = sTable[1];
                        }
                        if (sTable[0] == "SymbolFolder")
                        {
                            bSymbolFolder = true;
                            m_sSymbolFolder = sTable[1];
                        }
                        if (sTable[0] == "SymbolGroup")
                        {
                            sGroup[nCount++] = sTable[1];
                            // Reaching the 100th group ends the whole read, so keys that come
                            // after that line are not applied.
                            if (nCount == nMaxLim)
                            {
                                break;
                            }
                        }
                        if ( sTable[0] == "UseSaveCommand" )
                        {
                            // Only true or false, in any case, turn the option on or off; any other
                            // value leaves it off, and the rest of the file is still read.
                            bool bLocal;
                            bool.TryParse(sTable[1].ToLower(), out bLocal);
                            m_bUseSaveCommand = bLocal;
                        }
                        if (sTable[0] == "AutoOpenDalsavelIndex")
                        {
                            bool bLocal;
                            bool.TryParse(sTable[1].ToLower(), out bLocal);
                            m_bAutoOpenDalsavelIndex = bLocal;
                        }
                        if (sTable[0] == "ManufacturerName")
                        {
                            m_sManufacturerName = sTable[1];
                        }

                    }

                    // The title is set only after a successful read.
                    this.Text = m_sManufacturerName  + " Graphics editor " + m_sVersion + " -- " + m_sReleaseDate;
                    for (int i = 0; i < nCount; i++)
                    {
                        // Each group goes to the page with its zero-based index before the final
                        // settings call.
                        InvokeScript("ext_SetSymbolGroup", new object[] { i, sGroup[i] });
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
                MessageBox.Show("HTMLEditSetup.ini file does not exist, using defaults");
            }

            // Without a SymbolFolder line, the default exe\Symbols folder is kept only if its path
            // contains the default folder. With DefaultFolder D:\Pics and the exe in C:\App,
            // C:\App\Symbols does not contain D:\Pics, so the symbol folder is sent empty.
            if ( false == bSymbolFolder)
            {
                if (!m_sSymbolFolder.Contains(m_sDefaultFolder))
                {
                    m_sSymbolFolder = "";
                }
            }

            // This call is made even after a failed read, so the page always receives the full set
            // of settings.
            InvokeScript("ext_ReadSetupFile", new object[] { m_sLanguage, m_sDefaultFolder, m_sDefaultFile, m_sSymbolFolder, m_bUseSaveCommand, m_bAutoOpenDalsavelIndex, m_sManufacturerName });
            
        }
        //***************************************************
        public void JS_callback_OpenFile(String[] sTable)
        {
            // The page replies with "folder#name", split here into the two fields used as the
            // dialog's start point.
            String sFileInfo = InvokeScript("ext_GetCurrentFile");

            String[] sNewTable = sFileInfo.Split(new char[] { '#' });
            m_sCurrentFolder = sNewTable[0];
            m_sCurrentFileName = sNewTable[1];

            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = m_sCurrentFolder;
            op.FileName = m_sCurrentFileName;
            op.Filter = m_sManufacturerName + " graphics|*.htm";
            op.Title = "Open graphics file";

            if (op.ShowDialog() == DialogResult.OK)
            {
                FileInfo inf = new FileInfo(op.FileName);
                // A read-only file is still opened. The warning only tells the user it cannot be
                // saved.
                if (inf.IsReadOnly)
                {
                    MessageBox.Show("File is in read only mode. It cannot be saved", "Warning!");
                }
                
                // Hands the chosen path to the page to load. On Cancel nothing is sent.
                InvokeScript("ext_SetFileToOpen", new string[1] { op.FileName });
            }
        }
        //***************************************************
        public void JS_callback_SetBackgroundPicture(String[] sTable)
        {
            String sFileInfo = InvokeScript("ext_GetBackgroundPicture");

            String[] sNewTable = sFileInfo.Split(new char[] { '#' });

            m_sCurrentFolder = sNewTable[0];
            m_sCurrentFileName = sNewTable[1];

            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = m_sCurrentFolder;
            op.FileName = m_sCurrentFileName;
            op.Filter = "Backgroung pictures|*.gif;*.jpg;*.png";
            // The same-folder requirement is only stated in the title; the dialog accepts any
            // folder.
            op.Title = "Open backgroung picture file (must be in same folder with .htm file)";

            if (op.ShowDialog() == DialogResult.OK)
            {
                InvokeScript("ext_SetBackgroundPicture", new string[1] { op.FileName });
            }

        }
        //***************************************************
        public void JS_callback_SetCssFile(String[] sTable)
        {
            String sFileInfo = InvokeScript("ext_GetCssFile");

            String[] sNewTable = sFileInfo.Split(new char[] { '#' });

            m_sCurrentFolder = sNewTable[0];
            m_sCurrentFileName = sNewTable[1];

            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = m_sCurrentFolder;
            op.FileName = m_sCurrentFileName;
            op.Filter = "CSS files|*.css";
            op.Title = "Open CSS file";

            if (op.ShowDialog() == DialogResult.OK)
            {
                InvokeScript("ext_SetCssFile", new string[1] { op.FileName });
            }
        }
        //***************************************************
        public void JS_callback_SelectLinkFile(String[] sTable)
        {
            // The folder comes from the page's CSS-file reply, while the file name comes from
            // sTable[1], not from that reply.
            String sFileInfo = InvokeScript("ext_GetCssFile");

            String[] sNewTable = sFileInfo.Split(new char[] { '#' });

            m_sCurrentFolder = sNewTable[0];
            m_sCurrentFileName = sTable[1];

            OpenFileDialog op = new OpenFileDialog();
            op.InitialDirectory = m_sCurrentFolder;
            op.FileName = m_sCurrentFileName;

            // sTable[2] picks the filter and title. Symbol files start in a Symbols subfolder of
            // that folder, and any unknown value falls back to htm files.
            if (sTable[2] == "GraphicsFiles")
            {
                op.Filter = "Graphics files|*.gif;*.jpg;*.png";
                op.Title = "Open graphics file";
            }
            else if (sTable[2] == "SymbolFiles")
            {
                op.Filter = "Graphics files|*.gif;*.jpg;*.png";
                op.Title = "Open symbol file";
                op.InitialDirectory += ("\\Symbols");
            }
            else if (sTable[2] == "HtmFiles")
            {
                op.Filter = "HTM files|*.htm";
                op.Title = "Open link file";
            }
            else
            {
                op.Filter = "HTM files|*.htm";
                op.Title = "Open htm file";
            }

            if (op.ShowDialog() == DialogResult.OK)
            {
                InvokeScript("ext_SelectLinkFile", new[] { op.FileName });
            }
        }

        //***************************************************
        public void JS_callback_GetSymbolFileList(String[] sTable)
        {
            // Names are sent one per call: "empty" first, then each match, then "done" to finish.
            InvokeScript("ext_SetSymbolFileList", new object[1] { "empty" });

            DirectoryInfo d = new DirectoryInfo(sTable[1]);

            // sTable[2] is a ';'-separated list such as ".gif;.png". Matching is a
            // case-insensitive substring test on the name, so "a.GIF" matches ".gif", and the
            // break keeps a file from being sent twice.
            String[] Extensions = sTable[2].Split(new char[] { ';' });

            FileInfo[] Files = d.GetFiles();
            foreach (FileInfo file in Files)
            {
                for (int e = 0; e < Extensions.Length; e++)
                {
                    if (file.Name.ToUpper().Contains(Extensions[e].ToUpper()))
                    {
                        InvokeScript("ext_SetSymbolFileList", new object[1] { file.Name });
                        break;
                    }
                }
            }

            InvokeScript("ext_SetSymbolFileList", new object[1] { "done" });
        }
        //***************************************************
        public void JS_callback_SaveBackGroundImage(String[] sTable)
        {
            HTMLtoImage.Convert(sTable, webBrowser1);
        }
        //***************************************************
        public void JS_callback_SaveFileAs(String[] sTable)
        {

            String sData = null;
            String sSaveFileName = null;

            m_sCurrentFolder = sTable[1];
            m_sCurrentFileName = sTable[2];
            // sTable[1] and sTable[2] give the suggested folder and name. sTable[3] picks the
            // encoding, as in JS_callback_SaveDalsavelIndex.
            bool bNonUnicode = (sTable[3] == "coding=0");

            SaveFileDialog op = new SaveFileDialog();
            op.InitialDirectory = m_sCurrentFolder;
            op.FileName = m_sCurrentFileName;
            op.Filter = m_sManufacturerName + " graphics|*.htm";
            op.Title = "Save graphics file as";

            if (op.ShowDialog() == DialogResult.OK)
            {
                // Page data is fetched only after OK, so a cancelled dialog leaves both values
                // null and nothing is written or sent.
                sData = InvokeScript("ext_SaveFile_GetData");
                sSaveFileName = op.FileName;
            }

            if (sSaveFileName != null && sData != null)
            {
                try
                {
                    if (bNonUnicode)
                    {
                        using (StreamWriter sw = new StreamWriter(sSaveFileName, false, Encoding.GetEncoding(1252)))
                        {
                            sw.Write(FormatFile(sData));
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(sSaveFileName, false, Encoding.UTF8))
                        {
                            sw.Write(FormatFile(sData));
                        }
                    }
                }
                catch (Exception e)
                {
                    // As in JS_callback_SaveFile, the page keeps its edits when the file can't be
                    // written.
                    MessageBox.Show(e.Message, "Error! Save failed");
                    return;
                }

                // After a successful write, the page is told to open the saved file, which moves
                // it to the new name.
                InvokeScript("ext_SetFileToOpen", new String[1] { sSaveFileName });
                
            }
        }
        //***************************************************
        public String FormatFile(String sContents)
        {
            // These are exact, case-sensitive removals of two style fragments: "COLOR: red;
            // FILTER: NaN; " becomes "COLOR: red; ".
            sContents = sContents.Replace("FILTER: NaN; ", "");
            sContents = sContents.Replace("FONT-FAMILY: ;", "");
            return sContents;
        }
        //***************************************************
        public bool JS_callback_SaveFile(String[] sTable)
        {
            String sData = null;
            String sSaveFileName = null;

            // Uses the same argument layout as JS_callback_SaveFileAs, but builds the path from
            // folder and name with no dialog and overwrites that file.
            m_sCurrentFolder = sTable[1];
            m_sCurrentFileName = sTable[2];
            bool bNonUnicode = (sTable[3] == "coding=0");

            sData = InvokeScript("ext_SaveFile_GetData");
            sSaveFileName = m_sCurrentFolder + "\\" + m_sCurrentFileName;
            
            if (sSaveFileName != null && sData != null)
            {
                try
                {
                    if (bNonUnicode)
                    {
                        using (StreamWriter sw = new StreamWriter(sSaveFileName, false, Encoding.GetEncoding(1252)))
                        {
                            sw.Write(FormatFile(sData));
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(sSaveFileName, false, Encoding.UTF8))
                        {
                            sw.Write(FormatFile(sData));
                        }
                    }
                }
                catch (Exception e)
                {
                    // Shows whether the file is read-only and offers the full exception. The
                    // page is not told to reopen the file, so it keeps the unsaved edits.
                    FileInfo inf = new FileInfo(sSaveFileName);
                    DialogResult d = MessageBox.Show("    More info ?", "Error! Save failed" + (inf.IsReadOnly ? ", file is read only" : ""), MessageBoxButtons.YesNo);
                    
                    if (d == DialogResult.Yes)
                    {
                        MessageBox.Show(e.ToString());
                    }
                    return false;
                }

                InvokeScript("ext_SetFileToOpen", new String[1] { sSaveFileName });
            }
            // Returns false only when the write throws, and OnFormClosing depends on that.
            return true;
        }
        //***************************************************
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The size is assigned only when it differs, so a tick with no change does nothing.
            if (webBrowser1.Size != this.ClientSize)
                webBrowser1.Size = this.ClientSize;
        }

        //***************************************************

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The dirty flag comes back as text, and only exactly "true" triggers the prompt.
            if (InvokeScript("ext_GetDirtyFlag") == "true")
            {
                // The message and title come from the page's translations, so the prompt follows
                // the editor's language.
                DialogResult d = MessageBox.Show(InvokeScript("ext_GetTranslation", "TXT_SaveBeforeExit"),
                                            InvokeScript("ext_GetTranslation", "TXT_ProgramIsClosing"),
                                            MessageBoxButtons.YesNoCancel);

                if (d == DialogResult.Cancel)
                {
                    // Cancel keeps the form open. No falls through, and the form closes without
                    // saving.
                    e.Cancel = true;
                    return;
                }
                else if (d == DialogResult.Yes)
                {
                    String sF_Html = InvokeScript("ext_GetSaveFileInfo");
                    // The '#'-split reply is passed whole to JS_callback_SaveFile, which reads
                    // folder, name and coding from elements 1 to 3.
                    String[] F_Html = sF_Html.Split(new char[] { '#' });
                    m_sCurrentFolder = F_Html[1];
                    m_sCurrentFileName = F_Html[2];
                    // A failed save keeps the form open, with the edits still in the page.
                    e.Cancel = !JS_callback_SaveFile(F_Html);
                }
            }

        }

    }
}

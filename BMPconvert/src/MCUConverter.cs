/*
 * Converts HTML page designs into C sources, binary page files and IEC structured-text programs
 * for a display panel. CreateInitFile runs once per project: it clears the operating mode, resets
 * the IEC texts and the setpoint register counter, and writes M24_Init.c. CreateObjects then runs
 * per page and passes each tag that has a DalsavelType through CheckObjectParameters and
 * CreateDalsavelPoint, which append C text to static builders and fill the shared SaveStruct
 * record. WriteIEC runs after the last page to close and write the three IEC files. All state sits
 * in static fields, so the calls must come in this order and never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Web;

namespace BMPconvert
{
    /// <summary>
    /// Apart from CreateInitFile, every member is static, and CreateInitFile itself writes only
    /// static fields, so all instances share one state. Converting a second project while a first
    /// is in progress would mix both into the same builders and the same open page file.
    /// </summary>
    public class MCUConverter
    {
        /// <summary>
        /// CFile_Variables, CFile_InitFunc and CFile_ShowFunc hold the three parts of a page's C
        /// file. CreateObjects replaces them at the start of each page and, after the parse loop,
        /// appends them to CFile in that order. That order puts every static declaration before the
        /// init function that refers to it, and the show function last.
        /// </summary>
        static StringBuilder CFile_Variables = new StringBuilder();
        static StringBuilder CFile_InitFunc = new StringBuilder();
        static StringBuilder CFile_ShowFunc = new StringBuilder();
        /// <summary>
        /// Holds the complete C text of the page being converted. CreateObjects replaces it per
        /// page and writes it out once the page is done. The init file built in CreateInitFile uses
        /// a local variable of the same name instead, so it never touches this field.
        /// </summary>
        static StringBuilder CFile = new StringBuilder();
        /// <summary>
        /// The IEC builders span all pages of a project. Only CreateInitFile replaces them,
        /// CreateDalsavelPoint appends point code to them page after page, and WriteIEC adds the
        /// closing lines. IEC_GlobalVariables also serves as the record of which DisplayPoint
        /// numbers have already been declared, so its text is searched as well as written.
        /// </summary>
        static StringBuilder IEC_GlobalVariables = new StringBuilder();
        static StringBuilder IEC_Program = new StringBuilder();
        static StringBuilder IEC_ProgramVarExternal = new StringBuilder();
        static StringBuilder IEC_HistoryProgram = new StringBuilder();
        /// <summary>
        /// Every image conversion and every color turned into the 16-bit value written to the C
        /// files and page files goes through this field.
        /// </summary>
        static ImageConverter ImageConverter = new ImageConverter();
        /// <summary>
        /// Starts as white and is replaced whenever a BGCOLOR tag is parsed. Neither CreateInitFile
        /// nor CreateObjects resets it, so a page without BGCOLOR keeps the color set by an earlier
        /// page in the same run. It is also the fill used for objects whose DalsavelBgColor is
        /// empty and no transparent mode applies.
        /// </summary>
        static string GlobalBackGroundColor = "#FFFFFF";
        /// <summary>
        /// Order matters: the position in this list is the unit code written to the page file and
        /// passed as PointUnit in the IEC program. Appending is fine, but inserting or reordering
        /// changes the meaning of existing codes. Entries are upper case because UnitLookUp
        /// upper-cases its input before comparing.
        /// </summary>
        static String[] UnitList = {"", "°C", "PA", "BAR", "V", "L/S", "M3/H", "%", "M3", "L", "MA", "WH", "KWH", "MWH", 
                                    "PPM", "K", "S", "MIN", "H", "HZ", "W", "KW", "MW", "LX", "KM/H", "°", "°/S", "L/H", "L/100KM", "%RH", "OHM", "N", "KG", "MS", 
                                    "HPA", "W/M2", "MM", "CM", "KM", "M", "€", "€/KWH", "A", "€/H", "G/M3", 
                                    "G/KG", "°F", "CFM", "GPM", "%LIE", "%LEL", "%VOL", "M3/S", "RPM", "M/S", "KG/M3", "MBAR"};
        static bool ManufacturerMode = false;
        /// <summary>
        /// One record is reused for every object. CreateObjects opens the page file on it, each
        /// object sets fields and ends with WritePointToFile or ClearPoint, and CreateObjects
        /// closes the file after the last tag. A field set for one object and not set again carries
        /// into the next object.
        /// </summary>
        static SaveStructure SaveStruct = new SaveStructure();
        /// <summary>
        /// Next register number for saving a setpoint. The 900 here is replaced by
        /// GlobalVar.SetValueSaveRegRangeStart in CreateInitFile, and each setpoint that gets
        /// persistence code advances it by 2.
        /// </summary>
        static int SaveRegNumber = 900;
        /// <summary>
        /// Shared bitmap slot used to check that image files load and, for the background image, to
        /// read its size. It is disposed after each check and assigned again for the next file.
        /// </summary>
        static Bitmap bmp;

        /// <summary>
        /// Resets the per-project state, emits the start-up C code and the heads of the IEC
        /// programs, and generates the default 12-pixel Tahoma font. ListOfLinks must not be empty,
        /// because entry 0 is the start page.
        /// </summary>
        public void CreateInitFile(AttributeList ListOfLinks, bool Mode)
        {
            ManufacturerMode = Mode;
            // Clearing the mode lets the first POINT or MODBUS object of this project choose slave
            // or master mode again. Once a mode is set, CreateDalsavelPoint refuses points of the
            // other kind and clears their record.
            GlobalVar.OperatingMode = "";
            // This local hides the static CFile field, so the init file is built on its own and
            // the page text used by CreateObjects is not affected.
            StringBuilder CFile = new StringBuilder();
            CFile.Append("#include <stm32f10x.h>\r\n");
            CFile.Append("#include <UWindows.h>\r\n");
            CFile.Append("#include \"FatFs/src/ff.h\"\r\n");
            CFile.Append("\r\n");

            // The global variable program is left open after VAR_GLOBAL. CreateDalsavelPoint
            // appends one DisplayPointN line per new point, and WriteIEC appends END_VAR and
            // END_PROGRAM. The fixed Display* variables get initial values here, and the same
            // names, without values, are repeated in the VAR_EXTERNAL list below.
            IEC_GlobalVariables = new StringBuilder("$BEGIN_IT_HEADER\r\n");
            IEC_GlobalVariables.Append("GLOBALDEFINITIONS = 1\r\n");
            IEC_GlobalVariables.Append("$END_IT_HEADER\r\n");
            IEC_GlobalVariables.Append("PROGRAM DisplayGlobalVariables\r\n");
            IEC_GlobalVariables.Append("VAR_GLOBAL\r\n");
            IEC_GlobalVariables.Append("DisplayAddress : usint := 10;\r\n");
            IEC_GlobalVariables.Append("DisplayTimeSchedule1 : int := 0;\r\n");
            IEC_GlobalVariables.Append("DisplayTimeSchedule2 : int := 0;\r\n");
            IEC_GlobalVariables.Append("DisplayTimeSchedule3 : int := 0;\r\n");
            IEC_GlobalVariables.Append("DisplayTimeSchedule4 : int := 0;\r\n");
            IEC_GlobalVariables.Append("DisplayTimeSchedule5 : int := 0;\r\n");
            IEC_GlobalVariables.Append("DisplayTemperature : real := -99.9;\r\n");
            IEC_GlobalVariables.Append("DisplayTamper : int := 0;\r\n");

            // The VAR_EXTERNAL list of DisplayInterface is also left open. Each new point adds a
            // DisplayPointN line here at the same time as its global declaration, so the two lists
            // stay in step. WriteIEC writes this text directly followed by IEC_Program.
            IEC_ProgramVarExternal = new StringBuilder("PROGRAM DisplayInterface\r\n");
            IEC_ProgramVarExternal.Append("VAR_EXTERNAL\r\n");
            IEC_ProgramVarExternal.Append("DisplayAddress : usint;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTimeSchedule1 : int;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTimeSchedule2 : int;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTimeSchedule3 : int;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTimeSchedule4 : int;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTimeSchedule5 : int;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTemperature : real;\r\n");
            IEC_ProgramVarExternal.Append("DisplayTamper : int;\r\n");

            // IEC_Program starts with END_VAR because it is written right after
            // IEC_ProgramVarExternal; that END_VAR closes the VAR_EXTERNAL list once the two texts
            // are joined. The locals declared here, such as NewValue, dwTemp and diTemp, are
            // shared by every point block appended later.
            IEC_Program = new StringBuilder("END_VAR\r\n");
            IEC_Program.Append("VAR_GLOBAL\r\n");
            IEC_Program.Append("END_VAR\r\n");
            IEC_Program.Append("VAR\r\n");
            IEC_Program.Append("Result : int;\r\n");
            IEC_Program.Append("DisplayModbusMaster : ModbusRegistersFB;\r\n");
            IEC_Program.Append("SaveRegistersTimer : int := 5001;\r\n");
            IEC_Program.Append("NewValue : real;\r\n");
            IEC_Program.Append("FirstRun : int := 1;\r\n");
            IEC_Program.Append("dwTemp : dword;\r\n");
            IEC_Program.Append("diTemp : dint;\r\n");
            IEC_Program.Append("END_VAR\r\n\r\n");

            // Setpoint persistence registers restart from the configured start for each project
            // run.
            SaveRegNumber = GlobalVar.SetValueSaveRegRangeStart;

            // MultiHistory is built separately. Its body stops inside the else branch of the
            // start-up delay, and CreateDalsavelPoint adds a SaveHistoryF call there for each
            // HISTORY point, so history saving starts only once the delay has passed. WriteIEC
            // later adds the closing end_if and END_PROGRAM.
            IEC_HistoryProgram = new StringBuilder("PROGRAM MultiHistory\r\n");
            IEC_HistoryProgram.Append("VAR_EXTERNAL\r\n");
            IEC_HistoryProgram.Append("END_VAR\r\n");
            IEC_HistoryProgram.Append("VAR_GLOBAL\r\n");
            IEC_HistoryProgram.Append("END_VAR\r\n");
            IEC_HistoryProgram.Append("VAR\r\n");
            IEC_HistoryProgram.Append("Result : int;\r\n");
            IEC_HistoryProgram.Append("StartUpDelay : int;\r\n");
            IEC_HistoryProgram.Append("END_VAR\r\n\r\n");
            IEC_HistoryProgram.Append("(* Sample program for saving history values *)\r\n");
            IEC_HistoryProgram.Append("(* Modify to match your application *)\r\n");
            IEC_HistoryProgram.Append("(* TimeInterval is in seconds (240 = 4 minutes) *)\r\n");
            IEC_HistoryProgram.Append("\r\n");
            // The emitted history program waits 5 cycles after startup before saving anything.
            IEC_HistoryProgram.Append("if (StartUpDelay < 5) then\r\n");
            IEC_HistoryProgram.Append(" StartUpDelay := StartUpDelay + 1;\r\n");
            IEC_HistoryProgram.Append("else\r\n");
            IEC_HistoryProgram.Append("\r\n");

            // Holds the bare upper-case page name for each link, at the same index as in
            // ListOfLinks, so index 0 is the start page name used below.
            string[] ListOfLinksDotHTM = new string[ListOfLinks.Count];
            //remove completely url and ".html":
            for (int i = 0; i < ListOfLinks.Count; i++)
            { //change all to UPPERCase
                // Link names are taken after the last backslash and before the first dot, so
                // "C:\p\Main.page.htm" gives "MAIN".
                string str = ListOfLinks[i].Value;
                int slashindex = ListOfLinks[i].Value.LastIndexOf('\\');
                str = str.Substring(slashindex + 1);
                // IndexOf returns -1 for a name without a dot, and Substring(0, -1) then throws,
                // which ends CreateInitFile before M24_Init.c is written.
                int dotindex = str.IndexOf('.');
                str = str.Substring(0, dotindex);
                str = str.ToUpper();
                ListOfLinksDotHTM[i] = str;
            }

            // Every page's init function is declared, but only the start page's show function,
            // because the start page is the only page the generated code below shows by name.
            // M24_SD_ShowObjects receives a file name read from the card instead.
            CFile.Append("extern void M24_SD_InitObjects(void);\r\n");
            CFile.Append("extern void M24_SD_ShowObjects(UW_Window *pObject, char *FileName);\r\n");

            for (int i = 0; i < ListOfLinks.Count; i++)
            {
                CFile.Append("extern void M24_" + ListOfLinksDotHTM[i] + "_InitObjects(void);\r\n");
            }
            // The first link is the start page. It is shown when index.bin is missing or cannot be
            // read.
            CFile.Append("extern void M24_" + ListOfLinksDotHTM[0] + "_ShowObjects(UW_Window *pObject);\r\n");
            CFile.Append("\r\n");
            // M24_INIT_init creates the objects of every page before touching the card, so
            // whichever page is shown next already has its windows. fsresult carries the last
            // FatFs result through the function, and the final check falls back to the start page
            // when opening or reading index.bin failed.
            CFile.Append("void M24_INIT_init(void)\r\n");
            CFile.Append("{\r\n");
            CFile.Append("FRESULT fsresult;\r\n");
            CFile.Append("FIL myfile;\r\n");
            // Zero-filled, so content shorter than 20 bytes stays terminated when passed as a name
            // to M24_SD_ShowObjects; f_read reads at most sizeof(DataBuffer) bytes into it.
            CFile.Append("char DataBuffer[20] = {0};\r\n");
            CFile.Append("UINT BytesRead;\r\n");
            // static keeps the file system object alive after the function returns, because FatFs
            // keeps using the work area registered by f_mount for later file calls, including
            // those in M24_INIT_ShowStartPage.
            CFile.Append("static FATFS myfs;\r\n");
            CFile.Append("\r\n");
            CFile.Append("M24_SD_InitObjects();\r\n");
            for (int i = 0; i < ListOfLinks.Count; i++)
                CFile.Append("M24_" + ListOfLinksDotHTM[i] + "_InitObjects();\r\n");
            // The mount result is overwritten by f_open without being tested, so only the open and
            // read results decide whether the start page is used.
            CFile.Append("fsresult = f_mount(0, &myfs);\r\n");
            CFile.Append("fsresult = f_open(&myfile, \"index.bin\", FA_READ );\r\n");
            CFile.Append("if (fsresult == FR_OK)\r\n");
            CFile.Append("{\r\n");
            CFile.Append("  fsresult = f_read(&myfile, (void *)DataBuffer, sizeof(DataBuffer), &BytesRead);\r\n");
            CFile.Append("  f_close(&myfile);\r\n");
            CFile.Append("  if (fsresult == FR_OK)\r\n");
            CFile.Append("    M24_SD_ShowObjects(&UWindows, DataBuffer);\r\n");
            CFile.Append("}\r\n");
            // Placed after the block so that one test covers both a failed open, which skips the
            // block, and a failed read inside it.
            CFile.Append("if (fsresult != FR_OK)\r\n");
            CFile.Append("  M24_" + ListOfLinksDotHTM[0] + "_ShowObjects(0);\r\n");
            CFile.Append("}\r\n");
            CFile.Append("\r\n");
            // M24_INIT_ShowStartPage repeats the index.bin lookup without mounting or creating
            // objects, so it relies on M24_INIT_init having run first. CreateDalsavelPoint binds
            // CLOSE links to this function.
            CFile.Append("void M24_INIT_ShowStartPage(UW_Window *pObject)\r\n");
            CFile.Append("{\r\n");
            CFile.Append("FRESULT fsresult;\r\n");
            CFile.Append("FIL myfile;\r\n");
            CFile.Append("char DataBuffer[20] = {0};\r\n");
            CFile.Append("UINT BytesRead;\r\n");
            CFile.Append("\r\n");
            CFile.Append("fsresult = f_open(&myfile, \"index.bin\", FA_READ );\r\n");
            CFile.Append("if (fsresult == FR_OK)\r\n");
            CFile.Append("{\r\n");
            CFile.Append("  fsresult = f_read(&myfile, (void *)DataBuffer, sizeof(DataBuffer), &BytesRead);\r\n");
            CFile.Append("  f_close(&myfile);\r\n");
            CFile.Append("  if (fsresult == FR_OK)\r\n");
            CFile.Append("    M24_SD_ShowObjects(&UWindows, DataBuffer);\r\n");
            CFile.Append("}\r\n");
            CFile.Append("if (fsresult != FR_OK)\r\n");
            CFile.Append("  M24_" + ListOfLinksDotHTM[0] + "_ShowObjects(0);\r\n");
            CFile.Append("}\r\n");

            // The init file goes to UserFiles under the program folder, which is created when
            // missing; File.WriteAllText replaces any earlier file of that name.
            string sCFilePath = GlobalVar.m_strExeFolder + "\\UserFiles\\M24_Init.c";
            if (!System.IO.Directory.Exists(GlobalVar.m_strExeFolder + "\\UserFiles\\"))
            {
                System.IO.Directory.CreateDirectory(GlobalVar.m_strExeFolder + "\\UserFiles\\");
            }
            File.WriteAllText(sCFilePath, CFile.ToString(), Encoding.Default);
            
            // GraphicsUnit.Pixel makes 12 a pixel size rather than points. Other sizes and bold
            // faces are generated per text object in CreateDalsavelPoint, which skips any size
            // whose font file already exists in UserFiles.
            Font myfont = new Font("Tahoma", 12, FontStyle.Regular, GraphicsUnit.Pixel);
            FontMaker.GenerateFontFile(myfont);
        }
        /// <summary>
        /// Converts one HTML page into a C source, written into CFile, and a binary page file in
        /// UserFiles. CreateInitFile must run first, because it resets the IEC texts and the
        /// setpoint register counter that the objects append to.
        /// </summary>
        public static void CreateObjects(String SourceFileName)
        {
            // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; the difference
            // taken at the end is added to GlobalVar.CreateObjectsTime, which sums over all pages.
            long startTime = DateTime.Now.Ticks / 10000;

            // The whole page is read into memory at once. A missing source file throws here,
            // before the page file is opened, so nothing is created for that page.
            StreamReader inFile = new System.IO.StreamReader(SourceFileName);
            string source = inFile.ReadToEnd();
            inFile.Close();
            
            // decode "&quot;" to `"' for parser compatibility
            source = HttpUtility.HtmlDecode(source);

            String BinFileName = SourceFileName;
            // Both separators are handled, so Windows and URL-style paths give the same bare file
            // name.
            if (BinFileName.Contains('\\'))
                BinFileName = BinFileName.Substring(BinFileName.LastIndexOf('\\') + 1, BinFileName.Length - BinFileName.LastIndexOf('\\') - 1);
            if (BinFileName.Contains('/'))
                BinFileName = BinFileName.Substring(BinFileName.LastIndexOf('/') + 1, BinFileName.Length - BinFileName.LastIndexOf('/') - 1);
            // The page file is named after the source file with its last extension replaced by
            // ".bin". The file stays open through all objects and is closed after the parse loop.
            SaveStruct.OpenFile(GlobalVar.m_strExeFolder + "\\UserFiles\\" + BinFileName.Substring(0, BinFileName.LastIndexOf('.')) + ".bin");

            // Assigning a new builder to the static field discards the previous page's text, which
            // was already written out at the end of the previous call.
            CFile = new StringBuilder("#include <stm32f10x.h>\r\n");
            CFile.Append("#include <UWindows.h>\r\n");
            CFile.Append("#include <string.h>\r\n");
            CFile.Append("#include <fonts.h>\r\n");
            CFile.Append("#include <draw.h>\r\n");
            CFile.Append("#include <util.h>\r\n");
            CFile.Append("\r\n");

            // The page name follows the same rule as the link names in CreateInitFile: text after
            // the last backslash and before the first dot, upper-cased. Unlike BinFileName above,
            // a '/' separator is not handled here.
            String sHTMname = SourceFileName;
            int slashindex = SourceFileName.LastIndexOf('\\');
            sHTMname = sHTMname.Substring(slashindex + 1);
            int dotindex = sHTMname.IndexOf('.');
            sHTMname = sHTMname.Substring(0, dotindex);
            sHTMname = sHTMname.ToUpper();

            // The init and show functions are opened here and closed after the parse loop. Each
            // created object appends its setup lines to the init function and one visibility line
            // to the show function.
            CFile_InitFunc = new StringBuilder("\r\n");
            CFile_InitFunc.Append("void " + sHTMname + "_InitObjects (void)\r\n");
            CFile_InitFunc.Append("{\r\n");
            CFile_ShowFunc = new StringBuilder("\r\n");
            CFile_ShowFunc.Append("void " + sHTMname + "_ShowObjects (UW_Window *pObject)\r\n");
            CFile_ShowFunc.Append("{\r\n");
            // Hiding every object first means that showing a page replaces whatever page was
            // visible, since each page's objects start hidden and only this page's lines below
            // make them visible.
            CFile_ShowFunc.Append("UW_HideAllObjects(&UWindows);\r\n");
            CFile_Variables = new StringBuilder();

            // Parse returns 0 when it has read a tag; any other result is skipped and the loop
            // continues until Eof.
            ParseHTML HTMLparser = new ParseHTML();
            GlobalVar.Log.Append("CreateObjects begin, FileName: " + SourceFileName + "\r\n");

            HTMLparser.Source = source;

            while (!HTMLparser.Eof())
            {
                if (HTMLparser.Parse() == 0)
                {
                    // The tag's value is the object number. Convert.ToInt32 turns a null value
                    // into 0 and throws for non-numeric text, and that exception leaves
                    // CreateObjects, since nothing in it catches the call.
                    AttributeList CurTag = HTMLparser.GetTag();

                    // The tag value is the object number, and numbers above 100 stop parsing of
                    // the page. Objects up to that point are kept.
                    if (Convert.ToInt32(CurTag.Value) > 100)
                    {
                        MessageBox.Show("Max. 100 objects allowed per page");
                        break;
                    }

                    // A BGCOLOR tag without a bgColor attribute is not handled here and goes on to
                    // the DalsavelType test. Only BGCOLOR and BGIMAGE are recognised by tag name;
                    // every other object needs a DalsavelType attribute.
                    if (CurTag.Name == "BGCOLOR" && CurTag["bgColor"] != null)
                    {
                        GlobalBackGroundColor = CurTag["bgColor"].Value;
                        // The background color is written to both the C show function and the page
                        // file as RGB565. It stays as the default for later objects whose own
                        // background is empty.
                        CFile_ShowFunc.Append("DRAW_SetBGndColor(" + ImageConverter.ConvertTo16bitColor(System.Drawing.ColorTranslator.FromHtml(GlobalBackGroundColor)).ToString() + "); //" + GlobalBackGroundColor + "\r\n");
                        SaveStruct.WriteBgColor((UInt16)ImageConverter.ConvertTo16bitColor(System.Drawing.ColorTranslator.FromHtml(GlobalBackGroundColor)));
                    }
                    else if (CurTag.Name == "BGIMAGE")
                    {

                        try
                        {
                            // A missing DalsavelSrc attribute or an unreadable file throws inside
                            // the try, and the catch reports a missing background; no background
                            // record is written for the page then.
                            String OriginalFile = CurTag["DalsavelSrc"].Value;

                            bmp = (Bitmap)Image.FromFile(CurTag["DalsavelSrc"].Value); //this is just to get width & height of the file
                            int prevslash = OriginalFile.LastIndexOf('/');
                            int prevdot = OriginalFile.LastIndexOf('.');
                            // Example: "img/bg.bmp" has its last '/' at 3 and last '.' at 6, so
                            // Substring(4, 3) gives "bg." and adding "h" makes "bg.h". Without a
                            // '/', prevslash is -1 and the name is taken from the start of the
                            // path.
                            String sGenericName = OriginalFile.Substring(prevslash + 1, prevdot - prevslash);
                            sGenericName += "h";

                            // The string returned by ConvertImage is what AddImage stores in the
                            // page-file record below, while the C output includes the header named
                            // by sGenericName instead.
                            string Picture1 = ImageConverter.ConvertImage(OriginalFile, false);

                            CFile_Variables.Append("//Variables for ObjectBg\r\n");
                            CFile_Variables.Append("static const uint16_t DalsavelImageBg[] = {\r\n#include <UserFiles\\Images\\" + sGenericName + ">\r\n};\r\n");

                            CFile_Variables.Append("static const UW_sImage_t sDalsavelImageBg = {(uint16_t *)DalsavelImageBg, 0, 0};\r\n");
                            CFile_Variables.Append("static UW_Window DalsavelObjectBg;\r\n");
                            //------------------------------------------------------------
                            CFile_InitFunc.Append("//ObjectBg\r\n");
                            // Every object created later in this page is added under
                            // DalsavelObjectBg, so the page's C file relies on this BGIMAGE block
                            // to declare and add that window.
                            CFile_InitFunc.Append("UW_Add(&DalsavelObjectBg, UW_BACKGND, &UWindows, (void*)&sDalsavelImageBg);\r\n");

                            CFile_InitFunc.Append("UW_SetPosition(&DalsavelObjectBg, 0, 0);\r\n");
                            CFile_InitFunc.Append("UW_SetSize(&DalsavelObjectBg, " + bmp.Width.ToString() + ", " + bmp.Height.ToString() + ");\r\n");

                            CFile_InitFunc.Append("UW_SetEnable(&DalsavelObjectBg, 1);\r\n");
                            // Hidden after init and made visible by the page's show function, the
                            // same pattern every other object follows.
                            CFile_InitFunc.Append("UW_SetVisible(&DalsavelObjectBg, 0);\r\n");
                            CFile_InitFunc.Append("\r\n");
                            CFile_ShowFunc.Append("UW_SetVisible(&DalsavelObjectBg, 1);\r\n");

                            SaveStruct.PointType = 12;
                            SaveStruct.PositionX = 0;
                            SaveStruct.PositionY = 0;
                            // The background record always takes the full page size, whatever the
                            // bitmap's own size. The C output uses the bitmap size.
                            SaveStruct.SizeX = (UInt16)GlobalVar.PageWidth;
                            SaveStruct.SizeY = (UInt16)GlobalVar.PageHeight;
                            SaveStruct.EnableCharSet = 0;
                            SaveStruct.AddImage(Picture1, "", 0);
                            SaveStruct.WritePointToFile();

                            // dummy initialize: avoids incorrect reporting of object size in MB loader window when last
                            // point in the file is bg image.
                            bmp.Dispose();
                            bmp = new Bitmap(10, 10);
                        }
                        catch
                        {
                            // Any failure in the block above, whether loading, conversion or
                            // page-file writing, ends here with one message; the page conversion
                            // then continues with the next tag.
                            System.Windows.Forms.MessageBox.Show("Error! Background image missing!");
                        }
                    }
                    else if (CurTag["DalsavelType"] != null)
                    {
                        // Objects with missing attributes are only logged and skipped, so a page
                        // can convert with some of its objects absent from both the C file and the
                        // page file.
                        if (CheckObjectParameters(CurTag))
                            CreateDalsavelPoint(CurTag);
                        else
                            GlobalVar.Log.Append("Object: " + CurTag.Value + ": " + CurTag["DalsavelType"].Value + " don't have all needed parameters\r\n");

                    }
                }
            }

            // The closing braces are added after the last tag, also when the loop stopped at the
            // 100-object limit, so the C functions stay complete.
            CFile_InitFunc.Append("}\r\n");
            CFile_InitFunc.Append("\r\n");
            CFile_ShowFunc.Append("}\r\n");
            CFile_ShowFunc.Append("\r\n");
            CFile.Append(CFile_Variables);
            CFile.Append(CFile_InitFunc);
            CFile.Append(CFile_ShowFunc);

            // The C file takes the source file name with its last extension replaced by .c, so it
            // sits next to the .bin page file of the same name in UserFiles.
            String FileName = SourceFileName;
            // Strip path for safety
            if (FileName.Contains('\\'))
                FileName = FileName.Substring(FileName.LastIndexOf('\\') + 1, FileName.Length - FileName.LastIndexOf('\\') - 1);
            if (FileName.Contains('/'))
                FileName = FileName.Substring(FileName.LastIndexOf('/') + 1, FileName.Length - FileName.LastIndexOf('/') - 1);
            string sCFilePath = GlobalVar.m_strExeFolder + "\\UserFiles\\" + FileName.Substring(0, FileName.LastIndexOf('.')) + ".c";

            if (!System.IO.Directory.Exists(GlobalVar.m_strExeFolder + "\\UserFiles\\"))
            {
                System.IO.Directory.CreateDirectory(GlobalVar.m_strExeFolder + "\\UserFiles\\");
            }
            // The C text is written in one call and replaces any earlier file of the same name.
            File.WriteAllText(sCFilePath, CFile.ToString(), Encoding.Default);

            SaveStruct.CloseFile(); // CLOSE FILE
            
            GlobalVar.Log.Append("CreateObjects end\r\n\r\n");

            long stopTime = DateTime.Now.Ticks / 10000;
            // The elapsed milliseconds accumulate across pages; nothing in this class resets the
            // total.
            GlobalVar.CreateObjectsTime += stopTime - startTime;

        }

        /// <summary>
        /// Closes the three IEC texts built by CreateInitFile and CreateObjects and writes them as
        /// files. It must be called once, after all pages, because it appends the closing END
        /// lines.
        /// </summary>
        static public void WriteIEC()
        {
            // A single catch covers the whole method, so any failure shows one message, and files
            // already written before the failure stay on disk.
            try
            {
                if (!System.IO.Directory.Exists(GlobalVar.m_strExeFolder + "\\UserFiles\\IEC\\"))
                {
                    System.IO.Directory.CreateDirectory(GlobalVar.m_strExeFolder + "\\UserFiles\\IEC\\");
                }
                // Write .POE
                IEC_GlobalVariables.Append("END_VAR\r\n");
                // These closing lines are appended on every call, so calling WriteIEC a second
                // time without CreateInitFile in between adds them twice.
                IEC_GlobalVariables.Append("END_PROGRAM\r\n");
                // Write .st
                IEC_Program.Append("(* Read some measurements from the display *)\r\n");
                // One poll reads 63 panel registers from 3000. Reg0 is the temperature in tenths
                // (215 means 21.5), Reg6 = 1023 flags tamper, and Reg7 to Reg11 hold the five
                // schedule states.
                IEC_Program.Append("DisplayModbusMaster(send:=0, SlaveAddress:=DisplayAddress, StartRegister:=3000, RegisterCount:=63, RegisterType:=3, TimeOut:=200, PollInterval:=2000);\r\n");
                IEC_Program.Append("DisplayTemperature := INT_TO_REAL(WORD_TO_INT(DisplayModbusMaster.Reg0))/10.0;\r\n");
                IEC_Program.Append("DisplayTamper := BOOL_TO_INT(DisplayModbusMaster.Reg6 = 1023);\r\n");
                IEC_Program.Append("DisplayTimeSchedule1 := WORD_TO_INT(DisplayModbusMaster.Reg7);\r\n");
                IEC_Program.Append("DisplayTimeSchedule2 := WORD_TO_INT(DisplayModbusMaster.Reg8);\r\n");
                IEC_Program.Append("DisplayTimeSchedule3 := WORD_TO_INT(DisplayModbusMaster.Reg9);\r\n");
                IEC_Program.Append("DisplayTimeSchedule4 := WORD_TO_INT(DisplayModbusMaster.Reg10);\r\n");
                IEC_Program.Append("DisplayTimeSchedule5 := WORD_TO_INT(DisplayModbusMaster.Reg11);\r\n");
                IEC_Program.Append("if (DisplayTamper = 1) then\r\n");
                // On tamper the controller writes 0 to Reg62, which clears the flag on the panel.
                IEC_Program.Append("    DisplayModbusMaster.Reg62 := 0;\r\n");
                IEC_Program.Append("    DisplayModbusMaster(send:=1);\r\n");
                IEC_Program.Append("end_if;\r\n");
                IEC_Program.Append("\r\n");
                IEC_Program.Append("(* Save registers if any of the setpoints is changed *)\r\n");
                IEC_Program.Append("(* 50 loop delay is to let user do all the settings before saving *)\r\n");
                // The timer starts at 5001, above 50, so nothing is saved until a setpoint change
                // resets it to 0. It then counts to 50, saves once and parks at 51.
                IEC_Program.Append("if (SaveRegistersTimer < 50) then\r\n");
                IEC_Program.Append("    SaveRegistersTimer := SaveRegistersTimer + 1;\r\n");
                IEC_Program.Append("elsif (SaveRegistersTimer = 50) then\r\n");
                IEC_Program.Append("    SaveRegistersTimer := SaveRegistersTimer + 1;\r\n");
                IEC_Program.Append("    Result := SaveRegistersF(1);\r\n");
                IEC_Program.Append("end_if;\r\n");
                IEC_Program.Append("\r\n");
                // FirstRun is cleared only at the end of the first cycle, so every setpoint
                // restore block runs exactly once.
                IEC_Program.Append("FirstRun:=0;\r\n");
                // END_PROGRAM comes after all per-point blocks appended during the page
                // conversions and after the fixed polling, tamper and saving code above.
                IEC_Program.Append("END_PROGRAM\r\n");

                // DisplayInterface.st is the VAR_EXTERNAL head followed by IEC_Program. The order
                // matters because IEC_Program's first line is the END_VAR that closes that list.
                // FileMode.Create replaces any earlier file.
                FileStream fs = new FileStream(GlobalVar.m_strExeFolder + "\\UserFiles\\IEC\\DisplayInterface.st", FileMode.Create);
                StreamWriter sw = new StreamWriter(fs, Encoding.Default);
                sw.Write(IEC_ProgramVarExternal);
                sw.Write(IEC_Program);
                sw.Close();
                fs.Close();

                // The global variable program goes to its own .POE file, written after its closing
                // lines were appended at the start of this method.
                FileStream fs2 = new FileStream(GlobalVar.m_strExeFolder + "\\UserFiles\\IEC\\DisplayGlobalVariables.POE", FileMode.Create);
                StreamWriter sw2 = new StreamWriter(fs2, Encoding.Default);
                sw2.Write(IEC_GlobalVariables);
                sw2.Close();
                fs2.Close();

                // The history program is closed only now, so its end_if matches the else branch
                // opened in CreateInitFile, with every SaveHistoryF call in between.
                IEC_HistoryProgram.Append("end_if;\r\n");
                IEC_HistoryProgram.Append("END_PROGRAM\r\n");

                FileStream fs3 = new FileStream(GlobalVar.m_strExeFolder + "\\UserFiles\\IEC\\MultiHistory.st", FileMode.Create);
                StreamWriter sw3 = new StreamWriter(fs3, Encoding.Default);
                sw3.Write(IEC_HistoryProgram);
                sw3.Close();
                fs3.Close();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Error! Writing IEC program failed.");
            }
        }

        /// <summary>
        /// Returns true when the common attributes and the type-specific ones are present. Unknown
        /// types return false after a message.
        /// </summary>
        static private bool CheckObjectParameters(AttributeList InputObject)
        {
            // True means every needed attribute is present; the name is used as it stands. A
            // missing common attribute returns false before the type is looked at.
            bool MissingParameter = true;
            if (InputObject["style"] == null || InputObject["DalsavelManualEnabled"] == null || InputObject["DalsavelPntId"] == null || InputObject["DalsavelHideObject"] == null || InputObject["DalsavelHideValue"] == null)
            {
                MissingParameter = false;
                return MissingParameter;
            }
            // Each type adds its own required attributes on top of the common ones;
            // DalsavelFrontColor, for example, is required here only for texts and bars.
            switch (InputObject["DalsavelType"].Value)
            {
                case "DalsavelAnalogPoint":
                    if (InputObject["DalsavelBgColor"] == null)
                    {
                        MissingParameter = false;
                    }
                    break;
                case "DalsavelBinaryPoint":
                    if (InputObject["DalsavelBgColor"] == null || InputObject["DalsavelHref"] == null)
                    {
                        MissingParameter = false;
                    }
                    break;
                case "DalsavelSymbol":
                    if (InputObject["src"] == null || InputObject["DalsavelHref"] == null)
                    {
                        MissingParameter = false;
                    }
                    break;
                case "DalsavelImage":
                    if (InputObject["src"] == null || InputObject["DalsavelHref"] == null)
                    {
                        MissingParameter = false;
                    }
                    break;
                case "DalsavelText":
                    if (InputObject["DalsavelFrontColor"] == null || InputObject["DalsavelBgColor"] == null || InputObject["DalsavelHref"] == null || InputObject["DalsavelTextShowValue"] == null || InputObject["DalsavelBold"] == null || InputObject["DalsavelTextSize"] == null)
                    {
                        MissingParameter = false;
                    }
                    break;
                case "DalsavelBar":
                    if (InputObject["DalsavelFrontColor"] == null || InputObject["DalsavelBgColor"] == null || InputObject["DalsavelBarDirection"] == null || InputObject["MaxValue"] == null || InputObject["MiddleValue"] == null || InputObject["MinValue"] == null)
                    {
                        MissingParameter = false;
                    }
                    break;
                default:
                    MissingParameter = false;
                    // Unsupported types are reported by message box and also return false, so
                    // CreateObjects additionally logs them as lacking parameters.
                    MessageBox.Show("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " object not supported\r\n");
                    break;
            }
            return MissingParameter;
        }

        /// <summary>
        /// Builds one page object: C declarations and init code plus a page-file record through
        /// SaveStruct. SaveStruct fields persist between calls until WritePointToFile or
        /// ClearPoint, so each setting here belongs to the current object. Only ArgumentException
        /// is caught, so other failures reach CreateObjects.
        /// </summary>
        static private void CreateDalsavelPoint(AttributeList InputObject)
        {
            try
            {
                // tombstone serves two purposes below: as a 0/1 flag that a clicked image was
                // found, and as the numeric state value of a state text.
                int tombstone = 0;
                // fixedvalue ends up as the count passed to UW_SetFixedValue, and fixedvaluetype
                // as the type given to AddFixedValue; both stay 0 when no fixed value is defined.
                int fixedvalue = 0;
                int fixedvaluetype = 0;
                // StateTextCount is set only by the inline state-text loop. The file-based list
                // leaves it at 0, so such objects go through the single-text keyword checks in the
                // caption section.
                int StateTextCount = 0;
                string Picture1 = "";
                string Picture2 = "";

                // These characters are trimmed from the ends of style and id fragments to leave
                // the number: letters, colon, 'a', 'p', 'x', minus and space. Because '-' is
                // trimmed too, negative numbers lose their sign.
                char[] ToInt = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', ':', 'a', 'p', 'x', '-', ' ' };

                // Each object's C declarations start with a marker comment naming its number,
                // which keeps the generated variables grouped per object in the output.
                CFile_Variables.Append("\r\n");
                CFile_Variables.Append("//Variables for Object " + InputObject.Value + "\r\n");

                // Object collects the allocation and UW_Add lines; they reach the init function
                // only if the object is not aborted for lying outside the page.
                string Object = "";

                int h, w, font;
                String[] PositionAndSize;
                String CreateObject;
                int Hiding;
                string StateText;

                // Each case sets the page-file PointType and emits type-specific declarations.
                // Types not listed cannot arrive here, because CheckObjectParameters rejects them
                // first.
                switch (InputObject["DalsavelType"].Value)
                {
                    case "DalsavelAnalogPoint":
                        // Analog points get a writable 32-byte C buffer, unlike the const strings
                        // emitted for binary points.
                        Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_EDIT, &DalsavelObjectBg, NULL);\r\n";
                        CFile_Variables.Append("static char DalsavelString" + InputObject.Value + "[32] = \"\";\r\n");
                        SaveStruct.PointType = 3; //Analog
                        break;

                    case "DalsavelBinaryPoint":
                        Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_BUTTON, &DalsavelObjectBg, NULL);\r\n";
                        // The value attribute becomes both the C string and the page-file caption;
                        // without it the C string is empty and no caption is set on the record.
                        if (InputObject["value"] != null)
                        {
                            CFile_Variables.Append("static const char DalsavelString" + InputObject.Value + "[] = \"" + InputObject["value"].Value + "\";\r\n");
                            SaveStruct.CreateCaptionFromString(InputObject["value"].Value);
                        }
                        else CFile_Variables.Append("static const char DalsavelString" + InputObject.Value + "[] = \"\";\r\n");
                        SaveStruct.PointType = 1; //Binary
                        break;

                    case "DalsavelSymbol":
                        // The window refers to sDalsavelImage<n>, the list built below. That list
                        // is emitted even when no variant file is found, then holding only its
                        // terminator.
                        Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_SYMBOL, &DalsavelObjectBg, (void*)&sDalsavelImage" + InputObject.Value + ");\r\n";

                        // Symbol files are named "<base>-<value>-<suffix>", and a "./" prefix is
                        // resolved against the project folder.
                        string FilePath = InputObject["src"].Value;
                        // String.Replace replaces every occurrence of "./" in the path, not only a
                        // leading one.
                        FilePath = FilePath.Replace("./", Form1.strProjectPath);

                        // Example: "img/fan-1-on.bmp" splits into "img/fan", "1" and "on.bmp". The
                        // loop below makes Symbolpath "img/fan-" and Symbolext "-on.bmp", dropping
                        // the value part so that other values can be searched for.
                        string[] s = FilePath.Split(new char[] { '-' });
                        string Symbolpath = "";
                        string Symbolext = "-";
                        int ff = 0;
                        // All parts except the last two form the base, so hyphens inside the base
                        // name are allowed. Symbolext becomes "-" plus the last part.
                        while (ff < s.Length - 2)
                        {
                            Symbolpath = Symbolpath + s[ff++] + "-";
                        }
                        Symbolext += s[ff + 1];
                        string ImageList = "static const UW_sImage_t sDalsavelImage" + InputObject.Value + "[] = {\r\n";
                        try
                        {
                            // With Symbolpath "img/fan-", Filename is "fan-" and Path "img",
                            // giving patterns such as "fan-?-on.bmp". A path without '/' makes
                            // Substring(0, -1) throw, and the catch below logs it.
                            string Filename = Symbolpath.Substring(Symbolpath.LastIndexOf('/') + 1);
                            string Path = Symbolpath.Substring(0, Symbolpath.LastIndexOf('/'));
                            // Variants are found by a value part of 1 to 4 characters, for example
                            // "fan-1-on.bmp" or "fan-max-on.bmp". Longer values are not picked up.
                            string[] fn1 = System.IO.Directory.GetFiles(Path, Filename + "?" + Symbolext);
                            // The four results are joined in length order, one to four characters.
                            // This joined order is the order of the C image list and of the
                            // AddImage calls.
                            string[] fn2 = System.IO.Directory.GetFiles(Path, Filename + "??" + Symbolext);
                            string[] fn3 = System.IO.Directory.GetFiles(Path, Filename + "???" + Symbolext);
                            string[] fn4 = System.IO.Directory.GetFiles(Path, Filename + "????" + Symbolext);
                            string[] fn = new string[fn1.Length + fn2.Length + fn3.Length + fn4.Length];
                            fn1.CopyTo(fn, 0);
                            fn2.CopyTo(fn, fn1.Length);
                            fn3.CopyTo(fn, fn1.Length + fn2.Length);
                            fn4.CopyTo(fn, fn1.Length + fn2.Length + fn3.Length);

                            bool NumVal = false;
                            // Two or three files that include min and/or max but no mid count as
                            // numeric mode. In that mode a file with value "0" is treated as the
                            // mid image.
                            if (fn.Length == 2 || fn.Length == 3)
                            {
                                // Example: "fan-min-on.bmp", "fan-max-on.bmp" and "fan-0-on.bmp"
                                // are three files with min and max but no mid, so NumVal is set
                                // and the "0" file is stored as 19999. With four or more files
                                // NumVal stays false.
                                bool min = false;
                                bool mid = false;
                                bool max = false;
                                foreach (string str in fn)
                                {
                                    if (str.EndsWith("min" + Symbolext))
                                        min = true;
                                    else if (str.EndsWith("mid" + Symbolext))
                                        mid = true;
                                    else if (str.EndsWith("max" + Symbolext))
                                        max = true;
                                }
                                if (fn.Length == 3 && min && max && !mid)
                                    NumVal = true;
                                else if (fn.Length == 2 && (min || max) && (!mid))
                                    NumVal = true;
                            }
                            // Each matching file becomes one C list entry and one page-file image.
                            // The per-file fields are reset at the top so nothing carries over
                            // from the previous variant.
                            foreach (string str in fn)
                            {

                                int ImgH = 0;
                                int ImgW = 0;
                                int prevslash;
                                int prevdot;
                                tombstone = 0;
                                string GenericName = "";
                                string GenericName2 = "";
                                string OriginalClickedFile = "";
                                Picture1 = "";
                                Picture2 = "";
                                if (InputObject["DalsavelType"].Value.Equals("DalsavelSymbol"))
                                {
                                    FilePath = str; //HTML file may define several different image sizes
                                }
                                // Loading the image only checks that the file is readable. An
                                // exception here goes to the outer catch, which stops the
                                // remaining variants but still lets the list be terminated below.
                                bmp = (Bitmap)Image.FromFile(FilePath); //this is just to get width & height of the file
                                bmp.Dispose();
                                // The style is upper-cased before parsing, so "height: 40px"
                                // becomes "HEIGHT: 40PX", and trimming the letters, colon and
                                // space leaves "40". These sizes are passed to ConvertImage for
                                // every variant.
                                string[] tmp = InputObject["style"].Value.ToUpper().Split(new char[] { ';' });

                                foreach (string str1 in tmp)
                                {
                                    if (str1.Contains("HEIGHT"))
                                    {
                                        ImgH = Convert.ToInt32(str1.Trim(ToInt));
                                    }
                                    else if (str1.Contains("WIDTH"))
                                    {
                                        ImgW = Convert.ToInt32(str1.Trim(ToInt));
                                    }

                                }
                                prevslash = FilePath.LastIndexOf('/');
                                prevdot = FilePath.LastIndexOf('.');
                                // Same naming as the background image. Example: "img/fan-1-on.bmp"
                                // has its last '/' at 3 and its last '.' at 12, so Substring(4, 9)
                                // gives "fan-1-on." and adding "h" makes "fan-1-on.h".
                                GenericName = FilePath.Substring(prevslash + 1, prevdot - prevslash);
                                GenericName += "h";

                                Picture1 = ImageConverter.ConvertImage(FilePath, false, ImgH, ImgW, true);

                                // Example: "img/fan-1-on.bmp" gives "img/fan-1-on_clicked.bmp" as
                                // the pressed-state file name.
                                int FilePopIndex = FilePath.LastIndexOf('.');
                                // The pressed-state image uses the same name with "_clicked"
                                // before the extension. The 4-character extension slice assumes a
                                // three-letter extension such as ".bmp". A missing pressed image
                                // is only logged.
                                OriginalClickedFile = FilePath.Substring(0, FilePopIndex) + "_clicked" + FilePath.Substring(FilePopIndex, 4);

                                Picture2 = "";
                                try
                                {
                                    // Picture2 is assigned only when ConvertImage succeeds, and
                                    // tombstone is set right after, so on any failure in this
                                    // block Picture2 stays empty and the flag stays 0.
                                    bmp = (Bitmap)Image.FromFile(OriginalClickedFile); //this is just to get width & height of the file
                                    bmp.Dispose();
                                    prevslash = OriginalClickedFile.LastIndexOf('/');
                                    prevdot = OriginalClickedFile.LastIndexOf('.');
                                    GenericName2 = OriginalClickedFile.Substring(prevslash + 1, prevdot - prevslash);
                                    GenericName2 += "h";

                                    Picture2 = ImageConverter.ConvertImage(OriginalClickedFile, false, ImgH, ImgW, true);

                                    tombstone = 1;
                                }
                                catch
                                {
                                    GlobalVar.Log.Append("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " image file \"" + OriginalClickedFile + "\" for clicked image not found.\r\n");
                                }
                                // The value is the second-to-last hyphen part of the full file
                                // path. Example: "img/fan-12-on.bmp" gives "12", and
                                // "img/fan-m5-on.bmp" gives "-5" after the rewrite below.
                                string[] SymbolParts = str.Split(new char[] { '-' });
                                string SymbolValue = SymbolParts[SymbolParts.Length - 2];
                                // Special values are min = 19997, max = 19998 and mid = 19999. A
                                // leading 'm' on a number means minus: "m5" becomes -5. The value
                                // must fit a short for the page file.
                                if (SymbolValue == "min")
                                    SymbolValue = "19997";
                                else if (SymbolValue == "max")
                                    SymbolValue = "19998";
                                else if (SymbolValue == "mid" || (NumVal && SymbolValue == "0"))
                                    SymbolValue = "19999";
                                else if (SymbolValue.StartsWith("m"))
                                    SymbolValue = SymbolValue.Replace('m', '-');
                                // The C array name carries the value, so each variant of an object
                                // gets its own name, such as DalsavelImage7_12 for object 7 and
                                // value 12.
                                CFile_Variables.Append("static const uint16_t DalsavelImage" + InputObject.Value + "_" + SymbolValue + "[] = {\r\n#include <UserFiles\\Images\\" + GenericName + ">\r\n};\r\n");
                                if (tombstone == 1)
                                {
                                    CFile_Variables.Append("static const uint16_t DalsavelImage" + InputObject.Value + "_" + SymbolValue + "_Clicked[] = {\r\n#include <UserFiles\\Images\\" + GenericName2 + ">\r\n};\r\n");
                                    ImageList += "{(uint16_t *)DalsavelImage" + InputObject.Value + "_" + SymbolValue + ", (uint16_t *)DalsavelImage" + InputObject.Value + "_" + SymbolValue + "_Clicked, " + SymbolValue + "},\r\n";
                                    tombstone = 0;
                                }
                                else ImageList += "{(uint16_t *)DalsavelImage" + InputObject.Value + "_" + SymbolValue + ", NULL, " + SymbolValue + "},\r\n";
                                // short.Parse throws for a value that is not a number or lies
                                // outside -32768 to 32767; the outer catch then ends the variant
                                // loop and logs the error.
                                SaveStruct.AddImage(Picture1, Picture2, short.Parse(SymbolValue));
                                // For a plain image only the first file is used. This check can
                                // fire only if the symbol loop is reached with the image type.
                                if (InputObject["DalsavelType"].Value.Equals("DalsavelImage"))
                                    break;
                            }
                        }
                        catch
                        {
                            GlobalVar.Log.Append("ERROR! Could not generate symbol files correctly\r\n");
                        }
                        // The C image list is closed by a {NULL, NULL, 0} entry, so the firmware
                        // can find its end.
                        ImageList += "{NULL, NULL, 0},\r\n";
                        ImageList += "};\r\n";
                        CFile_Variables.Append(ImageList);
                        // PointType is set after the list is closed, also when the variant search
                        // failed and the list holds only the terminator.
                        SaveStruct.PointType = 11; //Symbol
                        break;

                    case "DalsavelImage":
                        // As with symbols, the window points at a list named sDalsavelImage<n>;
                        // for a plain image that list has a single entry with value 0.
                        Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_IMAGE, &DalsavelObjectBg, (void*)&sDalsavelImage" + InputObject.Value + ");\r\n";
                        Picture1 = "";
                        Picture2 = "";
                        try
                        {
                            // Unlike the symbol case, "./" is not replaced here, so src is used as
                            // written. FilePath is the variable declared in the symbol case, which
                            // C# allows because switch sections share one scope.
                            FilePath = InputObject["src"].Value;
                            bmp = (Bitmap)Image.FromFile(FilePath);
                            bmp.Dispose();
                            // h and w stay 0 when the style gives no HEIGHT or WIDTH, and those
                            // zeros are passed to ConvertImage unchanged.
                            h = 0;
                            w = 0;
                            {
                                string[] tmp3 = InputObject["style"].Value.ToUpper().Split(new char[] { ';' });

                                foreach (string str1 in tmp3)
                                {
                                    if (str1.Contains("HEIGHT"))
                                    {
                                        h = Convert.ToInt32(str1.Trim(ToInt));
                                    }
                                    else if (str1.Contains("WIDTH"))
                                    {
                                        w = Convert.ToInt32(str1.Trim(ToInt));
                                    }

                                }
                            }
                            int prevslash = FilePath.LastIndexOf('/');
                            int prevdot = FilePath.LastIndexOf('.');
                            string GenericName = FilePath.Substring(prevslash + 1, prevdot - prevslash);
                            GenericName += "h";
                            Picture1 = ImageConverter.ConvertImage(FilePath, false, h, w, true);

                            int FilePopIndex = FilePath.LastIndexOf('.');
                            string OriginalClickedFile = FilePath.Substring(0, FilePopIndex) + "_clicked" + FilePath.Substring(FilePopIndex, 4);
                            string GenericName2 = "";

                            try
                            {
                                bmp = (Bitmap)Image.FromFile(OriginalClickedFile); //this is just to get width & height of the file
                                bmp.Dispose();
                                prevslash = OriginalClickedFile.LastIndexOf('/');
                                prevdot = OriginalClickedFile.LastIndexOf('.');
                                GenericName2 = OriginalClickedFile.Substring(prevslash + 1, prevdot - prevslash);
                                GenericName2 += "h";

                                Picture2 = ImageConverter.ConvertImage(OriginalClickedFile, false, h, w, true);
                                tombstone = 1;
                            }
                            catch
                            {
                                GlobalVar.Log.Append("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " image file \"" + OriginalClickedFile + "\" for clicked image not found.\r\n");
                            }
                            // The C image is named with the fixed value 0, matching the value 0
                            // given to AddImage for this object below.
                            CFile_Variables.Append("static const uint16_t DalsavelImage" + InputObject.Value + "_0[] = {\r\n#include <UserFiles\\Images\\" + GenericName + ">\r\n};\r\n");
                            ImageList = "static const UW_sImage_t sDalsavelImage" + InputObject.Value + "[] = {\r\n";
                            if (tombstone == 1)
                            {
                                CFile_Variables.Append("static const uint16_t DalsavelImage" + InputObject.Value + "_0_Clicked[] = {\r\n#include <UserFiles\\Images\\" + GenericName2 + ">\r\n};\r\n");
                                ImageList += "{(uint16_t *)DalsavelImage" + InputObject.Value + "_0, (uint16_t *)DalsavelImage" + InputObject.Value + "_0_Clicked, 0},\r\n";
                                tombstone = 0;
                            }
                            else ImageList += "{(uint16_t *)DalsavelImage" + InputObject.Value + "_0, NULL, 0},\r\n";
                        }
                        catch
                        {
                            // A missing image still emits a valid, empty list, so the generated C
                            // compiles. The #warning marks the object.
                            ImageList = "#warning \"Image file missing, using NULL pointer instead\"\r\n";
                            ImageList += "static const UW_sImage_t sDalsavelImage" + InputObject.Value + "[] = {\r\n";
                            ImageList += "{NULL, NULL, 0},\r\n";
                            GlobalVar.Log.Append("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " image file \"" + InputObject["src"].Value + "\" not found.\r\n");
                            MessageBox.Show("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " image file \"" + InputObject["src"].Value + "\" not found.\r\n");
                        }

                        ImageList += "};\r\n";
                        CFile_Variables.Append(ImageList);

                        // AddImage is called even after the catch above, then with empty picture
                        // strings, so the page file still gets an image entry for the object.
                        SaveStruct.AddImage(Picture1, Picture2, 0);
                        SaveStruct.PointType = 10; //Image
                        break;

                    case "DalsavelText":
                        StateText = "";
                        // text_color is reused for every state-text entry, and 0 is the value
                        // written for the list terminator.
                        UInt16 text_color = 0;

                        // The border style is read before the branches, because text sizing uses
                        // it to add 5 pixels of height.
                        SaveStruct.BorderStyle = Byte.Parse(InputObject["DalsavelTextBorder"].Value);

                        // Objects with TextText1 have at least two texts and pass their state-text
                        // array as label data; a single text passes NULL and relies on a caption
                        // string instead.
                        if (InputObject["TextText1"] != null)
                        {

                            Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_LABEL, &DalsavelObjectBg, (void*)sDalsavelString" + InputObject.Value + ");\r\n";
                        }
                        else
                        {
                            Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_LABEL, &DalsavelObjectBg, NULL);\r\n";
                        }

                        // TEXT-format

                        if (InputObject["TextText1"] != null)
                        {
                            // The array is opened here and closed either in the file branch's
                            // finally block or after the inline loop below.
                            CFile_Variables.Append("static const UW_sText_t sDalsavelString" + InputObject.Value + "[] = {\r\n");

                            //Read state texts from file if InputObject["TextText1"].Value is a file
                            if (System.IO.File.Exists(GlobalVar.m_strProjectFolder + InputObject["TextText1"].Value))
                            {
                                // The file is looked for under the project folder with TextText1
                                // as a relative name; when it exists, its lines replace the inline
                                // TextText, TextValue and TextColor attributes entirely.
                                GlobalVar.Log.Append("Reading state text from file " + InputObject["TextText1"].Value + "\r\n");
                                try
                                {
                                    System.IO.StreamReader file = new System.IO.StreamReader(GlobalVar.m_strProjectFolder + InputObject["TextText1"].Value);
                                    string StateTexts = file.ReadToEnd();
                                    file.Close();

                                    // Example line: "2,Running,#00FF00" gives state 2, text
                                    // "Running" and the green color in 16-bit form. Lines are
                                    // split on '\n' only, and Trim removes the '\r' of Windows
                                    // line ends from each field.
                                    foreach (string StringAndColor in StateTexts.Split(new char[] { '\n' }))
                                    {
                                        //Format: <state>,<text to display>,<fontcolor>

                                        string[] TextAndValue2 = StringAndColor.Split(new char[] { ',' });
                                        // A line must have exactly three comma-separated fields,
                                        // so a text containing a comma, or a blank last line, is
                                        // logged and skipped.
                                        if (TextAndValue2.Count() != 3)
                                        {
                                            GlobalVar.Log.Append("Invalid state text \"" + StringAndColor + "\"\r\n");
                                            continue;
                                        }

                                        // "?" becomes 99999999, the same catch-all state value
                                        // used for long single texts.
                                        if (TextAndValue2[0].Trim() == "?") TextAndValue2[0] = "99999999";
                                        try
                                        {
                                            tombstone = Int32.Parse(TextAndValue2[0].Trim());
                                        }
                                        catch
                                        {
                                            GlobalVar.Log.Append("Invalid state text \"" + StringAndColor + "\"\r\n");
                                            continue;
                                        }
                                        StateText = TextAndValue2[1].Trim();
                                        try
                                        {
                                            text_color = (UInt16)ImageConverter.ConvertTo16bitColor(System.Drawing.ColorTranslator.FromHtml(TextAndValue2[2].Trim()));
                                        }
                                        catch
                                        {
                                            GlobalVar.Log.Append("Invalid state text \"" + StringAndColor + "\"\r\n");
                                            continue;
                                        }
                                        CFile_Variables.Append("{\"" + StateText + "\", " + text_color.ToString() + ", " + tombstone.ToString() + "},\r\n");
                                        // Each accepted line goes to both outputs, so the C array
                                        // and the page-file list hold the same entries in the same
                                        // order.
                                        SaveStruct.AddStateText(StateText, text_color, tombstone);
                                    }
                                }
                                catch { GlobalVar.Log.Append("Error reading from file " + InputObject["TextText1"].Value + "\r\n"); }
                                finally
                                {
                                    // The empty terminator entry is always appended, even when
                                    // reading the file fails, so the list stays closed in both the
                                    // C array and the page file.
                                    CFile_Variables.Append("{\"\\0\", 0, 0},\r\n};\r\n");
                                    SaveStruct.AddStateText("", 0, 0);
                                }
                                SaveStruct.PointType = 2; //Text
                                // Leaving the switch here skips the inline text-list loop.
                                break;
                            }

                            int TextIndex;
                            // State texts are indexed from 0 and stop at the first missing index,
                            // with at most 20. Each list ends with an empty terminator in both the
                            // C output and the page file.
                            for (TextIndex = 0; TextIndex < 20; TextIndex++)
                            {
                                string Index = TextIndex.ToString();
                                if (InputObject["TextText" + Index] != null)
                                {
                                    // "?" is rewritten in the attribute itself, so the C array
                                    // also receives 99999999.
                                    if (InputObject["TextValue" + Index].Value.Equals("?"))
                                        InputObject["TextValue" + Index].Value = "99999999";
                                    StateText = InputObject["TextText" + Index].Value;
                                    text_color = (UInt16)ImageConverter.ConvertTo16bitColor(System.Drawing.ColorTranslator.FromHtml(InputObject["TextColor" + Index].Value));
                                    tombstone = Int32.Parse(InputObject["TextValue" + Index].Value);
                                    // The C entry reuses the attribute text, so after the rewrite
                                    // above a "?" value appears as 99999999 in both the C array
                                    // and the page file.
                                    CFile_Variables.Append("{\"" + InputObject["TextText" + Index].Value + "\", " + ImageConverter.ConvertTo16bitColor(System.Drawing.ColorTranslator.FromHtml(InputObject["TextColor" + Index].Value)).ToString() + ", " + InputObject["TextValue" + Index].Value + "},\r\n");
                                    SaveStruct.AddStateText(StateText, text_color, tombstone);
                                }
                                else
                                {
                                    StateText = "";
                                    text_color = 0;
                                    tombstone = 0;
                                    // The first missing TextText index ends the list, so indexes
                                    // must run on from 0 without gaps. With TextText0, TextText1
                                    // and TextText3, the list stops at index 2 and TextText3 is
                                    // ignored.
                                    CFile_Variables.Append("{\"\\0\", 0, 0},\r\n");
                                    SaveStruct.AddStateText(StateText, text_color, tombstone);
                                    break;
                                }
                            }
                            CFile_Variables.Append("};\r\n");
                            // The count is the index of the terminator, or 20 if none was found.
                            StateTextCount = TextIndex;
                        }
                        else if (InputObject["TextText0"] != null)
                        {
                            // Only TextText0 is present here, so the object is a single caption
                            // held in a 32-byte C buffer initialised with the text.
                            CFile_Variables.Append("static char DalsavelString" + InputObject.Value + "[32] = \"" + InputObject["TextText0"].Value + "\";\r\n");
                            // A single text of up to 32 UTF-8 bytes fits the caption buffer.
                            // Longer text is stored as a catch-all state text with value 99999999.
                            if (System.Text.Encoding.UTF8.GetByteCount(InputObject["TextText0"].Value) <=32)
                            {
                                SaveStruct.CreateCaptionFromString(InputObject["TextText0"].Value);
                            }
                            else
                            {
                                System.Drawing.Color textcol = System.Drawing.ColorTranslator.FromHtml(InputObject["TextColor0"].Value);
                                UInt16 Color = UInt16.Parse(ImageConverter.ConvertTo16bitColor(textcol).ToString());
                                SaveStruct.AddStateText(InputObject["TextText0"].Value, Color, 99999999);
                            }
                        }
                        else
                            MessageBox.Show("Object: " + InputObject.Value + ": Invalid text object\r\n");
                        // Every text object gets PointType 2, including when the invalid-text
                        // message was shown above.
                        SaveStruct.PointType = 2; //Text
                        break;

                    case "DalsavelBar":
                        // Bars become slider windows; their limits come from MinValue, MiddleValue
                        // and MaxValue later in this method.
                        Object += "pDalsavelObject" + InputObject.Value + " = MEM_ALLOC(UW_Window);\r\nUW_Add(pDalsavelObject" + InputObject.Value + ", UW_SLIDER, &DalsavelObjectBg, NULL);\r\n";

                        SaveStruct.PointType = 7; //Bar
                        // The #NOEDIT check runs here, before the '#' options are cut off the
                        // point id further down, after which the option would no longer be
                        // visible.
                        if (InputObject["DalsavelPntId"].Value.Contains("#NOEDIT"))
                        {
                            SaveStruct.EnableCharSet = 3;
                        }
                        break;
                }

                // Each object, whatever its type, gets one window pointer, allocated by the Object
                // lines at init time.
                CFile_Variables.Append("static UW_Window* pDalsavelObject" + InputObject.Value + ";\r\n");

                int ObjectWidth = 0;
                int ObjectHeight = 0;
                int ObjectPositionY = 0;
                int ObjectPositionX = 0;
                int ObjectPadding = 0;
                // This parse does not upper-case the style, so property names must already be
                // upper case; the lower-case 'p' and 'x' in ToInt remove a "px" unit. Checks run
                // in order, and names containing "-TOP", such as MARGIN-TOP, are skipped.
                PositionAndSize = InputObject["style"].Value.Split(new char[] { ';' });
                for (int x1 = 0; x1 < PositionAndSize.Length; x1++)
                {
                    // Padding values are summed here but applied only in the text sizing block
                    // below, and only for texts that fill their box and have no own background.
                    if (PositionAndSize[x1].Contains("PADDING-LEFT"))
                    {
                        // Trimming the ToInt characters removes the property name, colon, spaces
                        // and a "px" suffix. Example: "LEFT: 25px" becomes "25". Characters
                        // outside that set, such as other lower-case letters, make the conversion
                        // throw.
                        PositionAndSize[x1] = PositionAndSize[x1].Trim(ToInt);
                        ObjectPadding = ObjectPadding + Convert.ToInt32(PositionAndSize[x1]);
                    }
                    else if (PositionAndSize[x1].Contains("TOP") && !PositionAndSize[x1].Contains("-TOP"))
                    {
                        PositionAndSize[x1] = PositionAndSize[x1].Trim(ToInt);
                        // Position values add up, so a style giving TOP twice places the object at
                        // the sum.
                        ObjectPositionY = ObjectPositionY + Convert.ToInt32(PositionAndSize[x1]);
                    }
                    else if (PositionAndSize[x1].Contains("LEFT") && !PositionAndSize[x1].Contains("-LEFT"))
                    {
                        PositionAndSize[x1] = PositionAndSize[x1].Trim(ToInt);
                        ObjectPositionX = ObjectPositionX + Convert.ToInt32(PositionAndSize[x1]);
                    }
                    else if (PositionAndSize[x1].Contains("WIDTH") && !PositionAndSize[x1].Contains("-WIDTH"))
                    {
                        PositionAndSize[x1] = PositionAndSize[x1].Trim(ToInt);
                        // WIDTH and HEIGHT are assigned, not summed, so a repeated entry keeps the
                        // last value, unlike TOP and LEFT.
                        ObjectWidth = Convert.ToInt32(PositionAndSize[x1]);
                    }
                    else if (PositionAndSize[x1].Contains("HEIGHT") && !PositionAndSize[x1].Contains("-HEIGHT"))
                    {
                        PositionAndSize[x1] = PositionAndSize[x1].Trim(ToInt);
                        ObjectHeight = Convert.ToInt32(PositionAndSize[x1]);
                    }
                    else if (PositionAndSize[x1].Contains("TEXT-ALIGN: left"))
                    {
                        // TEXT-ALIGN is matched with a lower-case value, so "TEXT-ALIGN: LEFT"
                        // sets nothing and the record keeps its current TextAlign.
                        SaveStruct.TextAlign = 0;
                    }
                    else if (PositionAndSize[x1].Contains("TEXT-ALIGN: right"))
                    {
                        SaveStruct.TextAlign = 1;
                    }
                    else if (PositionAndSize[x1].Contains("TEXT-ALIGN: center"))
                    {
                        SaveStruct.TextAlign = 2;
                    }
                }

                string ObjectFont = "";
                
                // Measurement runs only for texts that carry a size, a bold flag and TextText0;
                // for a state-text list the first state text is the one measured.
                if (InputObject["DalsavelTextSize"] != null && InputObject["DalsavelBold"] != null && InputObject["TextText0"] != null)
                {
                    string BoldSuffix = "";
                    System.Drawing.FontStyle BoldStyle = FontStyle.Regular;
                    if (InputObject["DalsavelBold"].Value.Equals("1"))
                    {
                        BoldSuffix = "b";
                        BoldStyle = FontStyle.Bold;
                    }
                    // The size attribute is in pixels and must parse as an integer, or Convert
                    // throws.
                    System.Drawing.Font myfont = new Font("Tahoma", Convert.ToInt32(InputObject["DalsavelTextSize"].Value), BoldStyle, GraphicsUnit.Pixel);
                    // The bitmap only provides a Graphics to measure with. Without a WordBreak
                    // flag and with a proposed size of int.MaxValue, the text is measured as a
                    // single line.
                    Bitmap MeasureBitmap = new Bitmap(200, 60);
                    PaintEventArgs earg = new PaintEventArgs(Graphics.FromImage(MeasureBitmap), new Rectangle());
                    earg.Graphics.PageUnit = GraphicsUnit.Pixel;
                    TextFormatFlags txtformatflag = TextFormatFlags.NoPadding;
                    Size txtsize = new Size(int.MaxValue, int.MaxValue);
                    Size textsize = TextRenderer.MeasureText(earg.Graphics, InputObject["TextText0"].Value, myfont, txtsize, txtformatflag);
                    // The Graphics and bitmap are disposed right after measuring; the font is
                    // disposed at the end of this block once its point size and font file have
                    // been used.
                    earg.Graphics.Dispose();
                    MeasureBitmap.Dispose();
                    // Width 0 means "size to text". It is capped at 319 pixels, and the height is
                    // raised to the text height + 1, plus 5 more for a border.
                    if (ObjectWidth == 0)
                    {
                        ObjectWidth = textsize.Width;
                        if (ObjectWidth > 319)
                            ObjectWidth = 319;
                    }
                    // Example: a style height of 10 and a measured text height of 15 give 16, or
                    // 21 with a border. A style height at or above the text height is kept
                    // unchanged.
                    if (ObjectHeight < textsize.Height)
                    {
                        ObjectHeight = textsize.Height + 1;
                        if (SaveStruct.BorderStyle != 0) ObjectHeight += 5;
                    }
                    // Padding counts only for text that fills its box and has no own background
                    // color.
                    if ((ObjectWidth <= textsize.Width) && (InputObject["DalsavelBgColor"].Value == "")) ObjectPositionX += ObjectPadding;
                    // The font file name uses the size in points. Example: "tahoma9b.bin" for a
                    // bold font of 12 pixels, because 12 px at 96 DPI is 9 pt.
                    font = (int)myfont.SizeInPoints;
                    string FontBinFileName = "tahoma" + font.ToString() + BoldSuffix + ".bin";

                    // Each font size and style is generated only once per output folder.
                    if (!System.IO.File.Exists(GlobalVar.m_strExeFolder + "\\UserFiles\\" + FontBinFileName))
                    {
                        FontMaker.GenerateFontFile(myfont);
                    }

                    // The C symbol follows the font file name: size in points plus "b" when bold,
                    // such as sTahoma9b for 12 px bold.
                    ObjectFont += "UW_SetFont(pDalsavelObject" + InputObject.Value + ", (void*)&sTahoma" + font.ToString() + BoldSuffix + ");\r\n";

                    SaveStruct.Font = (ushort)font;
                    // Bit 15 of the font field flags bold, and the low bits hold the point size.
                    if (BoldSuffix == "b") SaveStruct.Font |= 32768;
                    myfont.Dispose();
                }

                // Unless the panel is in RGB mode, Y is measured from the bottom. Example: with
                // page height 240, top 10 and height 20, Y becomes 240 - 10 - 20 = 210.
                if (!GlobalVar.RGBmode)
                {
                    ObjectPositionY = GlobalVar.PageHeight - ObjectPositionY - ObjectHeight;
                }

                // Hiding marks an object that does not fit the page; it decides later whether the
                // object is written or aborted.
                Hiding = 0;
                // This bounds check runs after the Y flip, so it tests the coordinates that are
                // actually written.
                if (ObjectPositionY + ObjectHeight > GlobalVar.PageHeight)
                {
                    Hiding = 1;
                }
                // After the flip, a negative Y means that top plus height exceeds the page height.
                if (ObjectPositionY < 0) Hiding = 1;
                // Example: page width 320, X 300 and width 30 give 330, which exceeds 320, so the
                // object is aborted.
                if (ObjectPositionX + ObjectWidth > GlobalVar.PageWidth)
                    Hiding = 1;
                if (ObjectPositionX < 0) Hiding = 1;

                // The position and size lines use the final, possibly flipped coordinates, the
                // same ones stored in the record.
                string ObjectPosition = "UW_SetPosition(pDalsavelObject" + InputObject.Value + ", " + ObjectPositionX.ToString() + ", " + ObjectPositionY.ToString() + ");\r\n";
                string ObjectSize = "UW_SetSize(pDalsavelObject" + InputObject.Value + ", " + ObjectWidth.ToString() + ", " + ObjectHeight.ToString() + ");\r\n";

                // Negative coordinates wrap when cast to ushort, but such objects are flagged
                // Hiding and cleared before being written.
                SaveStruct.PositionX = (ushort)ObjectPositionX;
                SaveStruct.PositionY = (ushort)ObjectPositionY;
                SaveStruct.SizeX = (ushort)ObjectWidth;
                SaveStruct.SizeY = (ushort)ObjectHeight;

                // CreateObject holds the click handler line. It is filled by the link code here
                // and, only if still empty, by the HISTORY or LUT options below.
                CreateObject = "";
                if (InputObject["DalsavelHref"] != null)
                {
                    string n = "";
                    // The page name is the text before the first '.', ':' or '#'. A timeout
                    // follows "::". Example: "PAGE2.htm::30" links to PAGE2 with TimerValue 30. A
                    // timeout that cannot be parsed is ignored.
                    if (InputObject["DalsavelHref"].Value.CompareTo("") != 0)
                    {
                        // For a plain link "PAGE2.htm" the name is "PAGE2"; the second split still
                        // runs, but its result is read only when "::" is present.
                        string[] p = InputObject["DalsavelHref"].Value.Split(new Char[] { '.', ':', '#' });
                        n = p[0];
                        p = InputObject["DalsavelHref"].Value.Split(new Char[] { ':' });
                        p = p[p.Length - 1].Split(new Char[] { '.', '#' });
                        if (InputObject["DalsavelHref"].Value.Contains("::")) // :: for timeout
                        {
                            try
                            {
                                SaveStruct.TimerValue = ushort.Parse(p[0]);
                            }
                            catch { }
                        }
                        // Special names are compared upper-case, so "close" and "Close" both
                        // return to the start page through M24_INIT_ShowStartPage.
                        if (n.ToUpper() == "CLOSE")
                        {
                            CFile_Variables.Append("extern void M24_INIT_ShowStartPage(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &M24_INIT_ShowStartPage);\r\n";
                            SaveStruct.AddLink("m24_init_showstartpage");
                        }
                        else if (n.ToUpper() == "TIMESCH1")
                        {
                            // The five TIMESCH links share one C handler, TimeSch, and differ only
                            // in the link name stored in the page file.
                            CFile_Variables.Append("extern void TIME_SCH(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &TimeSch);\r\n";
                            SaveStruct.AddLink("timesch1");
                        }
                        else if (n.ToUpper() == "TIMESCH2")
                        {
                            CFile_Variables.Append("extern void TIME_SCH(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &TimeSch);\r\n";
                            SaveStruct.AddLink("timesch2");
                        }
                        else if (n.ToUpper() == "TIMESCH3")
                        {
                            CFile_Variables.Append("extern void TIME_SCH(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &TimeSch);\r\n";
                            SaveStruct.AddLink("timesch3");
                        }
                        else if (n.ToUpper() == "TIMESCH4")
                        {
                            CFile_Variables.Append("extern void TIME_SCH(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &TimeSch);\r\n";
                            SaveStruct.AddLink("timesch4");
                        }
                        else if (n.ToUpper() == "TIMESCH5")
                        {
                            CFile_Variables.Append("extern void TIME_SCH(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &TimeSch);\r\n";
                            SaveStruct.AddLink("timesch5");
                        }
                        else if (n.ToUpper() == "CALIBRATION")
                        {
                            // CALIBRATION and DISPLAY_SETTINGS add only a page-file link. No C
                            // click handler is emitted and CreateObject stays empty, so HISTORY or
                            // LUT below can still set one.
                            SaveStruct.AddLink("calibration");
                        }
                        else if (n.ToUpper() == "DISPLAY_SETTINGS")
                        {
                            SaveStruct.AddLink("dispsettings");
                        }
                        else if (n.ToUpper() == "NAVIGATEBACK")
                        {
                            CFile_Variables.Append("extern void TIME_SCH(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &NAVIGATEBACK);\r\n";
                            SaveStruct.AddLink("navigateback");
                        }
                        else if (n.ToUpper() == "PIN")
                        {
                            CFile_Variables.Append("extern void PIN(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &AVAA_PIN);\r\n";
                            // PIN emits a C handler but adds no page-file link; it sets
                            // EnableCharSet to 2 instead, which the char-set step later keeps.
                            SaveStruct.EnableCharSet = 2;//enables pin-mode to objectstruct
                        }
                        else if (n.ToUpper() == "MODBUS")
                        {
                            CFile_Variables.Append("extern void MODBUS(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &MODBUS);\r\n";
                            SaveStruct.AddLink("modbusstatus");
                        }
                        else
                        {
                            // Any other name is treated as a page link to M24_<NAME>_ShowObjects,
                            // the function generated for that page file.
                            n = n.ToUpper() + "_ShowObjects";
                            CFile_Variables.Append("extern void M24_" + n + "(UW_Window *pObject);\r\n");
                            CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &M24_" + n + ");\r\n";
                            // The page-file link stores the href as written, with extension and
                            // any "::" timeout, after "M24_", while the C name uses only the bare
                            // upper-case page name.
                            SaveStruct.AddLink("M24_" + InputObject["DalsavelHref"].Value);
                        }
                    }
                }

                string ObjectMinMidMax = "";
                int UnitIndex = 0;
                int ValueType = 0;
                string OpMode = "";
                string Info = "";
                bool Unit_Space = false;

                // Point ids carry options after '#'. Example: "POINT3#UNIT:°C#DIVIDER:10#MIN:0"
                // gives unit index 1, one decimal from the divider's length, and a minimum of 0.
                if (InputObject["DalsavelPntId"].Value.Contains("#"))
                {
                    string[] ParameterList = InputObject["DalsavelPntId"].Value.Split(new char[] { '#' });
                    string Unit = "";
                    string Divider = "1";
                    // ScaleMin and ScaleMax start at the int32 limits written as hex text. They
                    // mean "not set" and decide after the loop whether a min/max line is emitted.
                    string ScaleMin = "0x80000000";
                    string ScaleMax = "0x7FFFFFFF";
                    string digits = "0";
                    for (int i = 0; i < ParameterList.Length; i++)
                    {

                        try
                        {
                            // Tests run in order and the first match wins: UNITSPACE comes before
                            // UNIT because it contains it, and MIN: and MAX: include the colon.
                            // Each value is the text after the first ':'.
                            if (ParameterList[i].Contains("INFO")) Info = "Info: " + ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                            else if (ParameterList[i].Contains("UNITSPACE")) Unit_Space = true;
                            else if (ParameterList[i].Contains("UNIT")) Unit = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                            else if (ParameterList[i].Contains("DIVIDER")) Divider = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                            else if (ParameterList[i].Contains("DIGITS"))
                            {
                                digits = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                                // Byte.Parse limits DIGITS to 0 to 255; other values throw and are
                                // reported by the catch below.
                                SaveStruct.MinDigits = Byte.Parse(digits);
                            }
                            else if (ParameterList[i].Contains("MIN:"))
                            {
                                ScaleMin = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                                // MIN and MAX go both to the record and, as text, to the C min/max
                                // line built after the loop.
                                SaveStruct.SetMin(int.Parse(ScaleMin));
                            }
                            else if (ParameterList[i].Contains("MAX:"))
                            {
                                ScaleMax = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                                SaveStruct.SetMax(int.Parse(ScaleMax));
                            }
                            else if (ParameterList[i].Contains("NOSCALE"))
                            {
                                // NOSCALE works by overriding the hide mode attribute to 3, which
                                // the hiding step later writes to the C file and the record.
                                InputObject["DalsavelHideObject"].Value = "3";
                            }
                            else if (ParameterList[i].Contains("HISTORY"))
                            {
                                OpMode = "HISTORY";
                                // HISTORY and LUT only add a click handler when no page or special
                                // link is set, so an explicit link wins.
                                if (CreateObject == "") //does not override state change link
                                {
                                    CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &UW_TrendShow);\r\n";
                                    SaveStruct.AddLink("UW_Trend");
                                }
                            }
                            else if (ParameterList[i].Contains("LUT"))
                            {
                                if (CreateObject == "") //does not override state change link
                                {
                                    CreateObject += "UW_SetOnClick(pDalsavelObject" + InputObject.Value + ", &UW_LUTShow);\r\n";
                                    SaveStruct.AddLink("UW_LUT");
                                }
                            }
                            else if (ParameterList[i].Contains("PASSWD"))
                            {
                                string val = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                                // PASSWD must fit a ushort, 0 to 65535, or the option is reported
                                // as invalid.
                                SaveStruct.PassWord = ushort.Parse(val);
                            }
                            else if (ParameterList[i].Contains("BYTE1")) ValueType = 4;
                            else if (ParameterList[i].Contains("BYTE2")) ValueType = 5;
                            else if (ParameterList[i].Contains("BYTE3")) ValueType = 6;
                            else if (ParameterList[i].Contains("BYTE4")) ValueType = 7;
                            else if (ParameterList[i].StartsWith("BITGROUP2"))
                            {
                                // BITGROUP2 to BITGROUP6 encode the group width in the upper bits
                                // (64, 96, 128, 160, 192) plus the start bit in the low 5 bits.
                                // The start is clamped so that start + width stays within 32 bits.
                                // Example: BITGROUP3 allows a start of at most 29, and
                                // "BITGROUP3:5" gives 96 + 5 = 101.
                                ValueType = 64;
                                // Substring(10) skips the "BITGROUPn" prefix and one separator
                                // character, so the start bit must come right after that one
                                // character.
                                int val = int.Parse(ParameterList[i].Substring(10)); if (val < 0) val = 0; else if (val > 30) val = 30; ValueType += val;
                            }
                            else if (ParameterList[i].StartsWith("BITGROUP3"))
                            {
                                ValueType = 96;
                                int val = int.Parse(ParameterList[i].Substring(10)); if (val < 0) val = 0; else if (val > 29) val = 29; ValueType += val;
                            }
                            else if (ParameterList[i].StartsWith("BITGROUP4"))
                            {
                                ValueType = 128;
                                int val = int.Parse(ParameterList[i].Substring(10)); if (val < 0) val = 0; else if (val > 28) val = 28; ValueType += val;
                            }
                            else if (ParameterList[i].StartsWith("BITGROUP5"))
                            {
                                ValueType = 160;
                                int val = int.Parse(ParameterList[i].Substring(10)); if (val < 0) val = 0; else if (val > 27) val = 27; ValueType += val;
                            }
                            else if (ParameterList[i].StartsWith("BITGROUP6"))
                            {
                                ValueType = 192;
                                int val = int.Parse(ParameterList[i].Substring(10)); if (val < 0) val = 0; else if (val > 26) val = 26; ValueType += val;
                            }
                            else if (ParameterList[i].StartsWith("BITGROUP")) throw new Exception();
                            else if (ParameterList[i].StartsWith("BIT"))
                            {
                                // Example: "BIT5" gives 8 + 5 = 13. An unparsable number is
                                // ignored silently and ValueType keeps its earlier value. BITGROUP
                                // names never reach here, because they are tested first.
                                string val = ParameterList[i].Substring(3);
                                try
                                {
                                    int val2 = int.Parse(val);
                                    // A single bit is stored as 8 + bit number, clamped to 0..31,
                                    // so values 8..39 sit between the BYTE1..BYTE4 codes (4..7)
                                    // and the bit-group codes (64 and up).
                                    if (val2 < 0) val2 = 0; else if (val2 > 31) val2 = 31; ValueType = 8 + val2;
                                }
                                catch { }
                            }
                            else if (ParameterList[i].Contains("MOMENTARY"))
                            {
                                // MOMENTARY sets the same TimerValue as a "::" link timeout.
                                // Options are parsed after the link, so MOMENTARY wins when both
                                // are given.
                                ushort val = ushort.Parse(ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1));
                                SaveStruct.TimerValue = val;
                            }
                            else if (ParameterList[i].Contains("MATH"))
                            {
                                string val = ParameterList[i].Substring(ParameterList[i].IndexOf(':') + 1);
                                // Operator codes are 1 for add, 2 subtract, 3 divide and 4
                                // multiply; code 5 is passed for fixed-value steps further down.
                                string[] MathParams; ushort Operator = 0;
                                if (val.Contains('+')) { MathParams = val.Split(new char[] { '+' }); Operator = 1; }
                                else if (val.Contains('-')) { MathParams = val.Split(new char[] { '-' }); Operator = 2; }
                                else if (val.Contains('/')) { MathParams = val.Split(new char[] { '/' }); Operator = 3; }
                                else if (val.Contains('*')) { MathParams = val.Split(new char[] { '*' }); Operator = 4; }
                                else if (val.Contains('X')) { MathParams = val.Split(new char[] { 'X' }); Operator = 4; } // Same as *
                                else throw new Exception("Invalid math operator");

                                // Substring(5) drops the "POINT" prefix from each operand, so
                                // "MATH:POINT3+POINT4" adds points 3 and 4. A '-' is tested before
                                // '/' and '*', so an expression holding several operator
                                // characters splits on the first one found in that order.
                                SaveStruct.AddMath(int.Parse(MathParams[0].Substring(5)), int.Parse(MathParams[1].Substring(5)), Operator);
                            }
                           
                        }
                        catch
                        {
                            // Each bad option gets its own message, and the loop goes on with the
                            // remaining options.
                            MessageBox.Show("Invalid PointId parameter: " + ParameterList[i]);
                        }

                    }
                    // if any limit defined, put them into static file
                    if (ScaleMin != "0x80000000" || ScaleMax != "0x7FFFFFFF")
                    {
                        // Example: with MIN:0 only, the line is "UW_SetMinMidMax(pDalsavelObject7,
                        // 0, -9999, 0x7FFFFFFF); //Min: 0, Mid: undef, Max: undef".
                        ObjectMinMidMax += "UW_SetMinMidMax(pDalsavelObject" + InputObject.Value + ", " + ScaleMin + ", -9999, " + ScaleMax + "); //";
                        if (ScaleMin == "0x80000000") ScaleMin = "undef";
                        if (ScaleMax == "0x7FFFFFFF") ScaleMax = "undef";
                        ObjectMinMidMax += "Min: " + ScaleMin + ", Mid: undef, Max: " + ScaleMax + "\r\n";
                    }
                    //this is not same variable as "Unit"
                    UnitIndex = UnitLookUp(Unit);
                    // When no type option set ValueType, the number of decimals is taken from the
                    // divider's length minus one. Example: "DIVIDER:100" gives 3 - 1 = 2 decimals,
                    // and the default "1" gives 0.
                    if (ValueType == 0) ValueType = Divider.Length - 1;
                    // After the options are taken out, the point id is cut down to its part before
                    // the first '#'. Everything later in this method, including POINT and MODBUS
                    // detection and the caption switch, therefore sees only the bare id.
                    InputObject["DalsavelPntId"].Value = ParameterList[0];
                }
                // Without an explicit UNIT, the unit and the decimal count are guessed from the
                // sample text. Example: "21.50 °C" has a decimal point at index 2, and the decimal
                // part "50 °C" has 2 leading digits, so 2 decimals and unit °C.
                if (UnitIndex == 0 && InputObject["TextText0"] != null)
                {
                    //try to determine unit automatically based on texttext value
                    int UnitIndexAutomatic = UnitLookUp(InputObject["TextText0"].Value);
                    // DecPointPlace stays 0 when there is no '.' or ','; a '.' is taken first when
                    // both appear.
                    int DecPointPlace = 0;
                    if (InputObject["TextText0"].Value.Contains("."))
                        DecPointPlace = InputObject["TextText0"].Value.IndexOf('.');
                    else if (InputObject["TextText0"].Value.Contains(","))
                        DecPointPlace = InputObject["TextText0"].Value.IndexOf(',');
                    int DecCount = 0;
                    // A separator at index 0 (for example ".5") is treated as having no decimal
                    // part, because 0 is also the "not found" value here.
                    if (DecPointPlace > 0)
                    {
                        string DecimalPart = InputObject["TextText0"].Value.Substring(DecPointPlace + 1);
                        int DecIncludingNonnumbers = DecimalPart.Length;
                        // TrimStart of digits leaves the non-digit tail, so the difference in
                        // length is the count of digits right after the separator.
                        int DigLen = DecimalPart.TrimStart(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' }).Length;
                        DecCount = DecIncludingNonnumbers - DigLen;

                    }
                    // The guessed unit replaces 0 even when the guess fails, in which case it
                    // stays 0.
                    UnitIndex = UnitIndexAutomatic;
                    // A type option such as BYTE1 or BIT keeps priority over the decimal count
                    // guessed from the text.
                    if (ValueType == 0) ValueType = DecCount;
                    
                }

                // Adding 128 sets the top bit of the unit byte as the "space before unit" flag.
                // This leaves 7 bits, so UnitList must stay under 128 entries.
                if (Unit_Space) UnitIndex += 128;
                // The +128 flag fits the byte because every list index is below 128; unit and flag
                // travel together in one byte.
                SaveStruct.Unit = (byte)UnitIndex;
                // The largest code, BITGROUP6 with start 26, is 192 + 26 = 218, so the type codes
                // from the options fit the byte.
                SaveStruct.ValueType = (byte)ValueType;

                if (InputObject["DalsavelType"].Value == "DalsavelBar")
                {
                    // Empty bar limits fall back to 0..100 with mid -9999 (none). These defaults
                    // are written back into the attribute, so the generated C line shows the
                    // values actually used.
                    if (InputObject["MinValue"].Value == "") InputObject["MinValue"].Value = "0";
                    if (InputObject["MiddleValue"].Value == "") InputObject["MiddleValue"].Value = "-9999";
                    if (InputObject["MaxValue"].Value == "") InputObject["MaxValue"].Value = "100";
                    // int.Parse throws for non-numeric limits; the defaults above apply only to
                    // empty text.
                    SaveStruct.SetMin(int.Parse(InputObject["MinValue"].Value));
                    SaveStruct.MidValue = int.Parse(InputObject["MiddleValue"].Value);
                    // The bar limits replace any MIN or MAX values stored in the record from the
                    // point options earlier.
                    SaveStruct.SetMax(int.Parse(InputObject["MaxValue"].Value));
                    // This assignment replaces any min/max line built from the #MIN/#MAX options,
                    // so for bars the bar attributes win.
                    ObjectMinMidMax = "UW_SetMinMidMax(pDalsavelObject" + InputObject.Value + ", " + InputObject["MinValue"].Value + ", " + InputObject["MiddleValue"].Value + ", " + InputObject["MaxValue"].Value + "); //";
                }

                string ObjectModbusRegister = "";
                // The id is now the bare part before any '#', so "POINT" matches names such as
                // POINT12 without their options.
                if (InputObject["DalsavelPntId"].Value.Contains("POINT"))
                {
                    // A project may use either POINTxx ids (the panel is a Modbus slave polled by
                    // the controller) or MODBUSxx ids (the panel is master), not both. The first
                    // point seen fixes the mode in GlobalVar.OperatingMode, which CreateInitFile
                    // clears. A conflicting point returns at once, so no C or page-file record is
                    // written for it, and what it put in SaveStruct is cleared.
                    if (GlobalVar.OperatingMode == "")
                    {
                        GlobalVar.OperatingMode = "SLAVE";
                    }
                    else if (GlobalVar.OperatingMode == "MASTER")
                    {
                        MessageBox.Show("Cannot operate as modbus slave and master, use only POINTxx or MODBUSxx points in your project.");
                        SaveStruct.ClearPoint();
                        return;
                    }
                    Int16 tmpObjNumber = 9999;
                    string str = InputObject["DalsavelPntId"].Value;
                    // Trimming the ToInt letters leaves only the number: "POINT12" becomes "12".
                    // If parsing fails, the id stays 9999 and is then rejected by the range check
                    // below.
                    str = str.Trim(ToInt);
                    try
                    {
                        // Convert.ToInt16 also throws for numbers above 32767, which leads to the
                        // same invalid-name message.
                        tmpObjNumber = Convert.ToInt16(str);
                    }
                    catch
                    {
                        MessageBox.Show("Invalid Point Name \"" + InputObject["DalsavelPntId"].Value + "\"\r\n");
                    }
                    // Valid numbers run from 1 to GlobalVar.MaxPoints; 0 and larger numbers get
                    // the limit message and no register mapping.
                    if ((tmpObjNumber > 0) && (tmpObjNumber <= GlobalVar.MaxPoints))
                    {
                        try
                        {
                            // The global declarations text is used as the set of points already
                            // declared, so a point shared by several objects or pages gets its IEC
                            // code only once. The register mapping further down is still applied
                            // to every object.
                            if (IEC_GlobalVariables.ToString().Contains("DisplayPoint" + tmpObjNumber.ToString() + " : real;"))
                            {
                                GlobalVar.Log.Append("Object: " + InputObject.Value + ": DisplayPoint" + tmpObjNumber.ToString() + " already used\r\n");
                            }
                            else
                            {
                                // The declaration and the external line are added together, and
                                // the declaration also marks the number as used for the check
                                // above.
                                IEC_GlobalVariables.Append("DisplayPoint" + tmpObjNumber.ToString() + " : real;\r\n");
                                IEC_ProgramVarExternal.Append("DisplayPoint" + tmpObjNumber.ToString() + " : real;\r\n");
                                // The INFO option text, if any, labels the point's block in the
                                // program.
                                IEC_Program.Append("(* POINT" + tmpObjNumber.ToString() + ": " + Info + " *)\r\n");

                                bool IsSetPoint = false;
                                // A setpoint needs the manual flag "1" and either ShowSetValue "1"
                                // or a non-empty fixed value. These attributes are read here,
                                // before they are rewritten later in this method.
                                if (InputObject["DalsavelManualEnabled"] != null && InputObject["DalsavelManualEnabled"].Value == "1")
                                {
                                    if (InputObject["DalsavelShowSetValue"] != null && InputObject["DalsavelShowSetValue"].Value == "1")
                                        IsSetPoint = true;
                                    if (InputObject["DalsavelFixedValue"] != null && InputObject["DalsavelFixedValue"].Value != "")
                                        IsSetPoint = true;
                                }
                                // Only points the user may edit and that show a set value or fixed
                                // values are treated as setpoints, which are persisted across
                                // controller restarts.
                                if (IsSetPoint)
                                {
                                    // Each setpoint uses two consecutive 16-bit registers for a
                                    // 32-bit value. Numbers start at SetValueSaveRegRangeStart and
                                    // advance by 2. Example: a start of 900 gives 900, 902, 904
                                    // and so on. Once the range end is reached, further setpoints
                                    // get no IEC persistence code, only a warning.
                                    if (SaveRegNumber < GlobalVar.SetValueSaveRegRangeEnd)
                                    {
                                        IEC_Program.Append("(* This point is a setpoint. If value is changed it is saved to registers and SaveRegistersTimer is reinitialised *)\r\n");
                                        // GetDisplayPointValueF receives the current value as
                                        // OldValue; a result different from it counts as a change
                                        // and starts the save sequence.
                                        IEC_Program.Append("NewValue := GetDisplayPointValueF(PointNumber:=" + tmpObjNumber.ToString() + ", SlaveAddress:=DisplayAddress, OldValue:=DisplayPoint" + tmpObjNumber.ToString() + ");\r\n");
                                        IEC_Program.Append("if (NewValue <> DisplayPoint" + tmpObjNumber.ToString() + ") then\r\n");
                                        // Resetting the timer to 0 restarts the 50-cycle delay in
                                        // WriteIEC, so the registers are saved once, 50 cycles
                                        // after the last change, instead of on every edit.
                                        IEC_Program.Append("    SaveRegistersTimer := 0;\r\n");
                                        // The value is stored as a fixed-point integer in
                                        // thousandths. Example: 21.5 becomes 21500, and on first
                                        // run it is read back and divided by 1000.0. Precision
                                        // beyond three decimals is lost.
                                        IEC_Program.Append("    diTemp := REAL_TO_DINT(NewValue*1000.0);\r\n");
                                        IEC_Program.Append("    dwTemp := DINT_TO_DWORD(diTemp);\r\n");
                                        // SetLongRegisterF here and GetLongRegisterF below use the
                                        // same SaveRegNumber, which pairs the save with the
                                        // first-run restore for this point.
                                        IEC_Program.Append("    Result := SetLongRegisterF(" + SaveRegNumber.ToString() + ", dwTemp);\r\n");
                                        IEC_Program.Append("end_if;\r\n");
                                        IEC_Program.Append("DisplayPoint" + tmpObjNumber.ToString() + " := NewValue;\r\n");
                                        // This block comes after the normal read, so on the first
                                        // cycle the saved register value overwrites whatever the
                                        // panel reported.
                                        IEC_Program.Append("if (FirstRun = 1) then\r\n");
                                        IEC_Program.Append("    (* At first run point value is loaded from registers *)\r\n");
                                        IEC_Program.Append("    dwTemp := GetLongRegisterF(" + SaveRegNumber.ToString() + ");\r\n");
                                        IEC_Program.Append("    diTemp := DWORD_TO_DINT(dwTemp);\r\n");
                                        IEC_Program.Append("    DisplayPoint" + tmpObjNumber.ToString() + " := DINT_TO_REAL(diTemp) / 1000.0;\r\n");
                                        IEC_Program.Append("end_if;\r\n");
                                        // The counter moves only when save code was emitted, so
                                        // register pairs are packed without gaps.
                                        SaveRegNumber += 2;
                                    }
                                    else
                                    {
                                        MessageBox.Show("Cannot generate IEC-code to save all controller set values, register range reserved in HTMLtoDISPLAY.ini is too small!\r\n!");
                                    }
                                }
                                else
                                {
                                    // Points that are not setpoints are read each cycle straight
                                    // into their variable, with no persistence.
                                    IEC_Program.Append("DisplayPoint" + tmpObjNumber.ToString() + " := GetDisplayPointValueF(PointNumber:=" + tmpObjNumber.ToString() + ", SlaveAddress:=DisplayAddress, OldValue:=DisplayPoint" + tmpObjNumber.ToString() + ");\r\n");
                                }

                                // Each declared point is written back with the type and unit of
                                // the object that first declared it, since later objects for the
                                // same point emit no IEC code.
                                IEC_Program.Append("Result := SetDisplayPointF(PointNumber:=" + tmpObjNumber.ToString() + ", PointType:=" + ValueType.ToString() + ", PointUnit:=" + UnitIndex.ToString() + ", SlaveAddress:=DisplayAddress, PointValue:=DisplayPoint" + tmpObjNumber.ToString() + " );\r\n");
                                IEC_Program.Append("\r\n");
                                // OpMode is HISTORY only when the option appeared on this object's
                                // id; the call goes into the else branch left open in
                                // MultiHistory.
                                if (OpMode == "HISTORY")
                                {
                                    IEC_HistoryProgram.Append(" (* " + Info + " *)\r\n");
                                    IEC_HistoryProgram.Append(" Result := SaveHistoryF(PointNumber:=" + tmpObjNumber.ToString() + ", Address:=DisplayAddress, HistoryValue:=DisplayPoint" + tmpObjNumber.ToString() + ", TimeInterval:=240);\r\n");
                                    IEC_HistoryProgram.Append("\r\n");
                                }
                            }
                            // The panel register for a point is (n - 1) * 3, so each point spans
                            // three registers. Example: POINT1 maps to 0 and POINT4 to 9.
                            tmpObjNumber -= 1;
                            tmpObjNumber *= 3;
                            ObjectModbusRegister += "UW_SetModbusRegister(pDalsavelObject" + InputObject.Value + ", " + tmpObjNumber.ToString() + ");\r\n";
                            // ModbusReg is assigned only on this success path; when the number is
                            // out of range, this object does not set the field.
                            SaveStruct.ModbusReg = (ushort)tmpObjNumber;
                        }
                        catch
                        {
                            MessageBox.Show("Making IEC-program failed");
                        }
                    }
                    else
                    {
                        MessageBox.Show("Max " + GlobalVar.MaxPoints.ToString() + " physical points! Point name has to be POINT1 - POINT" + GlobalVar.MaxPoints.ToString());
                    }
                }
                else if (InputObject["DalsavelPntId"].Value.Contains("MODBUS") && !InputObject["DalsavelPntId"].Value.Contains("MODBUS_ADDRESS"))
                {
                    if (GlobalVar.OperatingMode == "")
                    {
                        // The first MODBUS object fixes master mode for the whole project.
                        GlobalVar.OperatingMode = "MASTER";
                    }
                    else if (GlobalVar.OperatingMode == "SLAVE")
                    {
                        MessageBox.Show("Cannot operate as modbus slave and master, use only POINTxx or MODBUSxx points in your project.");
                        SaveStruct.ClearPoint();
                        return;
                    }
                    try
                    {
                        // Options follow the id separated by ':'; the first part, such as
                        // "MODBUS5", matches none of the tests below and is ignored.
                        string[] modbusparams = InputObject["DalsavelPntId"].Value.Split(new char[] { ':' });
                        // These defaults apply when the id leaves an option out: slave 1, register
                        // 0, holding register, one INT16 register.
                        ushort modbusaddress = 1; //If these are not defined set the default values first
                        // Register 0, one register, type 8 and format 1 are the values used when
                        // the id gives no REG, format or register type option.
                        ushort modbusreg = 0;
                        ushort modbusregcount = 1;
                        ushort modbustype = 8;
                        string modbusregtype = "Holding Register";
                        ushort modbusregformat = 1;
                        string modbusregformatstring = "INT16";
                        ushort modbusregformatparameter = 0;
                        // Tests run in order and the first match wins, so longer names are tested
                        // first: UINT16 before INT16, UINT32 before INT32, REV_FLOAT before FLOAT.
                        // DISCRETE and COIL also set the BIT format, which a later format option
                        // in the same id replaces.
                        foreach (string modbusparam in modbusparams)
                        {
                            // Options are separated by ':' and values follow '=', for example
                            // "MODBUS:ADD=5:REG=100:FLOAT". ADD and REG are matched only at the
                            // start of an option.
                            if (modbusparam.StartsWith("ADD")) modbusaddress = ushort.Parse(modbusparam.Substring(modbusparam.IndexOf('=') + 1));
                            else if (modbusparam.StartsWith("REG")) modbusreg = ushort.Parse(modbusparam.Substring(modbusparam.IndexOf('=') + 1));
                            else if (modbusparam.Contains("HOLDING")) { modbusregtype = "Holding Register"; modbustype = 8; }
                            else if (modbusparam.Contains("INPUT")) { modbusregtype = "Input Register"; modbustype = 9; }
                            else if (modbusparam.Contains("DISCRETE")) { modbusregtype = "Discrete Input"; modbusregformatstring = "BIT"; modbustype = 11; modbusregformat = 9; }
                            else if (modbusparam.Contains("COIL")) { modbusregtype = "Coil"; modbusregformatstring = "BIT"; modbustype = 10; modbusregformat = 9; }
                            else if (modbusparam.Contains("SINGLEREG")) { modbusregtype = "Single Holding Register"; modbustype = 15; }
                            else if (modbusparam.Contains("UINT16")) { modbusregformatstring = "UINT16"; modbusregformat = 2; modbusregcount = 1; }
                            else if (modbusparam.Contains("INT16")) { modbusregformatstring = "INT16"; modbusregformat = 1; modbusregcount = 1; }
                            else if (modbusparam.Contains("REV_INT32")) { modbusregformatstring = "REV_INT32"; modbusregformat = 5; modbusregcount = 2; }
                            else if (modbusparam.Contains("REV_UINT32")) { modbusregformatstring = "REV_UINT32"; modbusregformat = 6; modbusregcount = 2; }
                            else if (modbusparam.Contains("UINT32")) { modbusregformatstring = "UINT32"; modbusregformat = 4; modbusregcount = 2; }
                            else if (modbusparam.Contains("INT32")) { modbusregformatstring = "INT32"; modbusregformat = 3; modbusregcount = 2; }
                            else if (modbusparam.Contains("REV_FLOAT")) { modbusregformatstring = "REV_FLOAT"; modbusregformat = 8; modbusregcount = 2; }
                            else if (modbusparam.Contains("FLOAT")) { modbusregformatstring = "FLOAT"; modbusregformat = 7; modbusregcount = 2; }
                            else if (modbusparam.Contains("BITMASK"))
                            {
                                // The mask follows a ';' and is parsed as hexadecimal. Example:
                                // "BITMASK;00F0" gives 0x00F0.
                                modbusregformatparameter = ushort.Parse(modbusparam.Substring(modbusparam.IndexOf(';') + 1), System.Globalization.NumberStyles.HexNumber);
                                modbusregformatstring = "BITMASK";
                                modbusregformat = 10;
                                modbusregcount = 1;
                            }

                        }
                        GlobalVar.Log.AppendLine("Added modbusdevice. Address=" + modbusaddress.ToString() + ", StartRegister=" + modbusreg.ToString() + ", RegisterType=" + modbusregtype + ", RegisterFormat=" + modbusregformatstring);
                        // The same parameters go to the page record and, below, to a device entry
                        // in GlobalVar.ModbusDevices.
                        SaveStruct.AddModbusMaster(modbusaddress, modbusreg, modbusregcount, modbustype, modbusregformat, modbusregformatparameter);

                        // Each MODBUS object adds its own device entry; objects reading the same
                        // register are not merged here.
                        ModbusDevice device = new ModbusDevice();
                        device.DeviceAddress = modbusaddress;
                        device.DeviceFormat = modbusregformat;
                        device.DeviceRegCount = modbusregcount;
                        device.DeviceReadReg = modbusreg;
                        device.DeviceWriteReg = modbusreg;
                        // Read and write use the same register, with a fixed 50 timeout for every
                        // master device.
                        device.DeviceTimeout = 50;
                        device.DeviceType = modbustype;
                        GlobalVar.ModbusDevices.Add(device);
                    }
                    catch
                    {
                        GlobalVar.Log.AppendLine("Invalid point name: " + InputObject["DalsavelPntId"].Value);
                        // With GlobalVar.NoWarnMode set, parse errors only go to the log.
                        if (GlobalVar.NoWarnMode == false) MessageBox.Show("Invalid point name: " + InputObject["DalsavelPntId"].Value, "Parse error");
                    }
                }

                string ObjectCharSet = "";

                if (InputObject["DalsavelManualEnabled"] != null)
                {
                    // ManualEnabled is reused to hold the char-set flag. It becomes the
                    // ShowSetValue value only for analog points and texts, and 0 for every other
                    // type, regardless of what the page set.
                    InputObject["DalsavelManualEnabled"].Value = "0";
                    if (InputObject["DalsavelType"].Value == "DalsavelAnalogPoint" || InputObject["DalsavelType"].Value == "DalsavelText")
                    {
                        if (InputObject["DalsavelShowSetValue"] != null)
                            InputObject["DalsavelManualEnabled"].Value = InputObject["DalsavelShowSetValue"].Value;
                    }
                    // The C line carries the rewritten value, 0 or the ShowSetValue text, not the
                    // original manual flag.
                    ObjectCharSet += "UW_SetShowCharSet(pDalsavelObject" + InputObject.Value + ", " + InputObject["DalsavelManualEnabled"].Value + ");\r\n";
                    // Values 2 (PIN mode) and 3 (bar without edit) set earlier have priority and
                    // are not replaced by the plain 0/1 edit flag.
                    if (SaveStruct.EnableCharSet < 2)
                        SaveStruct.EnableCharSet = Byte.Parse(InputObject["DalsavelManualEnabled"].Value);
                }

                // TextColor0 overrides DalsavelFrontColor for the color value, but the C comment
                // after the number still shows the DalsavelFrontColor text.
                System.Drawing.Color FrontColor = System.Drawing.ColorTranslator.FromHtml(InputObject["DalsavelFrontColor"].Value);
                if (InputObject["TextColor0"] != null)
                    FrontColor = System.Drawing.ColorTranslator.FromHtml(InputObject["TextColor0"].Value);

                // An empty DalsavelBgColor is replaced by the block below before the color is
                // used.
                System.Drawing.Color BgColor = System.Drawing.ColorTranslator.FromHtml(InputObject["DalsavelBgColor"].Value);
                string BgColorHTML;
                BgColorHTML = InputObject["DalsavelBgColor"].Value;

                // An empty background color means transparent for images or symbols and for texts
                // when the matching global mode is on. Otherwise it means the page background
                // color.
                if (InputObject["DalsavelBgColor"].Value == "")
                {
                    //use transparent image with an image having no background color defined
                    if (Form1.TransparentImagesMode == true && (InputObject["DalsavelType"].Value == "DalsavelImage" || InputObject["DalsavelType"].Value == "DalsavelSymbol"))
                    {
                        // Alpha 0 is the transparency marker. It reaches ConvertTo16bitColor as a
                        // fully transparent black.
                        BgColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                        BgColorHTML = "Transparent";
                    }
                    //use transparent text to image if no background color defined
                    else if (Form1.TransparentTextMode == true && InputObject["DalsavelType"].Value == "DalsavelText")
                    {
                        BgColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                        BgColorHTML = "Transparent";
                    }
                    else
                    {
                        // Objects without their own background, outside the transparent modes,
                        // take the page color last set by BGCOLOR.
                        BgColor = System.Drawing.ColorTranslator.FromHtml(GlobalBackGroundColor);
                        BgColorHTML = GlobalBackGroundColor;
                    }
                }

                string FrontColorS;
                string BgColorS;

                FrontColorS = "";
                BgColorS = "";
                // Both colors are converted once for the C lines and again for the record fields,
                // which are parsed back from the text form.
                FrontColorS += "UW_SetFrontColor(pDalsavelObject" + InputObject.Value + ", " + ImageConverter.ConvertTo16bitColor(FrontColor).ToString() + "); //" + InputObject["DalsavelFrontColor"].Value + "\r\n";
                BgColorS += "UW_SetBgColor(pDalsavelObject" + InputObject.Value + ", " + ImageConverter.ConvertTo16bitColor(BgColor).ToString() + "); //" + BgColorHTML + "\r\n";
                SaveStruct.FrontColor = UInt16.Parse(ImageConverter.ConvertTo16bitColor(FrontColor).ToString());
                SaveStruct.BgColor = UInt16.Parse(ImageConverter.ConvertTo16bitColor(BgColor).ToString());

                string ObjectHiding = "";
                // Hide mode and value are written only for modes 1 to 3, and HideValue must then
                // parse as an integer; other modes leave the record's hide fields as they were.
                if (InputObject["DalsavelHideObject"] != null)
                {
                    // Only hide modes 1 to 3 are written. NOSCALE in the point id forces mode 3
                    // earlier.
                    if (InputObject["DalsavelHideObject"].Value.Equals("1") || InputObject["DalsavelHideObject"].Value.Equals("2") || InputObject["DalsavelHideObject"].Value.Equals("3"))
                    {
                        ObjectHiding += "UW_SetHiding(pDalsavelObject" + InputObject.Value + ", " + InputObject["DalsavelHideObject"].Value + ", " + InputObject["DalsavelHideValue"].Value + ");\r\n";
                        SaveStruct.HideMode = UInt16.Parse(InputObject["DalsavelHideObject"].Value);
                        SaveStruct.HideValue = Int32.Parse(InputObject["DalsavelHideValue"].Value);
                    }
                }
                string ObjectFixedValue = "";
                if (InputObject["DalsavelFixedValue"] != null)
                {
                    // The original text is kept for the error message because the attribute itself
                    // is trimmed below.
                    string FixedValueOrg = InputObject["DalsavelFixedValue"].Value; 
                    try
                    {
                        string[] FixedValue={};
                        fixedvalue=0;
                        // Fixed value types: 0 is a plain list of allowed values, 255 means add
                        // and 254 means subtract. For 255 and 254 the count field also holds the
                        // type code.
                        fixedvaluetype=0; // 0= no handling 255=add value; 254 subtract value

                        if (InputObject["DalsavelFixedValue"].Value.CompareTo("") != 0)
                        {
                            // Leading and trailing signs are stripped before splitting. Example:
                            // "+10 0 100" splits into ["10","0","100"], and the sign is still
                            // checked on the untrimmed value below.
                            FixedValue = InputObject["DalsavelFixedValue"].Value.Trim("+-".ToCharArray()).Split(new char[] { ' ' });
                            // Leading and trailing 'A' characters are stripped from the attribute
                            // before the sign and separator checks.
                            InputObject["DalsavelFixedValue"].Value = InputObject["DalsavelFixedValue"].Value.Trim(new char[] { 'A' });
                            // The warning for '.' or ',' does not stop processing; the later
                            // int.Parse calls then fail and the catch reports the value.
                            if (InputObject["DalsavelFixedValue"].Value.Contains(".") || InputObject["DalsavelFixedValue"].Value.Contains(","))
                                MessageBox.Show("Error! \"Fixed Value\" has to be integer! Use 100 for 0.10 if 2 desimals used, etc...");
                            // add value defined ?
                            if ((InputObject["DalsavelFixedValue"].Value.StartsWith("+")) && (FixedValue.Length == 3))
                            { 
                                // Example: "+10 0 100" gives the C array {10, 100}; below, VALUES
                                // becomes [10, 100], with min 0 and max 100 on the record.
                                fixedvaluetype=255; fixedvalue=255;
                                CFile_Variables.Append("static const int32_t DalsavelFixedValues" + InputObject.Value + "[] = {" + FixedValue[0] + ", " + FixedValue[2] + "};\r\n");
                            }
                            // subtract value defined ?
                            else if (InputObject["DalsavelFixedValue"].Value.StartsWith("-") && (FixedValue.Length == 3))
                            {
                                // Example: "-10 0 100" gives the C array {10, 0}; below, VALUES
                                // becomes [10, 0], with min 0 and max 100 on the record.
                                fixedvaluetype=254; fixedvalue=254;
                                CFile_Variables.Append("static const int32_t DalsavelFixedValues" + InputObject.Value + "[] = {" + FixedValue[0] + ", " + FixedValue[1] + "};\r\n");
                            }
                            else
                            {
                                // Any other form, such as a single value or a sign with the wrong
                                // field count, becomes a list of allowed values, one per
                                // space-separated field.
                                FixedValue = InputObject["DalsavelFixedValue"].Value.Trim().Split(new char[] { ' ' });
                                // Example: "0 50 100" gives the C array {0, 50, 100, } and a count
                                // of 3.
                                CFile_Variables.Append("static const int32_t DalsavelFixedValues" + InputObject.Value + "[] = {");
                                for (int i = 0; i < FixedValue.Length; i++)
                                {
                                    CFile_Variables.Append(FixedValue[i] + ", ");
                                }
                                CFile_Variables.Append("};\r\n");
                                fixedvalue = FixedValue.Length;
                            }
                        }
                        // Nothing is emitted for an empty fixed value, because fixedvalue stays 0.
                        if (fixedvalue > 0)
                        {
                            ObjectFixedValue += "UW_SetFixedValue(pDalsavelObject" + InputObject.Value + ", " + fixedvalue.ToString() + ", DalsavelFixedValues" + InputObject.Value + ");\r\n";
                            int[] VALUES;
                            if (fixedvaluetype == 0)
                            {
                                VALUES = new int[FixedValue.Length];
                                int i = 0;
                                foreach (string str in FixedValue)
                                {
                                    VALUES[i++] = int.Parse(str);
                                }
                            }
                            else // addvalue or subtractvalue defined
                            {
                                VALUES = new int[2];
                                // The first field is the default value in both step forms, while
                                // the list form simply keeps every field.
                                VALUES[0] = int.Parse(FixedValue[0]); // save default-value
                                // When both step operands name points, the step is computed by the
                                // panel from those two points with math operator 5, and VALUES[1]
                                // stays 0.
                                if ((FixedValue[1].Contains("POINT")) && (FixedValue[2].Contains("POINT")))
                                {
                                    // Substring(5) drops "POINT", so "+10 POINT2 POINT3" passes
                                    // points 2 and 3 with operator 5, and no min or max is set
                                    // from the fields.
                                    SaveStruct.AddMath(int.Parse(FixedValue[1].Substring(5)), int.Parse(FixedValue[2].Substring(5)), 5);
                                }
                                else if (fixedvaluetype == 254) // subtract ?
                                { 
                                    VALUES[1] = int.Parse(FixedValue[1]);
                                    SaveStruct.SetMin(VALUES[1]);
                                    SaveStruct.SetMax(int.Parse(FixedValue[2]));
                                }
                                else // addvalue
                                {
                                    VALUES[1] = int.Parse(FixedValue[2]);
                                    SaveStruct.SetMin(int.Parse(FixedValue[1]));
                                    SaveStruct.SetMax(VALUES[1]);
                                }
                            }
                            // AddFixedValue receives the type, 0, 254 or 255, with the values; in
                            // the list form their number equals the C count.
                            SaveStruct.AddFixedValue(fixedvaluetype, VALUES);
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Invalid Fixed Value: " + FixedValueOrg);
                    }
                }

                string ObjectCaption = "";
                string ObjectTimer = "";

                // The point id is now the part before any '#', so keyword ids such as TIME or
                // REG0123 are compared without options.
                string PointIdUpper = InputObject["DalsavelPntId"].Value.ToUpper();

                if (InputObject["DalsavelTextShowValue"] != null && InputObject["TextText0"] != null)
                {
                    // State texts (StateTextCount > 0) take the value or lookup branch. Only
                    // single texts are checked for the special keywords below, which match either
                    // the text or the point id.
                    string TextFor = InputObject["TextText0"].Value.ToUpper();
                    if (StateTextCount == 0)
                    {
                        // Keywords match either the whole text or the whole point id, so a text
                        // "time" upper-cases to TIME and turns the label into a clock updated
                        // every 1000 ms.
                        if (TextFor == "TIME" || PointIdUpper == "TIME")
                        {
                            ObjectCaption += "UTIL_TimeToStr((uint8_t*)DalsavelString" + InputObject.Value + ", 0);\r\n";
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_TIME_CAPTION);\r\n";
                            ObjectTimer += "UW_SetTimer(pDalsavelObject" + InputObject.Value + ", (void*)UW_UpdateObject, 1000);\r\n";
                            SaveStruct.CaptionType = 252;

                        }
                        else if (TextFor == "TIME2" || PointIdUpper == "TIME2")
                        {
                            ObjectCaption += "UTIL_TimeToStr((uint8_t*)DalsavelString" + InputObject.Value + ", 1);\r\n";
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_TIME2_CAPTION);\r\n";
                            ObjectTimer += "UW_SetTimer(pDalsavelObject" + InputObject.Value + ", (void*)UW_UpdateObject, 1000);\r\n";
                            SaveStruct.CaptionType = 253;
                        }
                        else if (PointIdUpper.StartsWith("TIME3")) { SaveStruct.CaptionType = 247;}
                        else if (PointIdUpper.StartsWith("TIME4")) { SaveStruct.CaptionType = 248;}
                        else if (TextFor == "DATE" || PointIdUpper == "DATE")
                        {
                            ObjectCaption += "UTIL_TimeToStr((uint8_t*)DalsavelString" + InputObject.Value + ", 2);\r\n";
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_DATE_CAPTION);\r\n";
                            ObjectTimer += "UW_SetTimer(pDalsavelObject" + InputObject.Value + ", (void*)UW_UpdateObject, 1000);\r\n";
                            SaveStruct.CaptionType = 254;
                        }
                        else if (TextFor == "TEMPERATURE" || PointIdUpper == "TEMPERATURE")
                        {
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_TEMPERATURE_CAPTION);\r\n";
                            ObjectTimer += "UW_SetTimer(pDalsavelObject" + InputObject.Value + ", (void*)UW_UpdateObject, 1000);\r\n";
                            SaveStruct.CaptionType = 250;
                        }
                        else if (TextFor == "TEMPERATURE_C0" || PointIdUpper == "TEMPERATURE_C0") {SaveStruct.CaptionType = 243;}
                        else if (TextFor == "TEMPERATURE_C1" || PointIdUpper == "TEMPERATURE_C1") {SaveStruct.CaptionType = 242;}
                        else if (TextFor == "TEMPERATURE_C2" || PointIdUpper == "TEMPERATURE_C2") {SaveStruct.CaptionType = 241;}

                        else if (TextFor == "TEMPERATURE_F" || PointIdUpper == "TEMPERATURE_F") {SaveStruct.CaptionType = 245;}
                        else if (TextFor == "TEMPERATURE_F0" || PointIdUpper == "TEMPERATURE_F0") {SaveStruct.CaptionType = 246;}
                        else if (TextFor == "TEMPERATURE_F1" || PointIdUpper == "TEMPERATURE_F1") {SaveStruct.CaptionType = 245;}
                        else if (TextFor == "TEMPERATURE_F2" || PointIdUpper == "TEMPERATURE_F2") {SaveStruct.CaptionType = 244;}

                        else if (TextFor == "VERSION" || PointIdUpper == "VERSION")
                        {
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_VERSION_CAPTION);\r\n";
                            SaveStruct.CaptionType = 249;
                        }
                        else if (InputObject["DalsavelTextShowValue"].Value.Equals("1") && TextFor.StartsWith("STRING"))
                        {
                            // Register strings refresh every 100 ms, faster than the 1000 ms clock
                            // and temperature captions.
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_REGISTER_CAPTION);\r\n";
                            ObjectTimer += "UW_SetTimer(pDalsavelObject" + InputObject.Value + ", (void*)UW_UpdateObject, 100);\r\n";
                            SaveStruct.CaptionType = 251;
                        }
                        else if (InputObject["DalsavelTextShowValue"].Value.Equals("1"))
                        {
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_VALUE_CAPTION);\r\n";
                            SaveStruct.CaptionType = 255;
                        }
                        else
                        {
                            // No CaptionType is assigned on this path.
                            ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_FIXED_CAPTION);\r\n";
                        }
                    }
                    else if (InputObject["DalsavelTextShowValue"].Value.Equals("1"))
                    {
                        ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_VALUE_CAPTION);\r\n";
                        SaveStruct.CaptionType = 255;
                    }
                    else
                    {
                        // State-text lookups start with the first entry's text as caption; no
                        // CaptionType is assigned on this path.
                        ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", sDalsavelString" + InputObject.Value + "[0].pText, strlen(sDalsavelString" + InputObject.Value + "[0].pText), UW_LOOKUP_CAPTION);\r\n";
                    }
                }
                else if (InputObject["DalsavelType"].Value == "DalsavelAnalogPoint")
                {
                    // Analog points without text attributes show their value.
                    ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_VALUE_CAPTION);\r\n";
                    SaveStruct.CaptionType = 255;
                }
                else if (InputObject["DalsavelType"].Value == "DalsavelBinaryPoint")
                {
                    ObjectCaption += "UW_SetCaption(pDalsavelObject" + InputObject.Value + ", DalsavelString" + InputObject.Value + ", strlen(DalsavelString" + InputObject.Value + "), UW_FIXED_CAPTION);\r\n";
                    SaveStruct.CaptionType = 0;
                }
                // The time-schedule ids override any caption type chosen above. Schedules 1 to 5
                // start at 10, 50, 90, 130 and 170. Each block has 7 day flags limited to 0..1,
                // then 8 states limited to 0..15, 8 hours limited to 0..23 and 8 minutes limited
                // to 0..59.
                if (PointIdUpper != null)
                {
                    // This switch runs after the caption choice, so a TIMESCH id replaces the
                    // CaptionType chosen above in the record only; the C caption lines stay.
                    // Within a schedule, days add 0 to 6, states 7 to 14, hours 15 to 22 and
                    // minutes 23 to 30. Example: TIMESCH3_HOUR5 is 90 + 15 + 4 = 109.
                    switch (PointIdUpper)
                    {
                        case "TIMESCH1_SAT": SaveStruct.CaptionType = 10; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH1_SUN": SaveStruct.CaptionType = 11; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH1_MON": SaveStruct.CaptionType = 12; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH1_TUE": SaveStruct.CaptionType = 13; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH1_WED": SaveStruct.CaptionType = 14; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH1_THU": SaveStruct.CaptionType = 15; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH1_FRI": SaveStruct.CaptionType = 16; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;

                        case "TIMESCH1_STATE1": SaveStruct.CaptionType = 17; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE2": SaveStruct.CaptionType = 18; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE3": SaveStruct.CaptionType = 19; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE4": SaveStruct.CaptionType = 20; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE5": SaveStruct.CaptionType = 21; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE6": SaveStruct.CaptionType = 22; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE7": SaveStruct.CaptionType = 23; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;
                        case "TIMESCH1_STATE8": SaveStruct.CaptionType = 24; SaveStruct.SetMin(0); SaveStruct.SetMax(15); break;

                        case "TIMESCH1_HOUR1": SaveStruct.CaptionType = 25; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR2": SaveStruct.CaptionType = 26; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR3": SaveStruct.CaptionType = 27; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR4": SaveStruct.CaptionType = 28; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR5": SaveStruct.CaptionType = 29; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR6": SaveStruct.CaptionType = 30; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR7": SaveStruct.CaptionType = 31; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;
                        case "TIMESCH1_HOUR8": SaveStruct.CaptionType = 32; SaveStruct.SetMin(0); SaveStruct.SetMax(23); break;

                        case "TIMESCH1_MIN1": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 33; break;
                        case "TIMESCH1_MIN2": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 34; break;
                        case "TIMESCH1_MIN3": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 35; break;
                        case "TIMESCH1_MIN4": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 36; break;
                        case "TIMESCH1_MIN5": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 37; break;
                        case "TIMESCH1_MIN6": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 38; break;
                        case "TIMESCH1_MIN7": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 39; break;
                        case "TIMESCH1_MIN8": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 40; break;

                        case "TIMESCH2_SAT": SaveStruct.CaptionType = 50; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH2_SUN": SaveStruct.CaptionType = 51; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH2_MON": SaveStruct.CaptionType = 52; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH2_TUE": SaveStruct.CaptionType = 53; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH2_WED": SaveStruct.CaptionType = 54; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH2_THU": SaveStruct.CaptionType = 55; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;
                        case "TIMESCH2_FRI": SaveStruct.CaptionType = 56; SaveStruct.SetMin(0); SaveStruct.SetMax(1); break;

                        case "TIMESCH2_STATE1": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 57; break;
                        case "TIMESCH2_STATE2": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 58; break;
                        case "TIMESCH2_STATE3": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 59; break;
                        case "TIMESCH2_STATE4": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 60; break;
                        case "TIMESCH2_STATE5": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 61; break;
                        case "TIMESCH2_STATE6": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 62; break;
                        case "TIMESCH2_STATE7": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 63; break;
                        case "TIMESCH2_STATE8": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 64; break;

                        case "TIMESCH2_HOUR1": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 65; break;
                        case "TIMESCH2_HOUR2": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 66; break;
                        case "TIMESCH2_HOUR3": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 67; break;
                        case "TIMESCH2_HOUR4": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 68; break;
                        case "TIMESCH2_HOUR5": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 69; break;
                        case "TIMESCH2_HOUR6": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 70; break;
                        case "TIMESCH2_HOUR7": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 71; break;
                        case "TIMESCH2_HOUR8": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 72; break;

                        case "TIMESCH2_MIN1": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 73; break;
                        case "TIMESCH2_MIN2": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 74; break;
                        case "TIMESCH2_MIN3": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 75; break;
                        case "TIMESCH2_MIN4": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 76; break;
                        case "TIMESCH2_MIN5": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 77; break;
                        case "TIMESCH2_MIN6": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 78; break;
                        case "TIMESCH2_MIN7": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 79; break;
                        case "TIMESCH2_MIN8": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 80; break;

                        case "TIMESCH3_SAT": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 90; break;
                        case "TIMESCH3_SUN": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 91; break;
                        case "TIMESCH3_MON": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 92; break;
                        case "TIMESCH3_TUE": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 93; break;
                        case "TIMESCH3_WED": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 94; break;
                        case "TIMESCH3_THU": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 95; break;
                        case "TIMESCH3_FRI": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 96; break;

                        case "TIMESCH3_STATE1": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 97; break;
                        case "TIMESCH3_STATE2": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 98; break;
                        case "TIMESCH3_STATE3": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 99; break;
                        case "TIMESCH3_STATE4": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 100; break;
                        case "TIMESCH3_STATE5": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 101; break;
                        case "TIMESCH3_STATE6": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 102; break;
                        case "TIMESCH3_STATE7": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 103; break;
                        case "TIMESCH3_STATE8": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 104; break;

                        case "TIMESCH3_HOUR1": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 105; break;
                        case "TIMESCH3_HOUR2": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 106; break;
                        case "TIMESCH3_HOUR3": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 107; break;
                        case "TIMESCH3_HOUR4": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 108; break;
                        case "TIMESCH3_HOUR5": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 109; break;
                        case "TIMESCH3_HOUR6": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 110; break;
                        case "TIMESCH3_HOUR7": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 111; break;
                        case "TIMESCH3_HOUR8": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 112; break;

                        case "TIMESCH3_MIN1": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 113; break;
                        case "TIMESCH3_MIN2": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 114; break;
                        case "TIMESCH3_MIN3": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 115; break;
                        case "TIMESCH3_MIN4": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 116; break;
                        case "TIMESCH3_MIN5": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 117; break;
                        case "TIMESCH3_MIN6": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 118; break;
                        case "TIMESCH3_MIN7": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 119; break;
                        case "TIMESCH3_MIN8": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 120; break;

                        case "TIMESCH4_SAT": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 130; break;
                        case "TIMESCH4_SUN": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 131; break;
                        case "TIMESCH4_MON": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 132; break;
                        case "TIMESCH4_TUE": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 133; break;
                        case "TIMESCH4_WED": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 134; break;
                        case "TIMESCH4_THU": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 135; break;
                        case "TIMESCH4_FRI": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 136; break;

                        case "TIMESCH4_STATE1": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 137; break;
                        case "TIMESCH4_STATE2": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 138; break;
                        case "TIMESCH4_STATE3": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 139; break;
                        case "TIMESCH4_STATE4": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 140; break;
                        case "TIMESCH4_STATE5": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 141; break;
                        case "TIMESCH4_STATE6": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 142; break;
                        case "TIMESCH4_STATE7": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 143; break;
                        case "TIMESCH4_STATE8": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 144; break;

                        case "TIMESCH4_HOUR1": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 145; break;
                        case "TIMESCH4_HOUR2": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 146; break;
                        case "TIMESCH4_HOUR3": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 147; break;
                        case "TIMESCH4_HOUR4": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 148; break;
                        case "TIMESCH4_HOUR5": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 149; break;
                        case "TIMESCH4_HOUR6": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 150; break;
                        case "TIMESCH4_HOUR7": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 151; break;
                        case "TIMESCH4_HOUR8": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 152; break;

                        case "TIMESCH4_MIN1": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 153; break;
                        case "TIMESCH4_MIN2": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 154; break;
                        case "TIMESCH4_MIN3": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 155; break;
                        case "TIMESCH4_MIN4": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 156; break;
                        case "TIMESCH4_MIN5": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 157; break;
                        case "TIMESCH4_MIN6": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 158; break;
                        case "TIMESCH4_MIN7": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 159; break;
                        case "TIMESCH4_MIN8": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 160; break;

                        case "TIMESCH5_SAT": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 170; break;
                        case "TIMESCH5_SUN": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 171; break;
                        case "TIMESCH5_MON": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 172; break;
                        case "TIMESCH5_TUE": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 173; break;
                        case "TIMESCH5_WED": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 174; break;
                        case "TIMESCH5_THU": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 175; break;
                        case "TIMESCH5_FRI": SaveStruct.SetMin(0); SaveStruct.SetMax(1); SaveStruct.CaptionType = 176; break;

                        case "TIMESCH5_STATE1": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 177; break;
                        case "TIMESCH5_STATE2": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 178; break;
                        case "TIMESCH5_STATE3": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 179; break;
                        case "TIMESCH5_STATE4": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 180; break;
                        case "TIMESCH5_STATE5": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 181; break;
                        case "TIMESCH5_STATE6": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 182; break;
                        case "TIMESCH5_STATE7": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 183; break;
                        case "TIMESCH5_STATE8": SaveStruct.SetMin(0); SaveStruct.SetMax(15); SaveStruct.CaptionType = 184; break;

                        case "TIMESCH5_HOUR1": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 185; break;
                        case "TIMESCH5_HOUR2": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 186; break;
                        case "TIMESCH5_HOUR3": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 187; break;
                        case "TIMESCH5_HOUR4": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 188; break;
                        case "TIMESCH5_HOUR5": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 189; break;
                        case "TIMESCH5_HOUR6": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 190; break;
                        case "TIMESCH5_HOUR7": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 191; break;
                        case "TIMESCH5_HOUR8": SaveStruct.SetMin(0); SaveStruct.SetMax(23); SaveStruct.CaptionType = 192; break;

                        case "TIMESCH5_MIN1": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 193; break;
                        case "TIMESCH5_MIN2": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 194; break;
                        case "TIMESCH5_MIN3": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 195; break;
                        case "TIMESCH5_MIN4": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 196; break;
                        case "TIMESCH5_MIN5": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 197; break;
                        case "TIMESCH5_MIN6": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 198; break;
                        case "TIMESCH5_MIN7": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 199; break;
                        case "TIMESCH5_MIN8": SaveStruct.SetMin(0); SaveStruct.SetMax(59); SaveStruct.CaptionType = 200; break;

                        // MODBUS_ADDRESS is excluded from master mode above and only sets this
                        // caption type.
                        case "MODBUS_ADDRESS": SaveStruct.CaptionType = 238; break;
                    }
                }
                // A REG id carries a 4-digit register number right after "REG". Example:
                // "REG0123:FLOAT" stores 123 in MidValue with caption 236. A shorter number throws
                // and is reported as unparsable.
                if (PointIdUpper.StartsWith("REG"))
                {
                    ushort reg = 0;
                    try
                    {
                        reg = ushort.Parse(PointIdUpper.Substring(3, 4));
                        SaveStruct.MidValue = reg;
                        // A REG id without a float suffix gets caption 240.
                        if (PointIdUpper.ToUpper().Contains(":FLOAT")) SaveStruct.CaptionType = 236;
                        else if (PointIdUpper.ToUpper().Contains(":REV_FLOAT")) SaveStruct.CaptionType = 237;
                        else SaveStruct.CaptionType = 240;
                    }
                    catch
                    {
                        if (GlobalVar.NoWarnMode == false) MessageBox.Show("Invalid PointId: " + PointIdUpper + ". Unable to parse registers number.");
                        GlobalVar.Log.Append("Invalid PointId: " + PointIdUpper + ". Unable to parse registers number.");
                    }
                }

                // The object marker is written even when the object is aborted, so the C file
                // shows where it was skipped.
                CFile_InitFunc.Append("//Object " + InputObject.Value + "\r\n");

                // An object that lies partly off the page is not created. ClearPoint discards the
                // page-file record built so far, and a #warning is placed in the C output instead.
                if (Hiding == 1)
                {
                    CFile_InitFunc.Append("//Aborted, coordinates out of display!\r\n");
                    CFile_InitFunc.Append("#warning \"Aborted, coordinates out of display!\"\r\n\r\n");
                    SaveStruct.ClearPoint();
                    GlobalVar.Log.Append("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " aborted, coordinates out of display!\r\n");
                    MessageBox.Show("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " coordinates out of display!");
                }
                else
                {
                    // The allocation lines come first, since every later line uses the pointer
                    // they set.
                    CFile_InitFunc.Append(Object);
                    CFile_InitFunc.Append(ObjectPosition);
                    CFile_InitFunc.Append(ObjectSize);
                    CFile_InitFunc.Append(FrontColorS);
                    CFile_InitFunc.Append(BgColorS);
                    CFile_InitFunc.Append(ObjectCaption);
                    CFile_InitFunc.Append(ObjectTimer);

                    // Objects start hidden, and the page's ShowObjects function makes them
                    // visible, so only one page's objects are shown at a time.
                    CFile_InitFunc.Append("UW_SetVisible(pDalsavelObject" + InputObject.Value + ", 0);\r\n");
                    CFile_InitFunc.Append(ObjectModbusRegister);
                    CFile_InitFunc.Append(ObjectFont);
                    CFile_InitFunc.Append(CreateObject);
                    CFile_InitFunc.Append(ObjectHiding);

                    CFile_InitFunc.Append(ObjectFixedValue);
                    CFile_InitFunc.Append(ObjectCharSet);
                    CFile_InitFunc.Append(ObjectMinMidMax);
                    CFile_InitFunc.Append("\r\n");
                    CFile_ShowFunc.Append("UW_SetVisible(pDalsavelObject" + InputObject.Value + ", 1);\r\n");

                    // The record is written here, after every field for this object is set;
                    // aborted and conflicting objects go through ClearPoint instead.
                    SaveStruct.WritePointToFile();

                    GlobalVar.Log.Append("Object: " + InputObject.Value + ": " + InputObject["DalsavelType"].Value + " created\r\n");
                }

            }
            catch (System.ArgumentException e)
            {
                // Only ArgumentException is handled here; the message says fatal, but the page
                // conversion continues with the next tag.
                MessageBox.Show("Fatal Error: " + e.Message);
            }
        }

        /// <summary>
        /// Maps a unit string to its index in UnitList, the unit byte sent to the panel. Example:
        /// "21.5 °C" is upper-cased, then its leading digits, comma, dot and spaces are trimmed to
        /// "°C", which gives 1. A string that matches no entry returns 0 and is logged as invalid.
        /// </summary>
        static int UnitLookUp(string unit)
        {
            unit = unit.ToUpper();
            unit = unit.Trim();
            // An apostrophe is accepted for the degree sign, so "'C" matches °C at index 1.
            unit = unit.Replace("'", "°");

            // "LUX" is folded to the list spelling "LX" before lookup.
            unit = unit.Replace("LUX", "LX");
            // Digits, separators and spaces form the prefix trimmed below.
            char[] ToInt2 = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '.', ' ' };
            
            // Only leading characters are trimmed. A sample text such as "12.3 %RH" therefore
            // reduces to the bare unit, and trailing text stays and makes the match fail.
            unit=unit.TrimStart(ToInt2);

            // The search starts at 1 because entry 0 is the empty "no unit" value, so an empty
            // input never matches it and falls through to 0 via the not-found path.
            int i = 1;
            for (i = 1; i < UnitList.Length; i++)
            {
                // The comparison is exact after the changes above. Example: "12.3 %RH" reduces to
                // "%RH", index 29, and "kwh" to "KWH", index 12.
                if (unit.Equals(UnitList[i]))
                {
                    break;
                }
            }
            // The loop runs off the end only when nothing matched. The index is then reset to 0
            // rather than left one past the list.
            if (i == UnitList.Length)
            {
                i = 0;
                // An empty unit also lands here and is logged as invalid, which happens for each
                // object whose options give no UNIT.
                GlobalVar.Log.Append("Invalid unit: ");
                GlobalVar.Log.AppendLine(unit);
            }
            else
            {
                GlobalVar.Log.Append("Unit detected: ");
                GlobalVar.Log.AppendLine(UnitList[i]);
            }

            return i;

        }

    }
}

/*
 * Runs the converter's jobs end to end against real files and checks the bytes and text they
 * write: pictures to image data, HTML pages to a link list, a page's object list to page, C and
 * IEC files, all outputs packed into one data file, a character set to a font, and the settings
 * file read and written back. Each test gets a fresh instance, so the constructor makes two new
 * folders, one for the program's output and one for the project. It also resets the shared static
 * settings in GlobalVar and Form1 that earlier tests may have changed. Tests that need the main
 * window create it with NewForm and point Program.MainForm at it before converting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BMPconvert;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The converter's jobs, each through the code that Form1 runs for it. Output goes to a new
    /// folder that stands for the folder of HTMLtoDISPLAY.exe.
    /// </summary>
    public class ConverterJobTests
    {
        /// <summary>
        /// Output folder; the jobs write into its UserFiles and TemporaryFiles subfolders, which
        /// the constructor creates.
        /// </summary>
        readonly string exe = Folders.New("exe");
        /// <summary>
        /// Project folder that the tests fill with pages, pictures and settings files as a project
        /// would hold them.
        /// </summary>
        readonly string project = Folders.New("project");

        /// <summary>
        /// The settings below are static, so they outlive a test; setting every one here keeps the
        /// result of a test independent of the order the tests run in.
        /// </summary>
        public ConverterJobTests()
        {
            Directory.CreateDirectory(Path.Combine(exe, "UserFiles/BinImages"));
            Directory.CreateDirectory(Path.Combine(exe, "TemporaryFiles"));
            GlobalVar.m_strExeFolder = Folders.Win(exe);
            // Unlike the output folder, the project folder is given with a trailing backslash; the
            // link test builds "\\main.htm" onto the bare path itself.
            GlobalVar.m_strProjectFolder = Folders.Win(project) + "\\";
            GlobalVar.NoWarnMode = true;
            GlobalVar.ManufacturerMode = false;
            GlobalVar.UseRelativePath = false;
            // A 320 by 240 page; the record test turns top-down positions into bottom-up ones
            // against this height.
            GlobalVar.PageWidth = 320;
            GlobalVar.PageHeight = 240;
            GlobalVar.ImageConversionTime = 0;
            GlobalVar.MaxInternalMemory = 260096;
            GlobalVar.OperatingMode = "";
            GlobalVar.Log = new StringBuilder();
            GlobalVar.ShortLinks = new AttributeList();
            GlobalVar.ModbusDevices = new List<ModbusDevice>();
            GlobalVar.ManualModbusDevices = new List<ModbusDevice>();
            GlobalVar.RGBmode = false;
            Form1.SDCardMode = false;
            Form1.TransparentImagesMode = false;
            Form1.TransparentTextMode = false;
        }

        /// <summary>
        /// A Form1 as Program.Main makes it, its output folder then moved to the test's folder.
        /// </summary>
        Form1 NewForm()
        {
            // Set on Program.MainForm because the converters reach the window, and the picture box
            // the first test checks, through that field.
            Program.MainForm = new Form1();
            // Set again after the form is made so the output lands in the test's folder and not
            // where the form itself puts it.
            GlobalVar.m_strExeFolder = Folders.Win(exe);
            return Program.MainForm;
        }

        /// <summary>
        /// Reads count 16-bit values starting at byte offset, two bytes apart; for example
        /// Words(bin, 4, 2) reads bytes 4 to 7 as two words.
        /// </summary>
        static ushort[] Words(byte[] bytes, int offset, int count)
        {
            return Enumerable.Range(0, count).Select(i => BitConverter.ToUInt16(bytes, offset + 2 * i)).ToArray();
        }

        [Fact]
        public void ConvertsAPictureIntoItsHeaderAndBinFile()
        {
            // The form must exist before converting, since the converted picture is shown in its
            // picture box.
            NewForm();
            string png = Path.Combine(project, "logo.png");
            using (Bitmap bm = new Bitmap(4, 3))
            {
                // Three rows of one colour each give a picture of exactly three colours, which the
                // log then reports.
                Color[] rows = { Color.Red, Color.Lime, Color.Blue };
                for (int y = 0; y < 3; y++)
                    for (int x = 0; x < 4; x++)
                        bm.SetPixel(x, y, rows[y]);
                bm.Save(png, ImageFormat.Png);
            }

            // What button1_Click does with the picture the dialog gives.
            Assert.Equal("logo.bin", new BMPconvert.ImageConverter().ConvertImage(png, true));

            Assert.NotNull(Program.MainForm.pictureBox1.Image);
            Assert.Contains("has 3 Colors", GlobalVar.Log.ToString());
            Assert.Contains("using 4bit palette 16 bytes", GlobalVar.Log.ToString());
            string header = File.ReadAllText(Path.Combine(exe, "TemporaryFiles/Images/logo.h"));
            Assert.StartsWith("/* Mode: 4bit indexed color, unpacked */\r\n0x0103,", header);
            // Under 16 colours the 4-bit form is the smallest: header, palette from the bottom row
            // up, then four indexes a word.
            byte[] bin = File.ReadAllBytes(Path.Combine(exe, "UserFiles/BinImages/logo.bin"));
            // Seven words make 14 bytes: the size the 4-bit form gives for a 4 by 3 picture of
            // three colours.
            Assert.Equal(new ushort[] { 0x0103, 0xF800, 0x07E0, 0x001F, 0x0000, 0x1111, 0x2222 }, Words(bin, 0, bin.Length / 2));
        }

        [Fact]
        public void APictureOfOver255ColoursIsWrittenUnindexed()
        {
            // Red runs 8, 24, ... 248 over 16 columns and green 4, 12, ... 132 over 17 rows, so
            // all 272 pixels differ, more than 255 colours.
            string png = Path.Combine(project, "photo.png");
            using (Bitmap bm = new Bitmap(16, 17))
            {
                for (int y = 0; y < 17; y++)
                    for (int x = 0; x < 16; x++)
                        bm.SetPixel(x, y, Color.FromArgb(x * 16 + 8, y * 8 + 4, 200));
                bm.Save(png, ImageFormat.Png);
            }

            // Unlike the first test this makes no form, so the result depends only on the
            // converter writing its files.
            Assert.Equal("photo.bin", new BMPconvert.ImageConverter().ConvertImage(png, false, 17, 16, false));

            Assert.StartsWith("/* Mode: unindexed, unpacked */\r\n0x0000,", File.ReadAllText(Path.Combine(exe, "TemporaryFiles/Images/photo.h")));
            byte[] bin = File.ReadAllBytes(Path.Combine(exe, "UserFiles/BinImages/photo.bin"));
            // A one-word header then one word per pixel: 2 + 2 * 16 * 17 = 546 bytes.
            Assert.Equal(2 + 2 * 16 * 17, bin.Length);
            Assert.Equal(0, BitConverter.ToUInt16(bin, 0));
        }

        [Fact]
        public void FindsTheProjectsPagesAndModbusLinks()
        {
            // The commented-out link must be ignored: its page does not exist, and a missing page
            // would end the search as the next test shows. PIN, MODBUS and CLOSE are not pages,
            // and "menu.htm#POINT3" stands for the numbered menu_1.htm and menu_2.htm.
            File.WriteAllText(Path.Combine(project, "main.htm"),
                "<html><body>\r\n" +
                "<!-- <img DalsavelHref=\"commented.htm\"> -->\r\n" +
                "<div DalsavelHref=\"page2.htm\">Next</div>\r\n" +
                "<img DalsavelHref=\"PIN\" src=\"a.png\">\r\n" +
                "<img DalsavelHref=MODBUS src=\"a.png\">\r\n" +
                "<img DalsavelHref=\"menu.htm#POINT3\" src=\"a.png\">\r\n" +
                "</body></html>\r\n");
            File.WriteAllText(Path.Combine(project, "page2.htm"),
                "<img DalsavelHref=\"Page2.htm:MODBUS:17\"><img DalsavelHref=\"CLOSE\">");
            File.WriteAllText(Path.Combine(project, "menu_1.htm"), "<p>1</p>");
            File.WriteAllText(Path.Combine(project, "menu_2.htm"), "<p>2</p>");

            LinkFinder finder = new LinkFinder();
            // Pages are returned in a list whose first entry is the start page; the rest come back
            // upper-cased.
            AttributeList links = finder.SearchForLinks(Folders.Win(project) + "\\main.htm");
            // Writes the Modbus links gathered by the search, here only the one from
            // "Page2.htm:MODBUS:17", so it must follow SearchForLinks.
            finder.GenerateModbusLinkFile();

            Assert.Equal("main.htm", links[0].Value);
            Assert.Equal("PAGE2.HTM", links[1].Value);
            // The order of the two menu pages is not fixed, so they are compared sorted.
            Assert.Equal(new[] { "MENU_1.HTM", "MENU_2.HTM" }, new[] { links[2].Value, links[3].Value }.OrderBy(s => s));
            Assert.Equal(4, links.Count);
            byte[] bin = File.ReadAllBytes(Path.Combine(exe, "UserFiles/ModbusLinkList.bin"));
            // Of the 28 bytes, the first 24 hold the header, the lower-cased page file and the 17
            // from the link as a word; the last four are not checked.
            Assert.Equal(28, bin.Length);
            Assert.Equal("M24\0\u0006\0\0\0m24_page2.bin\0\u0011\0", Encoding.ASCII.GetString(bin, 0, 24));
        }

        [Fact]
        public void AMissingPageEndsTheSearch()
        {
            File.WriteAllText(Path.Combine(project, "main.htm"), "<a DalsavelHref=\"gone.htm\">x</a>");

            // The search throws on the first link to a missing file instead of skipping it.
            Exception e = Assert.Throws<Exception>(() => new LinkFinder().SearchForLinks(Folders.Win(project) + "\\main.htm"));

            Assert.Equal("Link Error: File gone.htm not found!\r\nLinked from file main.htm.\r\n", e.Message);
        }

        [Fact]
        public void ShortNamesSkipTheNamesOfProjectAndSymbolFiles()
        {
            // Names a, b, c and d are taken: three in the project and c in its symbols folder,
            // with and without extensions alike.
            Directory.CreateDirectory(Path.Combine(project, "symbols"));
            File.WriteAllText(Path.Combine(project, "a.htm"), "");
            File.WriteAllText(Path.Combine(project, "b.png"), "");
            File.WriteAllText(Path.Combine(project, "d"), "");
            File.WriteAllText(Path.Combine(project, "symbols/c.png"), "");

            Assert.Equal("e", Form1.NextShortName(true));
            // Passing true starts from "a" again and false goes on from the last name given, so
            // after "e" the next free name is "f".
            Assert.Equal("f", Form1.NextShortName(false));

            // A relative symbols folder is found from the executable's folder.
            string symbols = Folders.New("symbols");
            File.WriteAllText(Path.Combine(symbols, "e.png"), "");
            // With a relative path the project's own symbols folder is no longer looked at, so "c"
            // is free; "d" is still a project file and "e" is now a symbol, so the next name after
            // "c" is "f".
            GlobalVar.UseRelativePath = true;
            GlobalVar.m_strRelativeSymbolsPath = "..\\" + Path.GetFileName(symbols);
            Assert.Equal("c", Form1.NextShortName(true));
            Assert.Equal("f", Form1.NextShortName(false));
        }

        [Fact]
        public void TurnsAPagesObjectListIntoItsPageFileCodeAndIecFiles()
        {
            AttributeList links = new AttributeList();
            // The page's own name comes from the link list, giving M24_page1 as the prefix of
            // every file below.
            links.Set("link1", "page1.htm");
            // Each line of the list ends in the object's number; the last text has no point and
            // takes its states from a file named in TextText1.
            string list = Path.Combine(exe, "TemporaryFiles/M24_page1.txt");
            // As HTMLtoImage.GenerateObjectTXT writes it: the body, a text, a bar and a button.
            File.WriteAllText(list,
                "<BGCOLOR bgColor=#ffffff>0\r\n" +
                "<OBJECT style=\"LEFT: 10px; TOP: 20px; WIDTH: 100px; HEIGHT: 30px\" DalsavelType=\"DalsavelText\" DalsavelManualEnabled=\"0\" DalsavelPntId=\"POINT1\" DalsavelHideObject=\"0\" DalsavelHideValue=\"0\" DalsavelFrontColor=\"#000000\" DalsavelBgColor=\"\" DalsavelHref=\"\" DalsavelTextShowValue=\"1\" DalsavelBold=\"0\" DalsavelTextSize=\"12\" DalsavelTextBorder=\"0\" TextText0=\"21.5 °C\" TextColor0=\"#000000\" TextValue0=\"\">1\r\n" +
                "<OBJECT style=\"LEFT: 10px; TOP: 100px; WIDTH: 20px; HEIGHT: 100px\" DalsavelType=\"DalsavelBar\" DalsavelManualEnabled=\"0\" DalsavelPntId=\"POINT2\" DalsavelHideObject=\"0\" DalsavelHideValue=\"0\" DalsavelFrontColor=\"#ff0000\" DalsavelBgColor=\"#ffffff\" DalsavelBarDirection=\"0\" MaxValue=\"100\" MiddleValue=\"\" MinValue=\"0\">2\r\n" +
                "<OBJECT style=\"LEFT: 200px; TOP: 100px; WIDTH: 60px; HEIGHT: 30px\" DalsavelType=\"DalsavelBinaryPoint\" DalsavelManualEnabled=\"0\" DalsavelPntId=\"POINT3\" DalsavelHideObject=\"0\" DalsavelHideValue=\"0\" DalsavelFrontColor=\"#000000\" DalsavelBgColor=\"#00ff00\" DalsavelHref=\"page2.htm\" value=\"ON\">3\r\n" +
                "<OBJECT style=\"LEFT: 10px; TOP: 60px; WIDTH: 100px; HEIGHT: 20px\" DalsavelType=\"DalsavelText\" DalsavelManualEnabled=\"0\" DalsavelPntId=\"\" DalsavelHideObject=\"0\" DalsavelHideValue=\"0\" DalsavelFrontColor=\"#000000\" DalsavelBgColor=\"\" DalsavelHref=\"\" DalsavelTextShowValue=\"1\" DalsavelBold=\"0\" DalsavelTextSize=\"12\" DalsavelTextBorder=\"0\" TextText1=\"states.txt\">4\r\n");
            // The state texts of the last text come from a file in the project folder.
            File.WriteAllText(Path.Combine(project, "states.txt"), "0,Off,#000000\r\n1,On,#00ff00\r\n");

            // The three steps run in this order: the init file from the link list, then the page's
            // objects, then the IEC files built from what the object step collected.
            new MCUConverter().CreateInitFile(links, false);
            MCUConverter.CreateObjects(Folders.Win(list));
            MCUConverter.WriteIEC();

            byte[] bin = File.ReadAllBytes(Path.Combine(exe, "UserFiles/m24_page1.bin"));
            Assert.Equal("M24\0", Encoding.ASCII.GetString(bin, 0, 4));
            // After the "M24" header come two words, 6 and 0xFFFF, and then the records.
            Assert.Equal(new ushort[] { 6, 0xFFFF }, Words(bin, 4, 2));
            // Each record: type, x, y (from the bottom), width, height, colours, register, ...;
            // the word at 80 counts the bytes after the 84-byte fixed part.
            List<ushort[]> records = new List<ushort[]>();
            // Walks the records by their sizes: each is 84 bytes plus the length stored at its
            // byte 80, and the walk must end exactly 4 bytes short of the file's end.
            int offset = 8;
            while (offset < bin.Length - 4)
            {
                records.Add(Words(bin, offset, 8));
                offset += 84 + BitConverter.ToUInt16(bin, offset + 80);
            }
            Assert.Equal(bin.Length - 4, offset);
            // y is measured from the bottom: 240 - TOP 20 - HEIGHT 30 = 190; for the bar 240 - 100
            // - 100 = 40 and for the button 240 - 100 - 30 = 110. The last word goes 0, 3, 6 for
            // POINT1 to POINT3.
            Assert.Equal(new ushort[] { 2, 10, 190, 100, 30, 0x0020, 0xFFFF, 0 }, records[0]);
            Assert.Equal(new ushort[] { 7, 10, 40, 20, 100, 0x001F, 0xFFFF, 3 }, records[1]);
            Assert.Equal(new ushort[] { 1, 200, 110, 60, 30, 0x0020, 0x07E0, 6 }, records[2]);
            // Four records for four objects; the background line adds none.
            Assert.Equal(4, records.Count);
            // The button's link to page2.htm is stored in the record as the upper-case file name
            // M24_page2.bin.
            Assert.Contains("\u0004\0M24_page2.bin\0", Encoding.ASCII.GetString(bin));

            string code = File.ReadAllText(Path.Combine(exe, "UserFiles/M24_page1.c"));
            Assert.Contains("void M24_PAGE1_InitObjects (void)", code);
            // The same link in C code calls the other page's show function, named from the
            // upper-cased page.
            Assert.Contains("UW_SetOnClick(pDalsavelObject3, &M24_PAGE2_ShowObjects);", code);
            // One entry per line of states.txt with its text, colour and value, closed by an empty
            // entry.
            Assert.Contains("static const UW_sText_t sDalsavelString4[] = {\r\n{\"Off\", 32, 0},\r\n{\"On\", 2016, 1},\r\n{\"\\0\", 0, 0},\r\n};\r\n", code);
            Assert.Contains("M24_PAGE1_InitObjects();", File.ReadAllText(Path.Combine(exe, "UserFiles/M24_Init.c")));
            // One display variable per point; the text without a point adds none, so there are
            // three.
            Assert.EndsWith("DisplayPoint1 : real;\r\nDisplayPoint2 : real;\r\nDisplayPoint3 : real;\r\nEND_VAR\r\nEND_PROGRAM\r\n",
                File.ReadAllText(Path.Combine(exe, "UserFiles/IEC/DisplayGlobalVariables.POE")));
            // The unit and decimals of POINT1 come from its sample text "21.5 °C".
            Assert.Contains("SetDisplayPointF(PointNumber:=1, PointType:=1, PointUnit:=1,", File.ReadAllText(Path.Combine(exe, "UserFiles/IEC/DisplayInterface.st")));
            Assert.EndsWith("end_if;\r\nEND_PROGRAM\r\n", File.ReadAllText(Path.Combine(exe, "UserFiles/IEC/MultiHistory.st")));
        }

        /// <summary>
        /// The files to pack are made up: a 10-byte page, a 6-byte image and the settings file from
        /// which the register list is built.
        /// </summary>
        [Fact]
        public void PacksTheDisplayData()
        {
            File.WriteAllBytes(Path.Combine(exe, "UserFiles/m24_main.bin"), new byte[10]);
            File.WriteAllBytes(Path.Combine(exe, "UserFiles/BinImages/icon.bin"), new byte[6]);
            File.WriteAllText(Path.Combine(project, "ModbusMasterSettings.txt"),
                ":: devices set by hand\r\n" +
                "baud=19200\r\n" +
                "BITS=8E1\r\n" +
                "SENDDELAY=60\r\n" +
                "MODBUSDEVICES=MANUAL\r\n" +
                "MODBUSDEVICE=ADDRESS:5,TYPE:INPUT,STARTREG:100,COUNT:4,TIMEOUT:300\r\n" +
                "SENDREGISTERS=ADDRESS:2,WRITEREG:10,SOURCEREG:5.100.COIL,COUNT:SINGLE,SENDIF:SCH1=1\r\n");
            Form1 form = NewForm();
            AttributeList links = new AttributeList();
            links.Set("link1", "main.htm");
            // What button1_Click finds before the pages are converted.
            typeof(Form1).GetField("LinkList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, links);

            // Packs everything into the data file and answers whether every step succeeded.
            Assert.True(form.CreateDatFileForDisplay());

            string userFiles = Path.Combine(exe, "UserFiles");
            Assert.StartsWith("M24\0\u0006\0\0\0m24_main.bin\0main - ", Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(userFiles, "index.bin"))));
            byte[] registers = File.ReadAllBytes(Path.Combine(userFiles, "M24_RegisterList.bin"));
            // An 8-byte header, two 10-word entries (the manual device and the send rule), then 4
            // more bytes: 52 in all.
            Assert.Equal(8 + 2 * 20 + 4, registers.Length);
            // 8E1 in the high byte, 19200 in the low one
            Assert.Equal(0x0101, BitConverter.ToUInt16(registers, 6));
            // The device entry holds the values from the settings: timeout 300, address 5, start
            // register 100, count 4 and the send delay 60.
            Assert.Equal(new ushort[] { 9, 300, 5, 100, 4, 60, 0, 100, 0, 0 }, Words(registers, 8, 10));
            Assert.Equal(new ushort[] { 16, 100, 2, 0, 1, 60, 100, 10, 0x0101, 0x050A }, Words(registers, 28, 10));

            string dat = Directory.GetFiles(userFiles, "MULTI-DISP.dat-main_-_*").Single();
            byte[] data = File.ReadAllBytes(dat);
            // The pass-through file must hold the same bytes as the data file.
            Assert.Equal(data, File.ReadAllBytes(Directory.GetFiles(userFiles, "PASSTH-10-MULTI-DISP.dat-main_-_*").Single()));
            // The allocation table: name, 0, first and last address, index.bin first; the data
            // follows at 2048.
            Dictionary<string, uint[]> table = new Dictionary<string, uint[]>();
            // Each table entry is a name, a zero byte and two 4-byte addresses, so it takes the
            // name's length plus 9 bytes; 0xFF ends the table.
            int at = 0;
            while (data[at] != 0xFF)
            {
                int end = Array.IndexOf(data, (byte)0, at);
                table.Add(Encoding.ASCII.GetString(data, at, end - at), new[] { BitConverter.ToUInt32(data, end + 1), BitConverter.ToUInt32(data, end + 5) });
                at = end + 9;
            }
            Assert.Equal("index.bin", table.Keys.First());
            Assert.Equal(new[] { "M24_RegisterList.bin", "icon.bin", "index.bin", "m24_main.bin" }, table.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(2048u, table["index.bin"][0]);
            foreach (KeyValuePair<string, uint[]> entry in table)
            {
                string file = entry.Key == "icon.bin" ? Path.Combine(userFiles, "BinImages", entry.Key) : Path.Combine(userFiles, entry.Key);
                // Each file must appear unchanged between its first and last address, both
                // inclusive.
                Assert.Equal(File.ReadAllBytes(file), data.Skip((int)entry.Value[0]).Take((int)(entry.Value[1] - entry.Value[0] + 1)));
            }
            // Nothing lies between or after the files: the data file is 2048 bytes plus their
            // sizes, 10 + 6 + 52 + the index.
            Assert.Equal(2048 + table.Values.Sum(v => (long)(v[1] - v[0] + 1)), data.Length);
            Assert.True(File.Exists(Path.Combine(userFiles, "Log.txt")));
            // Packing empties TemporaryFiles once it is done.
            Assert.Empty(Directory.GetFiles(Path.Combine(exe, "TemporaryFiles")));

            // A step that fails is reported, not taken for a completed conversion.
            Directory.Delete(Path.Combine(userFiles, "BinImages"), true);
            // With the image folder gone a step fails, and the call returns false instead of true.
            Assert.False(form.CreateDatFileForDisplay());
        }

        [Fact]
        public void MakesAFontFromTheProjectsCharacterSet()
        {
            // Written as UTF-8 so that the ä reads back as one character.
            File.WriteAllText(Path.Combine(project, "CharacterSet.txt"), "::lines starting with :: are skipped\r\nBA\r\nAä\r\n", Encoding.UTF8);
            Font font = new Font("Tahoma", 16, FontStyle.Regular, GraphicsUnit.Pixel);

            // The file name uses three quarters of the pixel size: 16 gives 12, and likewise 40
            // gives 30, 20 gives 15 and 200 gives 150.
            Assert.True(FontMaker.GenerateFontFile(font));

            byte[] bin = File.ReadAllBytes(Path.Combine(exe, "UserFiles", font.Name.ToLower() + "12.bin"));
            // The table positions in the header count from byte 20, so every lookup below adds 20.
            uint indexTable = BitConverter.ToUInt32(bin, 0);
            uint offsetTable = BitConverter.ToUInt32(bin, 4);
            uint widthTable = BitConverter.ToUInt32(bin, 12);
            Assert.Equal(12u, BitConverter.ToUInt32(bin, 8));
            Assert.Equal(0, BitConverter.ToUInt16(bin, 18));
            Assert.Equal(2u, BitConverter.ToUInt32(bin, 20));
            Assert.Equal(widthTable + 3, BitConverter.ToUInt32(bin, 24));
            // A and B go in the 128-entry index table, ä in the extended table at the end.
            Assert.Equal(new ushort[] { 2, 1 }, Words(bin, 28, 2));
            // Three glyphs give three 2-byte offsets, 6 bytes, between the offset and index
            // tables.
            Assert.Equal(6u, indexTable - offsetTable);
            Assert.Equal(128u, widthTable - indexTable);
            // In the index table A, code 65, holds glyph 0 and B, the next code, glyph 1, though B
            // comes first in the file.
            Assert.Equal(new byte[] { 0, 1 }, bin.Skip((int)(20 + indexTable) + 'A').Take(2));
            Assert.Equal(0, BitConverter.ToUInt16(bin, (int)(20 + offsetTable)));
            // After the widths, one byte for each of the three glyphs, the file ends with the
            // 2-byte code of ä.
            Assert.Equal((int)(20 + widthTable + 3 + 2), bin.Length);
            Assert.Equal((ushort)'ä', BitConverter.ToUInt16(bin, bin.Length - 2));

            // An italic glyph keeps all of its ink, even where that runs past its measured width.
            File.WriteAllText(Path.Combine(project, "CharacterSet.txt"), "/", Encoding.UTF8);
            Font italic = new Font("Tahoma", 40, FontStyle.Italic, GraphicsUnit.Pixel);
            Assert.True(FontMaker.GenerateFontFile(italic));
            byte[] slash = File.ReadAllBytes(Path.Combine(exe, "UserFiles", italic.Name.ToLower() + "30.bin"));
            // The first width byte must equal the ink span measured by InkWidth, not the measured
            // width of the glyph.
            Assert.Equal(InkWidth('/', italic), slash[20 + BitConverter.ToUInt32(slash, 12)]);

            // In manufacturer mode the tables also go out as C: extended codes in 16 bits, under
            // a struct name with no spaces.
            GlobalVar.ManufacturerMode = true;
            // € is beyond 255, so its code 8364 goes in the table as a 16-bit number.
            File.WriteAllText(Path.Combine(project, "CharacterSet.txt"), "A€", Encoding.UTF8);
            Font euro = new Font("Tahoma", 20, FontStyle.Regular, GraphicsUnit.Pixel);
            Assert.True(FontMaker.GenerateFontFile(euro));
            string code = File.ReadAllText(Path.Combine(exe, "UserFiles", euro.Name.ToLower() + "15.c"));
            Assert.Contains("static const unsigned short UTF8_table[] = {\r\n8364,\r\n};", code);
            Assert.Matches(@"const defFontStructureV2 s\w+15 = \{", code);

            // Glyph data past 65535 bytes has no offset the table can hold: no font is made.
            File.WriteAllText(Path.Combine(project, "CharacterSet.txt"), "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            // 26 capitals at 200 pixels need more than 65535 bytes of glyph data; the result is
            // not checked, only that no file is written and the log says why.
            Font large = new Font("Tahoma", 200, FontStyle.Regular, GraphicsUnit.Pixel);
            FontMaker.GenerateFontFile(large);
            Assert.False(File.Exists(Path.Combine(exe, "UserFiles", large.Name.ToLower() + "150.bin")));
            Assert.Contains("150.bin is too large", GlobalVar.Log.ToString());
        }

        /// <summary>
        /// Columns from the first to the last inked one of the character drawn alone, one bit a
        /// pixel.
        /// </summary>
        static int InkWidth(char c, Font font)
        {
            // The 200 by 200 bitmap must hold the whole glyph; one bit a pixel leaves every pixel
            // fully inked or not, so alpha 255 marks ink.
            using (Bitmap bm = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                g.DrawString(c.ToString(), font, Brushes.Black, new Point(0, 0));
                // Columns with at least one inked pixel; the width counts from the first to the
                // last, gaps included.
                int[] inked = Enumerable.Range(0, 200).Where(x => Enumerable.Range(0, 200).Any(y => bm.GetPixel(x, y).A == 255)).ToArray();
                return inked.Last() - inked.First() + 1;
            }
        }

        [Fact]
        public void KeepsItsSettingsInTheIniFile()
        {
            // Key order and spacing matter: the file written on closing must equal this text
            // exactly.
            string settings =
                "SDCardMode = True\r\n" +
                "TransparentImagesMode = True\r\n" +
                "TransparentTextMode = False\r\n" +
                "NoWarnMode = True\r\n" +
                "FixedBackgroundImageName = \r\n" +
                "Resolution = 320x240\r\n" +
                "SetValueSaveRegRangeStart = 910\r\n" +
                "SetValueSaveRegRangeEnd = 990\r\n" +
                "RelativeSymbolsPath = ..\\Symbols\r\n" +
                "UseRelativeSymbolsPath = True\r\n" +
                "SDCardAllocSize = 0x8000\r\n" +
                "LargeMemory = True\r\n";
            File.WriteAllText(Path.Combine(exe, "HTMLtoDISPLAY.ini"), settings);
            // Set to false so the True read from the file shows it was loaded.
            GlobalVar.NoWarnMode = false;
            Form1 form = NewForm();

            // The settings are read when the form is shown, not when it is made.
            form.Show();

            Assert.True(Form1.Initialized);
            Assert.True(Form1.SDCardMode);
            Assert.True(Form1.TransparentImagesMode);
            Assert.False(Form1.TransparentTextMode);
            Assert.True(GlobalVar.NoWarnMode);
            Assert.True(GlobalVar.UseRelativePath);
            Assert.Equal("..\\Symbols", GlobalVar.m_strRelativeSymbolsPath);
            Assert.Equal(910, GlobalVar.SetValueSaveRegRangeStart);
            Assert.Equal(0x8000u, GlobalVar.SDCardAllocSize);
            // LargeMemory = True sets the internal memory to 768 * 1024 - 2048 = 784384 bytes.
            Assert.Equal(768 * 1024 - 2048, GlobalVar.MaxInternalMemory);
            File.Delete(Path.Combine(exe, "HTMLtoDISPLAY.ini"));

            // The file is deleted first so that the only file found afterwards is the one closing
            // writes.
            form.Close();

            Assert.Equal(settings, File.ReadAllText(Path.Combine(exe, "HTMLtoDISPLAY.ini")));
        }
    }
}

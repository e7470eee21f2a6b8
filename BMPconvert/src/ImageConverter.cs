/*
 * Converts a bitmap into RGB565-style 16-bit colour words and writes two outputs: a C-style text
 * header under TemporaryFiles\Images and a binary .bin file under UserFiles\BinImages. The full
 * ConvertImage overload builds a colour palette and computes the size of each encoding. It writes
 * the 8-bit indexed header and has PackImage produce two run-length packed variants. It keeps
 * whichever of these, or a 4-bit indexed form, is smallest, then turns that header text into the
 * .bin. Results are cached by source name and size in two parallel lists, so repeated requests
 * return the earlier .bin name; the cache is cleared whenever GlobalVar.ImageConversionTime is
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Web;

namespace BMPconvert
{
        /// <summary>
        /// Holds per-instance conversion state: ConvertedFiles and NamesForConvertedFiles stay
        /// index-aligned, so the name at index i belongs to the request at index i.
        /// </summary>
        public class ImageConverter
        {
            /// <summary>
            /// Declares the Win32 GetShortPathName function, which writes the short 8.3 form of
            /// path into shortPath and returns its length.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
            static extern int GetShortPathName(
       [MarshalAs(UnmanagedType.LPTStr)]
             string path,
       [MarshalAs(UnmanagedType.LPTStr)]
             StringBuilder shortPath,
       int shortPathLength);
            /// <summary>
            /// Converts the image at its native size. It reads the dimensions first and then
            /// delegates to the five-argument overload without a short name.
            /// </summary>
            public string ConvertImage(string SourceFileName, bool Verbose)
            {

                try
                {

                    // The bitmap is loaded only to read its size. Disposing it releases the file
                    // that Image.FromFile keeps open, before the overload loads it again.
                    Bitmap bm = (Bitmap)Image.FromFile(SourceFileName);
                    int Height = bm.Height;
                    int Width = bm.Width;
                    bm.Dispose();
                    // Because the native size is passed, the overload sees no size difference, so
                    // it does no resizing and adds no size suffix.
                    return ConvertImage(SourceFileName, Verbose, Height, Width, false);
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unreadable image, is reported in a message box and
                    // answered with a fixed placeholder name instead of an exception.
                    System.Windows.Forms.MessageBox.Show("Error! Failed to convert file " + ex.Message);
                    return ("filename.bin");
                }
            }
            /// <summary>
            /// Cache key for one conversion request: the same file at a different target size
            /// counts as a different request.
            /// </summary>
            public class filedata
            {
                public string SourceFileName;
                public int Height;
                public int Width;

                /// <summary>
                /// List.Contains and List.IndexOf in ConvertImage compare keys through this Equals.
                /// Two keys match only when name, height and width are all equal.
                /// </summary>
                public override bool Equals(object obj)
                {
                    filedata fdat = obj as filedata;

                    return fdat.SourceFileName == this.SourceFileName && fdat.Height == this.Height && fdat.Width == this.Width;
                }
                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }

            }

            /// <summary>
            /// Appended together on each successful conversion and replaced together when the time
            /// counter is zero.
            /// </summary>
            List<filedata> ConvertedFiles = new List<filedata>();
            List<string> NamesForConvertedFiles = new List<string>();

            /// <summary>
            /// Returns a new bitmap of exactly width by height, with the whole source stretched to
            /// fill it using bicubic interpolation. The caller owns and must dispose both images.
            /// </summary>
            public Bitmap ResizeImage(System.Drawing.Image image, int width, int height)
            {
                var destImage = new Bitmap(width, height);

                    using (var graphics = Graphics.FromImage(destImage))
                    {
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                  
                        graphics.DrawImage(image, 0, 0, destImage.Width, destImage.Height);
                    
                    }

                return destImage;
            }

            /// <summary>
            /// Main conversion. It returns the .bin file name, which is either derived from the
            /// source name or, for internal memory, a short generated name. It also records the
            /// request in the cache and adds its elapsed milliseconds to
            /// GlobalVar.ImageConversionTime.
            /// </summary>
            public string ConvertImage(string SourceFileName, bool Verbose,int Height, int Width, bool MakeShortNameForInternalMemory)
            {
                // Ticks are 100 ns units, so dividing by 10000 gives milliseconds for the timing
                // total.
                long t1 = System.DateTime.Now.Ticks / 10000;

                // A zero total marks the start of a new batch, so earlier cache entries are
                // dropped.
                if (GlobalVar.ImageConversionTime == 0)
                {
                    ConvertedFiles = new List<filedata>();
                    NamesForConvertedFiles = new List<string>();
                }
                filedata fdat = new filedata();
                fdat.SourceFileName = SourceFileName;
                fdat.Height = Height;
                fdat.Width = Width;
                // On a cache hit the earlier .bin name is returned at once. No files are written
                // and the time total is not changed.
                if(ConvertedFiles.Contains(fdat))
                {

                    return (NamesForConvertedFiles[ConvertedFiles.IndexOf(fdat)]);
                }
        
                try

                {

                    uint Colors = 0;

                    string HeaderFileName = "";

                    string NamePlain = SourceFileName;

                    // Strips the folder part of both backslash and slash paths, so that
                    // "C:\pics/logo.png" becomes "logo.png".
                    if (NamePlain.Contains('\\'))
                        NamePlain = NamePlain.Substring(NamePlain.LastIndexOf('\\') + 1, NamePlain.Length - NamePlain.LastIndexOf('\\') - 1);

                    if (NamePlain.Contains('/'))
                        NamePlain = NamePlain.Substring(NamePlain.LastIndexOf('/') + 1, NamePlain.Length - NamePlain.LastIndexOf('/') - 1);

                    Bitmap bm = (Bitmap)Image.FromFile(SourceFileName);

                    // Rotating 180° and then flipping horizontally amounts to a vertical flip.
                    // Combined with the bottom-to-top row loops below, RGB mode therefore emits
                    // the top image row first.
                    if (GlobalVar.RGBmode)
                        bm.RotateFlip(RotateFlipType.Rotate180FlipX);

                    string ResizeSuffix = "";
                    if (Width != bm.Width || Height != bm.Height)
                    {
                        // The using block disposes the loaded bitmap once the resized copy has
                        // replaced it in bm.
                        using (Bitmap original = bm)
                            bm = ResizeImage(original, Width, Height);
                        // For example, a 64x32 target gives "_64x32". This suffix keeps headers
                        // and .bin files for different sizes of one source apart.
                        ResizeSuffix = "_" + Width.ToString() + "x" + Height.ToString();
                    }

                    if (Verbose)
                        Program.MainForm.pictureBox1.Image = bm;

                    // For example, "logo.png" at 64x32 gives TemporaryFiles\Images\logo_64x32.h. A
                    // name without a dot makes LastIndexOf return -1, so Substring throws and the
                    // catch returns the placeholder name.
                    HeaderFileName = GlobalVar.m_strExeFolder + "\\TemporaryFiles\\Images\\" + NamePlain.Substring(0, NamePlain.LastIndexOf('.')) + ResizeSuffix + ".h";
                
                    if (!Directory.Exists(GlobalVar.m_strExeFolder + "\\TemporaryFiles\\Images\\"))
                        Directory.CreateDirectory(GlobalVar.m_strExeFolder + "\\TemporaryFiles\\Images\\");
                    if (!Directory.Exists(GlobalVar.m_strExeFolder + "\\UserFiles\\BinImages\\"))
                        Directory.CreateDirectory(GlobalVar.m_strExeFolder + "\\UserFiles\\BinImages\\");
                    // A set of distinct 16-bit colours. Since it is not changed after this loop,
                    // its enumeration order defines the palette indices that are written and
                    // looked up later.
                    HashSet<uint> Palette = new HashSet<uint>();

                    // Rows run from the bottom of the bitmap upward, and each row runs left to
                    // right. Every pixel loop below uses this same order.
                    for (int y = bm.Height - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < bm.Width; x++)
                        {
                            Palette.Add(ConvertTo16bitColor(bm.GetPixel(x, y)));
                        }
                    }

                    Colors = (uint)Palette.Count;

                    if (Verbose)
                        GlobalVar.Log.Append(fdat.SourceFileName + " has " + Colors.ToString() + " Colors.\r\n\r\n");

                    int PackedSize = 0;

                    // Sizes in bytes, each including a 2-byte mode word. For a 10x10 image with 5
                    // colours: unindexed 2+200=202, 8-bit indexed 2+10+100=112, 4-bit indexed
                    // 2+10+50+2=64.
                    int UnIndexedSize_unpacked = 2 + 2 * bm.Width * bm.Height;
                    int Indexed8Size_unpacked = 2 + 2 * (int)Colors + bm.Width * bm.Height;
                  
                    int Indexed4Size_unpacked = 2 + 2 * (int)Colors + bm.Width * bm.Height / 2 + 2;

                    StreamWriter sw = new StreamWriter(HeaderFileName);

                    string data;
                    // Sentinel larger than any expected size, so the first candidate compared
                    // always replaces it. In the over-255-colour branch it keeps this value.
                    int smallest_size = 999999999;

                    StringBuilder Data = new StringBuilder();
                    // An 8-bit index can hold at most 255 palette entries here, so larger palettes
                    // are stored as raw 16-bit colours with no packing.
                    if(Colors > 255)
                    {
                        if (!Form1.SDCardMode && !GlobalVar.NoWarnMode)
                        {
                            Form2 WarningForm = new Form2();
                            WarningForm.Show(fdat.SourceFileName + " has over 255 colors! This will take " + UnIndexedSize_unpacked.ToString() + " bytes of flash!", fdat.SourceFileName); 
                            // In manufacturer mode the first warning turns off all later warnings
                            // for the run.
                            if (GlobalVar.ManufacturerMode)
                                GlobalVar.NoWarnMode = true;
                        }

                        if (Verbose)
                            GlobalVar.Log.Append("Images having over 255 colors will not be packed. Image takes " + UnIndexedSize_unpacked.ToString() + "bytes.\r\n");
                        // The mode word 0x0000 marks unindexed data. Each pixel follows as one
                        // 0xXXXX word.
                        Data.AppendLine("/* Mode: unindexed, unpacked */\r\n0x0000,\r\n\r\n/* Image Data */");

                        for (int y = bm.Height - 1; y >= 0; y--)
                        {
                            for (int x = 0; x < bm.Width; x++)
                            {
                                uint Pixel = ConvertTo16bitColor(bm.GetPixel(x, y));
                           
                                UnIndexedSize_unpacked += 2;
                                Data.Append("0x" + string.Format("{0:X4}", Pixel) + ",");

                            }
                            Data.AppendLine();
                        }

                        sw.Write(Data);
                        sw.Close();
                    }
                    else   
                    {

                        // The mode word is 0x02 followed by the colour count in two hex digits; 5
                        // colours gives 0x0205.
                        Data.AppendLine("/* Mode: 8bit indexed color, unpacked */\r\n");
                        Data.AppendLine("0x02" + string.Format("{0:X2}", Colors) + ",");

                        // output the palette

                        foreach (uint u in Palette)
                        {
                            Data.Append("0x" +string.Format("{0:X4}", u) + ", ");
                        }

                        Data.AppendLine();

                        // Pixel indices are written two per word: the first pixel fills the high
                        // byte and the second the low byte, e.g. indices 1 and 3 give 0x0103.
                        Data.Append("0x");
                        
                        for (int y = bm.Height - 1; y >= 0; y--)
                        {
                            for (int x = 0; x < bm.Width; x++)
                            {
                                uint Pixel = ConvertTo16bitColor(bm.GetPixel(x, y));
                                // search for the previously found color and copy its table index.

                                int n = 0;
                                foreach (uint u in Palette)
                                {

                                    if (u == Pixel)
                                        break;
                                    n++;

                                }

                                // Palette indices stay below 255, so two hex digits are always
                                // enough.
                                Data.Append(string.Format("{0:X2}", n));

                                PackedSize++;

                                if (PackedSize % 2 == 0)
                                {
                                    Data.AppendLine(", ");
                                    Data.Append("0x");
                                }

                            }

                        }

                        // With an odd pixel count the last word lacks its low byte, so a 00 index
                        // is added to complete it.
                        if (PackedSize % 2 != 0)
                            Data.AppendLine("00, ");

                        sw.Write(Data);
                        sw.Close();

                        // The freshly written 8-bit header is read back and passed as text to both
                        // packing modes.
                        StreamReader SourceImageFile = new StreamReader(HeaderFileName);
                        string SourceData = SourceImageFile.ReadToEnd();
                        SourceImageFile.Close();

                        // Each call writes its own temporary file (name plus "8bit" or "16bit")
                        // and returns the size its encoding would have in bytes.
                        int PackedSize8 = PackImage(SourceData, HeaderFileName + "8bit", 0);

                        int PackedSize16 = PackImage(SourceData, HeaderFileName + "16bit", 1);

                        if (Verbose)
                        {
                            if (Colors < 16)
                                GlobalVar.Log.Append("Original size " + UnIndexedSize_unpacked.ToString() + " bytes " +
                                    "\r\nusing 8bit palette " + Indexed8Size_unpacked.ToString() + " bytes " +
                                     "\r\nusing 4bit palette " + Indexed4Size_unpacked.ToString() + " bytes " +
                                    "\r\nusing 8bit palette and 8bit packing " + PackedSize8.ToString() + " bytes " +
                                    "\r\nusing 8bit palette and 16bit packing " + PackedSize16.ToString() + " bytes\r\n");
                            else
                                  GlobalVar.Log.Append("Original size " + UnIndexedSize_unpacked.ToString() + " bytes " +
                                    "\r\nusing 8bit palette " + Indexed8Size_unpacked.ToString() + " bytes " +
                                    "\r\nusing 8bit palette and 8bit packing " + PackedSize8.ToString() + " bytes " +
                                    "\r\nusing 8bit palette and 16bit packing " + PackedSize16.ToString() + " bytes\r\n");
                    
                        }

                        // Keeps the smallest candidate. The 4-bit size only counts when there are
                        // fewer than 16 colours, since each index must fit one hex digit. On a tie
                        // the earlier-tested variant wins in the chain below.
                        if (PackedSize8 < smallest_size)
                            smallest_size = PackedSize8;
                        if (PackedSize16 < smallest_size)
                            smallest_size = PackedSize16;
                        if (Indexed8Size_unpacked < smallest_size)
                            smallest_size = Indexed8Size_unpacked;
                        if (Colors < 16)
                            if (Indexed4Size_unpacked < smallest_size)
                                smallest_size = Indexed4Size_unpacked;

                        // The chosen variant ends up under HeaderFileName and the other temporary
                        // files are removed. The 8-bit unpacked file is already in place.
                        if (smallest_size == PackedSize8)
                        {
                            File.Delete(HeaderFileName);
                            File.Move(HeaderFileName + "8bit", HeaderFileName);
                            File.Delete(HeaderFileName + "16bit");
                        }
                       else if (smallest_size == PackedSize16)
                        {
                            File.Delete(HeaderFileName);
                            File.Move(HeaderFileName + "16bit", HeaderFileName);
                            File.Delete(HeaderFileName + "8bit");
                        }
                        else if (smallest_size == Indexed8Size_unpacked)
                        {
                            File.Delete(HeaderFileName + "8bit");
                            File.Delete(HeaderFileName + "16bit");
                        }
                        else if (smallest_size == Indexed4Size_unpacked)
                        {
                            // Only reached with fewer than 16 colours. Otherwise smallest_size
                            // equals one of the three values tested earlier, which would have
                            // matched first.
                            File.Delete(HeaderFileName);
                            File.Delete(HeaderFileName + "8bit");
                            File.Delete(HeaderFileName + "16bit");
                            // Produce file in 4 bit indexed mode!!
                            sw = new StreamWriter(HeaderFileName);
                            // The mode word is 0x01 followed by the colour count, e.g. 0x010C for
                            // 12 colours.
                            data = "/* Mode: 4bit indexed color, unpacked */\r\n0x01" + string.Format("{0:X2}", Colors) + ",\r\n";
                            sw.WriteLine(data);
                            data = "/* Palette (" + Colors.ToString() + " colors)*/\r\n";

                            int c = 1;

                            foreach (uint u in Palette)
                            {
                                data += "0x" + string.Format("{0:X4}", u) + ", ";
                                if (c % 10 == 0)
                                {
                                    sw.WriteLine(data);
                                    data = "";
                                }
                                c++;
                            }

                            sw.WriteLine(data + "\r\n");
                            sw.WriteLine("/* Image data */");

                            data = "0x";

                            PackedSize = 0;

                            for (int y = bm.Height - 1; y >= 0; y--)
                            {
                                for (int x = 0; x < bm.Width; x++)
                                {
                                    uint Pixel = ConvertTo16bitColor(bm.GetPixel(x, y));
                                    // search for the previously found color and copy its table index.

                                    c = 0;
                                    foreach (uint u in Palette)
                                    {

                                        if (u == Pixel)
                                            break;
                                        c++;

                                    }

                                    // One hex digit per pixel, four pixels per word, with the
                                    // first pixel in the top nibble: indices 1,2,3,4 give 0x1234.
                                    data += string.Format("{0:X1}", c);

                                    PackedSize++;

                                    // After every fourth pixel the word is closed and a new "0x"
                                    // is started.
                                    if (PackedSize % 4 == 0)
                                    {
                                        data += ", 0x";
                                    }

                                    // A line break every 40 pixels puts ten words on each line.
                                    if (PackedSize % 40 == 0)
                                    {
                                        // Removes the dangling "0x" that was opened for the next
                                        // word, so the line ends in ", ".
                                        data = data.TrimEnd(new char[] { '0', 'x' });
                                        sw.WriteLine(data);
                                        data = "0x";
                                    }

                                }

                            }
                            // A partial last word is padded with zero nibbles to four digits. For
                            // example, 6 pixels leave "0x12" after the first word, and this
                            // becomes 0x1200.
                            if (PackedSize % 4 != 0)
                            {
                                while (PackedSize % 4 != 0)
                                {
                                    PackedSize++;
                                    data += "0";
                                }
                                data += ", ";
                            }
                            // Removes a dangling "0x" when the pixel count was a multiple of four.
                            data = data.TrimEnd(new char[] { '0', 'x' });
                            sw.WriteLine(data);
                            sw.Close();
                        }
                    }

                    ConvertedFiles.Add(fdat);
                    string newname = fdat.SourceFileName;
                    if (newname.Contains('\\'))
                        newname = newname.Substring(newname.LastIndexOf('\\') + 1, newname.Length - newname.LastIndexOf('\\') - 1);

                    if (newname.Contains('/'))
                        newname = newname.Substring(newname.LastIndexOf('/') + 1, newname.Length - newname.LastIndexOf('/') - 1);

                    // Drops the extension: "logo.png" with suffix "_64x32" becomes
                    // "logo_64x32.bin".
                    newname = newname.Substring(0, newname.LastIndexOf('.'));

                    newname = newname + ResizeSuffix + ".bin";

                    // For internal memory with short names requested, the file is named by
                    // Form1.NextShortName instead, and that is the name cached and returned.
                    if (!Form1.SDCardMode & MakeShortNameForInternalMemory)
                        newname = Form1.NextShortName(false) + ".bin";

                    NamesForConvertedFiles.Add(newname);

                    FileStream f = new FileStream(GlobalVar.m_strExeFolder + "\\UserFiles\\BinImages\\" + newname, FileMode.Create);
                    BinaryWriter writer = new BinaryWriter(f);

                    // In SD card mode, encoded images over 8192 bytes are written raw instead.
                    // Outside that mode the limit is high enough that the chosen encoding is
                    // normally kept.
                    uint maxCopySize=99999999;
                    if (Form1.SDCardMode)
                        maxCopySize = 8192;

                    // The raw layout is a zero mode word followed by one 16-bit colour per pixel.
                    // BinaryWriter stores each ushort little-endian.
                    if (smallest_size > maxCopySize  || Colors>255)
                    {
                        writer.Write((ushort)(0));
                        for (int y = bm.Height - 1; y >= 0; y--)
                        {
                            for (int x = 0; x < bm.Width; x++)
                            {
                                uint Pixel = ConvertTo16bitColor(bm.GetPixel(x, y));
                                writer.Write((ushort)(Pixel));
                            }
                        }

                    }
                    else
                    {
                        StreamReader reader = new StreamReader(HeaderFileName);
                        string HeaderText = reader.ReadToEnd();
                        reader.Close();
                        // read the header text, convert to bin. Saves going over the included data twice giving speedup

                        foreach (string data2 in HeaderText.Split(new char[] { ',' }))
                        {
                            // Splitting on commas leaves each hex value at the end of a chunk. A
                            // chunk without "0x" after its first character, such as trailing
                            // whitespace or the text before a comma in the mode comment, is
                            // skipped.
                            int ind = data2.IndexOf("0x");
                            if (ind > 0)
                            {
                                // HexNumber accepts the surrounding whitespace. The parsed word
                                // goes to the .bin as two little-endian bytes.
                                ushort iData = ushort.Parse(data2.Substring(ind + 2), System.Globalization.NumberStyles.HexNumber);
                                writer.Write(iData);
                            }

                        }

                    }

                    writer.Close();
                    f.Close();
                    f.Dispose();

                    // A bitmap shown in the picture box stays in use there.
                    if (!Verbose)
                        bm.Dispose();

                    long t2 = System.DateTime.Now.Ticks / 10000;

                    // Adds this conversion's milliseconds, which also makes the counter non-zero
                    // so the cache survives later calls.
                    GlobalVar.ImageConversionTime += (t2 - t1);

                    return (newname);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error! Failed to convert file " + ex.Message);
                    return ("filename.bin");
                
                }

            }

            /// <summary>
            /// Builds size random letters from 'A' to 'Z': 65 plus the floor of 26 times a value in
            /// [0,1) is a code from 65 to 90. Optionally the result is lower-cased.
            /// </summary>
            private string RandomString(int size, bool lowerCase)
            {
                StringBuilder builder = new StringBuilder();
                Random random = new Random();
                char ch;
                for (int i = 0; i < size; i++)
                {
                    ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                    builder.Append(ch);
                }
                if (lowerCase)
                    return builder.ToString().ToLower();
                return builder.ToString();
            }

            /// <summary>
            /// Run-length packs the pixel indices from an 8-bit indexed header text and writes the
            /// result as a new header to FileName. It returns the packed size in bytes: the 2-byte
            /// mode word, the palette and the packed bytes.
            /// </summary>
            private int PackImage(string ImageData, string FileName, int Mode)
            {

                // Drops the first line, the mode comment, because its comma would otherwise split
                // into an unparsable chunk.
                ImageData = ImageData.Substring(ImageData.IndexOf("\r\n"));

                // Mode 0 = 8bit, 1= 16bit

                uint MaxBlockSize = 255;
                // A run is stored as 0xFF, index, and a length of one byte (mode 0) or two bytes
                // (mode 1). That costs 3 or 4 bytes, so only runs longer than that many pixels are
                // shorter packed.
                uint NormalRepeat = 3;
                if (Mode == 1)
                {
                    MaxBlockSize = 65535;
                    NormalRepeat = 4;
                }
                string data;

                StreamWriter sw = new StreamWriter(FileName);
                int filesize = 0;
                int i;
                // The text after the last comma holds no value, so it is left out of sData.
                string[] splitData = ImageData.Split(new char[] { ',' });

                short[] sData = new short[splitData.Length - 1];
                byte[] bPackBuffer = new byte[sData.Length * 2];

                for (i = 0; i < sData.Length; i++)
                {
                    // Convert.ToInt16 with base 16 accepts the "0x" prefix. Words above 0x7FFF
                    // become negative, but the byte casts and X4 formatting below still see the
                    // same 16 bits.
                    sData[i] = Convert.ToInt16(splitData[i].TrimStart(new[] { '\r', '\n', ' ' }), 16);

                }

                // The mode word 0x02CC minus 0x200 leaves CC, the colour count. The palette then
                // occupies sData[1] to sData[CC].
                int ColorTableLength = (sData[0] - 0x200);

                int ConstantLength = 1;
                byte Code = 0;
                byte Data = 0;

                int PackedIndex = 0;

                // ConstantLength is the length of the run of the current index Code seen so far.
                // Each word supplies two indices, handled in turn.
                for (i = ColorTableLength + 1; i < sData.Length; i++)
                {

                    // The high byte is the first pixel and the low byte the second, matching how
                    // ConvertImage paired them.
                    Code = (byte)(sData[i] >> 8);
                    Data = (byte)(sData[i]);

                    // Runs are capped at MaxBlockSize so their length fits the one- or two-byte
                    // length field.
                    if (Code == Data && ConstantLength < MaxBlockSize)
                        ConstantLength++;
                    else
                    {
                        // Flushes the finished run of Code. For example, in mode 0 five pixels of
                        // index 2 become FF 02 05, while three pixels stay 02 02 02. Indices never
                        // exceed 254, so 0xFF cannot be mistaken for a pixel.
                        if (ConstantLength > NormalRepeat)
                        {
                            bPackBuffer[PackedIndex++] = 0xff;

                            bPackBuffer[PackedIndex++] = Code;
                            if (Mode == 1)
                                bPackBuffer[PackedIndex++] = (byte)(ConstantLength >> 8);
                            bPackBuffer[PackedIndex++] = (byte)(ConstantLength);
                            ConstantLength = 1;
                        }
                        else
                        {
                            while (ConstantLength-- > 0)
                                bPackBuffer[PackedIndex++] = Code;

                            ConstantLength = 1;
                        }
                    }

                    // The second pixel of the word becomes the current index and is compared with
                    // the first pixel of the next word.
                    Code = Data;

                    // Past the last word there is nothing left to compare, so the final run is
                    // flushed in the else branch.
                    if (i + 1 < sData.Length)
                    {
                        Data = (byte)(sData[i + 1] >> 8);
                        if (Code == Data && ConstantLength < MaxBlockSize)
                            ConstantLength++;
                        else
                        {

                            if (ConstantLength > NormalRepeat)
                            {
                                bPackBuffer[PackedIndex++] = 0xff;

                                bPackBuffer[PackedIndex++] = Code;
                                if (Mode == 1)
                                    bPackBuffer[PackedIndex++] = (byte)(ConstantLength >> 8);
                                bPackBuffer[PackedIndex++] = (byte)(ConstantLength);

                                ConstantLength = 1;
                            }
                            else
                            {
                                while (ConstantLength-- > 0)
                                    bPackBuffer[PackedIndex++] = Code;

                                ConstantLength = 1;
                            }

                        }

                    }
                    else
                    {
                        if (ConstantLength > NormalRepeat)
                        {
                            bPackBuffer[PackedIndex++] = 0xff;
                            bPackBuffer[PackedIndex++] = Code;

                            if (Mode == 1)
                                bPackBuffer[PackedIndex++] = (byte)(ConstantLength >> 8);

                            bPackBuffer[PackedIndex++] = (byte)(ConstantLength);
                            ConstantLength = 1;

                        }
                        else
                        {
                            while (ConstantLength-- > 0)
                                bPackBuffer[PackedIndex++] = Code;

                            ConstantLength = 1;

                        }

                    }

                }

                // For example, 5 colours and 40 packed bytes give 2+10+40=52.
                filesize = 2 + 2 * ColorTableLength + PackedIndex;

                if (Mode == 1)
                {
                    data = "/* Mode: 8bit indexed color + 16bit packing */\r\n";

                    // The 16-bit packed mode word is 0x03 plus the colour count; 8-bit packing
                    // below uses 0x04.
                    data += "0x03" + string.Format("{0:X2}", ColorTableLength) + ", \r\n";

                }

                else
                {
                    data = "/* Mode: 8bit indexed color + 8bit packing */\r\n";
                    data += "0x04" + string.Format("{0:X2}", ColorTableLength) + ", \r\n";

                }

                sw.WriteLine(data);

                data = "/* Palette (" + ColorTableLength.ToString() + " colors)*/\r\n";

                // Palette entries are copied unchanged from sData[1] onward, ten per line.
                for (i = 0; i < ColorTableLength; i++)
                {

                    data += "0x" + string.Format("{0:X4}", sData[i + 1]) + ", ";
                    if ((i + 1) % 10 == 0)
                    {
                        sw.WriteLine(data);
                        data = "";
                    }

                }
                sw.WriteLine(data + "\r\n");
                sw.WriteLine("/* Image data */");

                // Two packed bytes form one word, with the second byte written high.
                // BinaryWriter's little-endian output in ConvertImage therefore restores packing
                // order in the .bin. With an odd count, the extra byte read is an unused buffer
                // slot and is zero.
                for (i = 0; i < PackedIndex; i += 2)
                {
                    data = "0x";

                    // The buffer has two more slots than the largest possible packed output
                    // because of the mode word, so reading i+1 stays within its bounds.
                    data += string.Format("{0:X2}", bPackBuffer[i + 1]);

                    data += string.Format("{0:X2}", bPackBuffer[i]) + ", ";
                    if ((i / 2 + 1) % 10 == 0)
                        sw.WriteLine(data);
                    else
                        sw.Write(data);
                }

                sw.Close();

                return (filesize);
            }
            /// <summary>
            /// Scales each channel down: red and blue keep 5 bits (value shifted right 3), green
            /// keeps 6 bits (shifted right 2).
            /// </summary>
            public uint ConvertTo16bitColor(System.Drawing.Color pixelColor)
            {
                uint FinalPixel;
                uint ArduinoPixelBlue = (((uint)pixelColor.B) >> 3);
                uint ArduinoPixelGreen = (((uint)pixelColor.G) >> 2);
                uint ArduinoPixelRed = ((uint)pixelColor.R) >> 3;
                // Pixels under half opacity become colour 0. Opaque pixels that round to all-zero
                // get green 1, so black stays distinct from transparent.
                if (pixelColor.A < 128)
                {
                    ArduinoPixelBlue = 0;
                    ArduinoPixelGreen = 0;
                    ArduinoPixelRed = 0;
                }
                else if (ArduinoPixelBlue == 0 && ArduinoPixelGreen == 0 && ArduinoPixelRed == 0)
                { ArduinoPixelGreen = 1;}
                // In RGB mode green drops to 5 bits and bit 15 is set for every visible pixel:
                // opaque red (255,0,0) gives 0x8000+0x7C00=0xFC00, and opaque black gives 0x8000.
                // Otherwise blue sits in the top bits and red in the bottom, so red becomes
                // 0x001F.
                if (GlobalVar.RGBmode)
                {
                    if (ArduinoPixelRed == 0 && ArduinoPixelGreen == 0 && ArduinoPixelBlue == 0)
                        FinalPixel= 0;
                    else
                    {
                        ArduinoPixelGreen = (ArduinoPixelGreen >> 1);
                        FinalPixel= (uint)(0x8000 + (ArduinoPixelRed << 10) + (ArduinoPixelGreen << 5) + ArduinoPixelBlue);
                    }
                }
                else
                    FinalPixel= (ArduinoPixelBlue << 11) + (ArduinoPixelGreen << 5) + ArduinoPixelRed;

                return FinalPixel;

            }  // converts a C# Color object to a 16 bit integer, as is suitable for loading to the Arduino as a 16 bit bmp
        }
}

/*
 * Turns a set of characters into a bitmap font file for a device. GenerateFontFile picks the
 * character set and calls GenerateData, which renders each distinct character through
 * getCharacterBmp, packs its pixels into bytes and builds data, offset, index, width and
 * extended-code tables. Those tables follow a 32-byte header that is filled in last, once their
 * lengths are known. In GlobalVar.ManufacturerMode, Bin_to_cFile then reads that .bin back and
 * writes the same tables as C source. The writer and the reader share AddedBytesSinceV1 and the
 * table order, so a layout change must be made in both.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;

namespace BMPconvert
{
    class FontMaker
    {
        /// <summary>
        /// Added to every table offset written in the header. Bin_to_cFile subtracts it again, so
        /// both sides must use the same value for the table lengths to come out right.
        /// </summary>
        private static int AddedBytesSinceV1 = 12;

        //Font character order
        //FONTCHARS { chars in order } ENDFONTCHARS
        private static void GenerateData(string CharacterString,Font font)
        {
            // Line breaks in a multi-line character set are removed so they don't become glyphs.
            CharacterString = CharacterString.Replace("\r", "");
            CharacterString = CharacterString.Replace("\n", "");
            char[] Characters = CharacterString.ToCharArray();
            // Sorting puts every code below 128 before the extended ones. ASCII glyphs therefore
            // take glyph numbers 0 to ASCIICount-1, and the index table can be filled in ascending
            // order below.
            Array.Sort(Characters);
            ArrayList CharList = new ArrayList();
            for (int i = 0; i < Characters.Length; i++)
            {
                // Duplicates are dropped so each character gets one glyph.
                if (!CharList.Contains(Characters[i]))
                {
                    CharList.Add(Characters[i]);
                }
            }
            Object[] FontChars = CharList.ToArray();
            // For example, Arial at 9 points gives "arial9", or "arial9b" when bold; the .bin and
            // .c files share this base name.
            string FileName = GlobalVar.m_strExeFolder + "\\UserFiles\\"+font.Name.ToLower()+((int)font.SizeInPoints).ToString();
            if (font.Bold)
            {
                FileName += "b";
            }
            // FileMode.Create truncates any existing file of that name.
            FileStream fs = new FileStream(FileName + ".bin", FileMode.Create); //erase old file
            BinaryWriter writer = new BinaryWriter(fs, Encoding.Default);
            //Reserve header space, the header is rewritten when all tables are written
            writer.Write((uint)2);
            // Six uints and four ushorts make 32 bytes, the same size as the header written at the
            // end.
            writer.Write((uint)0);
            writer.Write((uint)0);
            writer.Write((uint)0);
            writer.Write((uint)0);
            writer.Write((uint)0);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((ushort)0);

            // Byte position of the next glyph inside the data table; each glyph's start is stored
            // in the offset table.
            int GlyphOffset = 0;
            int DataTableLength = 0;
            int OffsetTableLength = 0;
            int IndexTableLength = 0;
            StringBuilder datatable = new StringBuilder();
            StringBuilder offsettable = new StringBuilder();
            StringBuilder indextable = new StringBuilder();
            StringBuilder widthtable = new StringBuilder();
            StringBuilder utf8table = new StringBuilder();
            int WidthTableLength = 0;
            // Highest character code that already has an index table entry; -1 means none yet.
            int BigTablesIndex = -1;
            ushort ASCIICount = 0;
            ushort UTF8TableLength = 0;
            // Overwritten for every glyph, so the header gets the height of the last glyph
            // rendered.
            ushort Height = 0;
            foreach (char c in FontChars)
            {
                Bitmap bitmap = getCharacterBmp(c, font);
                Height = (ushort)bitmap.Height;
                int j = 0;
                while (j < bitmap.Height)
                {
                    // Each row is packed least significant bit first: pixel i goes into bit i mod
                    // 8, and every row starts a fresh byte. A 10-pixel row with pixels 0 and 9 set
                    // gives 0x01 then 0x02.
                    byte BitData = 0x00;
                    int i = 0;
                    byte BitOffset = 0x01;
                    while (i < bitmap.Width)
                    {
                        Color color = bitmap.GetPixel(i, j);
                        // Only fully opaque pixels count as set; the glyph is drawn in one-bit
                        // mode on a transparent bitmap.
                        if (color.A == 255)
                        {
                            BitData += BitOffset;
                        }
                        // As a byte, BitOffset becomes zero after bit 7, which marks a full byte.
                        BitOffset = (byte)(BitOffset << 0x01);
                        if (BitOffset == 0x00)
                        {

                            datatable.Append(BitData.ToString()).Append(", ");
                            // BitOffset is only reset when more pixels follow. At the end of a row
                            // it stays zero, so the padding loop below adds no extra byte when the
                            // width is a multiple of 8.
                            if ((i + 1) < bitmap.Width)
                            {
                                BitOffset = 0x01;
                            }
                            BitData = 0x00;
                        }
                        i++;
                    }
                    // Flushes a partly filled last byte by shifting the marker out. For width 10
                    // the marker is 0x04 here, and after six shifts the byte 0x02 is appended.
                    while (BitOffset != 0x00)
                    {
                        BitOffset = (byte)(BitOffset << 0x01);
                        if (BitOffset == 0x00)
                        {
                            datatable.Append(BitData.ToString()).Append(", ");
                        }
                    }
                    j++;
                }

                // Offsets are stored in 16 bits and widths in 8, so a font past either can't be
                // made; it is logged and no file is left.
                if (GlyphOffset > ushort.MaxValue || bitmap.Width > byte.MaxValue)
                {
                    GlobalVar.Log.Append("ERROR! Font " + FileName + ".bin is too large: over 64 kB of glyph data or a glyph over 255 pixels wide.\r\n");
                    bitmap.Dispose();
                    // The writer, and with it the stream, is closed first so the file can be
                    // deleted.
                    writer.Close();
                    File.Delete(FileName + ".bin");
                    return;
                }
                offsettable.Append(GlyphOffset.ToString()).Append(",");
                // Bytes per glyph are ceil(width / 8) times height, matching the packing above:
                // width 10 and height 16 give 2 * 16 = 32.
                int SingleCharbytesWritten = bitmap.Width/8;
                if ((bitmap.Width %8)>0)
                {
                    SingleCharbytesWritten++;
                }
                SingleCharbytesWritten*=bitmap.Height;
                GlyphOffset += SingleCharbytesWritten;

                int Code = c;
                // The index table has one byte for each code from 0 to 127, holding the glyph
                // number; codes without a glyph get 0. For ' ' (32) then '!' (33), the loop first
                // writes 32 zeros for codes 0 to 31, then 0 for ' ' and 1 for '!'.
                if (Code < 128)
                {
                    while (Code > BigTablesIndex + 1)
                    {
                        BigTablesIndex++;
                        indextable.Append("0,");
                    }
                    BigTablesIndex = Code;
                    indextable.Append(ASCIICount.ToString()).Append(",");
                    ASCIICount++;
                }
                else
                {
                    // Extended characters get no index entry. The n-th entry here has glyph number
                    // ASCIICount + n, since sorting put these glyphs after the ASCII ones.
                    utf8table.Append(Code.ToString()).Append(",");//Store code of extended characters
                    UTF8TableLength++;
                }
                widthtable.Append(bitmap.Width).Append(",");
                bitmap.Dispose();
            }
            // Pads the index table to exactly 128 entries.
            while (BigTablesIndex < 127)
            {
                BigTablesIndex++;
                indextable.Append("0,");
            }
            // Each list ends with ", " or ",", so the last split piece is empty or whitespace. The
            // empty catch drops that piece; offsets and widths were kept within their types above.
            string[] Data = datatable.ToString().Split(',');
            foreach (string s in Data)
            {
                try
                {
                    writer.Write(byte.Parse(s));
                    DataTableLength++;
                }
                catch
                {
                }
            }
            // Each offset becomes two bytes, low byte first, because BinaryWriter writes
            // little-endian.
            string[] Offsets = offsettable.ToString().Split(',');
            foreach (string s in Offsets)
            {
                try
                {
                    writer.Write(ushort.Parse(s));
                    OffsetTableLength+=2;
                }
                catch
                {
                }
            }
            string[] Indexes = indextable.ToString().Split(',');
            foreach (string s in Indexes)
            {
                try
                {
                    writer.Write(byte.Parse(s));
                    IndexTableLength++;
                }
                catch
                {
                }
            }
            string[] Widths = widthtable.ToString().Split(',');
            foreach (string s in Widths)
            {
                try
                {
                    writer.Write(byte.Parse(s));
                    WidthTableLength++;
                }
                catch
                {
                }
            }
            // Extended codes are not counted; Bin_to_cFile takes this table as the rest of the
            // file.
            string[] UTF8Codes = utf8table.ToString().Split(',');
            foreach (string s in UTF8Codes)
            {
                try
                {
                    writer.Write(ushort.Parse(s));
                }
                catch
                {
                }
            }
            //Write File Header
            writer.BaseStream.Seek(0, SeekOrigin.Begin);
            // The tables lie in the file in the order data, offsets, index, widths, extended
            // codes. Each header offset is AddedBytesSinceV1 plus the lengths of the tables before
            // it, written in the same 32-byte layout as the placeholder.
            writer.Write(AddedBytesSinceV1 + DataTableLength + OffsetTableLength); //indextableoffset
            writer.Write(AddedBytesSinceV1 + DataTableLength);            //Offset offsettable   Variable width fonts only.offset table must be 0 for mono spaced fonts
            writer.Write(AddedBytesSinceV1);            //Dataoffset
            writer.Write(AddedBytesSinceV1 + DataTableLength + OffsetTableLength + IndexTableLength); //widthtable offset in data file
            writer.Write(Height);                       //height
            writer.Write((ushort)0);                    //width -1 for variable width fonts
            writer.Write((uint)2);                      //structure version
            // Start of the extended code table; Bin_to_cFile reads it as UTF8TableOffset.
            writer.Write(AddedBytesSinceV1 + DataTableLength + OffsetTableLength + IndexTableLength + WidthTableLength);//Address of second width table
            // The ASCII glyph count is also the glyph number of the first extended character;
            // Bin_to_cFile reads it as FirstUTF8Index.
            writer.Write(ASCIICount);               //0-127 space
            writer.Write(UTF8TableLength);                //128-255 space
            writer.Close();
            fs.Close();
            // The C file is built from the .bin just written and closed.
            if (GlobalVar.ManufacturerMode)
            {
                Bin_to_cFile(FileName,font);
            }
        }

        /// <summary>
        /// Measures the character with TextRenderer, then draws it with one-bit text rendering into
        /// a bitmap 50 pixels wider than the measured size. It finds the leftmost and rightmost
        /// opaque columns, widens that box to the measured width and cuts it out as a new bitmap of
        /// the measured height, which the caller disposes.
        /// </summary>
        private static Bitmap getCharacterBmp(char c, Font font)
        {
            Bitmap page = new Bitmap(GlobalVar.PageWidth, GlobalVar.PageHeight);
            // The scratch page and its Graphics exist only for measuring and are disposed right
            // after.
            PaintEventArgs e = new PaintEventArgs(Graphics.FromImage(page), new Rectangle()); //Paintevent for messuring string.
            e.Graphics.PageUnit = GraphicsUnit.Pixel;
            TextFormatFlags flags = System.Windows.Forms.TextFormatFlags.NoPadding; //No padding
            Size BigSize = new Size(int.MaxValue, int.MaxValue);
            Size size = TextRenderer.MeasureText(e.Graphics, c.ToString(), font, BigSize, flags);
            e.Graphics.Dispose();
            page.Dispose();
            // The extra 50 pixels leave room for ink that DrawString puts past the width
            // TextRenderer measured.
            Bitmap bmp = new Bitmap(size.Width + 50, size.Height);
            Graphics g = Graphics.FromImage(bmp);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            g.DrawString(c.ToString(), font, Brushes.Black, new Point(0, 0));
            g.Flush();
            g.Dispose();

            int i = 0;
            int j = 0;
            // With no opaque pixel, as for a space, first stays at the bitmap width and last stays
            // at 0. Width then starts negative, and the widening loop grows it from both sides up
            // to the measured width, leaving a blank strip.
            int first = bmp.Width;
            int last = 0;
            while (i < bmp.Height)
            {
                j = 0;
                while (j < bmp.Width)
                {
                    Color color = bmp.GetPixel(j, i);
                    if (color.A == 255)//255 is black
                    {
                        if (last < j)
                        {
                            last = j;
                        }
                        if (first > j)
                        {
                            first = j;
                        }
                    }
                    j++;
                }
                i++;
            }

            int Width = last - first + 1;
            int InkWidth = Width;
            // Widens by one column on the left, then one on the right, per pass. Ink in columns 3
            // to 7 (5 wide) with a measured width of 8 gives columns 1 to 8. Once first reaches 0,
            // only the right side grows.
            while (Width < size.Width)//Valid for half pixel fonts(Letter "t", clips top left pixel)
            {
                if (first > 0)
                {
                    first--;
                    Width++;
                }
                if (Width < size.Width)
                {
                    last++;
                    Width++;
                }
            }
            // A widened box is capped back to the measured width, unless the measured width was
            // zero. Ink wider than the measured width (italic or overhanging glyphs) is kept.
            if ((Width > size.Width) && (size.Width != 0) && (InkWidth < size.Width))//Fixing grayscale problem caused by above code
            {
                Width = size.Width;
            }
            Rectangle cloneRect = new Rectangle(first, 0, Width, size.Height);
            // Disposes the full drawing once the cut-out copy exists; bmp then refers to the copy.
            using (Bitmap drawn = bmp)
            {
                bmp = drawn.Clone(cloneRect, drawn.PixelFormat);
            }

            return bmp;
        }

        /// <summary>
        /// Reads the header and tables of the .bin back and writes them to a .c file with the same
        /// base name. The output holds five static const C arrays followed by a defFontStructureV2
        /// initializer that points at them. Any exception closes whichever streams were opened and
        /// shows a message box.
        /// </summary>
        private static void Bin_to_cFile(string FileName, Font font)
        {
            FileStream fs = null;
            FileStream cfs = null;
            try
            {
                // The file length sizes the last table, whose length the header doesn't give.
                FileInfo info = new FileInfo(FileName + ".bin");
                fs = new FileStream(FileName + ".bin", FileMode.Open);
                BinaryReader reader = new BinaryReader(fs, Encoding.Default);
                int IndexTableOffset = reader.ReadInt32();
                int OffsetTableOffset = reader.ReadInt32();
                reader.ReadInt32();                         //Dataoffset
                int WidthTableOffset = reader.ReadInt32();
                ushort Height = reader.ReadUInt16();
                ushort Width = reader.ReadUInt16();
                reader.ReadInt32();                         //structure version
                int UTF8TableOffset = reader.ReadInt32();
                ushort FirstUTF8Index = reader.ReadUInt16();
                ushort UTF8TableLength = reader.ReadUInt16();
                // The reader sits right after the 32-byte header and reads the tables in file
                // order. Each length is the difference of consecutive header offsets; the data
                // length is the offset table offset minus AddedBytesSinceV1.
                byte[] DataBytes = reader.ReadBytes(OffsetTableOffset - AddedBytesSinceV1);
                byte[] OffsetBytes = reader.ReadBytes(IndexTableOffset - OffsetTableOffset);
                byte[] IndexBytes = reader.ReadBytes(WidthTableOffset - IndexTableOffset);
                byte[] WidthBytes = reader.ReadBytes(UTF8TableOffset - WidthTableOffset);
                // Takes what remains of the file as the extended code table.
                byte[] UTF8Bytes = reader.ReadBytes((int)info.Length - UTF8TableOffset);

                ushort[] Offsets = new ushort[OffsetBytes.Length / 2];
                for (int i = 0; i < Offsets.Length; i++)
                {
                    // Rebuilds little-endian ushorts: the bytes 0x2C, 0x01 give 44 + 256 = 300.
                    Offsets[i] = (ushort)(OffsetBytes[2 * i] + 256 * OffsetBytes[2 * i + 1]);
                }
                ushort[] UTF8Codes = new ushort[UTF8Bytes.Length / 2];
                for (int i = 0; i < UTF8Codes.Length; i++)
                {
                    UTF8Codes[i] = (ushort)(UTF8Bytes[2 * i] + 256 * UTF8Bytes[2 * i + 1]);
                }

                cfs = new FileStream(FileName + ".c", FileMode.Create);
                BinaryWriter writer = new BinaryWriter(cfs, Encoding.UTF8);
                StringBuilder indextable = new StringBuilder("static const unsigned char index_table[] = {\r\n");
                StringBuilder offsettable = new StringBuilder("static const unsigned short offset_table[] = {\r\n");
                StringBuilder datatable = new StringBuilder("static const unsigned char data_table[] = {\r\n");
                StringBuilder widthtable = new StringBuilder("static const unsigned char width_table[] = {\r\n");
                StringBuilder utf8table = new StringBuilder("static const unsigned short UTF8_table[] = {\r\n");

                foreach (byte b in IndexBytes)
                {
                    indextable.Append(b.ToString()).Append(",\r\n");
                }
                foreach (ushort u in Offsets)
                {
                    offsettable.Append(u.ToString()).Append(",\r\n");
                }
                int BytesOnLine = 0;
                foreach (byte b in DataBytes)
                {
                    datatable.Append("0x").Append(b.ToString("X2")).Append(",");
                    BytesOnLine++;
                    if (BytesOnLine == 8)
                    {
                        datatable.Append("\r\n");
                        BytesOnLine = 0;
                    }
                }
                foreach (byte b in WidthBytes)
                {
                    widthtable.Append(b.ToString()).Append(",\r\n");
                }
                foreach (ushort u in UTF8Codes)
                {
                    utf8table.Append(u.ToString()).Append(",\r\n");
                }
                indextable.Append("};\r\n\r\n");
                offsettable.Append("};\r\n\r\n");
                datatable.Append("};\r\n\r\n");
                widthtable.Append("};\r\n\r\n");
                utf8table.Append("};\r\n\r\n");
                // Write(char[]) writes the UTF-8 text without the length prefix that Write(string)
                // would add, so the file holds plain source.
                writer.Write(datatable.ToString().ToCharArray());
                writer.Write(offsettable.ToString().ToCharArray());
                writer.Write(indextable.ToString().ToCharArray());
                writer.Write(widthtable.ToString().ToCharArray());
                writer.Write(utf8table.ToString().ToCharArray());

                StringBuilder structure = new StringBuilder("#include \"fonts.h\"\r\n\r\n");
                structure.Append("const defFontStructureV2 s");
                // A C name has no spaces: "Times New Roman" gives sTimesNewRoman9.
                structure.Append(font.Name.Replace(" ", ""));
                structure.Append(((int)font.SizeInPoints).ToString());
                if (font.Bold)
                {
                    structure.Append("b");
                }
                structure.Append(" = {\r\n    index_table,\t//pointer to index table\r\n    offset_table,\t//pointer to offset table, 0 for monospace fonts\r\n    data_table,\t\t//pointer to data table\r\n    width_table,\t//pointer to width table, 0 for monospace fonts\r\n");
                structure.Append("    ").Append(Height.ToString()).Append(",\t\t\t\t//Height in pixels\r\n");
                // Header width, 0 as written by GenerateData.
                structure.Append("    ").Append(Width.ToString()).Append(",\t\t\t\t//Width in pixels for monospace fonts\r\n");
                structure.Append("    2,\t\t\t\t//structure version\r\n");
                structure.Append("    UTF8_table,\t\t//pointer to extended character range look-up table \r\n");
                structure.Append("    ").Append(FirstUTF8Index.ToString()).Append(",\t\t\t//First UTF8 index\r\n");
                structure.Append("    ").Append(UTF8TableLength.ToString()).Append(",\t\t\t\t//UTF8 table length\r\n");
                structure.Append("};\r\n");
                writer.Write(structure.ToString().ToCharArray());
                writer.Close();
                fs.Close();
                cfs.Close();
            }
            catch (Exception ex)
            {
                if (fs != null)
                    fs.Close();
                if (cfs != null)
                    cfs.Close();
                MessageBox.Show("Error! Failed to open file " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the character set from CharacterSet.txt, skipping lines that start with "::" and
        /// joining the rest without separators, then generates the font. At size 12 a file is made
        /// only when the set has a character outside the built-in set. Every path returns true;
        /// GenerateData reports failures through GlobalVar.Log.
        /// </summary>
        public static bool GenerateFontFile(Font font)
        {
            string ASCIISet = " !\"#$%'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~äöåÄÖÅ°€";

            string CharacterSet = ASCIISet;
            try
            {
                // The project folder is joined directly with the file name, so it must end with a
                // path separator.
                StreamReader srReader = new StreamReader(GlobalVar.m_strProjectFolder + "CharacterSet.txt", Encoding.UTF8);
                // Cleared only once the file has opened; if opening throws, the built-in set is
                // kept.
                CharacterSet = "";
                string sLine = "";
                while (!srReader.EndOfStream)
                {
                    //Read all text from file, lines starting with :: are skipped
                    sLine = srReader.ReadLine();
                    if (!sLine.StartsWith("::"))
                    {
                        CharacterSet += sLine;
                    }
                    
                }
                srReader.Close();
                srReader.Dispose();

                CharacterSet = CharacterSet.Replace("\r", "");
                CharacterSet = CharacterSet.Replace("\n", "");
            }
            catch { }
            // At size 12, a set made only of built-in characters produces no file, while adding a
            // single other character produces a file for the whole set.
            if (font.Size == 12)
            {
                bool ContainsNoUTF = true;
                foreach (char c in CharacterSet.ToCharArray())
                {
                    if (!ASCIISet.Contains(c))
                    {
                        ContainsNoUTF = false;
                        break;
                    }
                }

                if (!ContainsNoUTF)
                {
                    GenerateData(CharacterSet, font);
                }
            }
            else
            {
               GenerateData(CharacterSet, font);
            }

            return true;
        }
    }
}

/*
 * Checks the converter's building blocks one at a time, using files in fresh folders and the
 * settings in GlobalVar. Crc recomputes the display's checksum so that the bin writer's trailer
 * can be compared. The parser test walks Parse and GetTag through a comment, CR/LF text,
 * attributes and a bare '<'. The Modbus test sets GlobalVar, calls the form's private
 * GenerateModbusMasterDefinition by reflection, and decodes the 20-byte records it writes. The
 * remaining tests check the dat file's allocation table as it grows and where a page point's
 * limits land.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BMPconvert;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules that the converter's jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The display's CRC: polynomial 0x04C11DB7, most significant bit first, one little-endian
        /// word at a time from 0xFFFFFFFF.
        /// </summary>
        static uint Crc(byte[] bytes, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < length; i += 4)
            {
                // Each word is XORed into the register and then shifted through all 32 bits, with
                // the polynomial folded in whenever a 1 falls off the top. The length should be a
                // multiple of 4.
                crc ^= BitConverter.ToUInt32(bytes, i);
                for (int j = 0; j < 32; j++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            return crc;
        }

        [Fact]
        public void BinFilesArePaddedToWholeWordsAndEndInTheirCrc()
        {
            // The STM32 CRC unit gives 0xDF8A8A2B for the word 0x12345678.
            Assert.Equal(0xDF8A8A2Bu, Crc(BitConverter.GetBytes(0x12345678u), 4));
            string file = Path.Combine(Folders.New("bin"), "t.bin");

            M24_BinWriter writer = new M24_BinWriter(Folders.Win(file));
            writer.Write((byte)7);
            writer.WriteBgColor(0x1234);
            writer.Close();

            byte[] bytes = File.ReadAllBytes(file);
            // The byte 7 and the two-byte colour leave the body short of a word, so three zero
            // bytes pad the first 12 bytes to three whole words.
            Assert.Equal(new byte[] { (byte)'M', (byte)'2', (byte)'4', 0, 6, 0, 0x34, 0x12, 7, 0, 0, 0 }, bytes.Take(12));
            // The 12 padded bytes plus the 4-byte CRC make 16.
            Assert.Equal(16, bytes.Length);
            // The trailing word is the CRC of everything before it.
            Assert.Equal(Crc(bytes, 12), BitConverter.ToUInt32(bytes, 12));
        }

        [Fact]
        public void TheParserSkipsCommentsAndReadsQuotedAndUnquotedValues()
        {
            ParseHTML parser = new ParseHTML();
            parser.Source = "<!-- <A x=1> -->\r\n<DIV a=1 B='x y' c=\"z\">some\r\ntext</DIV>";

            // Parse returns '\0' when it has read a tag. A comment comes back as one tag whose
            // name is its whole inner text and which has no attributes.
            Assert.Equal('\0', parser.Parse());
            Assert.Equal("!-- <A x=1> --", parser.GetTag().Name);
            Assert.Equal(0, parser.GetTag().Count);
            // Text outside tags is returned one character per call, including the CR and LF.
            Assert.Equal('\r', parser.Parse());
            Assert.Equal('\n', parser.Parse());
            Assert.Equal('\0', parser.Parse());
            AttributeList tag = parser.GetTag();
            Assert.Equal("DIV", tag.Name);
            // The tag's Value is the text up to the closing tag, with the line break left out.
            Assert.Equal("sometext", tag.Value);
            // Delim holds the quote that closed a value, or '\0' for an unquoted one.
            Assert.Equal(new[] { "a=1\0", "B=x y'", "c=z\"" }, tag.List.Select(a => a.Name + "=" + a.Value + a.Delim));
            // Lookup by name ignores case and finds the same attribute as index 1.
            Assert.Same(tag[1], tag["b"]);
            // An index past the last attribute and an unknown name both give null rather than
            // throwing.
            Assert.Null(tag[3]);
            Assert.Null(tag["d"]);
            Assert.Equal('\0', parser.Parse());
            Assert.Equal("/DIV", parser.GetTag().Name);
            Assert.True(parser.Eof());

            // A '<' that starts no tag is text like any other character.
            parser.Source = "a< 5";
            Assert.Equal("a< 5", new string(new[] { parser.Parse(), parser.Parse(), parser.Parse(), parser.Parse() }));
            Assert.True(parser.Eof());
        }

        [Fact]
        public void ModbusReadsAreSortedAndMerged()
        {
            string exe = Folders.New("exe");
            string project = Folders.New("project");
            Directory.CreateDirectory(Path.Combine(exe, "UserFiles"));
            // TIMEOUT becomes each record's timeout field; COMBINE=50 allows the gap-spanning
            // merge checked below.
            File.WriteAllText(Path.Combine(project, "ModbusMasterSettings.txt"), "TIMEOUT=250\r\nCOMBINE=50\r\n");
            Form1 form = new Form1();
            // The globals are set after the form is constructed and before the generator runs.
            GlobalVar.m_strExeFolder = Folders.Win(exe);
            GlobalVar.m_strProjectFolder = Folders.Win(project) + "\\";
            GlobalVar.OperatingMode = "MASTER";
            GlobalVar.ManualModbusDevices = new List<ModbusDevice>();
            // address, type, register, count, as the page points ask for them
            int[][] reads = { new[] { 1, 8, 40, 10 }, new[] { 2, 8, 0, 1 }, new[] { 1, 9, 10, 1 }, new[] { 1, 8, 10, 5 },
                              new[] { 2, 8, 0, 1 }, new[] { 1, 8, 70, 5 }, new[] { 1, 8, 15, 5 }, new[] { 1, 9, 5, 10 } };
            GlobalVar.ModbusDevices = reads.Select(r => new ModbusDevice { DeviceAddress = (ushort)r[0], DeviceType = (ushort)r[1],
                DeviceReadReg = (ushort)r[2], DeviceWriteReg = (ushort)r[2], DeviceRegCount = (ushort)r[3] }).ToList();

            typeof(Form1).GetMethod("GenerateModbusMasterDefinition", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);

            byte[] bytes = File.ReadAllBytes(Path.Combine(exe, "UserFiles/M24_RegisterList.bin"));
            List<int[]> records = new List<int[]>();
            // Records are 20 bytes long after an 8-byte header, and the last 4 bytes are excluded.
            // Each one is read as address, type, register, count and timeout.
            for (int offset = 8; offset < bytes.Length - 4; offset += 20)
                records.Add(new int[] { BitConverter.ToUInt16(bytes, offset + 4), BitConverter.ToUInt16(bytes, offset),
                    BitConverter.ToUInt16(bytes, offset + 6), BitConverter.ToUInt16(bytes, offset + 8), BitConverter.ToUInt16(bytes, offset + 2) });
            // 10+5 and 15+5 join end to end; 40+10 then fits one read of 50 from 10; 70+5 does not;
            // 10+1 lies inside 5+10; the second address-2 read is a copy. Every read takes the
            // TIMEOUT.
            Assert.Equal(new[] { new[] { 1, 8, 10, 40, 250 }, new[] { 1, 8, 70, 5, 250 }, new[] { 1, 9, 5, 10, 250 }, new[] { 2, 8, 0, 1, 250 } }, records);
        }

        [Fact]
        public void TheAllocationTableGrowsInto2KSteps()
        {
            GlobalVar.NoWarnMode = true;
            GlobalVar.MaxInternalMemory = 260096;
            string folder = Folders.New("dat");
            // The dat maker is given the folder with a trailing backslash.
            DatFileMaker dat = new DatFileMaker(Folders.Win(folder) + "\\");
            // 60 entries of 29 + 1 + 8 bytes overflow the first 2048 bytes of table.
            for (int i = 0; i < 60; i++)
            {
                string file = Path.Combine(folder, "file_with_a_long_name_" + i.ToString("D3") + ".bin");
                File.WriteAllBytes(file, new byte[] { (byte)i });
                Assert.True(dat.AddFile(Folders.Win(file)));
            }

            Assert.True(dat.SaveFile(Folders.Win(Path.Combine(folder, "out.dat"))));

            byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "out.dat"));
            // The table has grown from 2048 to 4096 bytes, followed by the 60 one-byte files.
            Assert.Equal(4096 + 60, bytes.Length);
            // The table space after the 60 38-byte entries, from byte 2280 to 4095, is filled with
            // 0xFF.
            Assert.All(bytes.Skip(60 * 38).Take(4096 - 60 * 38), b => Assert.Equal(0xFF, b));
            Assert.Equal(Enumerable.Range(0, 60).Select(i => (byte)i), bytes.Skip(4096));
            // Each entry's start and end point at its byte after the grown table.
            Assert.Equal(Enumerable.Range(0, 60).Select(i => (uint)(4096 + i)), Enumerable.Range(0, 60).Select(i => BitConverter.ToUInt32(bytes, 38 * i + 30)));
            Assert.Equal(Enumerable.Range(0, 60).Select(i => (uint)(4096 + i)), Enumerable.Range(0, 60).Select(i => BitConverter.ToUInt32(bytes, 38 * i + 34)));
            // The one 2K step of growth is taken out of MaxInternalMemory.
            Assert.Equal(260096 - 2048, GlobalVar.MaxInternalMemory);
        }

        [Fact]
        public void ThePageFilesFirstPointKeepsItsLimits()
        {
            string folder = Folders.New("point");
            // The point writer reads GlobalVar.ShortLinks, so it is given an empty list first.
            GlobalVar.ShortLinks = new AttributeList();
            SaveStructure point = new SaveStructure();
            // The file is opened as M24_page.txt, but the bytes are read back from m24_page.bin
            // below.
            point.OpenFile(Folders.Win(Path.Combine(folder, "M24_page.txt")));

            point.SetMin(0);
            point.SetMax(100);
            point.WritePointToFile();
            point.CloseFile();

            // Min and max follow the 8-byte file header and the point's first 20 bytes.
            byte[] bytes = File.ReadAllBytes(Path.Combine(folder, "m24_page.bin"));
            Assert.Equal(0, BitConverter.ToInt32(bytes, 8 + 20));
            // Min and max are 32-bit integers written 8 bytes apart.
            Assert.Equal(100, BitConverter.ToInt32(bytes, 8 + 28));
        }
    }
}

/*
 * Writes a binary file that starts with the null-terminated tag "M24", a ushort version and a
 * ushort slot that WriteBgColor fills later. The caller's data follows, written through the Write
 * overloads, each of which adds its size to BytesWritten. Close pads the file with zero bytes to a
 * multiple of 4, reopens it to compute a CRC over its 32-bit words and appends that CRC. Close
 * must be the last call, as it releases the writer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace BMPconvert
{
    class M24_BinWriter
    {
        private static ushort Version = 6;
        private BinaryWriter tw;
        private BinaryReader tr;
        /// <summary>
        /// Tracks the file size for the padding in Close, so every write must add exactly the
        /// number of bytes it puts out.
        /// </summary>
        private uint BytesWritten;
        private string CurrentFileName = "";

        public M24_BinWriter(string DestFileName)
        {
            CurrentFileName = DestFileName;
            FileStream tmp = new FileStream(CurrentFileName, FileMode.Create);
            tw = new BinaryWriter(tmp, Encoding.Default);
            BytesWritten = 0;
            Write("M24");   //FourCC
            Write(Version); //file structure version number
            Write((ushort)0);
        }

        public void WriteBgColor(ushort BgColor)
        {
            // Offset 6 is the slot after "M24\0" (4 bytes) and the version (2 bytes). This write
            // overwrites existing bytes, so the 2 bytes Write counted are taken back; the stream
            // then returns to the end for later writes.
            tw.Seek(6, SeekOrigin.Begin);
            Write(BgColor);
            BytesWritten -= 2;

            tw.Seek(0, SeekOrigin.End);
        }

        public void Write(int data)
        {
            tw.Write(data);
            BytesWritten += 4;
        }

        public void Write(short data)
        {
            tw.Write(data);
            BytesWritten += 2;
        }

        public void Write(uint data)
        {
            tw.Write(data);
            BytesWritten += 4;
        }

        public void Write(ushort data)
        {
            tw.Write(data);
            BytesWritten += 2;
        }

        public void Write(byte data)
        {
            tw.Write(data);
            BytesWritten++;
        }

        public void Write(char data)
        {
            tw.Write(data);
            // Counted as one byte, which holds for '\0' and single-byte characters.
            BytesWritten++;
        }

        public void Write(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);

            //string is NULL-terminated the flash reader expects this
            foreach (byte c in bytes)
            {
                tw.Write(c);
            }
            tw.Write('\0');
            BytesWritten += (uint)(bytes.Length + 1);
        }

        public void WriteString(string data)
        {
            char[] str = data.ToCharArray();
            
            foreach (char c in str)
            {
                // Keeps only the low 8 bits of each character: 'ä' (U+00E4) becomes the single
                // byte 0xE4, where Write(string) gives the two UTF-8 bytes C3 A4.
                byte val = (byte)c;
                tw.Write(val);
            }
            tw.Write('\0');
            BytesWritten += (uint)(str.Length + 1);
        }
        public void Write(byte[] data)
        {
            foreach (byte b in data)
            {
                tw.Write(b);
            }
            BytesWritten += (uint)data.Length;
        }

        public void Close()
        {
            //align writebyte to 4-byte boundary and write crc
            while ((BytesWritten % 4 != 0))
            {
                Write('\0');
            }
            tw.Close();

            //calculate crc
            tr = new BinaryReader(File.Open(CurrentFileName, FileMode.Open), Encoding.Default);
            uint crc = UInt32.MaxValue;
            //remember to read every 4 bytes!
            for (int i = 0, count = (int)tr.BaseStream.Length; i < count; i+= 4)
            {
                    crc = Crc32(crc, tr.ReadUInt32());
            }
            tr.Close();

            //write crc to end of file
            tw = new BinaryWriter(File.Open(CurrentFileName, FileMode.Append), Encoding.Default);
            // The CRC is appended after the padded data and is not part of its own input.
            tw.Write(crc);

            tw.Close();
        }
        public uint CRC_CalcBlockCRC(uint[] buffer)
        {
            DateTime StartTime = DateTime.Now;
            uint Crc = UInt32.MaxValue;

            foreach (uint dword in buffer)
            {
                Crc = Crc32(Crc, dword);
            }

            TimeSpan operationTimespan = DateTime.Now - StartTime;

            MessageBox.Show(operationTimespan.TotalMilliseconds.ToString());
            return Crc;
        }

        /// <summary>
        /// MSB-first CRC-32 with polynomial 0x04C11DB7, taking one 32-bit word at a time: the whole
        /// word is XORed in, then shifted 32 times. Callers start from 0xFFFFFFFF and apply no
        /// final XOR.
        /// </summary>
        private uint Crc32(uint Crc, uint Data)
        {
            int j;

            Crc ^= Data;

            for (j = 0; j < 32; j++)
            {
                if ((Crc & 0x80000000) != 0)
                {
                    Crc = (Crc << 1) ^ 0x04C11DB7;
                }
                else
                {
                    Crc <<= 1;
                }
            }

            return (Crc);
        }
    }
}

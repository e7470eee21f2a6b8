/*
 * Packs a set of files into one image: an allocation table followed by the files' bytes. AddFile
 * appends each file's content to a temporary Data.bin and an entry with its name and start and end
 * addresses to a temporary Alloc.bin, advancing MemoryAddress. A save call then closes both and
 * writes the destination as the table, padded with 0xFF to its full size, followed by the data.
 * SaveFile grows the table in 2048-byte steps and shifts the addresses to match. SaveFileLarge
 * keeps a fixed SDCardAllocSize table, which the two-argument constructor already counted from.
 * Each instance builds one image: construct, add files, then save once.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace BMPconvert
{
    class DatFileMaker
    {
        /// <summary>
        /// Static, so every DatFileMaker shares this stream and the data stream below, while each
        /// instance keeps its own writers; a new instance replaces the streams that an earlier
        /// one's save would close.
        /// </summary>
        static FileStream fsAlloc;
        BinaryWriter WriterAlloc;
        /// <summary>
        /// Holds the Data.bin stream while files are added; the save methods point it at the
        /// destination file instead.
        /// </summary>
        static FileStream fs;
        BinaryWriter Writer;
        /// <summary>
        /// Data addresses start after the allocation table, so the first file lands at 2048 (or at
        /// SDCardAllocSize for the large layout). SaveFile moves them when the table outgrows 2048.
        /// </summary>
        uint MemoryAddress = 2048;
        /// <summary>
        /// Joined to the temporary file names by plain concatenation, so it must end with a path
        /// separator: C:\tmp\ gives C:\tmp\Alloc.bin, while C:\tmp would give C:\tmpAlloc.bin.
        /// </summary>
        string WorkingPath = "";

        public DatFileMaker(string TemporaryPath)
        {
            WorkingPath = TemporaryPath;
            MemoryAddress = 2048;

            // FileMode.Create truncates any earlier Alloc.bin, so each instance starts with an
            // empty table and, below, empty data.
            fsAlloc = new FileStream(WorkingPath + "Alloc.bin", FileMode.Create);
            // Write(char) on this writer encodes each name character with Encoding.Default, so a
            // character that needs more than one byte in that encoding takes more than one byte in
            // the table.
            WriterAlloc = new BinaryWriter(fsAlloc, Encoding.Default);            

            fs = new FileStream(WorkingPath + "Data.bin", FileMode.Create);
            Writer = new BinaryWriter(fs, Encoding.Default);
        }

        public DatFileMaker(string TemporaryPath, bool Large)
        {
            WorkingPath = TemporaryPath;
            // SaveFileLarge pads the table to exactly SDCardAllocSize and copies the addresses
            // unchanged, so counting from here makes each address the file's real offset in the
            // output.
            MemoryAddress = GlobalVar.SDCardAllocSize;

            fsAlloc = new FileStream(WorkingPath + "Alloc.bin", FileMode.Create);
            WriterAlloc = new BinaryWriter(fsAlloc, Encoding.Default);

            fs = new FileStream(WorkingPath + "Data.bin", FileMode.Create);
            Writer = new BinaryWriter(fs, Encoding.Default);
        }

        public bool AddFile(string FileName)
        {
            // An empty prefix makes the table entry just the bare file name.
            return AddFile(FileName, "");
        }

        public bool AddFile(string FileName, string PathToAdd)
        {
            bool ReturnValue = false;
            // Opened before the try, so a missing or locked file raises its exception to the
            // caller instead of returning false.
            BinaryReader ReaderTemporaryFile = new BinaryReader(File.Open(FileName, FileMode.Open));
            try
            {
                // Names from a directory listing may end their folder part in '/' (Mono).
                int SlashLocation = FileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1;
                string StringToWrite = PathToAdd + FileName.Substring(SlashLocation, FileName.Length - SlashLocation);

                // Characters go out one by one rather than through Write(string), which would
                // prefix a length; the entry name is ended by the NUL written next instead.
                for (int i = 0; i < StringToWrite.Length; i++)
                {
                    WriterAlloc.Write(StringToWrite[i]);
                }

                WriterAlloc.Write('\0');
                // Each entry is the name, a NUL, then the start and end addresses as 4-byte
                // little-endian unsigned values, the layout SaveFile relies on when it relocates
                // them.
                WriterAlloc.Write(MemoryAddress);

                int read_pos = 0;
                int file_length = (int)ReaderTemporaryFile.BaseStream.Length;

                while (read_pos < file_length)
                {
                    byte readbyte = ReaderTemporaryFile.ReadByte();
                    Writer.Write(readbyte);
                    read_pos++;
                    // Counting per byte leaves MemoryAddress at the next free address, which
                    // becomes the start of the following file.
                    MemoryAddress++;
                }

                // The end address is inclusive: a 100-byte file starting at 2048 is recorded as
                // 2048 to 2147, and an empty file gets an end one below its start.
                WriterAlloc.Write(MemoryAddress - 1);

                // Any exception inside the try leaves the result false, and whatever was already
                // written to the two temporary files stays there.
                ReturnValue = true;
            }
            catch
            {
            }

            ReaderTemporaryFile.Close();
            return ReturnValue;
        }

        public bool SaveFile(string DestFileName)
        {
            bool ReturnValue = false;
            BinaryReader BinaryReaderTemporaryFile = null;

            // Closing flushes the buffered writers first, so FileInfo below sees the full lengths
            // and the temporary files can be reopened for reading.
            Writer.Close();
            fs.Close();
            WriterAlloc.Close(); 
            fsAlloc.Close();

            try
            {
                //find max allocation table size
                FileInfo FI = new FileInfo(WorkingPath + "Alloc.bin");
                // The size grows in 2048-byte steps until it exceeds the table length, each step
                // taking 2048 bytes off MaxInternalMemory: a 5000-byte table gives 6144 and a
                // 4096-byte cut. The cut is stored in GlobalVar, so it carries into later calls.
                UInt32 AllocSize = 2048;

                if (AllocSize <= FI.Length)
                {
                    if (!GlobalVar.NoWarnMode)
                    {
                        MessageBox.Show("Using dynamic allocation table size. Need display firmware version 1.93/2.93 or newer");
                    }
                    while (AllocSize <= FI.Length)
                    {
                        GlobalVar.MaxInternalMemory -= 2048;
                        AllocSize += 2048;
                    }
                }

                //check size of images
                FI = new FileInfo(WorkingPath + "Data.bin");
                // The data limit is checked after that cut, so a larger table leaves less room for
                // data.
                if (FI.Length > GlobalVar.MaxInternalMemory)
                {
                    // E.g. 10240 bytes of data against a limit of 8192 reports an overflow of 2.00
                    // kbytes; the limit itself is printed with integer division.
                    double diff = FI.Length - GlobalVar.MaxInternalMemory;
                    diff /= 1024; //from byte to kbyte
                    // The throw lands in the catch below, which shows the message and returns
                    // false before the destination is created.
                    throw new Exception(".dat file maximum size is " + (GlobalVar.MaxInternalMemory/1024).ToString() + " kbytes, overflowed by " + diff.ToString("#.00") + " kbytes.\r\n");
                }
                                
                //copy alloc table
                BinaryReaderTemporaryFile = new BinaryReader(File.Open(WorkingPath + "Alloc.bin", FileMode.Open));

                fs = new FileStream(DestFileName, FileMode.Create);
                Writer = new BinaryWriter(fs, Encoding.Default);

                int read_pos = 0;
                int file_length = (int)BinaryReaderTemporaryFile.BaseStream.Length;

                while (read_pos < file_length)
                {
                    byte readbyte = BinaryReaderTemporaryFile.ReadByte();
                    Writer.Write( readbyte);
                    read_pos++;
                    // AddFile counted the addresses from a 2048-byte table; each name's 0 is
                    // followed by its start and end, moved by what the table grew.
                    if (readbyte == 0)
                    {
                        // With a 4096-byte table the shift is 2048, so a start of 2048 becomes
                        // 4096; with the base 2048-byte table nothing moves.
                        Writer.Write(BinaryReaderTemporaryFile.ReadUInt32() + AllocSize - 2048);
                        Writer.Write(BinaryReaderTemporaryFile.ReadUInt32() + AllocSize - 2048);
                        // ReadUInt32 consumes the address bytes, so a zero byte inside an address
                        // is never taken for a name terminator; adding 8 keeps read_pos equal to
                        // the bytes copied.
                        read_pos += 8;
                    }
                }
                BinaryReaderTemporaryFile.Close();
                //copy the rest of the file from 0xFF
                while (read_pos < AllocSize)
                {
                    Writer.Write((byte)0xFF);
                    read_pos++;
                }

                //copy images
                BinaryReaderTemporaryFile = new BinaryReader(File.Open(WorkingPath + "Data.bin", FileMode.Open));
                read_pos = 0;
                file_length = (int)BinaryReaderTemporaryFile.BaseStream.Length;

                while (read_pos < file_length)
                {
                    byte readbyte = BinaryReaderTemporaryFile.ReadByte();
                    Writer.Write(readbyte);
                    read_pos++;
                }

                BinaryReaderTemporaryFile.Close();
                Writer.Close();
                fs.Close();
                ReturnValue = true;
            }
            catch (System.Exception ex)
            {
                if (BinaryReaderTemporaryFile != null)
                    BinaryReaderTemporaryFile.Close();
                // If the failure came before the destination was opened, Writer is still the
                // temporary writer closed above and closing it again does nothing; a partly
                // written destination file is left on disk.
                Writer.Close();
                MessageBox.Show(ex.Message);
            }
            return ReturnValue;
        }

        public bool SaveFileLarge(string DestFileName)
        {
            bool ReturnValue = false;            
            BinaryReader BinaryReaderTemporaryFile = null;

            Writer.Close();
            fs.Close();
            WriterAlloc.Close();
            fsAlloc.Close();

            try
            {
                //check size of images
                FileInfo FI = new FileInfo(WorkingPath + "Alloc.bin");
                // The table does not grow here: AddFile already counted addresses from
                // SDCardAllocSize, so a larger table is reported as an error instead.
                if (FI.Length > GlobalVar.SDCardAllocSize)
                {
                    int diff = (int)(FI.Length - GlobalVar.SDCardAllocSize);
                    throw new Exception("File allocation table maximum size is" + (GlobalVar.SDCardAllocSize/1024).ToString() + "kbytes, overflowed by " + diff.ToString() +
                    " bytes.\r\nIncrease allocation table size from HTMLtoDISPLAY.ini");
                }

                //copy alloc table
                BinaryReaderTemporaryFile = new BinaryReader(File.Open(WorkingPath + "Alloc.bin", FileMode.Open));

                fs = new FileStream(DestFileName, FileMode.Create);
                Writer = new BinaryWriter(fs, Encoding.Default);

                int read_pos = 0;
                int file_length = (int)BinaryReaderTemporaryFile.BaseStream.Length;

                // Copied byte for byte without relocation, since the addresses already match the
                // fixed table size.
                while (read_pos < file_length)
                {
                    byte readbyte = BinaryReaderTemporaryFile.ReadByte();
                    Writer.Write(readbyte);
                    read_pos++;
                }
                BinaryReaderTemporaryFile.Close();
                //copy the rest of the file from 0xFF
                while (read_pos < GlobalVar.SDCardAllocSize)
                {
                    Writer.Write((byte)0xFF);
                    read_pos++;
                }

                //copy images
                BinaryReaderTemporaryFile = new BinaryReader(File.Open(WorkingPath + "Data.bin", FileMode.Open));
                read_pos = 0;
                file_length = (int)BinaryReaderTemporaryFile.BaseStream.Length;

                while (read_pos < file_length)
                {
                    byte readbyte = BinaryReaderTemporaryFile.ReadByte();
                    Writer.Write(readbyte);
                    read_pos++;
                }

                BinaryReaderTemporaryFile.Close();
                Writer.Close();
                fs.Close();
                ReturnValue = true;
            }
            catch (System.Exception ex)
            {
                if (BinaryReaderTemporaryFile != null)
                    BinaryReaderTemporaryFile.Close();
                Writer.Close();
                MessageBox.Show(ex.Message);
            }
            return ReturnValue;
        }
    }
}

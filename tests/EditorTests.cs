/*
 * Exercises the graphics editor's form and the browser control it holds, and checks the resource
 * DLL that ships beside the editor. The setup test sends a '#'-separated message through the
 * control's JS_callback and reads back the ini file that the form writes. The style test passes
 * one tag through FormatFile. The resource test reads the DLL's bytes as a PE image, walks the
 * section table to `.rsrc`, and then uses ResourceEntry three times, once per directory level, to
 * find the page's bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TalreVex;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The graphics editor's form, joined to its browser control as its constructor joins them.
    /// </summary>
    public class EditorTests
    {
        [Fact]
        public void ThePagesSaveSetupCallWritesTheSetupFile()
        {
            Form1 form = new Form1();
            DalsavelWebBrowser browser = form.Controls.OfType<DalsavelWebBrowser>().Single();
            // The ini path is built from the directory part of GetExeFolder, under Data; the
            // folder is created here so that the callback's write has somewhere to go.
            string ini = Path.Combine(Path.GetDirectoryName(form.GetExeFolder()), "Data", "HTMLEditSetup.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));

            // The first '#' field names the command, and each later field becomes one line of the
            // file, in the order sent.
            browser.JS_callback("SaveSetupFile#Language=EN#DefaultFolder=C:\\Graphics#SymbolGroup=Pumps");
            Assert.Equal(new[] { "Language=EN", "DefaultFolder=C:\\Graphics", "SymbolGroup=Pumps" }, File.ReadAllLines(ini));

            // The second save replaces the whole file, so the three earlier lines are gone; the
            // form's manufacturer name is added as its own line after the values from the page.
            form.m_sManufacturerName = "Acme";
            browser.JS_callback("SaveSetupFile#Language=FI");
            Assert.Equal(new[] { "Language=FI", "ManufacturerName=Acme" }, File.ReadAllLines(ini));
            form.Dispose();
        }

        [Fact]
        public void SavedPagesLoseTheEditorsEmptyStyles()
        {
            Form1 form = new Form1();

            // The FILTER entry with NaN and the empty FONT-FAMILY are both dropped, while COLOR is
            // kept with its "; " separator.
            Assert.Equal("<DIV style=\"COLOR: red; \">", form.FormatFile("<DIV style=\"FILTER: NaN; COLOR: red; FONT-FAMILY: ;\">"));
            form.Dispose();
        }
    
        /// <summary>
        /// Offset, from the start of the resource section, of the entry in directory dir whose
        /// name or number the test accepts.
        /// </summary>
        static int ResourceEntry(byte[] pe, int section, int dir, Func<string, bool> test)
        {
            // The named-entry and ID-entry counts sit at offsets 12 and 14 of the directory; its
            // 8-byte entries start at offset 16.
            int count = BitConverter.ToUInt16(pe, section + dir + 12) + BitConverter.ToUInt16(pe, section + dir + 14);
            for (int i = 0; i < count; i++)
            {
                int entry = section + dir + 16 + 8 * i;
                uint name = BitConverter.ToUInt32(pe, entry);
                int text = section + (int)(name & 0x7FFFFFFF);
                // When the high bit is set, the low bits are the offset of a UTF-16 name whose
                // 16-bit length comes first; otherwise the value is the numeric ID, compared as
                // its decimal text.
                string key = (name & 0x80000000) != 0 ? Encoding.Unicode.GetString(pe, text + 2, 2 * BitConverter.ToUInt16(pe, text)) : name.ToString();
                if (test(key))
                    return (int)(BitConverter.ToUInt32(pe, entry + 4) & 0x7FFFFFFF);
            }
            // Thrown when no entry passes the test.
            throw new KeyNotFoundException();
        }

        [Fact]
        public void TheResourceDllBesideTheEditorHoldsItsPage()
        {
            // CodeBase is where TalreVex.exe was built to, not its shadow copy.
            string dll = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Form1).Assembly.CodeBase).LocalPath), "DalsavelHTMLresource.dll");
            byte[] pe = File.ReadAllBytes(dll);
            // The offset at 0x3C locates the PE signature. The section table follows the 4-byte
            // signature, the 20-byte file header and the optional header, whose size is stored at
            // header+20.
            int header = BitConverter.ToInt32(pe, 0x3C);
            int sections = header + 24 + BitConverter.ToUInt16(pe, header + 20);
            // The section count is at header+6, and each 40-byte section header starts with an
            // 8-byte name padded with zeros.
            int rsrc = Enumerable.Range(0, BitConverter.ToUInt16(pe, header + 6)).Select(i => sections + 40 * i)
                .Single(s => Encoding.ASCII.GetString(pe, s, 8).TrimEnd('\0') == ".rsrc");
            // VirtualAddress sits at +12 and PointerToRawData at +20. Together they turn an RVA
            // into a file offset.
            int rva = BitConverter.ToInt32(pe, rsrc + 12);
            int raw = BitConverter.ToInt32(pe, rsrc + 20);

            // type 23 is RT_HTML; then the name, then its one language
            int type = ResourceEntry(pe, raw, 0, key => key == "23");
            int page = ResourceEntry(pe, raw, type, key => key == "EDITMAIN.HTM");
            // The language level is the last one, so its offset points to a data entry rather than
            // a directory.
            int data = raw + ResourceEntry(pe, raw, page, key => true);

            // The data entry holds the page's RVA and then its size. Subtracting the section's RVA
            // and adding its raw offset gives the position of the bytes in the file.
            byte[] text = pe.Skip(raw + BitConverter.ToInt32(pe, data) - rva).Take(BitConverter.ToInt32(pe, data + 4)).ToArray();
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Editmain.htm")), text);
        }
    }
}

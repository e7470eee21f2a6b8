/*
 * Collects every page reachable from a start page through DalsavelHref attributes, plus the Modbus
 * link numbers found along the way. SearchForLinks seeds LinkList with the start page and scans
 * each entry in turn with FindLinksFromFile, which appends newly found pages, so the list grows
 * while it is walked until no new link turns up. Modbus links gather in ModbusLinkList, which
 * GenerateModbusLinkFile writes to a binary file after mapping page names to short names from
 * GlobalVar.ShortLinks. Both lists are instance fields kept across calls.
 */
using System;
using System.Linq;
using System.Text;

namespace BMPconvert
{
    public class LinkFinder
    {
        /// <summary>
        /// Pages found so far: the start page as link1, then linkN and dynlinkN entries, all but
        /// the first upper-cased.
        /// </summary>
        AttributeList LinkList = new AttributeList();
        /// <summary>
        /// Maps "m24_&lt;page&gt;.bin" names to their Modbus link numbers, kept as text.
        /// </summary>
        AttributeList ModbusLinkList = new AttributeList();

        public LinkFinder()
        {
        }

        /// <summary>
        /// Returns the start page and every page linked from it directly or indirectly, all
        /// relative to the start page's folder. A missing linked file ends the search with an
        /// exception naming both files.
        /// </summary>
        public AttributeList SearchForLinks(String FileName)
        {
            try
            {
                // Path keeps the trailing backslash, or is empty for a bare file name.
                int Index = FileName.LastIndexOf('\\');
                string Path = FileName.Substring(0, Index + 1);

                LinkList.Set("link1", FileName.Substring(Index + 1, FileName.Length - Index - 1));
               
                // Count is read on every pass, so entries appended during a scan are scanned too.
                for (int i = 0; i < LinkList.Count; i++)
                    FindLinksFromFile(Path, LinkList[i].Value);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return LinkList;
        }

        /// <summary>
        /// Reads one page with the system ANSI code page and checks each tag's DalsavelHref. The
        /// part before the first ':' or '#' names the target: CLOSE, the listed keywords and
        /// project paths add no page, #POINT adds every file named &lt;base&gt;_*.&lt;ext&gt;, and
        /// anything else adds the page itself after checking that it exists.
        /// </summary>
        private void FindLinksFromFile(String Path, String FileName)
        {
            
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(Path + FileName, Encoding.Default);
                String sourceString = sr.ReadToEnd();
                sr.Close();
                ParseHTML parser = new ParseHTML();
                parser.Source = sourceString;
                
                while (parser.Eof() == false)
                {
                    if (parser.Parse() == 0) // a Tag
                    {
                        AttributeList tag = parser.GetTag();
                        if (tag["DalsavelHref"] != null)
                        {
                            String[] SplitHref = tag["DalsavelHref"].Value.Split(new char[] { ':', '#' });

                            // CLOSE is rewritten to the start page in the parsed tag; that page is
                            // already link1, so nothing is added.
                            if (SplitHref[0].ToUpper() == "CLOSE")
                            {
                                SplitHref[0] = LinkList[0].Value;
                                tag["DalsavelHref"].Value = tag["DalsavelHref"].Value.ToUpper().Replace("CLOSE", LinkList[0].Value);
                            }
                            else
                            {
                                // These ten keywords are not pages and are skipped, compared
                                // case-insensitively.
                                if ((SplitHref[0].ToUpper() != "PIN")
                                    && (SplitHref[0].ToUpper() != "TIMESCH1")
                                    && (SplitHref[0].ToUpper() != "TIMESCH2")
                                    && (SplitHref[0].ToUpper() != "TIMESCH3")
                                    && (SplitHref[0].ToUpper() != "TIMESCH4")
                                    && (SplitHref[0].ToUpper() != "TIMESCH5")
                                    && (SplitHref[0].ToUpper() != "CALIBRATION")
                                    && (SplitHref[0].ToUpper() != "DISPLAY_SETTINGS")
                                    && (SplitHref[0].ToUpper() != "MODBUS")
                                    && (SplitHref[0].ToUpper() != "NAVIGATEBACK"))

                                {
                                    // A PATH or LOCKPATH link with a project name after ':' or '#'
                                    // is only announced and the scan moves on to the next tag;
                                    // without a name it falls through and is treated as a page
                                    // name.
                                    if (SplitHref[0].ToUpper().StartsWith("PATH") || SplitHref[0].ToUpper().StartsWith("LOCKPATH"))
                                    {
                                        if (SplitHref.Length > 1)
                                        {
                                            if (!GlobalVar.NoWarnMode)
                                            {
                                                System.Windows.Forms.MessageBox.Show("Project link found, SD-Card has to contain a project folder named \"" + SplitHref[1] + "\"");
                                            }
                                            continue;
                                        }
                                    }
                                    if (SplitHref[0].CompareTo("") != 0)
                                    {
                                        // Point handling
                                        if (tag["DalsavelHref"].Value.ToUpper().Contains("#POINT"))
                                        {
                                            // "page.htm#POINT" splits into "page" and "htm", so
                                            // the files matched are page_*.htm in the page's
                                            // folder.
                                            string[] tmp = tag["DalsavelHref"].Value.Split(new char[] { '.', '#', ':' });
                                            // An empty Path is the current directory, where the
                                            // start page itself was read.
                                            foreach (string file in System.IO.Directory.GetFiles(Path == "" ? "." : Path, tmp[0] + "_*." + tmp[1]))
                                            {
                                                int dynloc = file.LastIndexOfAny(new char[] { '\\', '/' });
                                                string newdynlink = file.Substring(dynloc + 1).ToUpper();
                                                int i;
                                                // Names are compared upper-cased, so a file already
                                                // listed in another case is not added again.
                                                for (i = 0; i < LinkList.Count; i++)
                                                    if (LinkList[i].Value.ToUpper().Equals(newdynlink)) break;
                                                if (i == LinkList.Count)
                                                    LinkList.Set("dynlink" + (LinkList.Count + 1).ToString(), newdynlink);
                                            }
                                        }
                                        else
                                        {
                                            // Modbus link handling
                                            if (tag["DalsavelHref"].Value.ToUpper().Contains("MODBUS"))
                                                AddModbusLink(tag["DalsavelHref"].Value);
                                            // A link with a Modbus part, recorded just above, is
                                            // still added as an ordinary page below.
                                            int i;
                                            for (i = 0; i < LinkList.Count; i++)
                                                if (LinkList[i].Value.ToUpper().Equals(SplitHref[0].ToUpper())) break;
                                            if (i == LinkList.Count)
                                            {
                                                // The entry is added before the existence check, so
                                                // a missing file's name is already in the list when
                                                // the exception is thrown.
                                                LinkList.Set("link" + (LinkList.Count + 1).ToString(), SplitHref[0].ToUpper());
                                                if (System.IO.File.Exists(Path + SplitHref[0]) == false)
                                                {
                                                    throw new Exception("Link Error: File " + SplitHref[0] + " not found!\r\n"
                                                        + "Linked from file " + FileName + ".\r\n");
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Records the number after a MODBUS segment under "m24_&lt;page&gt;.bin":
        /// "Page2.htm:MODBUS:17" gives m24_page2.bin with 17. A number already used, or one outside
        /// 0 to 65535, is reported and discarded.
        /// </summary>
        private void AddModbusLink(string Link)
        {
            string[] ModbusSplit = Link.Split(new char[] { ':', '#' });
            int i;
            // The match is case-sensitive, unlike the caller's upper-cased test, so a lower-case
            // modbus segment is not found.
            for (i = 0; i < ModbusSplit.Count(); i++) if (ModbusSplit[i].Equals("MODBUS")) break;
            // A MODBUS with no number after it is not a link and is dropped.
            if (i < ModbusSplit.Count() - 1)
            {
                int l;
                // Duplicates are checked by number, not by page.
                for (l = 0; l < ModbusLinkList.Count; l++) if (ModbusLinkList[l].Value.Equals(ModbusSplit[i + 1])) break;
                if (l == ModbusLinkList.Count)
                {
                    try
                    {
                        // Parsed only to validate; the stored value stays the original text.
                        ushort val = ushort.Parse(ModbusSplit[i + 1]);
                        string[] tmp = ModbusSplit[0].Split(new char[] { '.' });
                        ModbusLinkList.Set("m24_" + tmp[0].ToLower() + ".bin", ModbusSplit[i + 1]);
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("Only 16bit unsigned numbers are allowed as link values: \"" + ModbusSplit[i + 1] + "\" is not a valid number. Link \"" + Link + "\"will be discarded!");
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Link number already used! Modbuslink \"" + Link + "\" will be discarded!");
                }
            }
        }

        /// <summary>
        /// Writes each Modbus link to UserFiles\ModbusLinkList.bin as its name followed by its
        /// number as an unsigned 16-bit value. A page with a short name in GlobalVar.ShortLinks is
        /// written under that name: an entry named "page2.htm" with value "A01" turns m24_page2.bin
        /// into A01.bin. The renaming changes ModbusLinkList itself.
        /// </summary>
        public void GenerateModbusLinkFile()
        {
            M24_BinWriter mfile = new M24_BinWriter(GlobalVar.m_strExeFolder + "\\UserFiles\\ModbusLinkList.bin");
            for (int i = 0; i < ModbusLinkList.Count; i++)
            {
                int j;
                for (j = 0; j < GlobalVar.ShortLinks.Count; j++)
                {
                    string tmp = "M24_" + GlobalVar.ShortLinks[j].Name.ToUpper();
                    tmp = tmp.Substring(0, tmp.LastIndexOf('.'));
                    tmp += ".BIN";
                    if (tmp == ModbusLinkList[i].Name.ToUpper())
                    {
                        ModbusLinkList[i].Name = GlobalVar.ShortLinks[j].Value;
                        ModbusLinkList[i].Name += ".bin";
                        break;
                    }
                }

                mfile.Write(ModbusLinkList[i].Name);
                // A value that fails to parse leaves the name without a number.
                try
                {
                    ushort val = ushort.Parse(ModbusLinkList[i].Value);
                    mfile.Write(val);
                }
                catch
                {
                }
            }
            mfile.Close();
        }
    }
}

/*
 * Assembles display point records one at a time and writes them into a .bin file through the
 * M24_BinWriter that OpenFile creates. Callers fill the public fields and call the Set and Add
 * methods, which also add each optional block's size to BytesToFollow. WritePointToFile then
 * writes a fixed header, the tagged blocks and zero padding, and ClearPoint resets everything for
 * the next point. The writer, caption and block data are static, so every instance shares them and
 * the same pending point. The order is OpenFile, then per point the setters and WritePointToFile,
 * and CloseFile at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace BMPconvert
{
    public class SaveStructure//point structure
    {
        public ushort PointType = 0;
        public UInt16 PositionX = 0;
        public UInt16 PositionY = 0;
        public UInt16 SizeX = 0;
        public UInt16 SizeY = 0;
        public UInt16 FrontColor = 0;
        public UInt16 BgColor = 0;
        public UInt16 ModbusReg = 9999;
        /// <summary>
        /// Static and 34 bytes long; CreateCaptionFromString fills at most 32 of them, and the
        /// whole array goes into the header whatever the caption's length.
        /// </summary>
        private static byte[] InitialCaption = new byte [34];
        public byte EnableCharSet = 0;
        public byte ValueType = 0;        
        private static int[] FixedValues = new int [0];
        private static byte FixedValueMode = 0;
        /// <summary>
        /// Only SetMin, SetMax, AddLink and ClearPoint change the range; AddLink makes both ends
        /// equal, which then blocks SetMin and SetMax until ClearPoint restores these defaults.
        /// </summary>
        private Int32 MinValue = -999999999;
        public Int32 MidValue = -9999;
        private Int32 MaxValue = 999999999;
        public Int32 HideValue = 0;
        public UInt16 HideMode = 0;
        public UInt16 Font = 0;
        public UInt16 CaptionType = 0;
        public byte BorderStyle = 0;
        public byte TextAlign = 2; //low 4 bits text align, high 4 bits min digits
        public UInt16 TimerValue = 0;
        private static string[] ImageNames = new string[0];
        private static string[] ClickedImageNames = new string[0];
        private static Int16[] ImageShowValues = new Int16[0];
        private static string[] StateTexts = new string[0];
        private static ushort[] StateTextColors = new ushort[0];
        private static Int32[] StateTextShowValues = new Int32[0];
        public UInt16 PassWord = 0;
        private static string Link = "";
        private static bool modbusmaster = false;
        private static UInt16 ModbusMasterAddress = 0;
        private static UInt16 ModbusMasterRegister = 0;
        private static UInt16 ModbusMasterRegisterCount = 0;
        private static UInt16 ModbusMasterType = 0;
        private static UInt16 ModbusMasterFormat = 0;
        private static UInt16 ModbusMasterBitMask = 0;
        public byte MinDigits;
        private static UInt16 MathRegOfPoint1 = 0;
        private static UInt16 MathRegOfPoint2 = 0;
        private static UInt16 MathOperand = 0;
        /// <summary>
        /// Running size of the optional blocks, summed by the Add methods and rounded up with
        /// padding in WritePointToFile; for the modbus master and math blocks the added counts
        /// equal exactly what is written.
        /// </summary>
        private static UInt16 BytesToFollow = 0;
        public byte Unit = 0;
        /// <summary>
        /// Created only by OpenFile; point writes, CloseFile and WriteBgColor all use it, so they
        /// need OpenFile to have run first.
        /// </summary>
        static M24_BinWriter BinWriter;

        public void CreateCaptionFromString(string strCaption)
        {
            // The truncation below counts UTF-8 bytes, not characters: a caption encoding to 40
            // bytes keeps its first 32.
            byte[] tmpArray = Encoding.UTF8.GetBytes(strCaption);

            CaptionType = 0;
            // A fresh zeroed array means a shorter caption leaves no bytes of the previous one,
            // and the bytes after the text stay 0.
            InitialCaption = new byte[34];

            if (tmpArray.Length>32)
            {
                byte[] tmpArray2 = new byte[32];
                for (int i = 0; i < 32; i++)
                {
                    tmpArray2[i] = tmpArray[i];
                }
                tmpArray = tmpArray2;
            }

            int tmpIndex = 0;
            foreach (byte carac in tmpArray)
            {
                InitialCaption[tmpIndex++] = carac;
            }
        }

        public void SetMin(int min)
        {
            // Once AddLink has set both ends to the same value, e.g. 12 for #POINT5, this call
            // changes nothing until ClearPoint.
            if (MinValue != MaxValue)
            {
                MinValue = min;
            }
        }

        public void SetMax(int max)
        {
            if (MinValue != MaxValue)
            {
                MaxValue = max;
            }
        }

        public void WritePointToFile()
        {
            ushort PaddingBytes;
            // The order and widths of the header writes define the record layout; reordering or
            // retyping a field shifts every byte after it.
            BinWriter.Write(PointType);

            BinWriter.Write(PositionX);
            BinWriter.Write(PositionY);

            BinWriter.Write(SizeX);
            BinWriter.Write(SizeY);

            BinWriter.Write(FrontColor);
            BinWriter.Write(BgColor);
            BinWriter.Write(ModbusReg);

            // EnableCharSet, ValueType, FixedValueMode and Unit are single bytes; FixedValueMode
            // is set by AddFixedValue but travels here rather than in its block.
            BinWriter.Write(EnableCharSet);
            BinWriter.Write(ValueType);            
            BinWriter.Write(FixedValueMode);
            BinWriter.Write(Unit);

            BinWriter.Write(MinValue);
            BinWriter.Write(MidValue);
            BinWriter.Write(MaxValue);

            BinWriter.Write(HideValue);
            BinWriter.Write(HideMode);
            BinWriter.Write(Font);
            BinWriter.Write(CaptionType);

            BinWriter.Write(BorderStyle);
            // MinDigits goes to the high nibble and TextAlign to the low one: MinDigits 3 with
            // TextAlign 2 gives 0x32. Digits above 15 lose their upper bits in the shift, and the
            // mask changes the TextAlign field itself.
            byte tmpByte = MinDigits;
            tmpByte<<=4;
            TextAlign&=0x0F;
            tmpByte|=TextAlign;
            BinWriter.Write(tmpByte);
            BinWriter.Write(InitialCaption);

            BinWriter.Write(TimerValue);
            
            //allocated points must fit to 4bytes boundary
            // Padding up to the next multiple of 4. An already aligned count still gets 4 bytes,
            // e.g. 12 becomes 16 and 13 becomes 16. The padding count is kept in PaddingBytes for
            // the zero bytes written at the end.
            PaddingBytes = (ushort)(4-BytesToFollow % 4);
            // After this the stored count includes the padding, matching the zero bytes written at
            // the end.
            BytesToFollow += PaddingBytes;

            BinWriter.Write(BytesToFollow);
            BinWriter.Write(PassWord);
            
            // Blocks are written by kind in a fixed order (fixed values, images, state texts,
            // link, modbus master, math), whatever order the Add methods were called in; each
            // block starts with its UInt16 tag.
            if (FixedValues.Count() > 0)
            {
                BinWriter.Write((UInt16)3);//fixed value
                BinWriter.Write((UInt16)FixedValues.Count());
                foreach (int i in FixedValues)
                {
                    BinWriter.Write(i);
                }
            }

            if (ImageNames.Count() > 0)
            {
                // AddImage grows ImageNames, ClickedImageNames and ImageShowValues together, so
                // index i names the same entry in all three; each image gets its own tag.
                for (int i = 0; i < ImageNames.Count(); i++)
                {
                    BinWriter.Write((UInt16)2);//image file
                    BinWriter.WriteString(ImageNames[i]);
                    BinWriter.WriteString(ClickedImageNames[i]);
                    BinWriter.Write(ImageShowValues[i]);
                }
            }

            if (StateTexts.Count() > 0)
            {
                // Each state text is its own tagged block with color, show value and text, read
                // from the parallel arrays AddStateText keeps equal in length.
                for (int i = 0; i < StateTexts.Count(); i++)
                {
                    BinWriter.Write((UInt16)1);//captions
                    BinWriter.Write(StateTextColors[i]);
                    BinWriter.Write(StateTextShowValues[i]);
                    BinWriter.Write(StateTexts[i]);
                }
            }

            if (Link != "")
            {
                BinWriter.Write((UInt16)4);
                BinWriter.WriteString(Link);
            }

            if (modbusmaster)
            {
                BinWriter.Write((UInt16)5);//modbusmaster
                BinWriter.Write(ModbusMasterAddress);
                BinWriter.Write(ModbusMasterRegister);
                BinWriter.Write(ModbusMasterRegisterCount);
                BinWriter.Write(ModbusMasterType);
                BinWriter.Write(ModbusMasterFormat);
                BinWriter.Write(ModbusMasterBitMask);
            }

            // The math block is written only for a nonzero operand.
            if (MathOperand != 0)
            {
                BinWriter.Write((UInt16)7);//math
                BinWriter.Write(MathOperand);
                BinWriter.Write(MathRegOfPoint1);
                BinWriter.Write(MathRegOfPoint2);
            }

            // The postfix decrement writes exactly PaddingBytes zeros, from 1 to 4.
            while (PaddingBytes-- > 0)
            {
                BinWriter.Write((Byte)0);
            }

            // Resetting here, including BytesToFollow, keeps one point's blocks and sizes from
            // carrying into the next.
            ClearPoint();

        }

        public void ClearPoint()
        {
            PointType = 0;
            PositionX = 0;
            PositionY = 0;
            SizeX = 0;
            SizeY = 0;
            FrontColor = 0;
            BgColor = 0;
            ModbusReg = 9999;
            EnableCharSet = 0;
            ValueType = 0;
            // The same range as the field initializers, so Min and Max are unequal again and
            // SetMin/SetMax work.
            MinValue = -999999999;
            MidValue = -9999;
            MaxValue = 999999999;
            HideMode = 0;
            HideValue = 0;
            Font = 0;
            CaptionType = 0;
            TextAlign = 2;
            BorderStyle = 0;
            InitialCaption = new byte[34];
            TimerValue = 0;
            // The Add methods only add to this, so it must start at zero for each point.
            BytesToFollow = 0;
            FixedValueMode = 0;
            Unit = 0;
            PassWord = 0;
            FixedValues = new int[0];
            ImageNames = new string[0];
            ClickedImageNames = new string[0];
            ImageShowValues = new Int16[0];
            StateTexts = new string[0];
            StateTextColors = new UInt16[0];
            StateTextShowValues = new Int32[0];
            Link = "";
            modbusmaster = false;
            MinDigits = 0;
            MathRegOfPoint1 = 0;
            MathRegOfPoint2 = 0;
            MathOperand = 0;
        }

        public void AddStateText(string StateText, UInt16 TextColor, Int32 ShowValue)
        {
            // CaptionType 1 marks captions given by state texts; CreateCaptionFromString sets it
            // back to 0.
            CaptionType = 1;
            // Each call grows the three parallel arrays by one through copying, keeping them equal
            // in length.
            int tmpSize = StateTexts.Count();
            string[] tmpStrings = new string[tmpSize + 1];
            UInt16[] tmpColor = new UInt16[tmpSize + 1];
            Int32[] tmpShow =   new Int32[tmpSize + 1];
            StateTexts.CopyTo(tmpStrings,0);
            StateTextColors.CopyTo(tmpColor, 0);
            StateTextShowValues.CopyTo(tmpShow, 0);

            tmpStrings[tmpSize] = StateText;
            tmpColor[tmpSize] = TextColor;
            tmpShow[tmpSize] = ShowValue;

            StateTexts = tmpStrings;
            StateTextColors = tmpColor;
            StateTextShowValues = tmpShow;

            Encoding utf8 = System.Text.Encoding.UTF8;
            // The size uses the UTF-8 byte count: ON adds 2 + 9 = 11.
            BytesToFollow += (UInt16)(utf8.GetByteCount(StateText) + 9);
        }

        public void AddImage(string ImageName, string ClickedImageName, Int16 ShowValue)
        {
            int tmpSize = ImageNames.Count(); 
            string[] tmpOrigImage = new string[tmpSize + 1]; 
            string[] tmpClickedImage = new string[tmpSize + 1]; 
            Int16[] tmpShow = new Int16[tmpSize + 1];
            ImageNames.CopyTo(tmpOrigImage, 0);
            ClickedImageNames.CopyTo(tmpClickedImage, 0);
            ImageShowValues.CopyTo(tmpShow, 0);

            tmpOrigImage[tmpSize] = ImageName;
            tmpClickedImage[tmpSize] = ClickedImageName;
            tmpShow[tmpSize] = ShowValue;

            ImageNames = tmpOrigImage;
            ClickedImageNames = tmpClickedImage;
            ImageShowValues = tmpShow;

            // Unlike AddStateText, this counts string characters, not encoded bytes: a.bin and
            // b.bin add 5 + 5 + 6 = 16.
            BytesToFollow += (UInt16)(ImageName.Length + ClickedImageName.Length + 6);
        }

        public void AddFixedValue(int InputFixedValueMode, int[] InputFixedValues)
        {
            // The input is copied, so later changes to the caller's array do not reach the file; 3
            // values add 4 + 12 = 16, covering the tag, the count and four bytes per value.
            FixedValues = new int[InputFixedValues.Count()];
            InputFixedValues.CopyTo(FixedValues, 0);
            FixedValueMode = (byte)InputFixedValueMode;
            BytesToFollow += (UInt16)(4 + 4 * InputFixedValues.Count());
        }

        public void AddLink(string InputLink)
        {
            string LinkTocheck;
            try
            {
                // The number after #POINT becomes the range: page.htm#POINT5 gives 12 for both
                // ends, and #POINT0 is treated as point 1, giving 0; if parsing fails, the empty
                // catch leaves the range as it was.
                int linkpoint = int.Parse(InputLink.Substring(6 + InputLink.IndexOf("#POINT")));
                if (linkpoint == 0)
                {
                    linkpoint = 1;
                }
                MinValue = MaxValue = 3 * (linkpoint - 1);
            }
            catch
            {
            }

            LinkTocheck = InputLink;
            for (int i = 0; i < GlobalVar.ShortLinks.Count; i++)
            {
                // Substring(4) drops the first four characters before a case-insensitive prefix
                // match against each short link name; the first match wins, and a link shorter
                // than four characters throws here.
                if (InputLink.Substring(4).ToUpper().StartsWith(GlobalVar.ShortLinks[i].Name.ToUpper()))
                {
                    LinkTocheck = GlobalVar.ShortLinks[i].Value;
                    break;
                }
            }

            //input link is [a/b]C/index.php -> index.bin

            //remove preceding directories
            if (LinkTocheck.Contains('\\')) {
                // Keeps the text after the last backslash, then after the last slash, then cuts
                // only the last extension: ..\pages/menu.v2.htm becomes menu.v2 and finally
                // menu.v2.bin.
                LinkTocheck = LinkTocheck.Substring(LinkTocheck.LastIndexOf('\\') + 1, LinkTocheck.Length - LinkTocheck.LastIndexOf('\\') - 1);
            }
            if (LinkTocheck.Contains('/')) {
                LinkTocheck = LinkTocheck.Substring(LinkTocheck.LastIndexOf('/') + 1, LinkTocheck.Length - LinkTocheck.LastIndexOf('/') - 1);
            }

            //extract the wanted part
            if (LinkTocheck.Contains('.'))
            {
                LinkTocheck = LinkTocheck.Substring(0, LinkTocheck.LastIndexOf('.'));
            }
            LinkTocheck = LinkTocheck + ".bin";

            Link = LinkTocheck;

            // Adds the link's character count plus 3 to the block total.
            BytesToFollow += (UInt16)(Link.Length + 3);
        }

        public void AddMath(int PointNumber1, int PointNumber2, ushort Operand)
        {
            // Point numbers below 1 leave the math settings and BytesToFollow unchanged.
            if ((PointNumber1 <= 0) || (PointNumber2 <= 0))
            {
                return;
            }

            // The same mapping as AddLink: point 1 gives 0, point 2 gives 3.
            MathRegOfPoint1 = (UInt16)(3 * (PointNumber1 - 1));
            MathRegOfPoint2 = (UInt16)(3 * (PointNumber2 - 1));
            MathOperand = Operand;
            BytesToFollow += 8;
        }

        public void AddModbusMaster(UInt16 address, UInt16 register, UInt16 registerCount, UInt16 type, UInt16 format, UInt16 BitMask)
        {
            ModbusMasterAddress = address;
            ModbusMasterFormat = format;
            ModbusMasterRegister = register;
            ModbusMasterRegisterCount = registerCount;
            ModbusMasterType = type;
            ModbusMasterBitMask = BitMask;
            // 14 bytes are the tag plus six UInt16 values, exactly what WritePointToFile writes
            // for this block.
            BytesToFollow += 14;
            modbusmaster = true;
        }

        /// <summary>
        /// Builds the output path beside the input file: when no short link matches,
        /// D:\proj\HOME.HTM opens D:\proj\home.bin and returns HOME.bin.
        /// </summary>
        public string OpenFile(string FileName)
        {
            //input link is [a/b]C/index.php -> index.bin
            string StringToCheck = FileName; //INSIDE/HOME.HTM

            string LinkTocheck = FileName; //INSIDE/HOME.HTM

            //remove preceding directories
            if (LinkTocheck.Contains('\\'))
            {
                LinkTocheck = LinkTocheck.Substring(LinkTocheck.LastIndexOf('\\') + 1, LinkTocheck.Length - LinkTocheck.LastIndexOf('\\') - 1);
            }
            if (LinkTocheck.Contains('/'))
            {
                LinkTocheck = LinkTocheck.Substring(LinkTocheck.LastIndexOf('/') + 1, LinkTocheck.Length - LinkTocheck.LastIndexOf('/') - 1);
            }

            //extract the wanted part
            if (LinkTocheck.Contains('.'))
            {
                StringToCheck = StringToCheck.Substring(0, StringToCheck.LastIndexOf('.'));
                LinkTocheck = LinkTocheck.Substring(0, LinkTocheck.LastIndexOf('.'));
            }

            // The folder is cut at the last backslash; for a name without one, LastIndexOf returns
            // -1 and Substring(0, -1) throws.
            StringToCheck = StringToCheck.Substring(0, StringToCheck.LastIndexOf('\\'));

            for (int i = 0; i < GlobalVar.ShortLinks.Count; i++)
            {
                // Compares the base name minus its first four characters, plus .HTM, with each
                // short link name, ignoring case; a match replaces the base name with that link's
                // Value, and a base name under four characters throws.
                if (GlobalVar.ShortLinks[i].Name.ToUpper() == (LinkTocheck.Substring(4).ToUpper() + ".HTM"))
                {
                    LinkTocheck = GlobalVar.ShortLinks[i].Value;
                    break;
                }
            }

            LinkTocheck = LinkTocheck + ".bin";

            // Only the file name is lower-cased; the folder keeps its case for file systems that
            // tell cases apart.
            StringToCheck = StringToCheck + '\\' + LinkTocheck.ToLower();

            // Replaces the static writer that all later point writes use until CloseFile.
            BinWriter = new M24_BinWriter(StringToCheck);

            // The returned name keeps its case; only the path written to is lower-cased.
            return LinkTocheck;
        }

        public void CloseFile()
        {
            BinWriter.Close();
        }

        public void WriteBgColor(UInt16 BgColor)
        {
            BinWriter.WriteBgColor(BgColor);
        }
    }
}

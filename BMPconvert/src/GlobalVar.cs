/*
 * Holds program-wide settings and state as static fields that any class reads and changes
 * directly: folder paths, mode flags, size limits, the page size, a text log, Modbus device lists
 * and timing counters.
 */
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

namespace BMPconvert
{
    class GlobalVar
    {
        /// <summary>
        /// FontMaker appends "\UserFiles\" to this path, so it is kept without a trailing
        /// separator.
        /// </summary>
        public static string m_strExeFolder = "";
        public static string m_strProjectFolder = "";
        public static int MaxPoints = 250;
        /// <summary>
        /// When set, FontMaker also writes a .c file next to each font .bin.
        /// </summary>
        public static bool ManufacturerMode = false;
        public static bool NoWarnMode = false;
        /// <summary>
        /// FontMaker uses PageWidth by PageHeight as the scratch bitmap for measuring glyphs.
        /// </summary>
        public static int PageWidth = 320;
        public static int PageHeight = 240;
        /// <summary>
        /// FontMaker appends error lines ending in "\r\n" here.
        /// </summary>
        public static StringBuilder Log = new StringBuilder();
        public static List<ModbusDevice> ModbusDevices = new List<ModbusDevice>();
        public static List<ModbusDevice> ManualModbusDevices = new List<ModbusDevice>();
        public static long ImageConversionTime = 0;
        public static long CreateObjectsTime = 0;
        public static Stopwatch stopWatch = new Stopwatch();
        public static bool RGBmode = false;
        public static int SetValueSaveRegRangeStart = 900;
        public static int SetValueSaveRegRangeEnd = 1000;
        public static string m_strRelativeSymbolsPath = "";
        public static bool UseRelativePath = false;
        public static string OperatingMode = "";
        public static uint SDCardAllocSize = 16384;
        // Short linked label attribute list
        public static AttributeList ShortLinks = new AttributeList();
        public static int UsedProjectSpace = 0; //Calculated project size in Bytes. Includes Images&Fonts
        /// <summary>
        /// 260096 is 254 * 1024.
        /// </summary>
        public static int MaxInternalMemory = 260096; // 254 KB     

    }
}

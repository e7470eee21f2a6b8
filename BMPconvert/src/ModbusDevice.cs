/*
 * A plain settings holder for one Modbus device; the constructor gives every property a starting
 * value. GlobalVar keeps two lists of these objects.
 */
using System;

namespace BMPconvert
{
    public class ModbusDevice
    {
        public ModbusDevice()
        {
            // Most values start at 0; address, register count and format start at 1, the type at
            // 0x8 and the timeout at 100.
            DeviceType = 0x8;
            DeviceTimeout = 100;
            DeviceAddress = 1;
            DeviceReadReg = 0;
            DeviceRegCount = 1;
            DeviceFormat = 1;
            DeviceSourceReg = 0;
            DeviceWriteReg = 0;
            DeviceTimeSchStatement = 0;
            DeviceReadAddress = 0;
            DeviceReadType = 0;
        }

        public UInt16 DeviceType { get; set; }
        public UInt16 DeviceTimeout { get; set; }
        public UInt16 DeviceAddress { get; set; }
        public UInt16 DeviceReadReg {get;set;}
        public UInt16 DeviceRegCount {get;set;}
        public UInt16 DeviceFormat { get; set; }
        public UInt16 DeviceSourceReg { get; set; }
        public UInt16 DeviceWriteReg { get; set; }
        public UInt16 DeviceTimeSchStatement { get; set; }
        public Byte DeviceReadAddress { get; set; }
        public Byte DeviceReadType { get; set; }
    }
    
}

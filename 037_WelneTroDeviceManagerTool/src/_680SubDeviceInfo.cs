/*
 * Holds one sub-device record and converts it to and from a fixed 40-byte block. The block holds
 * two 16-bit values (model and version), the address and input-range bytes, two 16-bit register
 * values, six offset bytes, a 20-byte name and a 32-bit reserve field. SetBytes and GetBytes walk
 * the fields in the same order, so any layout change must be made in both. A ModelID of
 * UInt16.MaxValue, the constructor default, is what _680SubDeviceInfos treats as an empty slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Entity;


namespace WelneTro.DeviceManagerTool
{
    public class _680SubDeviceInfo : DeviceInfoBase
    {
        public UInt16 ModelID { get; set; }
        public UInt16 Verison { get; set; }
        public byte Address { get; set; }
        public byte InputRangeType { get; set; }
        public UInt16 PrivateRegisterBaseAddress { get; set; }
        public UInt16 PrivateRegisterNum { get; set; }
        public byte RWRegisterBaseAddressBOffset { get; set; }
        public byte RWRegisterBaseAddressEOffset { get; set; }
        public byte RRegisterBaseAddressBOffset { get; set; }
        public byte RRegisterBaseAddressEOffset { get; set; }
        public byte WRegisterBaseAddressBOffset { get; set; }
        public byte WRegisterBaseAddressEOffset { get; set; }
        public string Name { get; set; }
        public UInt32 Preserve { get; set; }

        public _680SubDeviceInfo()
        {
            // 40 = 2+2+1+1+2+2+6×1+20+4, the sum of the field sizes read in SetBytes;
            // _680SubDeviceInfos advances by this length for each slot.
            Lenth = 40;
            ModelID = UInt16.MaxValue;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A null buffer, or fewer than 40 bytes after offset, leaves every property at its
            // current value and raises no error.
            if (data == null || data.Length - offset < Lenth)
            {
                return;
            }
            // offset is a local copy passed by ref, so each Read call moves it on to the next
            // field while the caller's value stays unchanged.
            ModelID = DeviceDataParse.ReadUInt16(data, ref offset, false);
            Verison = DeviceDataParse.ReadUInt16(data, ref offset, false);
            Address = DeviceDataParse.ReadByte(data, ref offset);
            InputRangeType = DeviceDataParse.ReadByte(data, ref offset);
            PrivateRegisterBaseAddress = DeviceDataParse.ReadUInt16(data, ref offset, false);
            PrivateRegisterNum = DeviceDataParse.ReadUInt16(data, ref offset, false);
            RWRegisterBaseAddressBOffset = DeviceDataParse.ReadByte(data, ref offset);
            RWRegisterBaseAddressEOffset = DeviceDataParse.ReadByte(data, ref offset);
            RRegisterBaseAddressBOffset = DeviceDataParse.ReadByte(data, ref offset);
            RRegisterBaseAddressEOffset = DeviceDataParse.ReadByte(data, ref offset);
            WRegisterBaseAddressBOffset = DeviceDataParse.ReadByte(data, ref offset);
            WRegisterBaseAddressEOffset = DeviceDataParse.ReadByte(data, ref offset);
            // The name takes a fixed 20-byte area, so Preserve always starts 36 bytes into the
            // block.
            Name = DeviceDataParse.ReadString(data, ref offset, 20);
            Preserve = DeviceDataParse.ReadUInt32(data, ref offset, false);
        }

        public override byte[] GetBytes()
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(DeviceDataParse.ObjectToBytes(ModelID, FieldType.UInt16, false, 0, 1d));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Verison, FieldType.UInt16, false, 0, 1d));
            bytes.Add(Address);
            bytes.Add(InputRangeType);
            bytes.AddRange(DeviceDataParse.ObjectToBytes(PrivateRegisterBaseAddress, FieldType.UInt16, false, 0, 1d));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(PrivateRegisterNum, FieldType.UInt16, false, 0, 1d));
            bytes.Add(RWRegisterBaseAddressBOffset);
            bytes.Add(RWRegisterBaseAddressEOffset);
            bytes.Add(RRegisterBaseAddressBOffset);
            bytes.Add(RRegisterBaseAddressEOffset);
            bytes.Add(WRegisterBaseAddressBOffset);
            bytes.Add(WRegisterBaseAddressEOffset);
            // The size of 20 matches the 20 bytes that ReadString consumes in SetBytes, which
            // keeps both directions aligned.
            bytes.AddRange(DeviceDataParse.StringToBytes(Name, 20, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Preserve, FieldType.UInt32, false, 0, 1d));
            return bytes.ToArray();
        }
    }
}

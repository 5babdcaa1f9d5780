/*
 * Holds one sub-device's settings as a fixed 668-byte block and converts between that block and
 * the fields. The constructor fills in defaults. SetBytes decodes a block starting at a given
 * offset, and GetBytes encodes the fields in exactly the same order and widths, so any change to
 * one must be mirrored in the other. The layout is: two 32-bit socket words; six server entries,
 * each a 64-byte string followed by a 32-bit port; a usage word; eleven 32-bit serial settings;
 * two 16-bit words; two signed 32-bit words; and four strings of 32, 64, 32 and 64 bytes.
 */
using System.Collections.Generic;
using System.Linq;

using System.Windows;

namespace WelneTro.DeviceManagerTool
{
    public class _864SubDeviceInfo : _252SubDeviceInfo
    {
         /// <summary>
         /// NetWorkType and APChannel are read and written as signed 32-bit words. The AP and STA
         /// strings use fixed widths of 32 bytes for each SSID and 64 bytes for each password, and
         /// they close the block.
         /// </summary>
         public int NetWorkType;
        public int APChannel;
        public string APSSID;
        public string APPwd;
        public string STASSID;
        public string STAPwd;

        #region -- 源地址 -- 
        /// <summary>
        /// Server2 to Server6 and their ports extend the base Server/ServerPort pair. Each entry
        /// takes 68 bytes, so the six entries span bytes 8 to 415 of the block.
        /// </summary>
        public string Server2
        {
            get;
            set;
        }

        public uint ServerPort2
        {
            get;
            set;
        }

        public string Server3
        {
            get;
            set;
        }

        public uint ServerPort3
        {
            get;
            set;
        }

        public string Server4
        {
            get;
            set;
        }

        public uint ServerPort4
        {
            get;
            set;
        }

        public string Server5
        {
            get;
            set;
        }

        public uint ServerPort5
        {
            get;
            set;
        }
        public string Server6
        {
            get;
            set;
        }

        public uint ServerPort6
        {
            get;
            set;
        }
        #endregion

        public _864SubDeviceInfo()
        {
          // 668 is the sum of every width SetBytes reads: 8 + 6×68 + 4 + 44 + 4 + 8 + 192. If a
          // field is added or resized, this must change too, or the length check in SetBytes will
          // reject valid blocks or pass short ones.
          this.Lenth =668;
            SocWorkType =0;
            SocLocalPort =7000;

            // Each server slot starts with the same address and port, so a fresh object encodes
            // six identical entries until they are edited.
            Server ="10.1.1.1";
            ServerPort =8000;
            Server2 ="10.1.1.1";
            ServerPort2 =8000;

            Server3 = "10.1.1.1";
            ServerPort3 = 8000;
            Server4 = "10.1.1.1";
            ServerPort4 = 8000;
            Server5 = "10.1.1.1";
            ServerPort5 = 8000;
            Server6 = "10.1.1.1";
            ServerPort6 = 8000;

            ComBaudRate =9600;
            ComDataBits =8;
            ComParity =1;
            ComStopBits =1;
            ComControlType =0;
            ComFrameStartLen =0;
            ComFrameStartByteOrder =0;
           ComFrameStopLen =0;
        ComFrameStopByteOrder =0;


        NetWorkType =0;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // Rejects a null buffer, or one with fewer than 668 bytes after offset, by returning
            // without touching any field, so the object keeps its previous values and the caller
            // gets no error. For example, a 700-byte buffer passes with offset 32 but is rejected
            // with offset 33.
            if (data == null || data.Length - offset < this.Lenth)
            {
                return;
            }
            // offset is a by-value parameter advanced by ref only inside this method. The caller's
            // offset does not move, so it must add Lenth itself to read a following block.
            this.SocWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
            this.SocLocalPort = DeviceDataParse.ReadUInt32(data, ref offset);
            this.Server = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort = DeviceDataParse.ReadUInt32(data, ref offset);

            this.Server2 = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort2 = DeviceDataParse.ReadUInt32(data, ref offset);

            this.Server3 = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort3 = DeviceDataParse.ReadUInt32(data, ref offset);

            this.Server4 = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort4 = DeviceDataParse.ReadUInt32(data, ref offset);

            this.Server5 = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort5 = DeviceDataParse.ReadUInt32(data, ref offset);

            this.Server6 = DeviceDataParse.ReadString(data, ref offset, 64);
            this.ServerPort6 = DeviceDataParse.ReadUInt32(data, ref offset);

            // The stored word is inverted: 0 means in use and any other value means not in use.
            // GetBytes writes 0 or 1 to match, so a round trip keeps IsUse.
            this.IsUse = DeviceDataParse.ReadUInt32(data, ref offset) == 0;

            this.ComBaudRate = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComDataBits = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComParity = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComStopBits = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComControlType = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComMaxFrame = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComFrameStartLen = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComFrameStartByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComFrameStopLen = DeviceDataParse.ReadUInt32(data, ref offset);
            this.ComFrameStopByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            // These two fields are 16-bit, so they shift every later field by 4 bytes rather than
            // 8. NetWorkType therefore starts at byte 468.
            this.ComType = DeviceDataParse.ReadUInt16(data, ref offset);
            this.ComWorkType = DeviceDataParse.ReadUInt16(data, ref offset);
            this.NetWorkType = DeviceDataParse.ReadInt32(data, ref offset);
            this.APChannel = DeviceDataParse.ReadInt32(data, ref offset);
            this.APSSID = DeviceDataParse.ReadString(data, ref offset, 32);
            this.APPwd = DeviceDataParse.ReadString(data, ref offset, 64);
            this.STASSID = DeviceDataParse.ReadString(data, ref offset, 32);
            this.STAPwd = DeviceDataParse.ReadString(data, ref offset, 64);
        }

         /// <summary>
         /// Builds the block by appending each field in SetBytes order. The result is 668 bytes
         /// only if StringToBytes returns exactly the width it is given.
         /// </summary>
         public override byte[] GetBytes()
        {
            List<byte> listByte = new List<byte>();
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.SocWorkType, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.SocLocalPort, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.StringToBytes(this.Server, 64, true));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort, FieldType._32Bit, false));

            listByte.AddRange(DeviceDataParse.StringToBytes(this.Server2, 64, true));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort2, FieldType._32Bit, false));

            listByte.AddRange(DeviceDataParse.StringToBytes(this.Server3, 64, true));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort3, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.StringToBytes(this.Server4, 64, true));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort4, FieldType._32Bit, false));

            listByte.AddRange(DeviceDataParse.StringToBytes(this.Server5, 64, true));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort5, FieldType._32Bit, false));

            listByte.AddRange(DeviceDataParse.StringToBytes(this.Server6, 64, true));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort6, FieldType._32Bit, false));

            // Writes 1 when the sub-device is not in use and 0 when it is, the inverse encoding
            // that SetBytes expects.
            listByte.AddRange(DeviceDataParse.ObjectToBytes(!this.IsUse ? 1 : 0, FieldType._32Bit, false));

            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComBaudRate, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComDataBits, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComParity, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComStopBits, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComControlType, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComTimeout, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComMaxFrame, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStartLen, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStartByteOrder, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStopLen, FieldType._32Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.ComFrameStopByteOrder, FieldType._32Bit, false));
            // The casts force two-byte values to match the 16-bit reads in SetBytes. Any bits
            // above 16 are dropped.
            listByte.AddRange(DeviceDataParse.ObjectToBytes((ushort)this.ComType, FieldType._16Bit, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes((ushort)this.ComWorkType, FieldType._16Bit, false));
            // Signed encoding matches the ReadInt32 calls used for these two fields, unlike the
            // unsigned words before them.
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.NetWorkType, FieldType._32BitSigned, false));
            listByte.AddRange(DeviceDataParse.ObjectToBytes(this.APChannel, FieldType._32BitSigned, false));
            // The string widths here must match the read widths in SetBytes: 32, 64, 32, 64.
            // Mismatched widths would misalign every later field when the block is read back.
            listByte.AddRange(DeviceDataParse.StringToBytes( this.APSSID, 32, true));
            listByte.AddRange(DeviceDataParse.StringToBytes(this.APPwd, 64, true));
            listByte.AddRange(DeviceDataParse.StringToBytes(this.STASSID, 32, true));
            listByte.AddRange(DeviceDataParse.StringToBytes(this.STAPwd, 64, true));
            return listByte.ToArray();
        }
    }
}

/*
 * Models a device record with a fixed 84-byte binary layout: work mode, a 64-byte server string,
 * server port, a 4-byte DNS address, ID and an auto-upload flag. SetBytes reads the fields in that
 * order from a buffer, moving the offset through DeviceDataParse. GetBytes writes them back in the
 * same order, so the two mirror each other. The constructor stores the layout size in Lenth, which
 * SetBytes uses to reject short buffers.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelneTro.DeviceManagerTool
{
    public class _764DeviceInfo : DeviceInfoBase
    {
        #region Attrs
        public uint WorkMode
        {
            get;
            set;
        }
        public string Server
        {
            get;
            set;
        }
        public uint ServerPort
        {
            get;
            set;
        }
        public string DNS
        {
            get;
            set;
        }
        public uint ID 
        {
            get;
            set;
        }
        public bool AutoUpload
        {
            get;
            set;
        }
        #endregion 

        public _764DeviceInfo()
        {
            // Lenth is the byte count that SetBytes requires to be available from the offset
            // onward.
            this.Lenth = _764DeviceInfo.ByteLength;
        }

        public override void SetBytes(byte[] data, int offset)
        {
            // A null or too-short buffer makes SetBytes return without touching any property. For
            // example, 80 bytes remaining at the offset is less than 84, so nothing is read.
            if (data == null || data.Length - offset < this.Lenth)
            {
                //没有看到数据长度
                return;
            }

            // Each read advances offset by that field's size, so the statements must stay in the
            // same order as GetBytes.
            this.WorkMode = DeviceDataParse.ReadUInt32(data, ref offset,false);
            this.Server = DeviceDataParse.ReadString(data, ref offset, _764DeviceInfo.ServerLen);
            this.ServerPort = DeviceDataParse.ReadUInt32(data, ref offset, false);
            this.DNS = DeviceDataParse.BytesToIPString(data, ref offset);
            this.ID = DeviceDataParse.ReadUInt32(data, ref offset, false);
            // Only a stored value of 1 reads as true. Any other value becomes false.
            this.AutoUpload = DeviceDataParse.ReadUInt32(data, ref offset, false) == 1;
        }

        public override byte[] GetBytes()
        {
            List<byte> res = new List<byte>();

            // Fields are written in the same order SetBytes reads them. AutoUpload is encoded as 1
            // or 0.
            res.AddRange(DeviceDataParse.ObjectToBytes(this.WorkMode, FieldType.UINT32));
            res.AddRange(DeviceDataParse.StringToBytes(this.Server, _764DeviceInfo.ServerLen));
            res.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort, FieldType.UINT32));
            res.AddRange(DeviceDataParse.IPStringToBytes(this.DNS));
            res.AddRange(DeviceDataParse.ObjectToBytes(this.ID, FieldType.UINT32));
            res.AddRange(DeviceDataParse.ObjectToBytes(this.AutoUpload ? 1 : 0, FieldType.UINT32));

            return res.ToArray();
        }

        /*WorkMode*/
        private const int ModeSize = 4;
        /*Server length*/
        private const int ServerLen = 64;
        /*Server*/
        private const int ServerSize = ServerLen;
        /*ServerPort*/
        private const int ServerPortSize = 4;
        /*DNS IP*/
        private const int DNSSize = 4;
        /*ID*/
        private const int IDSize = 4;
        /*AutoUpload*/
        private const int AutoUploadSize = 4;
        /// <summary>
        /// The sum is 4 + 64 + 4 + 4 + 4 + 4 = 84 bytes.
        /// </summary>
        private const int ByteLength = ModeSize + ServerSize + ServerPortSize + DNSSize + IDSize + AutoUploadSize;
    }
}

/*
 * Holds the network settings of a device and converts them to and from its fixed-layout binary
 * record. SetBytes reads fields one after another through a shared ref offset, so each read
 * advances the cursor for the next, and GetBytes writes the same fields back in the same order. On
 * the way out the password is encrypted: GetBytes runs it through AecEncrypt with a key built from
 * the MAC string passed to the constructor, then writes a zero flag in the four bytes that
 * SetBytes reads back as the Password value. _192DeviceInfo changes Lenth and overrides both
 * conversions for a shorter layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 224设备基本信息
    /// </summary>
    public class _224DeviceInfo : DeviceInfoBase
    {
        /// <summary>
        /// 设备密码
        /// </summary>
        public byte[] EncryptPassword
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }


        /// <summary>
        /// ip地址
        /// </summary>
        public string IP
        {
            get;
            set;
        }

        /// <summary>
        /// 端口号
        /// </summary>
        public uint Port
        {
            get;
            set;
        }

        /// <summary>
        /// 子网掩码
        /// </summary>
        public string Mask
        {
            get;
            set;
        }

        /// <summary>
        /// 网关
        /// </summary>
        public string Gate
        {
            get;
            set;
        }

        /// <summary>
        /// 是否自动ip
        /// </summary>
        public bool AutoIP
        {
            get;
            set;
        }

        /// <summary>
        /// 服务器地址
        /// </summary>
        public string Server
        {
            get;
            set;
        }

        /// <summary>
        /// 服务端口
        /// </summary>
        public uint ServerPort
        {
            get;
            set;
        }

        /// <summary>
        /// dns服务器ip地址
        /// </summary>
        public string DNS
        {
            get;
            set;
        }

        /// <summary>
        /// 工作模式
        /// </summary>
        public uint WorkMode
        {
            get;
            set;
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public uint DeviceID
        {
            get;
            set;
        }


        /// <summary>
        /// 设备Name
        /// </summary>
        public string DeviceName
        {
            get;
            set;
        }

         /// <summary>
         /// MAC string given at construction. GetBytes converts it to bytes to form the encryption
         /// key, so it must be in a format MACStringToBytes accepts.
         /// </summary>
         private string m_Mac="";

       
        /// <summary>
        /// 设备信息
        /// </summary>
        public _224DeviceInfo(string mac)
        {
            // Minimum record size that SetBytes requires: the 16 bytes of encrypted password plus
            // all the fields read after it.
            Lenth = 140;
            m_Mac = mac;
        }

        /// <summary>
        /// 通过一个字节数组设置数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="offset">偏移</param>
        public override void SetBytes(byte[] data, int offset)
        {
            if (data == null || (data.Length - offset) < Lenth)
                return;
             //分析数据
           this.EncryptPassword= DeviceDataParse.ReadBytes(data, ref offset, 16);
           // The 16-byte encrypted password is kept as raw bytes, and the four bytes after it are
           // read as a number and stored as the Password string.
           this.Password = DeviceDataParse.ReadUInt32(data, ref offset, false).ToString();


          this.IP = DeviceDataParse.BytesToIPString(data, ref offset);
          this.Mask = DeviceDataParse.BytesToIPString(data, ref offset);
          this.Gate = DeviceDataParse.BytesToIPString(data, ref offset);
          this.AutoIP = (DeviceDataParse.ReadUInt32(data, ref offset, false) == 1);
          this.DNS = DeviceDataParse.BytesToIPString(data, ref offset);
          this.DeviceID = DeviceDataParse.ReadUInt32(data, ref offset, false);
          this.DeviceName = DeviceDataParse.ReadString(data, ref offset, 20);
          this.WorkMode = DeviceDataParse.ReadUInt32(data, ref offset, false);
          this.Port = DeviceDataParse.ReadUInt32(data, ref offset, false);
          this.Server = DeviceDataParse.ReadString(data, ref offset, 64);
          this.ServerPort = DeviceDataParse.ReadUInt32(data, ref offset, false);
        }

        /// <summary>
        /// 获取下发的字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            List<byte> buffer = new List<byte>();

            // The encrypted block comes first in the record. For a password of up to 16 UTF-8
            // bytes it is exactly 16 bytes, matching the 16 bytes SetBytes reads back.
            byte[] passBytes = AecEncrypt(this.Password.ToString(), DeviceDataParse.MACStringToBytes(m_Mac));
            buffer.AddRange(passBytes);
            buffer.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, false, 0, 1));//密码标记为0
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.IP));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.Mask));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.Gate));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.AutoIP ? 1 : 0, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.IPStringToBytes(this.DNS));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.DeviceID, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.StringToBytes(this.DeviceName, 20, true));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.WorkMode, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.Port, FieldType.UInt32, false, 0, 1));
            buffer.AddRange(DeviceDataParse.StringToBytes(this.Server, 64, true));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(this.ServerPort, FieldType.UInt32, false, 0, 1));

            return buffer.ToArray();
        }

        /// <summary>
        /// AecEncrypt加密方式
        /// </summary>
        /// <param name="password">密码</param>
        /// <param name="macBytes">Mac地址字节数组</param>
        /// <returns></returns>
       public static byte[] AecEncrypt(string password, byte[] macBytes)
        {
            byte[] originalBytes = System.Text.Encoding.UTF8.GetBytes(password);
            // The key is the MAC bytes copied into a 16-byte array whose remaining bytes stay
            // zero, so a 6-byte MAC fills only the first six. Array.Copy throws if macBytes is
            // null or longer than 16 bytes.
            byte[] keyMacBytes = new byte[16];
            Array.Copy(macBytes, keyMacBytes, macBytes.Length);
            // RijndaelManaged with its default 128-bit block and a 128-bit key is AES-128. ECB
            // encrypts each 16-byte block on its own, and zero padding extends the input to a
            // multiple of 16, so a 5-byte password yields 16 bytes and a 17-byte one yields 32.
            RijndaelManaged m = new RijndaelManaged();
            m.Mode = CipherMode.ECB;
            m.Padding = PaddingMode.Zeros;
            m.KeySize = 128;
            m.Key = keyMacBytes;           
            ICryptoTransform transform= m.CreateEncryptor();

            byte[] encrypted = transform.TransformFinalBlock(originalBytes, 0, originalBytes.Length);
          
            // With zero padding an empty password encrypts to no bytes. Returning a 16-byte zero
            // block keeps the password field at its full width in the record.
            if (encrypted == null || encrypted.Length == 0)
            {
                return new byte[16];   
            }
            return encrypted;
        }


    }
}

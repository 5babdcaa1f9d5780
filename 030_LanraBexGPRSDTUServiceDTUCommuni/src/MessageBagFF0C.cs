/*
 * Converts the body of message 0xFF0C, a full device configuration, between three parameter
 * objects and bytes. ParseBody reads the fields in one fixed sequence and appends, in order, a
 * GPRSDTUBasePara, a GPRSDTUNetworkPara and a GPRSDTUComPara. BodyToBytes expects those same three
 * objects at indexes 0, 1 and 2 and writes the same sequence. Text fields pass through
 * StringToBytes to fixed GBK widths of 20, 64 or 8 bytes, and each of the two variable lists is
 * led by a one-byte count. Nothing marks field boundaries, so any change to a width or to the
 * order must be made in both methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using WelneTro;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
	public class MessageBagFF0C : IDTUMessageBagParser
	{
		#region IDTUMessageBagParser 成员

		public int[] ParsingMsgIDs
		{
			get { return new int[] { 0xFF0C }; }
		}

	

		/// <summary>
		/// Encodes str as GBK into a zero-filled buffer of exactly len bytes and truncates longer
		/// text; a 70-byte address written with len 64 keeps only its first 64 bytes.
		/// </summary>
		private byte[] StringToBytes(string str, int len)
		{
			byte[] buffer = new byte[len];

			byte[] tempbuffer = Encoding.GetEncoding("GBK").GetBytes(str);

			if (tempbuffer.Length > buffer.Length)
			{
				Array.Copy(tempbuffer, buffer, buffer.Length);
			}
			else
			{
				Array.Copy(tempbuffer, buffer, tempbuffer.Length);
			}

			return buffer;
		}
		/// <summary>
		/// Writes each section only if its index exists, is non-null and casts to the expected
		/// type. A missing or mismatched section writes no placeholder, so the sections after it
		/// move forward in the stream.
		/// </summary>
		public void BodyToBytes(Stream stream, List<object> pwMessageBagData)
		{
			if (pwMessageBagData.Count > 0 && pwMessageBagData[0] != null)
			{
				// Only the device name is written from the base section, as a 20-byte field.
				var basePara = pwMessageBagData[0] as GPRSDTUBasePara;
				if (basePara != null)
				{
					//设备名称，GBK编码
					BaseParseUtility.WriteObject(stream, StringToBytes(basePara.DeviceName, 20));
				}
			}
			// Each 64-byte server address is followed by its port, and the two DNS strings are
			// converted by ParseIP before they are written.
			if (pwMessageBagData.Count > 1 && pwMessageBagData[1] != null)
			{
				var netPara = pwMessageBagData[1] as GPRSDTUNetworkPara;
				if (netPara != null)
				{
					//服务器IP地址
					BaseParseUtility.WriteObject(stream, StringToBytes(netPara.ServerIP, 64));
					//服务端口号
					BaseParseUtility.WriteObject(stream, netPara.ServerPort);
					//备用服务器IP地址
					BaseParseUtility.WriteObject(stream, StringToBytes(netPara.SpareServerIP, 64));
					//备用服务器端口号
					BaseParseUtility.WriteObject(stream, netPara.SpareServerPort);
					//本地DNS1
					BaseParseUtility.WriteObject(stream, BaseParseUtility.ParseIP(netPara.DNS));
					//本地DNS2
					BaseParseUtility.WriteObject(stream, BaseParseUtility.ParseIP(netPara.SpareDNS));
				}
			}
			if (pwMessageBagData.Count > 2 && pwMessageBagData[2] != null)
			{
				// This section holds the serial settings, APN credentials, timing values and the
				// two counted lists. Serial and mode values are cast to single bytes, which keeps
				// only their low 8 bits.
				var comPara = pwMessageBagData[2] as GPRSDTUComPara;
				if (comPara != null)
				{
					//波特率波特率
					BaseParseUtility.WriteObject(stream, (byte)comPara.Baudrate);
					//数据位
					BaseParseUtility.WriteObject(stream, (byte)comPara.Databit);
					//校验方式，
					BaseParseUtility.WriteObject(stream, (byte)comPara.Parity);
					//停止位
					BaseParseUtility.WriteObject(stream, (byte)comPara.Stopbit);
					//APN接入点
					BaseParseUtility.WriteObject(stream, StringToBytes(comPara.APNName, 20));
					//用户名
					BaseParseUtility.WriteObject(stream, StringToBytes(comPara.APNUserName, 20));
					//用户密码
					BaseParseUtility.WriteObject(stream, StringToBytes(comPara.APNPassword, 20));					
					//本机SIM卡pin码
					BaseParseUtility.WriteObject(stream, StringToBytes(comPara.SIMPINCode, 8));
					//本机SIM卡puk码
					BaseParseUtility.WriteObject(stream, StringToBytes(comPara.SIMPUKCode, 8));
					//注册包发送间隔时间
					BaseParseUtility.WriteObject(stream, (UInt16)comPara.HeartbeatInterval);
					//自动下线时间
					BaseParseUtility.WriteObject(stream, (UInt16)comPara.AutoOffLineTime);
					//断开连接次数
					BaseParseUtility.WriteObject(stream, (UInt16)comPara.BreakConnectionTimes);
					//断开后重新连接间隔
					BaseParseUtility.WriteObject(stream, (UInt16)comPara.BreakConnectionInterval);
					//转发协议
					BaseParseUtility.WriteObject(stream, (byte)comPara.ForwardingProtocol);
					//上线模式
					BaseParseUtility.WriteObject(stream, (byte)comPara.OnlineMode);
					//唤醒在线方式配置
					BaseParseUtility.WriteObject(stream, (byte)comPara.WakeupOnlineConfiguration);
					//特指号码中的号码项数n
					var numberItems = comPara.SpecificNumberItems;
					// The count is cast to one byte, so at most 255 numbers can be described; each
					// number then takes a fixed 20 bytes.
					BaseParseUtility.WriteObject(stream, (byte)numberItems.Count);
					//特指号码中的第i项
					for (int i = 0; i < numberItems.Count; i++)
					{
						BaseParseUtility.WriteObject(stream, StringToBytes(numberItems[i], 20));
					}
					//定时在线时间项数m
					var timeOnlineItems = comPara.TimeOnlineItems;
					// Each time item is written byte by byte with no per-item length, while
					// ParseBody reads exactly four bytes per item. Every inner list therefore
					// needs four bytes for the data to read back correctly.
					BaseParseUtility.WriteObject(stream, (byte)timeOnlineItems.Count);
					//定时在线时间中的第j项
					for (int i = 0; i < timeOnlineItems.Count; i++)
					{
						foreach (byte b in timeOnlineItems[i])
						{
							BaseParseUtility.WriteObject(stream, b);
						}
					}
					//恶意短信屏蔽出错次数
					BaseParseUtility.WriteObject(stream, (byte)comPara.MaliciousSMSError);
					//恶意次数后屏蔽时间
					BaseParseUtility.WriteObject(stream, (UInt16)comPara.MaliciousSMSShieldingTime);
					//此模式发送数据管理
					BaseParseUtility.WriteObject(stream, (byte)comPara.CommunicationMode);
					//注册信息
					BaseParseUtility.WriteObject(stream, StringToBytes(comPara.RegData, 20));
					//无数据重启定时时间
					BaseParseUtility.WriteObject(stream, (UInt16)comPara.NoDataReconnectTime);

				}
			}
		}

		/// <summary>
		/// Reads from offSet onward and advances it past every field. String fields drop
		/// surrounding whitespace and then the NUL padding, so "net" followed by NULs comes back as
		/// "net". The three objects are appended together only after every field has been read.
		/// </summary>
		public void ParseBody(List<object> pwMessageBagData, byte[] bodyByteArray, ref int offSet)
		{
			//基本配置
			GPRSDTUBasePara basePara = new GPRSDTUBasePara();
			//设备名称，GBK编码
			basePara.DeviceName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');

			//网络配置
			GPRSDTUNetworkPara netPara = new GPRSDTUNetworkPara();
			//服务器IP地址
			netPara.ServerIP = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 64)).Trim().Trim('\0');
			//服务端口号
			netPara.ServerPort = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
			//备用服务器IP地址
			netPara.SpareServerIP = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 64)).Trim().Trim('\0');
			//备用服务器端口号
			netPara.SpareServerPort = BaseParseUtility.ReadInt32(bodyByteArray, ref offSet);
			//本地DNS1
			netPara.DNS = BaseParseUtility.ReadIP(bodyByteArray, ref offSet);
			//本地DNS2
			netPara.SpareDNS = BaseParseUtility.ReadIP(bodyByteArray, ref offSet);

			//通讯参数
			GPRSDTUComPara comPara = new GPRSDTUComPara();
			//波特率波特率
			comPara.Baudrate = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//数据位
			comPara.Databit = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//校验方式
			comPara.Parity = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//停止位
			comPara.Stopbit = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//APN接入点
			comPara.APNName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
			//用户名
			comPara.APNUserName = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
			//用户密码
			comPara.APNPassword = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
			//本机SIM卡pin码
			comPara.SIMPINCode = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim('\0');
			//本机SIM卡puk码
			comPara.SIMPUKCode = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 8)).Trim().Trim('\0');
			//注册包发送间隔时间
			comPara.HeartbeatInterval = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
			//自动下线时间
			comPara.AutoOffLineTime = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
			//断开连接次数
			comPara.BreakConnectionTimes = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
			//断开后重新连接间隔
			comPara.BreakConnectionInterval = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
			//转发协议
			comPara.ForwardingProtocol = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//上线模式
			comPara.OnlineMode = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//唤醒在线方式配置
			comPara.WakeupOnlineConfiguration = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//特指号码中的号码项数n
			var numberItemsCount = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			// Reads numberItemsCount fixed 20-byte entries; a count of 0 gives an empty list
			// rather than null.
			var numberItems = new List<string>();
			for (int i = 0; i < numberItemsCount; i++)
			{
				numberItems.Add(Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0'));
			}
			comPara.SpecificNumberItems = numberItems;
			//定时在线时间项数m
			var timeOnlineItemsCount = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			// Each time-online item is four consecutive bytes stored as a List<byte>; a count of 2
			// consumes eight bytes.
			var timeOnlineItems = new List<List<byte>>();
			for (int i = 0; i < timeOnlineItemsCount; i++)
			{
				var spans = new List<byte>();
				spans.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
				spans.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
				spans.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
				spans.Add(BaseParseUtility.ReadByte(bodyByteArray, ref offSet));
				timeOnlineItems.Add(spans);

			}
			comPara.TimeOnlineItems = timeOnlineItems;
			//恶意短信屏蔽出错次数
			comPara.MaliciousSMSError = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//恶意次数后屏蔽时间
			comPara.MaliciousSMSShieldingTime = BaseParseUtility.ReadInt16(bodyByteArray, ref offSet);
			//此模式发送数据管理
			comPara.CommunicationMode = BaseParseUtility.ReadByte(bodyByteArray, ref offSet);
			//注册信息
			comPara.RegData = Encoding.GetEncoding("GBK").GetString(BaseParseUtility.ReadByteArray(bodyByteArray, ref offSet, 20)).Trim().Trim('\0');
			//无数据重启定时时间　　
			comPara.NoDataReconnectTime = BaseParseUtility.ReadUInt16(bodyByteArray, ref offSet);

			// Added in this order so that BodyToBytes finds them at indexes 0, 1 and 2.
			pwMessageBagData.Add(basePara);
			pwMessageBagData.Add(netPara);
			pwMessageBagData.Add(comPara);
		}

		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using WelneTro;

namespace WelneTro.LoraDeviceManager
{
    /// <summary>
    /// 串口Modbus RTU客户端: 一次只有一个请求在等待应答, 应答按地址、功能码和CRC校验
    /// </summary>
    public class DeviceClient : IDisposable
    {
        public string Com
        {
            get { return m_Com; }
            set { m_Com = value; }
        }
        public int Baudrate
        {
            get { return m_Baudrate; }
            set { m_Baudrate = value; }
        }
        public int DataBit
        {
            get { return m_DataBit; }
            set { m_DataBit = value; }
        }

        public int StopBit
        {
            get { return m_StopBit; }
            set { m_StopBit = value; }
        }

        public int Pairty
        {
            get { return m_Pairty; }
            set { m_Pairty = value; }
        }

        private string m_Com = "";
        private int m_Baudrate = 9600;
        private int m_DataBit = 8;
        private int m_StopBit = 1;
        private int m_Pairty = 0;
        private SerialPort m_SerialPort;
        //串口读写锁, 保证一问一答
        private readonly object m_SerialPortLock = new object();

        /// <summary>
        /// 等待应答的超时时间(毫秒)
        /// </summary>
        private const int ReplyTimeOut = 2000;

        /// <summary>
        /// 打开串口, 未设置串口号或打开失败返回false. Pairty和StopBit直接转换为Parity和StopBits枚举
        /// </summary>
        public bool Open()
        {
            if (string.IsNullOrWhiteSpace(Com))
            {
                return false;
            }

            bool result = false;

            try
            {
                m_SerialPort = new SerialPort(Com);
                m_SerialPort.BaudRate = Baudrate;
                m_SerialPort.DataBits = DataBit;
                m_SerialPort.StopBits = (StopBits)StopBit;
                m_SerialPort.Parity = (Parity)m_Pairty;
                m_SerialPort.Open();
                result = true;
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(string.Format("打开串口号：{0}出错，原因：{1}", Com, e.Message), true);
                m_SerialPort = null;
            }

            return result;
        }

        /// <summary>
        /// 读寄存器(功能码03/04): 在线程池中发送请求并等待应答, 回调(是否成功, 寄存器数据字节)
        /// 数据字节为应答中字节数之后的内容, 按Modbus的高字节在前排列. 无应答、CRC错误或异常应答时回调(false, null)
        /// </summary>
        /// <param name="address">设备地址</param>
        /// <param name="funCode">功能码</param>
        /// <param name="register">寄存器地址</param>
        /// <param name="count">寄存器个数</param>
        /// <param name="callback">回调</param>
        public virtual void ReadRegister(int address, int funCode, int register, int count, Action<bool, byte[]> callback)
        {
            Task.Factory.StartNew(() =>
            {
                bool result = false;
                byte[] data = null;

                try
                {
                    byte[] request = MakeReadRequest(address, funCode, register, count);
                    lock (m_SerialPortLock)
                    {
                        if (m_SerialPort != null && m_SerialPort.IsOpen)
                        {
                            //丢弃上一次残留的数据, 避免拼到本次应答前面
                            m_SerialPort.DiscardInBuffer();
                            m_SerialPort.Write(request, 0, request.Length);
                            data = ReceiveReadReply(address, funCode);
                            result = data != null;
                        }
                    }
                }
                catch (Exception e)
                {
                    TestHelper.OutputMsg(string.Format("串口{0}读地址{1}寄存器{2}出错，原因：{3}", Com, address, register, e.Message), true);
                    data = null;
                }

                if (callback != null)
                {
                    callback(result, data);
                }
            });
        }

        /// <summary>
        /// 组读寄存器请求帧: 地址 功能码 寄存器(高在前) 个数(高在前) CRC(低在前)
        /// </summary>
        private static byte[] MakeReadRequest(int address, int funCode, int register, int count)
        {
            byte[] frame = new byte[8];
            frame[0] = (byte)address;
            frame[1] = (byte)funCode;
            frame[2] = (byte)(register >> 8);
            frame[3] = (byte)register;
            frame[4] = (byte)(count >> 8);
            frame[5] = (byte)count;
            ushort crc = CalcCRC(frame, 6);
            frame[6] = (byte)crc;
            frame[7] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// 接收一帧应答直到完整或超时. 正常应答: 地址 功能码 字节数 数据 CRC; 异常应答: 地址 功能码|0x80 异常码 CRC
        /// 返回数据部分, 超时、CRC错误、地址或功能码不符、异常应答返回null
        /// </summary>
        private byte[] ReceiveReadReply(int address, int funCode)
        {
            List<byte> dataList = new List<byte>();
            byte[] buffer = new byte[256];
            int frameLength = 0;
            int startTick = Environment.TickCount;

            while (frameLength == 0 || dataList.Count < frameLength)
            {
                int remain = ReplyTimeOut - Math.Abs(Environment.TickCount - startTick);
                if (remain <= 0)
                {
                    return null;
                }

                m_SerialPort.ReadTimeout = remain;
                int readCount;
                try
                {
                    readCount = m_SerialPort.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    return null;
                }

                for (int i = 0; i < readCount; i++)
                {
                    dataList.Add(buffer[i]);
                }

                if (frameLength == 0 && dataList.Count >= 3)
                {
                    frameLength = (dataList[1] & 0x80) != 0 ? 5 : dataList[2] + 5;
                }
            }

            return ParseReadReply(dataList.GetRange(0, frameLength).ToArray(), address, funCode);
        }

        /// <summary>
        /// 校验一帧完整应答并取出数据部分, CRC错误、地址或功能码不符(含异常应答)返回null
        /// </summary>
        private static byte[] ParseReadReply(byte[] frame, int address, int funCode)
        {
            int frameLength = frame.Length;
            ushort crc = CalcCRC(frame, frameLength - 2);
            if (frame[frameLength - 2] != (byte)crc || frame[frameLength - 1] != (byte)(crc >> 8))
            {
                TestHelper.OutputMsg(string.Format("地址{0}应答CRC错误", address), true);
                return null;
            }

            if (frame[0] != (byte)address || frame[1] != (byte)funCode)
            {
                return null;
            }

            byte[] data = new byte[frame[2]];
            Array.Copy(frame, 3, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Modbus CRC16: 多项式0x8005(反转后0xA001), 初值0xFFFF, 输入输出反转, 帧中低字节在前
        /// </summary>
        private static ushort CalcCRC(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }
                }
            }
            return crc;
        }

        public void Dispose()
        {
            lock (m_SerialPortLock)
            {
                if (m_SerialPort != null)
                {
                    m_SerialPort.Close();
                    m_SerialPort.Dispose();
                    m_SerialPort = null;
                }
            }
        }
    }
}

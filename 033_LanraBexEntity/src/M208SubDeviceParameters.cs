/*
 * Extends the serial port settings with a sub-device's model, address, name, header timeout and
 * send timeout, and inherits every ComParameters property and its PropertyChanged event. None of
 * the five added setters calls OnPropertyChanged, so controls bound to these values are not
 * refreshed when code changes them after binding.
 */
using System;
using System.Windows;

namespace LanraBex.Entity
{
    //M208子设备信息
    public class M208SubDeviceParameters : ComParameters
    {
        ushort m_SubDeviceModel;
        ushort m_SubDeviceAddress;
        /// <summary>
        /// The name starts empty rather than null, but the setter also accepts null.
        /// </summary>
        string m_SubDeviceName = "";
        /// <summary>
        /// UInt16 caps both timeouts at 65535. An explicit cast from a larger int keeps only the
        /// low 16 bits, so 65536 becomes 0.
        /// </summary>
        UInt16 m_SubDeviceHeadTimeout;
        UInt16 m_SubDeviceTimeout;

        #region 获取属性
        //子设备类型
        public UInt16 SubDeviceModel
        {
            get
            {
                return m_SubDeviceModel;
            }
            set
            {
                m_SubDeviceModel = value;
            }
        }

        //子设备地址
        public UInt16 SubDeviceAddress
        {
            get
            {
                return m_SubDeviceAddress;
            }
            set
            {
                m_SubDeviceAddress = value;
            }
        }

        //子设备名称
        public string SubDeviceName
        {
            get
            {
                return m_SubDeviceName;
            }
            set
            {
                m_SubDeviceName = value;
            }
        }
        
        //子设备数据头超时时间
        public UInt16 SubDeviceHeadTimeout
        {
            get
            {
                return m_SubDeviceHeadTimeout;
            }
            set
            {
                m_SubDeviceHeadTimeout = value;
            }
        }

        //子设备报文发送超时时间
        public UInt16 SubDeviceTimeout
        {
            get
            {
                return m_SubDeviceTimeout;
            }
            set
            {
                m_SubDeviceTimeout = value;
            }
        }
        #endregion
    }
}

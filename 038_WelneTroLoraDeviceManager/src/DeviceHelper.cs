using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelneTro.DataSerialization;
using WelneTro.LoraDeviceManager.Model;

namespace WelneTro.LoraDeviceManager
{
    public class DeviceHelper
    {
        private static DeviceHelper s_instance;
        public static DeviceHelper Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DeviceHelper();
                }
                return s_instance;
            }
        }

        private DeviceHelper()
        {

        }

        /// <summary>
        /// Returns at once: the scan runs on a pool task, and the callback runs later on the WPF
        /// dispatcher thread. It gets true with the devices found once the scan ends (an empty list
        /// when startAddress exceeds endAddress), and false when the port does not open.
        /// </summary>
        public void SearchDevice(string com, int baudrate, int dataBit, int stopBit, int parity, int startAddress, int endAddress, Action<bool, List<LoraDeviceInfo>> action)
        {
            Task.Factory.StartNew(() =>
            {
                List<LoraDeviceInfo> deviceList = new List<LoraDeviceInfo>();
                DeviceClient client = new DeviceClient();
                client.Com = com;
                client.Baudrate = baudrate;
                client.DataBit = dataBit;
                client.StopBit = stopBit;
                client.Pairty = parity;
                if (client.Open())
                {
                    OnSearchDevice(client, startAddress, endAddress, deviceList, (result) =>
                    {
                        // The port is released before the UI callback is queued.
                        client.Dispose();
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if(action != null)
                            {
                                action(result, deviceList);
                            }
                        }));
                    });
                }
                else
                {
                    client.Dispose();
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (action != null)
                        {
                            // A port that fails to open reports false with an empty list.
                            action(false, deviceList);
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// Reads one address at a time, because each next read starts from the previous read's
        /// callback. The first address with no valid reply ends the scan, and deviceList keeps the
        /// devices found before it.
        /// </summary>
        private void OnSearchDevice(DeviceClient client, int currentAddress, int endAddress, List<LoraDeviceInfo> deviceList, Action<bool> action)
        {
            if (currentAddress > endAddress)
            {
                if (action != null)
                {
                    action(true);
                }
                return;
            }

            client.ReadRegister(currentAddress, 3, 40964, 1, (result, data) =>
            {
                // The 16-bit read below needs at least two bytes.
                if (result && data != null && data.Length > 1)
                {

                    // Reversing the whole reply puts its last two bytes, swapped, at offset 0.
                    Array.Reverse(data);
                    int valOffset = 0;
                    int deviceType = BaseParseUtility.ReadUInt16(data, ref valOffset);
                    LoraDeviceInfo device = new LoraDeviceInfo();
                    device.Address = currentAddress;
                    device.DeviceType = deviceType;
                    device.ModelId = 0xFE00;
                    deviceList.Add(device);

                    currentAddress++;
                    OnSearchDevice(client, currentAddress, endAddress, deviceList, action);
                }
                else
                {
                    if (action != null)
                    {
                        action(true);
                    }
                }
            });
        }

    }
}

using System.Windows;

namespace Tool.Framework
{
    /// <summary>
    /// 收发界面的宿主：收发器（ITransceiver）把自己的设置、接收、发送元素放进对应区域，
    /// 并把发送、接收的数据和日志交给它记录显示
    /// </summary>
    public interface IController
    {
        void AddElementToSettingZone(UIElement element);
        void RemoveElementFromSettingZone(UIElement element);
        void AddElementToReceiveZone(UIElement element);
        void RemoveElementFromReceiveZone(UIElement element);
        void AddElementToSendZone(UIElement element);
        void RemoveElementFromSendZone(UIElement element);

        /// <summary>
        /// 记录已发送的数据，dest为目标（空为默认）
        /// </summary>
        void Send(byte[] data, string dest = "");

        /// <summary>
        /// 记录收到的数据，source为来源（空为默认）
        /// </summary>
        void Receive(byte[] data, string source = "");

        /// <summary>
        /// 记录日志
        /// </summary>
        void Log(string info);
    }
}

using System;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 基础客户端管理(客户端连接关闭的处理)
    /// </summary>
    public partial class BaseClientManager<TMessageBagHead, TMessageBag, TTcpClient>
    {
        /// <summary>
        /// 客户端连接关闭: 移除它的处理器, 并关闭客户端(停止它的计时器, 等待应答的请求按超时回调)
        /// </summary>
        /// <param name="sender">TCP客户端对象</param>
        /// <param name="e">参数</param>
        private void tcpClient_Closed(object sender, EventArgs e)
        {
            TTcpClient tcpClient = sender as TTcpClient;
            if (tcpClient != null)
            {
                tcpClient.Closed -= new EventHandler<EventArgs>(tcpClient_Closed);
                RemoveTcpClientComHandler(tcpClient);

                if (!tcpClient.IsManualClosed)
                {
                    tcpClient.Close();
                }
            }
        }
    }
}

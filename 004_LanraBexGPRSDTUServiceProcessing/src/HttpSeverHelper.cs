/*
 * Wraps HttpListener as a small HTTP server on one port, for any host name. SetListenPort builds
 * the listener and tests the port by starting and stopping it. Star then starts it and begins the
 * asynchronous accept loop, in which ListenerCallback re-arms the next accept before handing each
 * request to HttpRequestEvent. SendData writes a byte array back as an octet-stream response, and
 * GetNetIP reads the public IP address from a web page.
 */
using System;
using System.Text;
using WelneTro;
using System.Net;
using System.IO;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// Http服务
    /// </summary>
    public class HttpSeverHelper
    {
        private HttpListener m_httplistener = null;

        /// <summary>
        /// Set by Star and cleared by Stop; Star does nothing while it is set.
        /// </summary>
        private bool m_star = false;

        public HttpSeverHelper()
        {

        }

        /// <summary>
        /// Must run before Star, which uses the listener created here. Any exception while adding
        /// the prefix or starting makes it close the listener and return false.
        /// </summary>
        public bool SetListenPort(int port)
        {
            m_httplistener = new HttpListener();
            try
            {
                m_httplistener.Prefixes.Add(string.Format("http://*:{0}/", port));
                m_httplistener.Start();
                // Stopped again after the test so that Star can start it later; Stop keeps the
                // registered prefix.
                m_httplistener.Stop();
            }
            catch
            {
                m_httplistener.Close();

                return false;
            }
            return true;
        }


        public void Star()
        {
            if (!m_star)
            {
                m_star = true;
                m_httplistener.Start();
                m_httplistener.BeginGetContext(new AsyncCallback(ListenerCallback), m_httplistener);
            }
        }

        //监听通知
        public void ListenerCallback(IAsyncResult result)
        {
            // The listener comes in as the async state. Once it has been stopped or closed,
            // IsListening is false and the loop ends without re-arming.
            HttpListener listener = (HttpListener)result.AsyncState;
            if (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.EndGetContext(result);//获取上下文

                    // The next accept is armed before this request is handled, so a slow handler
                    // does not hold up new connections.
                    m_httplistener.BeginGetContext(new AsyncCallback(ListenerCallback), m_httplistener);//重新监听

                    if (HttpRequestEvent != null)
                    {
                        try
                        {
                            HttpRequestEvent(context);//触发事件
                        }
                        catch (Exception ex)
                        {
                            // A request that fails is dropped; the server goes on with the next.
                            TestHelper.OutputMsg("Http升级服务处理请求出错，原因：" + ex.Message, true);
                            context.Response.Abort();
                        }
                    }
                }
                catch
                {
                    // A failure of the listener itself closes it for good, and no further
                    // requests are accepted.
                    listener.Close();
                }
            }
        }


        /// <summary>
        /// After Close, ListenerCallback finds IsListening false and does not re-arm.
        /// </summary>
        public void Stop()
        {
            m_star = false;
            if (m_httplistener != null)
            {
                m_httplistener.Close();
            }
        }


        /// <summary>
        /// Set by the owner before Star; when null, a request is accepted but nothing handles it.
        /// </summary>
        public Action<HttpListenerContext> HttpRequestEvent; //监听请求通知

        /// <summary>
        /// The content length is set before the output stream is used, as HttpListenerResponse
        /// requires; closing the stream ends the response.
        /// </summary>
        public void SendData(HttpListenerContext context, byte[] datas)
        {
            context.Response.ContentLength64 = datas.Length;
            context.Response.ContentType = "application/octet-stream";
            Stream os = context.Response.OutputStream;
            os.Write(datas, 0, datas.Length);
            os.Close();
        }


        /// <summary>
        /// 获取外网ip
        /// </summary>
        public static string GetNetIP()
        {
            // Stays empty if the request or the parsing throws, so callers get an empty string on
            // failure.
            string tempip = "";
            try
            {
                WebRequest wr = WebRequest.Create("http://www.ip138.com/ips138.asp");
                Stream s = wr.GetResponse().GetResponseStream();
                StreamReader sr = new StreamReader(s, Encoding.Default);
                string all = sr.ReadToEnd(); //读取网站的数据

                // Adding 9 skips the nine-character marker, so the substring runs from just after
                // the opening bracket up to the closing one.
                int start = all.IndexOf("您的IP地址是：[") + 9;
                int end = all.IndexOf("]", start);
                tempip = all.Substring(start, end - start);
                sr.Close();
                s.Close();
            }
            catch
            {
            }
            return tempip;
        }


    }
}

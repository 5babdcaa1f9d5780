/*
 * Runs an HTTP service that serves device upgrade files from the folder named in the settings. The
 * singleton wires OnHttpRequestEvent into HttpSeverHelper, and Start rebinds the listener to a
 * port. A path containing .verify is answered with HttpFileVerify output built from the named
 * file, and one containing .bin with the file's raw bytes. Anything else gets an empty body. File
 * names must pass IsInUpgradeFolder, and bodies are written in 2048-byte chunks by WriteData.
 */
using System;
using System.Linq;
using System.Text;
using WelneTro;
using System.Net;
using LanraBex.GPRSDTUService.Windows;
using System.IO;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// 设备升级支持类
    /// </summary>
    public class DeviceUpgradeHelper
    {
        private static DeviceUpgradeHelper s_Helper;
        public static DeviceUpgradeHelper Single
        {
            get 
            {
                if (s_Helper == null)
                {
                    s_Helper = new DeviceUpgradeHelper();
                }
                return s_Helper;
            }
        }

        /// <summary>
        /// HTTP服务帮助类
        /// </summary>
        private HttpSeverHelper m_HttpServerHelper;
        /// <summary>
        /// The request callback is set here, before any Start, so every request reaching the
        /// listener is handled.
        /// </summary>
        private DeviceUpgradeHelper()
        {
            m_HttpServerHelper = new HttpSeverHelper();
            m_HttpServerHelper.HttpRequestEvent = new Action<HttpListenerContext>(OnHttpRequestEvent);
        }

        /// <summary>
        /// 开启Http升级服务
        /// </summary>
        public void Start(int port)
        {
            // Stopping first lets Start be called again to move the service to another port. If
            // the new port cannot be set, the service stays stopped.
            m_HttpServerHelper.Stop();
            bool isSucess = m_HttpServerHelper.SetListenPort(port);
            if (isSucess)
            {
                m_HttpServerHelper.Star();
            }
            else
            {
                TestHelper.OutputMsg("Http升级服务监听失败，端口号："+port, true);
            }
        }

        /// <summary>
        /// Http服务请求事件
        /// </summary>
        /// <param name="httpcontext"></param>
        private void OnHttpRequestEvent(HttpListenerContext httpcontext)
        {
            if (httpcontext != null)
            {
                // RawUrl includes any query string, and the .verify test comes first, so a path
                // containing both .verify and .bin is treated as a verify request.
                string filename = httpcontext.Request.RawUrl;
                //获取验证码文件
                if (filename.Contains(".verify"))
                {
                    //去请求升级的URL，与.verify
                    string sFilename = filename.Replace(".verify","").Replace("/","");
                    //获取配置信息
                    var settingInfo = SettingManager.Single.GetSettingInfo();
                    //组合文件路径
                    string fileFullName = System.IO.Path.Combine(settingInfo.UpgradeFilePath, sFilename);
                    // Files outside the upgrade folder are refused. A refused or missing file gets
                    // an empty reply.
                    if (IsInUpgradeFolder(settingInfo.UpgradeFilePath, fileFullName) && File.Exists(fileFullName))
                    {
                        // The name has .verify and every slash removed, so /fw/app.verify looks up
                        // fwapp. Only the GetBytes output of HttpFileVerify is sent, not the file
                        // itself.
                        HttpFileVerify httpFileVerify = new HttpFileVerify();
                        byte[] bytes = File.ReadAllBytes(fileFullName);
                        httpFileVerify.SetData(bytes);
                        bytes = httpFileVerify.GetBytes();

                        httpcontext.Response.ContentLength64 = bytes.Length;
                        httpcontext.Response.ContentType = "application/octet-stream";
                        var responseOut = httpcontext.Response.OutputStream;
                        try
                        {
                            // Write errors, such as a client that has disconnected, are swallowed
                            // so the stream is still closed.
                            WriteData(responseOut, bytes);
                        }
                        catch
                        {
                        }
                        try
                        {
                            responseOut.Close();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // Closing without setting a length ends the response with an empty body.
                        httpcontext.Response.OutputStream.Close();
                    }
                }
                else if(filename.Contains(".bin"))//升级服务获取文件
                {
                    var responseOut = httpcontext.Response.OutputStream;
                    // Every slash is removed and the name is cut at the last .bin, so /app.bin?v=2
                    // becomes app.bin?v=2 and then app. A name starting with .bin gives index 0
                    // and is left uncut.
                    string sFilename = filename.Replace("/","");
                    int index = sFilename.LastIndexOf(".bin");
                    if (index > 0)
                    {
                        sFilename = sFilename.Substring(0,index);
                    }
                    //获取配置信息
                    var settingInfo = SettingManager.Single.GetSettingInfo();
                    //组合文件路径
                    string fileFullName = System.IO.Path.Combine(settingInfo.UpgradeFilePath, sFilename);

                    if (IsInUpgradeFolder(settingInfo.UpgradeFilePath, fileFullName) && File.Exists(fileFullName))
                    {
                        byte[] bytes = File.ReadAllBytes(fileFullName);

                        httpcontext.Response.ContentLength64 = bytes.Length;
                        httpcontext.Response.ContentType = "application/octet-stream";
                        try
                        {
                            WriteData(responseOut, bytes);
                        }
                        catch
                        {
                        }
                    }
                    // Reached whether or not the file was found, so every .bin response is closed.
                    try
                    {
                        responseOut.Close();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    //获取URL
                    var url = httpcontext.Request.Url.Query;
                    filename = httpcontext.Request.Url.AbsolutePath;
                    //写入数据
                    httpcontext.Response.ContentLength64 = 0;
                    httpcontext.Response.ContentType = "application/octet-stream";
                    byte[] bytes111 = new byte[0];
                    var responseOut = httpcontext.Response.OutputStream;
                    responseOut.Write(bytes111, 0, bytes111.Length);
                    responseOut.Close();
                }
            }
        }

        /// <summary>
        /// Writes in slices of at most 2048 bytes: 5000 bytes go out as 2048, 2048 and 904, and an
        /// empty array writes nothing.
        /// </summary>
        private void WriteData(Stream stream, byte[] bytes)
        {
            double index = 0;
            double count = 1024 * 2;
            double writeCount = 0;
            double totalCount = bytes.Length;

            while (index < totalCount)
            {
                writeCount = totalCount - index > count ? count : totalCount - index;

                stream.Write(bytes, (int)index, (int)writeCount);

                index += writeCount;
            }
        }

        /// <summary>
        /// 判断文件是否位于升级文件目录内
        /// </summary>
        private static bool IsInUpgradeFolder(string baseFolder, string fileFullName)
        {
            try
            {
                // A null or empty base folder means the current directory.
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                // The trailing separator stops a sibling with a longer name from matching: a base
                // named up would otherwise accept files under upgrade.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                string fullPath = Path.GetFullPath(fileFullName);
                // GetFullPath resolves .. segments, so a name that climbs out of the folder fails
                // the prefix test. The comparison ignores case.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any path error, such as invalid characters, counts as outside the folder.
                return false;
            }
        }
    }
}

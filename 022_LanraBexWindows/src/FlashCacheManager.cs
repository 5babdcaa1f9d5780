/*
 * Keeps an index of local cache files in the FlashCache folder under the cache path, keyed by file
 * name without extension. CreateCacheFile names each file by an md5 string. A single shared
 * instance comes from GetFlashCacheManager, which rescans the folder on every call and holds the
 * server connection. GetNameObjectFileByte asks that server for a name object's file md5 and, if
 * the index already has it, hands back the local path. Otherwise it sends a second request for the
 * object's full name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelneTro.Common;
using WelneTro.MessageCommonStruct;
using WelneTro.UiGlobal;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.Services;
using LanraBex.Windows;

namespace LanraBex.Windows
{
    public class FlashCacheManager
    {
        #region public
        /// <summary>
        /// 获取文件管理器 通过对象
        /// </summary>
        /// <param name="com"></param>
        /// <returns></returns>
        public static FlashCacheManager GetFlashCacheManager(UiServerTcpCommunication com)
        {
            // With no connection there is nothing to send requests on, so no manager is returned.
            if (null == com)
            {
                return null;
            }
            // The existing instance is rescanned and given the new connection, so files added
            // since the last call are indexed and the latest caller's connection is the one used
            // afterwards.
            if (null != s_flashCache)
            {
                s_flashCache.loadAllFlashCacheFile();
                s_flashCache.m_com = com;
                return s_flashCache;
            }
            else
            {
                s_flashCache = new FlashCacheManager();
                s_flashCache.loadAllFlashCacheFile();
                s_flashCache.m_com = com;
                return s_flashCache;
            }
        }
        /// <summary>
        /// md5是否存在
        /// </summary>
        /// <param name="md5"></param>
        /// <returns></returns>
        public bool IsHaveMD5File(string md5)
        {
            // Keys are file names without extension, so this matches a file written by
            // CreateCacheFile with that md5.
            return m_dicMD5FileBytes.ContainsKey(md5);
        }
        public void GetNameObjectFileByte(UiObjectIdentity nameObject, Action<string, UiNameObject> filePath)
        {
            if (null == filePath)
            {
                return;
            }

            // 先发送 序列化 名字对象获取 文件md5
            UiMessageBag t_msgBag;
            // The first request carries the name object and asks the top-level server for its file
            // md5, which the reply holds as its second data item.
            t_msgBag = new UiMessageBag((int)RequestWorkStationMessage.GetFileMd5ByNameObject, m_com.TopLevelServerNO, MsgProperty.Empty, false);

            // 消息数据
           t_msgBag.MessageData.Add(nameObject);
           m_com.SendMessageBag(t_msgBag, (businessCom, responseMsg, requestMsg) =>
            {
                if ((null != responseMsg) && (responseMsg.MessageData.Count > 1))
                {

                    // 当前消息发过来的文件md5
                    string t_md5 = responseMsg.MessageData[1] as string;
                    // 如果 md5 存在
                    if (IsHaveMD5File(t_md5))
                    {
                        // On a cache hit the callback gets the local path and a null name object,
                        // and no further request is sent; this is the only place the callback is
                        // invoked.
                        filePath(m_dicMD5FileBytes[t_md5], null);
                        return;
                    }

                    // 发送获取文件字节 消息
                    UiMessageBag tmpMsg = new UiMessageBag((int)UiObjectMessage.GetName, m_com.TopLevelServerNO, MsgProperty.Empty, false);

                    // 消息数据 参数
                    tmpMsg.MessageData.Add(UiObjectSaveMode.IdentityFullName);
                    tmpMsg.MessageData.Add(new List<UiObjectIdentity>() { nameObject });
                    // On a miss, a GetName request for the object in IdentityFullName mode is
                    // sent, and its reply is checked for success and for a list of name objects in
                    // the second data item.
                    m_com.SendMessageBag(tmpMsg, (tmpCom, rndMsg, rstMsg) =>
                    {
                        if (ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode))
                        {
                            UiMessageBag responseBag = rndMsg;
                            if (responseBag.MessageData.Count >= 2)
                            {

                                var files = responseBag.MessageData[1] as List<UiNameObject>;
                                if (null != files)
                                {
                                    int count = files.Count;
                                }
                            }
                            return;
                        }

                    });

                }
            });
        }
        /// <summary>
        /// 创建缓存文件
        /// </summary>
        /// <param name="md5"></param>
        /// <param name="fileBytes"></param>
        public static string CreateCacheFile(string md5, byte[] fileBytes)
        {
            FlashCacheManager t_tmpLocalCache = new FlashCacheManager();
            // 缓存文件字节 on md5
            t_tmpLocalCache.loadAllFlashCacheFile();
            // The file is named by the md5 alone, with no extension, and an existing file of that
            // name is overwritten.
            File.WriteAllBytes(s_cacheFile + "\\" + md5, fileBytes);
            return s_cacheFile + "\\" + md5;
        }
        /// <summary>
        /// 删除未缓存的文件
        /// </summary>
        public static void DeleteCacheFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        #endregion


        #region 私有方法

        private FlashCacheManager()
        {
            loadAllFlashCacheFile();
        }

        /// <summary>
        /// 加载全部用户文件
        /// </summary>
        private void loadAllFlashCacheFile()
        {
           // The index is rebuilt from scratch, so files removed from disk drop out of it.
           m_dicMD5FileBytes.Clear();
            if (Directory.Exists(s_cacheFile))
            {
                string[] fileNames = Directory.GetFiles(s_cacheFile);
                foreach (string fileName in fileNames)
                {
                    string t_key = Path.GetFileNameWithoutExtension(fileName);
                    // When two files share a base name but differ in extension, the first one
                    // listed is kept.
                    if (!string.IsNullOrEmpty(t_key) && !m_dicMD5FileBytes.ContainsKey(t_key))
                    {
                        m_dicMD5FileBytes.Add(t_key, fileName);
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(s_cacheFile);
            }
            
        }

        #endregion


        #region 私有字段
        // 中转连接 com
        private UiServerTcpCommunication m_com;
        // fileMd5
        private Dictionary<string,string> m_dicMD5FileBytes = new Dictionary<string, string>();
        // 只能有唯一一个 FlashCacheManager
        private static FlashCacheManager s_flashCache = null;
        #endregion


        #region 静态字段
        // 缓存文件目录
        private static string s_cacheFile = UiServices.Path.CachePath + @"\FlashCache";
        #endregion
    }
}

/*
 * Runs a once-a-minute dispatcher timer that checks whether a backup is due and, if so, copies the
 * local data.xml and downloads the configuration files from each logged-in server into a dated
 * folder for that server, then trims old folders. Backup timing and retention come from static
 * values on SystemSettingDialog. SaveLastBackupTime writes the new time back to SystemConfig.xml
 * under that dialog's lock and updates the static time that the next tick compares against. Server
 * files are fetched in two steps: one request lists the file names, then GetServerConfigFile
 * downloads them one at a time, with each reply triggering the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using LanraBex.Message;
using LanraBex.MessageID;
using LanraBex.Windows.Dialog;
using LanraBex.Helper;
using WelneTro.Utility.MultiLanguage;
using System.Xml.Linq;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 自动备份管理类
    /// </summary>
    public class BackupManager
    {
        /// <summary>
        /// The constructor is private, so this getter is the only way to get the instance. Nested's
        /// static constructor creates it the first time this getter runs.
        /// </summary>
        public static BackupManager Singleton
        {
            get { return Nested.Singleton; }
        }

        /// <summary>
        /// Start replaces this with a fresh timer. The tick handler stops and restarts whichever
        /// timer this field holds at that moment.
        /// </summary>
        private DispatcherTimer m_Timer = new DispatcherTimer();

        private BackupManager()
        { }

        /// <summary>
        /// 启动自动备份
        /// </summary>
        public void Start()
        {
            m_Timer = new DispatcherTimer();
            // A tick only checks whether a backup is due. The real spacing between backups is
            // s_BackupFrequency in days, so a backup starts at most about a minute after it
            // becomes due.
            m_Timer.Interval = new TimeSpan(0, 1, 0);//每分钟一次
            m_Timer.Tick += new EventHandler(m_Timer_Tick);
            m_Timer.Start();
        }

        private void m_Timer_Tick(object sender, EventArgs e)
        {
            //暂时停用定时器
            m_Timer.Stop();

            // The timer is stopped before this block and restarted after the catch, so a slow
            // backup cannot overlap the next tick. Any exception is logged, and the timer still
            // restarts.
            try
            {
                // Example: with s_BackupFrequency 1 and the last backup 1.5 days ago, TotalDays is
                // 1.5 and a backup runs. At 0.9 days nothing happens until a later tick.
                if ((DateTime.Now - SystemSettingDialog.s_LastBackupTime).TotalDays >= SystemSettingDialog.s_BackupFrequency)
                {
                    //开始备份
                    foreach (ServerInfo info in ServerCommunicationManager.Singleton.GetLoginedServer())
                    {
                        //创建路径
                        String path = AppDomain.CurrentDomain.BaseDirectory + "Config\\Backup\\" + info.ServerName + "\\" + DateTime.Now.ToString("yyyy-MM-dd");
                        // The folder is named by date, so a second backup on the same day reuses
                        // it and overwrites the files in it.
                        if (!System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.CreateDirectory(path);
                        }
                        //客户端配置文件备份
                        if (System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + "data.xml"))
                        {
                            // Overwrite is true, so a same-day rerun replaces the earlier copy
                            // instead of throwing.
                            System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory + "data.xml", path + "\\data.xml", true);
                        }

                        //服务器配置文件备份
                        GetServerAllConfigFile(ServerCommunicationManager.Singleton.GetCommunication(info), delegate(List<String> fileNameList)
                        {
                            //暂时不备份"data.xml"
                            fileNameList.Remove("data.xml");

                            // data.xml is removed from the server's list first, so only the other
                            // server files are downloaded. An empty remainder starts no download.
                            if (fileNameList != null && fileNameList.Count > 0)
                            {
                                GetServerConfigFile(ServerCommunicationManager.Singleton.GetCommunication(info), path, fileNameList);
                            }
                        });

                        //判断是否大于保留份数，如果大于则删除文件
                        String[] dirs = System.IO.Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory + "Config\\Backup\\" + info.ServerName);
                        // Example: with 9 dated folders and s_ReservesDay 7, the loop deletes
                        // dirs[0] and dirs[1], which are the first two in the order GetDirectories
                        // returns them.
                        if (dirs.Length > SystemSettingDialog.s_ReservesDay)
                        {
                            // A failed delete is logged and ends trimming for this server only.
                            // The loop still goes on to back up the remaining servers.
                            try
                            {
                                for (int i = 0; i < dirs.Length - SystemSettingDialog.s_ReservesDay; i++)
                                {
                                    System.IO.Directory.Delete(dirs[i], true);
                                }
                            }
                            catch (Exception ex)
                            {
                                TestHelper.WriteLog("删除过期的备份文件失败，原因：" + ex.Message);
                            }
                        }
                    }

                    // This runs once after all servers are handled, not once per server. The
                    // server file downloads go through callbacks passed to SendMessageBag, and
                    // this step does not wait on them itself.
                    SaveLastBackupTime();
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("备份失败，原因：" + ex.Message);
            }

            //启动定时器
            m_Timer.Start();
        }

        /// <summary>
        /// The whole read-modify-write happens inside SystemSettingDialog's config lock, so writers
        /// that take the same lock cannot interleave with it.
        /// </summary>
        private void SaveLastBackupTime()
        {
            lock (SystemSettingDialog.s_SystemSettingConfigLock)
            {
                String path = AppDomain.CurrentDomain.BaseDirectory + "Config\\SystemConfig.xml";
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        XDocument doc = XDocument.Load(path);

                        XElement xelLastBackuptime = doc.Root.Element("LastBackupTime");
                        // An existing LastBackupTime element only has its text replaced, and the
                        // other settings in the file are kept.
                        if (xelLastBackuptime != null)
                        {
                            xelLastBackuptime.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            xelLastBackuptime = new XElement("LastBackupTime", DateTime.Now);
                            doc.Root.Add(xelLastBackuptime);
                        }

                        System.IO.File.Delete(path);
                        doc.Save(path);
                        // Updating the static time makes the next tick's day check count from now.
                        SystemSettingDialog.s_LastBackupTime = DateTime.Now;
                        // Returning here skips the fallback below. The fallback runs only when the
                        // file is missing or when loading, editing or saving it threw.
                        return;
                    }
                    catch { }
                }

                // The fallback writes a new file that holds only Config/LastBackupTime. Any other
                // settings from a file that failed to load are not carried over.
                XDocument doc2 = new XDocument();
                doc2.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement config = new XElement("Config");
                doc2.Add(config);
                XElement xelLastBackuptime2 = new XElement("LastBackupTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                config.Add(xelLastBackuptime2);
                doc2.Save(path);
                SystemSettingDialog.s_LastBackupTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Sends one request for the server's config file names and passes the de-duplicated list
        /// to the action. On a non-OK reply the action still gets an empty list. A null
        /// communication sends nothing and never calls the action.
        /// </summary>
        private void GetServerAllConfigFile(LanraBexServerTcpCommunication communication, Action<List<String>> action)
        {
            if (communication != null)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.GetServerAllConfigFile);

                communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    List<String> fileNameList = new List<String>();
                    if (rndMsg.Head.ErrorCode == ResponseResult.OK)
                    {
                        foreach (Object oFileName in rndMsg.MessageData)
                        {
                            // Names are compared by their ToString text, so a name repeated in the
                            // reply is downloaded once.
                            if (!fileNameList.Contains(oFileName.ToString()))
                            {
                                fileNameList.Add(oFileName.ToString());
                            }
                        }
                    }

                    if (action != null)
                    {
                        action(fileNameList);
                    }
                }, 100000);
            }
        }

        /// <summary>
        /// Requests fileNameList[0], and in the reply callback removes it and calls itself again.
        /// Files are therefore requested one after another, and the list is consumed in place until
        /// it is empty.
        /// </summary>
        private void GetServerConfigFile(LanraBexServerTcpCommunication communication,String path, List<String> fileNameList)
        {
            if (communication != null && fileNameList.Count > 0)
            {
                LanraBexMessageBag msgbag = new LanraBexMessageBag(LanraBexMsgID.DownloadConfigFile);
                msgbag.MessageData.Add(fileNameList[0]);

                communication.SendMessageBag(msgbag, delegate(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.OK)
                    {
                        // A file is written only when the reply has at least three items and item
                        // 1 is positive; item 2 is used as the file's bytes. Otherwise nothing is
                        // written for that name, and the chain still moves on.
                        if (rndMsg.MessageData.Count > 2 && (int)rndMsg.MessageData[1] > 0)
                        {
                            // FileMode.Create replaces a file of the same name left by an earlier
                            // same-day run.
                            using (System.IO.FileStream fs = new System.IO.FileStream(path + "\\" + fileNameList[0], System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);
                                bw.Write((Byte[])rndMsg.MessageData[2]);
                                bw.Close();
                            }
                        }
                    }
                    else
                    {
                        // A failed download is only logged, and the chain continues with the next
                        // name.
                        TestHelper.WriteLog("备份数据时下载服务器配置文件["+fileNameList[0]+"]失败，原因："+Services.GetText(rndMsg.Head.ErrorCode));
                    }

                    fileNameList.RemoveAt(0);
                    GetServerConfigFile(communication, path, fileNameList);
                }, 100000);
            }
        }

        /// <summary>
        /// The static constructor runs once, on first use of Nested, giving one shared instance.
        /// </summary>
        private class Nested
        {
            public static readonly BackupManager Singleton;

            static Nested()
            {
                Singleton = new BackupManager();
            }
        }
    }
}

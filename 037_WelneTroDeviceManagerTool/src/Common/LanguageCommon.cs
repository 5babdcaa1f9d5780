/*
 * Stores per-device point values in a SQLite file in a Data folder beside the program, reads them
 * back by owner and time range, and reads two display flags from Config/UI.xml. Both helpers are
 * singletons created on first access to Single. The history helper opens one connection in its
 * constructor and keeps it for the process. If opening fails, the connection stays null and each
 * later save or query calls Init again. Failures are logged through TestHelper.OutputMsg rather
 * than thrown, so callers get only a false result or a list that may be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;

namespace WelneTro.DeviceManagerTool.Common
{
    public class HistoryPointValueHelper
    {
        #region 构造器
        /// <summary>
        /// Created lazily by Single, with no locking around the null check.
        /// </summary>
        private static HistoryPointValueHelper s_Single;
        private HistoryPointValueHelper()
        {
            Init();
        }
        public static HistoryPointValueHelper Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new HistoryPointValueHelper();
                }
                return s_Single;
            }
        }
        #endregion


        #region 属性-字段
        /// <summary>
        /// This is null whenever Init failed; the public methods test it to decide whether to retry
        /// Init.
        /// </summary>
        private System.Data.SQLite.SQLiteConnection m_Connection;
        #endregion

        /// <summary>
        /// Creates the Data folder and the database file when the file is missing, opens the
        /// connection, and creates the PointValue table only in that new-file case.
        /// </summary>
        void Init()
        {
            try
            {
                try
                {
                    bool dbExisted = true;
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "PointValue.db");
                    if (!File.Exists(filePath))
                    {
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"));
                        System.Data.SQLite.SQLiteConnection.CreateFile(filePath);
                        dbExisted = false;
                    }

                    string connectionString = "data source = " + filePath;
                    m_Connection = new System.Data.SQLite.SQLiteConnection(connectionString);
                    m_Connection.Open();

                    string sql = "";
                    System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(m_Connection);
                    // The table is created only when this call made the file, so an existing file
                    // is assumed to already hold the table.
                    if (!dbExisted)
                    {
                        //创建表：点值使用者标识、点值序号、要存储的数据值、修改时间
                        sql = "create table if not exists PointValue(id integer PRIMARY KEY autoincrement,strMAC text,pIndex int,strValue text,rTime datetime);";
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    // The connection is closed and cleared so that the next save or query attempts
                    // a full Init again, instead of using a half-opened connection.
                    if (m_Connection != null)
                    {
                        m_Connection.Close();
                        m_Connection = null;
                    }

                    TestHelper.OutputMsg("打开SQLite数据库失败：" + ex.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown from the inner handler itself, such as a failing Close,
                // so the constructor never throws.
                TestHelper.OutputMsg("初始化历史数据库失败：" + ex.ToString(), true);
            }
        }

        /// <summary>
        /// Inserts every item in one transaction and returns true only after the commit; an empty
        /// list commits nothing and still returns true, while a null list throws inside the try and
        /// returns false.
        /// </summary>
        public bool SaveHistoryDevicePointValues(List<HistoryDevicePointValue> pointValueList)
        {
            bool result = false;
            try
            {
                if (m_Connection == null)
                {
                    Init();
                }

                if (m_Connection != null)
                {
                    // If any insert throws, the transaction is disposed without Commit, so
                    // System.Data.SQLite rolls back and none of the batch is kept.
                    using (System.Data.SQLite.SQLiteTransaction transaction = m_Connection.BeginTransaction())
                    {
                        System.Data.SQLite.SQLiteCommand command = null;
                        string sql = "";
                        foreach (HistoryDevicePointValue value in pointValueList)
                        {
                            sql = "insert into PointValue(strMAC,pIndex,strValue,rTime) values(@mac,@index,@value,@time)";
                            command = new System.Data.SQLite.SQLiteCommand(sql, m_Connection, transaction);
                            // A null MAC or Value is stored as an empty string, so such rows can
                            // later be read with a null or empty mac.
                            command.Parameters.AddWithValue("@mac", value.MAC ?? "");
                            command.Parameters.AddWithValue("@index", value.Index);
                            command.Parameters.AddWithValue("@value", value.Value ?? "");
                            // Times are stored as fixed-width, zero-padded, year-first text, so
                            // plain text order matches time order. Sub-second parts are dropped.
                            command.Parameters.AddWithValue("@time", value.Time.ToString("yyyy-MM-dd HH:mm:ss"));
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                        transaction.Dispose();
                        result = true;
                    }


                }

            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("保存历史点值失败：" + ex.ToString(), true);
            }

            return result;
        }

        /// <summary>
        /// Returns the rows for one owner whose time lies in the inclusive range, sorted by time; a
        /// failure part-way returns the rows read so far.
        /// </summary>
        public List<HistoryDevicePointValue> GetHistoryDevicePointValues(string mac,DateTime start,DateTime end)
        {
            List<HistoryDevicePointValue> pointValueList = new List<HistoryDevicePointValue>();
            try
            {
                if (m_Connection == null)
                {
                    Init();
                }

                if (m_Connection != null)
                {

                    string sql = "select pIndex,strValue,rTime from PointValue where strMAC=@mac and rTime>=@start and rTime<=@end order by rTime";
                    System.Data.SQLite.SQLiteDataAdapter command = new System.Data.SQLite.SQLiteDataAdapter(sql, m_Connection);
                    command.SelectCommand.Parameters.AddWithValue("@mac", mac ?? "");
                    // The bounds use the same text format as the stored times, so the >= and <=
                    // tests compare like strings; an end bound therefore covers its whole second.
                    command.SelectCommand.Parameters.AddWithValue("@start", start.ToString("yyyy-MM-dd HH:mm:ss"));
                    command.SelectCommand.Parameters.AddWithValue("@end", end.ToString("yyyy-MM-dd HH:mm:ss"));
                    System.Data.DataTable dt = new System.Data.DataTable();
                    command.Fill(dt);
                    command.Dispose();

                    if (dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            HistoryDevicePointValue value = new HistoryDevicePointValue();
                            // MAC is taken from the argument rather than the row, so a null
                            // argument gives null here even though the query matched empty-string
                            // rows.
                            value.MAC = mac;
                            value.Index = Convert.ToInt32(dt.Rows[i][0].ToString());
                            value.Value = dt.Rows[i][1].ToString();
                            value.Time = Convert.ToDateTime(dt.Rows[i][2].ToString());
                            pointValueList.Add(value);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("保存历史点值失败：" + ex.ToString(), true);
            }

            return pointValueList;
        }
    }


    /// <summary>
    /// One stored reading: the owner's identifier, the point's index, the value as text and the
    /// time it was recorded.
    /// </summary>
    public class HistoryDevicePointValue
    {
        public string MAC { get; set; }

        public int Index { get; set; }

        public string Value { get; set; }

        public DateTime Time { get; set; }
    }



    #region UIConfigHelper
    /// <summary>
    /// UI配置文件的辅助帮助类，用于读取UI.xml里的配置项
    /// </summary>
    public class UIConfigHelper
    {
        #region 构造器
        private static UIConfigHelper s_Single;
        private UIConfigHelper()
        {

        }
        public static UIConfigHelper Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new UIConfigHelper();
                }
                return s_Single;
            }
        }
        #endregion

        /// <summary>
        /// 获取是否显示新手引导
        /// </summary>
        /// <returns></returns>
        public bool GetShowHelp()
        {
            // The result defaults to true: a missing file, a missing ShowHelp element (its .Value
            // throws and is caught), or non-numeric text all leave help shown.
            bool result = true;
            try
            {
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "UI.xml");
                if (File.Exists(filePath))
                {
                    // The file is loaded again on every call, so edits to UI.xml take effect
                    // without a restart.
                    string s = XElement.Load(filePath).Element("ShowHelp").Value;
                    int tmp = 0;
                    if (int.TryParse(s.Trim(), out tmp))
                    {
                        // Only a value of exactly zero turns the flag off, so " 0 " trims to 0 and
                        // gives false, while "2" or "-1" gives true.
                        if (tmp == 0)
                        {
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
            return result;
        }

        /// <summary>
        /// 获取是否显示广告页
        /// </summary>
        /// <returns></returns>
        public bool GetShowAD()
        {
            // Same rules as GetShowHelp, applied to the ShowAD element: only a parsed integer 0
            // gives false.
            bool result = true;
            try
            {
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "UI.xml");
                if (File.Exists(filePath))
                {
                    string s = XElement.Load(filePath).Element("ShowAD").Value;
                    int tmp = 0;
                    if (int.TryParse(s.Trim(), out tmp))
                    {
                        if (tmp == 0)
                        {
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
            return result;
        }


    }
    #endregion

}

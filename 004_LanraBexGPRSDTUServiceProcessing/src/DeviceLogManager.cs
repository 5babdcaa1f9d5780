/*
 * Stores device log entries in the SQLite Log table and reads them back, through one lazily
 * created shared instance. Save and GetLog each open their own SQLiteManager connection and close
 * it before returning. Failures go to TestHelper.OutputMsg and are not thrown to the caller, so a
 * failed read comes back as an empty or partly filled list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro;
using System.Data;
using System.Data.SQLite;

namespace LanraBex.GPRSDTUService.Processing
{
    public class DeviceLogManager
    {
        private static DeviceLogManager s_Single;
        /// <summary>
        /// The instance is created on first access; the private constructor keeps other code from
        /// making its own.
        /// </summary>
        public static DeviceLogManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new DeviceLogManager();
                }
                return s_Single;
            }
        }

        private DeviceLogManager()
        {

        }

        public void Save(ulong deviceKey, List<GPRSDTULog> logList)
        {
            // A null or empty list returns at once, without opening the database.
            if (logList != null && logList.Count > 0)
            {
                SQLiteManager sqlManager = new SQLiteManager();
                if (sqlManager.Open())
                {
                    string sql;
                    int ret;
                    foreach (var log in logList)
                    {
                        // LogTime is written as text in the format that GetLog compares against.
                        // Single quotes in the content are doubled so the text stays inside the
                        // SQL literal, and null content is stored as an empty string.
                        sql = string.Format("insert into Log(DeviceId,LogTime,LogType,LogContent) values({0},'{1}',{2},'{3}')", deviceKey, log.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), log.LogType, (log.LogContent ?? string.Empty).Replace("'", "''"));
                        ret = sqlManager.ExecuteNonQuery(sql);
                        // A row that affects nothing is reported, and the loop goes on with the
                        // next entry.
                        if (ret <= 0)
                        {
                            TestHelper.OutputMsg(string.Format("保存日志失败，序列号：{0} 日志时间：{1} 日志类型：{2} 日志内容：{3}", deviceKey, log.LogTime.ToString("yyyy-MM-dd HH:mm:ss"), log.LogType, log.LogContent), true);
                        }
                    }
                    sqlManager.Close();
                }
                else
                {
                    TestHelper.OutputMsg("保存日志失败，原因：打开数据库失败", true);
                }
            }
        }

        public List<GPRSDTULog> GetLog(ulong key,DateTime startTime,DateTime endTime)
        {
            List<GPRSDTULog> logList = new List<GPRSDTULog>();

            SQLiteManager sqlManager = new SQLiteManager();
            if (sqlManager.Open())
            {
                // Both bounds are inclusive and are compared as text. Because the year-first,
                // zero-padded format sorts in time order, the text comparison also orders by time.
                string sql = string.Format("select LogTime,LogType,LogContent from Log where LogTime>='{0}' and LogTime<='{1}'", startTime.ToString("yyyy-MM-dd HH:mm:ss"),endTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // A key of 0 leaves out the device filter, so rows from every device come back.
                if (key != 0)
                {
                    sql += " and DeviceId=" + key;
                }
                DataTable dt = sqlManager.ExecuteDataTable(sql);
                // If any row fails to convert, the loop stops, the error is logged, and the rows
                // already added are still returned.
                try
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            GPRSDTULog log = new GPRSDTULog();
                            log.LogTime = Convert.ToDateTime(dt.Rows[i][0].ToString());
                            log.LogType = Convert.ToInt32(dt.Rows[i][1].ToString());
                            log.LogContent = dt.Rows[i][2].ToString();

                            logList.Add(log);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("解析查询的日志出错，原因：" + ex.Message, true);
                }

                sqlManager.Close();
            }
            else
            {
                TestHelper.OutputMsg("获取日志失败，原因：打开数据库失败", true);
            }

            return logList;
        }
    }
}

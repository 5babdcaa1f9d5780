/*
 * Holds one SQLite connection to DB/data.db under the application base directory and runs SQL on
 * it. Open must succeed before ExecuteNonQuery or ExecuteDataTable are used. Both methods log
 * errors instead of throwing, and Close closes and disposes the connection.
 */
using System;
using System.Data.SQLite;
using WelneTro;
using System.Data;

namespace LanraBex.GPRSDTUService.Processing
{
    //数据表管理器
    public class SQLiteManager
    {
        private SQLiteConnection m_connection;

        //打开数据库
        public bool Open()
        {
            bool res = false;
            try
            {
                // Version=3 selects the SQLite 3 format. SQLite does not create folders, so the DB
                // directory must already exist under the application base.
                m_connection = new SQLiteConnection(string.Format("Data Source={0}/DB/data.db;Version=3;", AppDomain.CurrentDomain.SetupInformation.ApplicationBase));
                m_connection.Open();

                res = true;
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("打开SQLite连接失败，原因：" + ex.Message, true);
            }

            return res;
        }

        //执行SQL语句
        public Int32 ExecuteNonQuery(string sql)
        {
            Int32 res = 0;
            try
            { 
                // Each statement runs in its own transaction. On an exception, disposing it
                // uncommitted rolls it back; for example, an UPDATE touching 3 rows returns 3, and
                // a failing one returns 0.
                using (var transaction = m_connection.BeginTransaction())
                {
                    using (SQLiteCommand comm = new SQLiteCommand(m_connection) { CommandText = sql })
                    {
                        res = comm.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("执行SQL语句出错，原因：" + ex.Message, true);
            }
            return res;
        }


        //执行SQLite查询
        public DataTable ExecuteDataTable(string sql)
        {
            // Returned even when the query fails, so callers get a table rather than null.
            DataTable dt = new DataTable();
            try
            {               
                using (SQLiteDataAdapter oda = new SQLiteDataAdapter(sql, m_connection))
                {
                    oda.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("执行SQLite查询出错，原因：" + ex.Message, true);
            }

            return dt;
        }

        //关闭
        public void Close()
        {
            // Does nothing if Open was never called.
            if (m_connection != null)
            {
                m_connection.Close();
                m_connection.Dispose(); 
            }
        }
    }
}

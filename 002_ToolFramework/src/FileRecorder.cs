using System;
using System.IO;
using System.Text;
using WelneTro;

namespace Tool.Framework
{
    /// <summary>
    /// 把收发记录追加写入文本文件（UTF-8），排版与记录框相同
    /// </summary>
    public class FileRecorder : IRecorder
    {
        private readonly object m_Lock = new object();
        private string m_FilePath;

        public FileRecorder(string filePath)
        {
            m_FilePath = filePath;
        }

        public void AddLog(string info)
        {
            Append(Environment.NewLine + info);
        }

        public void AddRecord(string title, string info, string data, object brush)
        {
            Append(Environment.NewLine + title + "  " + info + Environment.NewLine + data);
        }

        public void AddRecord(string data, string separator)
        {
            Append(separator + data);
        }

        private void Append(string text)
        {
            lock (m_Lock)
            {
                try
                {
                    // 新文件（或空文件）的第一条不以换行开头
                    FileInfo info = new FileInfo(m_FilePath);
                    if ((!info.Exists || info.Length == 0) && text.StartsWith(Environment.NewLine))
                    {
                        text = text.Substring(Environment.NewLine.Length);
                    }
                    File.AppendAllText(m_FilePath, text, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    // 记录文件写不进去时只写日志，不影响收发
                    TestHelper.OutputMsg(ex.ToString(), true);
                }
            }
        }
    }
}

/*
 * Answers questions about the server behind the first connection of the global server manager by
 * testing attributes on that server's root tree node. It also wraps a time string as a query
 * literal in the form that server's data source expects.
 */
using System;
using SyvoRo.Data;
using WelneTro.UiMessage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 判断当前是否为正式版本
    /// </summary>
    public class OfficialVersionHelper
    {
        public static bool IsOfficialVersion()
        {
            // With no manager, no connection or no root node for the first connection, the answer
            // is false.
            if (null != ServerManager.GlobalServerManager
                && ServerManager.GlobalServerManager.Communications.Count > 0)
            {
                UiServerTcpCommunication t_comm = ServerManager.GlobalServerManager.Communications[0];
                WelneTro.Tree.UiTreeDataNode t_rootNode = ServerManager.GlobalServerManager.TreeData.GetServerNodeByCommunication(t_comm);
                if (null != t_rootNode)
                {
                    return t_rootNode.ObjectInfo.NameObjectAttributeAttribute.TestAttribute((WelneTro.UiObject.UiClassID)WelneTro.UiGlobal.UiObjectClassType.SysTopServer,
                        WelneTro.UiGlobal.UiObjectAttributeType.IsOfficial);
                }
            }
            return false;
        }

        public static bool IsSQLDatabase()
        {
            if (null != ServerManager.GlobalServerManager
                && ServerManager.GlobalServerManager.Communications.Count > 0)
            {
                UiServerTcpCommunication t_comm = ServerManager.GlobalServerManager.Communications[0];
                WelneTro.Tree.UiTreeDataNode t_rootNode = ServerManager.GlobalServerManager.TreeData.GetServerNodeByCommunication(t_comm);
                if (null != t_rootNode)
                {
                    return t_rootNode.ObjectInfo.NameObjectAttributeAttribute.TestAttribute((WelneTro.UiObject.UiClassID)WelneTro.UiGlobal.UiObjectClassType.SysTopServer,
                        WelneTro.UiGlobal.UiObjectAttributeType.IsSQLDataBaseSource);
                }
            }
            return false;
        }

        public static string ParepairTime(string strTime){

            string resultStr = string.Empty;

            // SQL sources get a single-quoted literal with quotes doubled, so "O'Neil" becomes "
            // 'O''Neil' "; other sources get the value between # marks with any # removed, so
            // "12:30" becomes " #12:30# ". A null string yields an empty literal, and the
            // surrounding spaces let the result be joined straight into a query.
            if (IsSQLDatabase())
            {
                resultStr = " '" + (strTime ?? string.Empty).Replace("'", "''") + "' ";
            }
            else
            {
                resultStr = " #" + (strTime ?? string.Empty).Replace("#", string.Empty) + "# ";
            }

            return resultStr;
        }

    }
}

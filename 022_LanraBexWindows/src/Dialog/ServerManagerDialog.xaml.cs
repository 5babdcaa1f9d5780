/*
 * Shows the configured servers from ServerInfoManager.Singleton in a grid, with buttons to add,
 * edit, delete and close. Every add and delete goes through the manager, and then
 * BindingServerInfoList rebuilds the grid from it and selects the first row. Edit changes the
 * selected ServerInfo object in place and then calls UpdateServerInfo. Add and edit open
 * EditServerInfoDialog and act only in its close callback, and only when that dialog reports OK.
 * Delete first asks for confirmation and logs out any open connection of each server it removes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Message;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// ServerManagerDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ServerManagerDialog : BasePopupDialog
    {
        private static Action<bool, ResponseResult> cp;

        public ServerManagerDialog()
        {
            InitializeComponent();

            this.Header = MultiLanguageHelper.GetMultiLanguage("ServerManagerDialog.ServerManager", this);

            // The handler is attached before the first binding, so it is already in place when the
            // list is first filled and row 0 is selected.
            dgvServerList.SelectedCellsChanged += new SelectedCellsChangedEventHandler(dgvServerList_SelectedCellsChanged);
            BindingServerInfoList();
        }

        void dgvServerList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Edit is enabled only for exactly one selected row; zero or several selected rows
            // disable it.
            if (this.dgvServerList.SelectedItems.Count == 1)
            {
                this.btnUpdate.IsEnabled = true;
            }
            else
            {
                this.btnUpdate.IsEnabled = false;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            EditServerInfoDialog diagEditServerInfo = new EditServerInfoDialog();
            // This callback runs when the edit dialog closes. A new ServerInfo is built from the
            // dialog's fields and added only on OK, and the grid is rebuilt so the new server
            // shows up.
            diagEditServerInfo.ShowDialog((obj, args) =>
                {
                    if (diagEditServerInfo.DialogResult == LanraBex.Windows.DialogResult.OK)
                    {
                        ServerInfo newServerInfo = new ServerInfo();
                        newServerInfo.ServerName = diagEditServerInfo.ServerName;
                        newServerInfo.ServerIP = diagEditServerInfo.ServerIP;
                        newServerInfo.Port = diagEditServerInfo.Port;

                        ServerInfoManager.Singleton.AddServerInfo(newServerInfo);
                        BindingServerInfoList();
                    }
                }, false, false);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dgvServerList.SelectedItems.Count > 0)
            {
                UiMessageBox.OKAndCanelEvenTreatment optHandler = null;
                // Runs after the confirmation box closes, and only Yes deletes anything.
                optHandler = (result) =>
                {
                    if (result == LanraBex.Windows.DialogResult.Yes)
                    {
                        // SelectedItems is safe to walk while deleting, because the grid's source
                        // is a separate collection built by BindingServerInfoList; removing a
                        // server from the manager does not change it. The grid is rebuilt only
                        // after the loop.
                        foreach (object serverInfoSelected in dgvServerList.SelectedItems)
                        {
                            ServerInfo sinfo = serverInfoSelected as ServerInfo;
                            if (sinfo != null)
                            {
                                ServerInfoManager.Singleton.DeleteServerInfo(sinfo);
                                // If a connection exists for the deleted server, a logout is sent
                                // with its stored login key and value. The completion callback is
                                // empty, so the logout result is ignored.
                                LanraBexServerTcpCommunication sock = ServerCommunicationManager.Singleton.GetCommunication(sinfo);
                                if (sock != null)
                                {
                                    ServerCommunicationManager.Singleton.LogoutServer(sinfo, sock.LoginInfo.Key, sock.LoginInfo.Value, new Action<bool, ResponseResult>((logoutResult, errorCode) =>
                                    {
                                    }));
                                }
                            }
                        }

                        BindingServerInfoList();
                    }
                };
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ServerManagerDialog.IsDeleteServer", this),
                    MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.YESANDNO, optHandler);

            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (dgvServerList.SelectedItems.Count > 0)
            {
                // Only the first selected item is edited, even if several rows are selected.
                ServerInfo sinfo = dgvServerList.SelectedItems[0] as ServerInfo;
                if (sinfo != null)
                {
                    EditServerInfoDialog diagEditServerInfo = new EditServerInfoDialog(sinfo.ServerName, sinfo.ServerIP, sinfo.Port);
                    diagEditServerInfo.ShowDialog((obj, args) =>
                        {
                            if (diagEditServerInfo.DialogResult == LanraBex.Windows.DialogResult.OK)
                            {
                                // The edited values are written back into the same ServerInfo
                                // instance that the grid row holds. UpdateServerInfo takes no
                                // argument, so the change is carried by that shared object.
                                sinfo.ServerName = diagEditServerInfo.ServerName;
                                sinfo.ServerIP = diagEditServerInfo.ServerIP;
                                sinfo.Port = diagEditServerInfo.Port;

                                ServerInfoManager.Singleton.UpdateServerInfo();
                            }
                        }, false, false);
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to Cancel is how this dialog is closed.
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        /// <summary>
        /// 绑定服务器地址列表
        /// </summary>
        private void BindingServerInfoList()
        {
            // A fresh collection is built on each call, so the grid never holds the manager's own
            // list. Any previous selection is lost and reset to the first row whenever rows exist.
            ObservableCollection<ServerInfo> serverInfoList = new ObservableCollection<ServerInfo>();
            foreach (ServerInfo serverInfoItem in ServerInfoManager.Singleton.GetServerInfoList())
            {
                serverInfoList.Add(serverInfoItem);
            }

            dgvServerList.ItemsSource = serverInfoList;
            if (dgvServerList.Items.Count > 0)
            {
                dgvServerList.SelectedIndex = 0;
            }
        }
    }
}

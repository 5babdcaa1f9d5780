namespace SyvoRo.Uninstall
{
    #region Dll裡面的函數透過委託呼叫
    /// <summary>
    /// 解除安裝虛擬com Driver
    /// </summary>
    public delegate bool UninstallDriverDelegate(ref bool pbNeedReboot);
    #endregion
}

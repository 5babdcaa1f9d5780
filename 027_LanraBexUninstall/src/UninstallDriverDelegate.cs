namespace LanraBex.Uninstall
{
    /// <summary>
    /// 卸载驱动函数的委托
    /// </summary>
    /// <param name="pbNeedReboot">是否需要重启</param>
    public delegate bool UninstallDriverDelegate(ref bool pbNeedReboot);
}

namespace LanraBex.Windows.SystemDialogControl.ComputerObject
{
    /// <summary>
    /// 表述盘符（以及桌面、文档等可直接进入的根目录）
    /// </summary>
    public class HDD : NameObject
    {
        protected override NameObjectType GetNameObjectType()
        {
            return NameObjectType.HDD;
        }
    }
}

namespace LanraBex.Windows.SystemDialogControl.ComputerObject
{
    /// <summary>
    /// 表述目录，双击时进入该目录
    /// </summary>
    public class FolderObject : NameObject
    {
        protected override NameObjectType GetNameObjectType()
        {
            return NameObjectType.Folder;
        }
    }
}

/*
 * Marks a name object as a file by reporting NameObjectType.File through the base type's hook.
 */
namespace LanraBex.Windows.SystemDialogControl.ComputerObject
{
    /// <summary>
    /// 表述文件或目录
    /// </summary>
    public class FileObject : NameObject
    {
        protected override NameObjectType GetNameObjectType()
        {
            return NameObjectType.File;
        }
    }
}

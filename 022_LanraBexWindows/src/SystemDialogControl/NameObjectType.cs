
/*
 * Declares four object kinds inside a nested ComputerObject namespace; MyComputer is 0, so it is
 * the default.
 */
namespace LanraBex.Windows.SystemDialogControl
{
    #region 对象
    namespace ComputerObject
    {
        public enum NameObjectType
        {
            MyComputer,
            HDD,
            Folder,
            File
        }
    }
    #endregion
}

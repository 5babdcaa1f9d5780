using System.Collections.ObjectModel;

namespace LanraBex.Windows.SystemDialogControl.ComputerObject
{
    /// <summary>
    /// 表述盘符（以及桌面、文档等可直接进入的根目录）；在目录树中也表述其下的目录
    /// </summary>
    public class HDD : NameObject
    {
        public HDD()
        {
            Children = new ObservableCollection<HDD>();
        }

        /// <summary>
        /// 目录树中的下级目录
        /// </summary>
        public ObservableCollection<HDD> Children { get; private set; }

        /// <summary>
        /// 名称是否可以编辑（新建的目录）
        /// </summary>
        public bool IsEditable { get; set; }

        protected override NameObjectType GetNameObjectType()
        {
            return NameObjectType.HDD;
        }
    }
}

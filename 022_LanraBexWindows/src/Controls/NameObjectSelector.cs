namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// The list NameObjectSelectDialog shows: named objects to choose from (SetItem), the ticked
    /// ones read back through SelectedNameObject.
    /// </summary>
    public class NameObjectSelector : ListBoxWithCheckBox
    {
    }
}

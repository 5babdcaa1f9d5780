// Stand-in for SyvoRo.Windows.Controls, the control library of the WelneTro workstation client
// that hosts report windows. The assembly is not available; only the members 022 LanraBex.Windows
// calls: the information card a report window is opened from, holding the values given to it.
using System.Windows.Controls;

namespace SyvoRo.Windows.Controls
{
    public class InformationCard : UserControl
    {
        public string Title { get; set; }

        public string LibraryName { get; set; }
    }
}

using System.Collections.Generic;

namespace WelneTro.BaseService
{
    /// <summary>
    /// 选项集: 选项名称 -> 是否设置了该选项
    /// </summary>
    public class Options : Dictionary<string, bool>
    {
    }
}

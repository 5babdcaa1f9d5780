/*
 * Base type with an overridable Init hook that does nothing by default and an untyped Tag slot.
 */
namespace LanraBex.Windows
{
    public class BaseCustomReport
    {
        public virtual void Init()
        {

        }

        public object Tag { get; set; }
    }
}

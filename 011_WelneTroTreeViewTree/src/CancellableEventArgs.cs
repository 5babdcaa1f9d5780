using System;

namespace WelneTro.TreeView.Tree
{
    //
    // 摘要:
    //     可取消的事件的基类。
    public class CancellableEventArgs : EventArgs
    {
        //
        // 摘要:
        //     获取或设置一个值，该值指示是否取消事件。
        //
        // 返回结果:
        //     如果取消事件，则为 true；否则为 false。
        public bool Cancel { get; set; }
    }
}

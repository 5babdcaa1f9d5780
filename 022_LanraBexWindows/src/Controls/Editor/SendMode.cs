/*
 * Lists the editor send modes: none, Enter, or Ctrl+Enter.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace LanraBex.Windows.Controls.Editor
{
    public enum SendMode
    {
        None,
        Enter,
        CtrlEnter
    }
}

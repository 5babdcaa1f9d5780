/*
 * Declares a delegate taking a previous and a new index and returning a bool.
 */
using System.Diagnostics.CodeAnalysis;
using WindowsBase = System.Windows;

namespace LanraBex.Windows.Controls
{
	public delegate bool SelectionChangedHandler(int lastIndex, int newIndex);
}

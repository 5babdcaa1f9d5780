/*
 * Orders objects by culture-sensitive comparison of their ToString text; a null argument throws.
 */
using System;
using System.Collections.Generic;

namespace LanraBex.Windows.Controls
{
    public class ItemComparer : IComparer<Object>
    {
        public int Compare(Object x, Object y)
        {
            return x.ToString().CompareTo(y.ToString());
        }
    }
}

/*
 * Carries export progress as a count of exported items and a total count, both set by the
 * constructor and writable afterwards.
 */
using System;
using System.Resources;

namespace LanraBex.Windows
{
   public class ExportProgressChangedEventArgs : EventArgs
    {
       public int ExportedCount { get; set; }

       public int TotalCount { get; set; }

       public ExportProgressChangedEventArgs(int exportedCount,int totalCount)
       {
              ExportedCount = exportedCount;
              TotalCount=totalCount;
       }
    }
}

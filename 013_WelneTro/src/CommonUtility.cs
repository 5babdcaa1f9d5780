/*
 * Gathers static helpers used across the program: zlib compression through a native DLL, hex dumps
 * of byte arrays, MD5 hashes of files, streams and buffers, ordering of byte arrays, screen
 * captures of a window, callback-driven walks over a list, and forced exit of the current process.
 * Most helpers catch their own exceptions and signal failure by returning null or an empty string
 * instead of throwing. The window capture helpers go through GDI calls in WindowsFunction, and the
 * client-area capture crops the full-window capture. The list walkers hand each item's action a
 * continuation, and list progress or completion is driven by posts to a SynchronizationContext.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Dynamic;
using System.Web;
using System.Drawing;
using System.Net.NetworkInformation;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Threading;
using System.Net.Mail;
using System.Net.Sockets;
using System.Diagnostics;

using WelneTro.WindowsAPI;

namespace WelneTro
{
    public static class CommonUtility
    {
        #region Zlib压缩解压操作
        /// <summary>
        /// Binds zlib's uncompress; on input destLen is the size of the dest buffer and on return
        /// it holds the number of bytes actually written.
        /// </summary>
        [DllImport("Zlib.dll", EntryPoint = "uncompress", CallingConvention = CallingConvention.Cdecl)]
        private extern static ZipResultCode Uncompress(IntPtr dest, ref uint destLen, IntPtr source, uint sourceLen);

        /// <summary>
        /// Binds zlib's compress with the same in/out meaning of destLen, so both externs fit one
        /// delegate type.
        /// </summary>
        [DllImport("Zlib.dll", EntryPoint = "compress", CallingConvention = CallingConvention.Cdecl)]
        private extern static ZipResultCode Compress(IntPtr dest, ref uint destLen, IntPtr source, uint sourceLen);

        /// <summary>
        /// Matches both extern signatures so CompressOrUncompress can run either one; the method
        /// group passed in resolves to the extern because the extension methods with the same names
        /// do not fit this signature.
        /// </summary>
        private delegate ZipResultCode DlgCompressOrUncompress(IntPtr dest, ref uint destLen, IntPtr source, uint sourceLen);

        #region 解压
        /// <summary>
        /// 解压byte[]数据,防止内存溢出处理
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static byte[] Uncompress(this byte[] source)
        {
            // Returns null for null input, a zlib error, or output larger than the buffer
            // CompressOrUncompress allocates.
            return CompressOrUncompress(source, Uncompress);
        }
        #endregion

        #region 压缩
        /// <summary>
        /// 压缩byte[]数据,防止内存溢出处理
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static byte[] Compress(this byte[] source)
        {
            // Same contract as Uncompress: the compressed bytes, or null on null input or any
            // failure.
            return CompressOrUncompress(source, Compress);
        }
        #endregion

        #region 公共函数，是压缩还是解压，都是使用这个方法
        /// <summary>
        /// 公共函数，是压缩还是解压，都是使用这个方法,防止内存溢出处理
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static byte[] CompressOrUncompress(this byte[] source, DlgCompressOrUncompress action)
        {
            // Stays null, and is returned as null, when source or action is null.
            byte[] bytes = null;
            if (source != null && action != null)
            {
                try
                {
                    // The output buffer is the larger of 16 times the input length and 5 MiB, so a
                    // 1,000-byte input gets 5,242,880 bytes and a 1 MiB input gets 16 MiB; an
                    // uncompressed result bigger than this makes zlib fail and null is returned.
                    uint uRealRecvLen = (uint)Math.Max(source.Length << 4, 5 * 1024 * 1024);// 最大缓冲区长度
                    byte[] bytesNotUsed = new byte[uRealRecvLen];
                    unsafe
                    {
                        // Both arrays are pinned so the native call can write through raw pointers
                        // without the GC moving them.
                        fixed (byte* reqBuf = bytesNotUsed, recvBuf = source)
                        {
                            var nResult = (ZipResultCode)action(new IntPtr(reqBuf), ref uRealRecvLen, new IntPtr(recvBuf), (uint)source.Length);
                            // Any code other than OK is logged with the delegate's method name and
                            // numeric value, and null is returned.
                            if (nResult != ZipResultCode.OK)
                            {
                                TestHelper.OutputMsg(string.Format("调用{0}方法失败,结果:{1},值:{2}", action.Method.Name, nResult, (int)nResult), true);
                                return null;
                            }
                        }
                    }
                    // After the call uRealRecvLen holds the real output size, so only that many
                    // bytes are copied out of the oversized buffer.
                    bytes = new byte[uRealRecvLen];
                    Buffer.BlockCopy(bytesNotUsed, 0, bytes, 0, bytes.Length);
                }
                catch
                {
                    // Any managed failure, including failure to allocate the buffer, becomes a
                    // null result.
                    bytes = null;
                }
            }
            return bytes;
        }
        #endregion
        #endregion
        #region 打印字节数组
        /// <summary>
        /// 打印字节数组
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="bytesInEachRow"></param>
        public static void PrintByteArray(this byte[] byteArray, int bytesInEachRow = 8)
        {
            // A null array prints nothing, not even the start and end messages; an empty array
            // prints the two messages around an empty line.
            if (byteArray != null)
            {
                int capacityPerRow = bytesInEachRow;
                // Only an initial capacity: two hex digits per byte plus one separator between
                // bytes of a row.
                StringBuilder logStr = new StringBuilder(capacityPerRow * 2 + capacityPerRow - 1);// 2代表2个Hex文字,每行比salf.CapacityPerRow少一位
                TestHelper.OutputMsg("开始打印字节数组……", true);
                // The outer loop has no increment because the inner loop advances i once per byte
                // it prints.
                for (int i = 0; i < byteArray.Length; )
                {
                    // The parameter is reused as the exclusive end index of the current row;
                    // capacityPerRow keeps the original row width.
                    bytesInEachRow = i + capacityPerRow;
                    if (i > 0)
                    {
                        logStr.Append("\r\n");
                    }
                    // Example with 10 bytes and the default width of 8: the first row holds bytes
                    // 0..7 and the second row holds bytes 8 and 9, written as "08:09".
                    for (int j = i, k = 0; j < bytesInEachRow && j < byteArray.Length; k++, i++, j++)
                    {
                        // Inside a row wider than 8, the ':' written after each eighth byte is
                        // replaced by a tab, so a 16-byte row prints as two groups of 8 bytes.
                        if (k > 0 && k % 8 == 0)
                        {
                            logStr.Remove(logStr.Length - 1, 1);
                            logStr.Append("\t");
                        }
                        // Format X gives no leading zero, so the padding turns 0x0A into "0A"
                        // rather than "A".
                        logStr.Append($"{byteArray[j]:X}".PadLeft(2, '0'));
                        // No ':' is written after the last byte of a row or the last byte of the
                        // array.
                        if (j < bytesInEachRow - 1 && j < byteArray.Length - 1)
                        {
                            logStr.Append(":");
                        }
                    }
                }
                TestHelper.OutputMsg(logStr.ToString(), true);
                TestHelper.OutputMsg("结束打印字节数组。", true);
            }
        }
        #endregion

        #region  获取文件，内存数据MD5散列
        /// <summary>
        /// 根据文件名获取文件的md5散列
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // A missing file, or any exception while opening or hashing, yields "" rather than
                // throwing, so callers test for an empty string.
                if (System.IO.File.Exists(fileName))
                {
                    string hashStr = "";
                    // FileShare.Read lets other readers keep the file open while it is hashed.
                    FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    hashStr = GetMD5HashFromFileStream(file);
                    file.Close();
                    return hashStr;
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }
        /// <summary>
        /// 异步获取文件的md5值
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="resultAction"></param>
        public static void AsynGetMD5HashFromFile(string fileName, Action<string> resultAction)
        {
            // With no callback nothing is started and the hash is never computed.
            if (resultAction != null)
            {
                // The hash runs on a new dedicated thread and resultAction is invoked on that
                // thread, not the caller's, so UI code must marshal the result itself.
                Thread thread = new Thread(() =>
                {
                    var hashStr = GetMD5HashFromFile(fileName);
                    resultAction(hashStr);
                });
                thread.Start();
            }
        }
        /// <summary>
        /// 根据文件流获取文件的md5散列
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        public static string GetMD5HashFromFileStream(this FileStream fileStream)
        {
            try
            {
                if (fileStream != null)
                {
                    StringBuilder sb = new StringBuilder();
                    byte[] bts;
                    MD5 md5 = new MD5CryptoServiceProvider();
                    // Hashes from the stream's current position to its end.
                    bts = md5.ComputeHash(fileStream);
                    for (int i = 0; i < bts.Length; i++)
                    {
                        // Format x2 gives two lowercase hex digits per byte, so the result is
                        // always 32 characters long.
                        sb.Append(bts[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }

        /// <summary>
        /// 根据内存数据获取散列
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetMD5HashFromBytes(this byte[] bytes)
        {
            try
            {
                if (bytes != null)
                {
                    StringBuilder sb = new StringBuilder();
                    byte[] bts;
                    MD5 md5 = new MD5CryptoServiceProvider();
                    // A zero-length array still hashes, giving the MD5 of empty input, while null
                    // returns "".
                    bts = md5.ComputeHash(bytes, 0, bytes.Length);
                    for (int i = 0; i < bts.Length; i++)
                    {
                        sb.Append(bts[i].ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }
        #endregion

        /// <summary>
        /// byte[] 比大小
        /// </summary>
        /// <param name="byteArray1"></param>
        /// <param name="byteArray2"></param>
        /// <returns></returns>
        public static int CompareTo(this byte[] byteArray1, byte[] byteArray2)
        {
            // Orders arrays lexicographically by unsigned byte value; the same instance compares
            // equal without reading its contents.
            var result = 0;
            if (byteArray1 != null && byteArray2 != null)
            {
                if (!ReferenceEquals(byteArray1, byteArray2))
                {
                    // Stops at the first differing byte, for example {1,3} against {1,2,9} is
                    // positive at index 1 whatever the lengths.
                    for (int i = 0; result == 0 && i < Math.Min(byteArray1.Length, byteArray2.Length); i++)
                    {
                        result = byteArray1[i].CompareTo(byteArray2[i]);
                    }
                    // When one array is a prefix of the other, the shorter one sorts first, so
                    // {1,2} against {1,2,3} is negative.
                    if (result == 0)
                    {
                        result = byteArray1.Length.CompareTo(byteArray2.Length);
                    }
                }
            }
            else if (byteArray1 == null)
            {
                result = -1;
            }
            else
            {
                result = 1;
            }
            return result;
        }

        #region 截取窗口组件图片的客户端视图图片
        /// <summary>
        /// 捕获窗口全图像(你所看到的窗体全貌）
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public static Bitmap PrintWindowFullImage(IntPtr hWnd)
        {
            Bitmap fullImg = null;
            try
            {
                // The screen list is read but not used further in this method.
                Screen[] arrScreen = Screen.AllScreens;//新增或删除显示设备，或更改其它的显示设备的配置时，生成 DisplaySettingsChanged 事件。
                int nOriginalLeft, nOriginalTop, nOriginalWidth, nOriginalHeight;
                Size fullSize;
                //
                IntPtr hTestWnd = hWnd;
                // A handle that is not a live window skips all capture and returns null.
                if (WindowsFunction.IsWindow(hTestWnd))
                {
                    // The window as seen on screen, frame included, is copied from the screen DC.
                    IntPtr windowFullDC = WindowsFunction.GetDC(IntPtr.Zero);
                    RECT rtWindowRect;
                    // The window rectangle is in screen coordinates, which is what the later
                    // BitBlt from the screen DC needs as its source origin.
                    WindowsFunction.GetWindowRect(hTestWnd, out rtWindowRect);
                    nOriginalLeft = rtWindowRect.left;
                    nOriginalTop = rtWindowRect.top;
                    nOriginalWidth = rtWindowRect.right - rtWindowRect.left;
                    nOriginalHeight = rtWindowRect.bottom - rtWindowRect.top;
                    fullSize = new Size(nOriginalWidth, nOriginalHeight);
                    if (windowFullDC != IntPtr.Zero)
                    {
                        IntPtr fullMemDC = WindowsFunction.CreateCompatibleDC(windowFullDC);
                        if (fullMemDC != IntPtr.Zero)
                        {
                            IntPtr hFullBitmap = WindowsFunction.CreateCompatibleBitmap(windowFullDC, fullSize.Width, fullSize.Height);
                            if (hFullBitmap != IntPtr.Zero)
                            {
                                IntPtr hFullOld = WindowsFunction.SelectObject(fullMemDC, hFullBitmap);
                                // Copies the screen pixels under the window, so anything covering
                                // the window is captured too; CAPTUREBLT also includes layered
                                // windows.
                                WindowsFunction.BitBlt(fullMemDC, 0, 0, fullSize.Width, fullSize.Height, windowFullDC, nOriginalLeft, nOriginalTop, (uint)TernaryRasterOperations.SRCCOPY | (uint)TernaryRasterOperations.CAPTUREBLT);
                                // FromHbitmap makes a GDI+ copy, which is why the GDI bitmap can
                                // be deleted right after; the caller owns the returned Bitmap.
                                fullImg = Image.FromHbitmap(hFullBitmap);
                                // The old bitmap is selected back before the new one is deleted,
                                // since GDI does not delete a bitmap that is still selected into a
                                // DC.
                                WindowsFunction.SelectObject(fullMemDC, hFullOld);
                                WindowsFunction.DeleteObject(hFullBitmap);
                            }
                            WindowsFunction.DeleteDC(fullMemDC);
                        }
                    }
                    WindowsFunction.ReleaseDC(IntPtr.Zero, windowFullDC);
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(string.Format("截取窗体图片失败, 原因: {0}", ex.Message), true);
            }
            return fullImg;
        }
        /// <summary>
        /// 捕获窗口客户端视图图像(你所看到的窗体客户端视图内容)
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public static Bitmap PrintWindowClientImage(IntPtr hWnd)
        {
            Bitmap result = null;
            RECT rtWindowRect;
            // If GetClientRect fails, no capture is made and null is returned.
            if (WindowsFunction.GetClientRect(hWnd, out rtWindowRect))
            {
                var testClientSize = new Size(rtWindowRect.right - rtWindowRect.left, rtWindowRect.bottom - rtWindowRect.top);
                var fullBitmap = PrintWindowFullImage(hWnd);
                // When the client area already matches the full capture, the full capture itself
                // is returned uncropped.
                result = fullBitmap;
                if (fullBitmap != null)
                {
                    if (testClientSize.Width != fullBitmap.Width || testClientSize.Height != fullBitmap.Height)
                    {
                        result = new Bitmap(testClientSize.Width, testClientSize.Height);
                        using (Graphics graphicsX = Graphics.FromImage(result))
                        {
                            // Assumes equal left, right and bottom borders of half the width
                            // difference, with the caption taking the rest at the top. Example:
                            // full 816x639 and client 800x600 give a border of 8 and a top offset
                            // of 639-600-8 = 31.
                            var per_ShadeWidth = (fullBitmap.Width - testClientSize.Width) / 2;
                            graphicsX.DrawImage(fullBitmap, 0, 0, new System.Drawing.Rectangle(per_ShadeWidth, fullBitmap.Height - testClientSize.Height - per_ShadeWidth, testClientSize.Width, testClientSize.Height), GraphicsUnit.Pixel);
                            graphicsX.Dispose();
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region 遍历泛型类数据各项数据
        /// <summary>
        /// 遍历各个成员
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="tItemList"></param>
        /// <param name="tItemAction">itemAction(tItem item, Action nextTItemAction)</param>
        /// <param name="finalAction"></param>
        public static void ForeachListItem<TItem>(this List<TItem> tItemList, Action<TItem, Action> tItemAction, Action finalAction)
        {
            // Runs items one after another: each item's action must invoke the supplied
            // continuation to move on, and finalAction runs once the index passes the last item.
            ForeachListItemCore(tItemList, tItemAction, finalAction);
        }

        /// <summary>
        /// 遍历各个成员
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="tItemList"></param>
        /// <param name="tItemAction">itemAction(tItem item, Action nextTItemAction)</param>
        /// <param name="finalAction"></param>
        /// <param name="nextTItemAction"></param>
        /// <param name="itemIndex"></param>
        private static void ForeachListItemCore<TItem>(List<TItem> tItemList, Action<TItem, Action> tItemAction, Action finalAction, Action nextTItemAction = null, int itemIndex = 0)
        {
            // A null or empty list goes straight to finalAction.
            if (tItemList != null && tItemList.Count > 0)
            {
                if (itemIndex >= 0 && itemIndex < tItemList.Count)
                {
                    var tItem = tItemList[itemIndex];
                    if (nextTItemAction == null)
                    {
                        // The continuation is built once, on the first call, and passed down
                        // unchanged, so its closure keeps the single itemIndex variable that every
                        // step increments; each invocation advances exactly one item.
                        nextTItemAction = () =>
                        {
                            // The context is looked up on whichever thread calls the continuation;
                            // a WinForms UI thread queues the next item there, while the base
                            // context posts it to the thread pool.
                            var synchronizationContext = SynchronizationContext.Current;
                            if (synchronizationContext == null)
                            {
                                synchronizationContext = new SynchronizationContext();//由于SynchronizationContext以及WindowsFormsSynchronizationContext等都是thread 的 static属性，所以相当于TLS（Thread-Local-Storage）,这里为新线程创建一个上下文
                                SynchronizationContext.SetSynchronizationContext(synchronizationContext);//当我们希望用Control.BeginInvoke(异步)或Control.Invoke（同步）的方式执行对Control的调用的时候，可以使用SynchronizationContext类
                            }
                            // Posting instead of calling directly keeps the recursion off the
                            // current stack, so long lists do not deepen the stack.
                            synchronizationContext.Post(t =>
                            {
                                itemIndex++;
                                ForeachListItemCore(tItemList, tItemAction, finalAction, nextTItemAction, itemIndex);
                            }, null);
                        };
                    }
                    // With a null item action nothing calls the continuation, so the walk stops at
                    // the first item and finalAction never runs.
                    if (tItemAction != null)
                    {
                        tItemAction(tItem, nextTItemAction);
                    }
                }
                else
                {
                    if (finalAction != null)
                    {
                        finalAction();
                    }
                }
            }
            else
            {
                if (finalAction != null)
                {
                    finalAction();
                }
            }
        }

        /// <summary>
        /// 遍历各个成员(同步方式，所有item各自完成之后才进入最后的处理)
        /// </summary>
        /// <typeparam name="TItem"></typeparam>
        /// <param name="tItemList"></param>
        /// <param name="tItemAction"></param>
        /// <param name="finalAction"></param>
        public static void SyncForeachListItem<TItem>(this List<TItem> tItemList, Action<TItem, Action> tItemAction, Action finalAction)
        {
            // Starts every item immediately in list order and runs finalAction after each action
            // has called its continuation once; a null or empty list calls finalAction at once.
            if (tItemList != null && tItemList.Count > 0)
            {
                var finishedCount = 0;
                var totalCount = tItemList.Count;
                // Captured on the calling thread before the loop, so every completion is posted to
                // this one context.
                var synchronizationContext = SynchronizationContext.Current;
                if (synchronizationContext == null)
                {
                    synchronizationContext = new SynchronizationContext();
                    SynchronizationContext.SetSynchronizationContext(synchronizationContext);
                }
                Action nextTItemAction = () =>
                {
                    synchronizationContext.Post(t =>
                    {
                        // Counts completions, so finalAction depends on as many continuation calls
                        // as there are items; if fewer arrive, finalAction never runs.
                        finishedCount++;
                        if (finalAction != null && finishedCount >= totalCount)
                        {
                            finalAction();
                        }
                    }, null);
                };
                foreach (var tItem in tItemList)
                {
                    // Actions run synchronously on the caller's thread here; completion may come
                    // later from any thread through the continuation.
                    tItemAction(tItem, nextTItemAction);
                }
            }
            else
            {
                if (finalAction != null)
                {
                    finalAction();
                }
            }
        }
        #endregion
        #region 强制结束程序
        /// <summary>
        /// 强制结束本程序
        /// </summary>
        /// <param name="reason"></param>
        public static void ForceTerminateApp(string reason, LogLevel logLevel = LogLevel.Fatal)
        {
            // Placeholder name for the log if the process name was never read.
            string appTitle = "未找到";
            try
            {
                Process winProcess = Process.GetCurrentProcess();
                if (winProcess != null)
                {
                    appTitle = winProcess.ProcessName;
                    // The reason is logged before Kill because Kill ends the process at once and
                    // nothing later in this method can be relied on to run.
                    TestHelper.OutputLog(string.Format("强制结束进程[{0}], 原因: {1}", appTitle, reason), logLevel);
                    winProcess.Kill();
                }
                else
                {
                    // 不会执行到这里
                    TestHelper.OutputLog(string.Format("强制结束进程[{0}], 原因: {1}", appTitle, reason), logLevel);
                }
            }
            catch (Exception ex)
            {
                // A failed kill is logged at Info level, whatever logLevel was passed, and the
                // method then returns normally with the process still running.
                TestHelper.OutputLog(string.Format("强制结束进程[{0}]失败, 原因: {1}", appTitle, ex.Message), LogLevel.Info);
            }
        }
        #endregion
    }
}

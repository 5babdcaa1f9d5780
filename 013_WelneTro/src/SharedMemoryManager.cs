/*
 * Shares one block of bytes between processes through a named Win32 file mapping backed by the
 * paging file, guarded by a named mutex. Init creates the mapping or opens an existing one, maps a
 * writable view and opens the mutex; Read and Write return 1 until Init succeeds. Write stores a
 * 4-byte length prefix followed by the payload at the start of the view, and Read copies the
 * prefix and then that many payload bytes back. The mutex serializes access across processes, and
 * a private lock object guards the handle and view pointer within this process. Close unmaps the
 * view and closes the handle, and the finalizer calls it too.
 */
using System;
using System.Runtime.InteropServices;

namespace WelneTro
{ 
    public class SharedMemoryManager
    {
        #region Declare API
        #region Memory API Constant
        /// <summary>
        /// The Win32 error code GetLastError reports when CreateFileMapping opened a mapping that
        /// already existed under the same name.
        /// </summary>
        const int ERROR_ALREADY_EXISTS = 183;
        const int FILE_MAP_COPY = 0x1;
        const int FILE_MAP_WRITE = 0x2;
        const int FILE_MAP_READ = 0x4;
        const int FILE_MAP_ALL_ACCESS = 0x2 | 0x4;
        const int PAGE_READONLY = 0x2;
        const int PAGE_READWRITE = 0x4;
        const int PAGE_WRITECOPY = 0x8;
        const int PAGE_EXECUTE = 0x10;
        const int PAGE_EXECUTE_READ = 0x20;
        const int PAGE_EXECUTE_READWRITE = 0x40;
        const int SEC_COMMIT = 0x8000000;
        const int SEC_IMAGE = 0x1000000;
        const int SEC_NOCACHE = 0x10000000;
        const int SEC_RESERVE = 0x4000000;
        /// <summary>
        /// Passed as the file handle to CreateFileMapping so that the mapping is backed by the
        /// system paging file rather than a disk file.
        /// </summary>
        const int INVALID_HANDLE_VALUE = -1;
        #endregion
        #region Memory API Function
        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on current Windows, so lpName is marshalled
        /// as a wide string.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private extern static IntPtr CreateFileMapping(int hFile,
            IntPtr lpAttributes,
            uint flProtect,
            uint dwMaxSizeHi,
            uint dwMaxSizeLow,
            string lpName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private extern static IntPtr OpenFileMapping(int
            dwDesiredAccess,
            [MarshalAs(UnmanagedType.Bool)]Boolean bInheritHandle,
            string lpName);

        /// <summary>
        /// Returns the base address of the view; the manager keeps it in m_pwData and does all its
        /// reads and writes relative to it.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private extern static IntPtr MapViewOfFile(IntPtr hFileMapping,
            uint dwDesiredAccess,
            uint dwFileOffsetHigh,
            uint dwFileOffsetLow,
            uint dwNumberOfBytesToMap);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private extern static Boolean UnmapViewOfFile(IntPtr pvBaseAddress);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private extern static Boolean CloseHandle(IntPtr handle);

        [DllImport("kernel32")]
        extern static int GetLastError();
        #endregion
        #endregion

        #region Twenty-Three Member Variables
        /// <summary>
        /// 共享内存大小
        /// </summary>
        private long m_MemSize;

        /// <summary>
        /// 共享内存的互斥体
        /// </summary>
        private System.Threading.Mutex m_ShareMemoryMutex;
        #endregion

        #region Twenty-Four Properties
        /// <summary>
        /// Set to true only by a successful Init and cleared by Close; Read and Write test it
        /// before they touch the view.
        /// </summary>
        private bool m_IsInit;
        /// <summary>
        /// 设置是否进行了初始化
        /// </summary>
        public bool IsInit
        {
            get
            {
                return m_IsInit;
            }
            private set
            {
                m_IsInit = value;
            }
        }

        /// <summary>
        /// Serializes threads of this process around the handle and the view pointer; the named
        /// mutex covers other processes.
        /// </summary>
        private readonly object m_hSharedMemoryFileLock = new object();
        /// <summary>
        /// The mapping handle from CreateFileMapping; it is zero before Init and after Close.
        /// </summary>
        private IntPtr m_hSharedMemoryFile = IntPtr.Zero;
        /// <summary>
        /// The base of the mapped view: bytes 0 to 3 hold the payload length and the payload
        /// follows them.
        /// </summary>
        private IntPtr m_pwData = IntPtr.Zero;
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public SharedMemoryManager()
        {
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~SharedMemoryManager()
        {
            // Releases the view and the handle if Close was never called; a second Close does
            // nothing because m_IsInit is already false.
            Close();
        }

        /// <summary>
        /// 初始化共享内存
        /// </summary>
        /// <param name="strName">共享内存名称</param>
        /// <param name="lngSize">内存大小(md的最小长度为8M)</param>
        /// <returns>返回是否成功创建</returns>
        /// <remarks></remarks>
        public int Init(string strName, long lngSize)
        {

            // A non-positive size falls back to 8388608 bytes, which is 8 × 1024 × 1024, or 8 MiB.
            if (lngSize <= 0)
            {
                lngSize = 8388608;
            }
            // Kept for the bounds checks in Read and Write, which reserve 4 bytes of it for the
            // length prefix; with 8 MiB the largest payload is 8388604 bytes.
            m_MemSize = lngSize;

            // A null name throws NullReferenceException here, outside the try; an empty name
            // returns 1.
            if (strName.Length > 0)
            {
                try
                {
                    lock (m_hSharedMemoryFileLock)
                    {
                        // The high size dword is 0 and the low one is (uint)lngSize, so the size
                        // must stay below 4 GiB. When another process has already created a
                        // mapping with this name, the call opens that mapping, which is how the
                        // processes share memory.
                        m_hSharedMemoryFile = CreateFileMapping(INVALID_HANDLE_VALUE,
                                                               IntPtr.Zero,
                                                               PAGE_READWRITE,
                                                               0,
                                                               (uint)lngSize,
                                                               strName);
                        if (m_hSharedMemoryFile == IntPtr.Zero)
                        {
                            m_IsInit = false;
                            return (2);
                        }
                        int ret = GetLastError();
                        // Maps the whole size from offset 0 with write access; on failure the
                        // mapping handle is closed and 3 is returned.
                        m_pwData = MapViewOfFile(m_hSharedMemoryFile, FILE_MAP_WRITE, 0, 0, (UInt32)lngSize);
                        if (m_pwData == IntPtr.Zero)
                        {
                            m_IsInit = false;
                            CloseHandle(m_hSharedMemoryFile);
                            return (3);
                        }
                        bool bFlag;
                        //创建互斥体
                        m_ShareMemoryMutex = new System.Threading.Mutex(false, strName + "-1", out bFlag);
                        m_IsInit = true;
                    }
                }
                catch
                {
                    // Exceptions from the native calls or from creating the mutex also return 3.
                    return (3);
                }
            }
            else
            {
                return (1);
            }
            // 0 means the mapping, the view and the mutex are all ready.
            return 0;
        }

        /// <summary>
        /// 方法 Close 释放打开的资源 -- 销毁共享内存
        /// </summary>
        public void Close()
        {
            try
            {
                // Does nothing before a successful Init or on a repeated call.
                if (m_IsInit)
                {
                    // Cleared first, so that later Read and Write calls return 1 instead of
                    // touching the view.
                    m_IsInit = false;
                    lock (m_hSharedMemoryFileLock)
                    {
                        UnmapViewOfFile(m_pwData);
                        CloseHandle(m_hSharedMemoryFile);
                        m_hSharedMemoryFile = IntPtr.Zero;
                        m_pwData = IntPtr.Zero;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 从共享内存读取数据
        /// </summary>
        /// <param name="bytData"></param>
        /// <returns>
        /// 0: 读取成功
        /// 1: 需要先对共享内存进行初始化
        /// 2: 读取错误
        /// </returns>
        /// <remarks></remarks>
        public int Read(ref byte[] bytData)
        {
            // Stays 0 when the stored length is zero or negative; in that case bytData is left as
            // it was.
            int returnVal = 0;
            if (m_IsInit)
            {
                try
                {
                    //锁住共享内存
                    if (m_ShareMemoryMutex != null)
                    {
                        // Blocks with no timeout until no other thread or process holds the named
                        // mutex.
                        m_ShareMemoryMutex.WaitOne();
                    }
                    byte[] bytLength = new byte[4];
                    // Checked again after the wait, because Close may have run in the meantime.
                    if (m_IsInit && m_pwData != IntPtr.Zero)
                    {
                        lock (m_hSharedMemoryFileLock)
                        {
                            //先获取数据长度
                            Marshal.Copy(m_pwData, bytLength, 0, bytLength.Length);
                            // The prefix is decoded with BitConverter, so it is in the machine's
                            // byte order, matching what Write stores on the same machine.
                            int bytDataLength = BitConverter.ToInt32(bytLength, 0);

                            if (bytDataLength > 0)
                            {
                                // A prefix that does not fit the mapping returns 2; for example,
                                // 8388605 in an 8 MiB region needs 8388609 bytes. The finally
                                // still releases the mutex.
                                if ((4 + bytDataLength) > m_MemSize)
                                {
                                    return 2;//长度超过分配的共享内存大小
                                }
                                bytData = new byte[bytDataLength];
                                byte[] bytTmp = new byte[bytDataLength + 4];//包含数据头和数据体

                                // Copies the prefix and the payload together, then drops the 4
                                // prefix bytes; for example, a prefix of 5 copies 9 bytes and
                                // keeps bytes 4 to 8.
                                Marshal.Copy(m_pwData, bytTmp, 0, bytDataLength + 4);
                                Array.Copy(bytTmp, 4, bytData, 0, bytData.Length);
                                returnVal = 0;
                            }
                        }
                    }
                }
                catch
                {
                    returnVal = 2;
                }
                finally
                {
                    if (m_ShareMemoryMutex != null)
                    {
                        // Released on every path, including the early return of 2, so other
                        // processes are not left waiting.
                        m_ShareMemoryMutex.ReleaseMutex();
                    }
                }
            }
            else
            {
                returnVal = 1;
            }
            return returnVal;
        }

        /// <summary>
        /// 方法 Write 将数据类型写入共享内存中
        /// </summary>
        /// <param name="bytData">写入的数据值</param>
        /// <returns>bool型的返回值
        /// 0:标志成功
        /// 1:标志使用前要先初始化
        /// 2:表示你写的数据太大，超过所分配的空间了。需要做出调整 /返回值 bool型的返回值(0成功,1为未初化,2为指定的共享内存区为空,3为失败)
        /// 3:表示意外的错误
        /// </returns>
        public int Write(byte[] bytData)
        {
            // The payload plus its 4-byte prefix must fit the mapping; a null array throws
            // NullReferenceException here, outside the try.
            if ((bytData.Length + 4) > m_MemSize)
            {
                return 2;//长度超过分配的共享内存大小
            }
            int returnVal = 0;
            if (m_IsInit)
            {
                try
                {
                    if (m_ShareMemoryMutex != null)
                    {
                        //锁住共享内存
                        m_ShareMemoryMutex.WaitOne();
                    }
                    if (m_IsInit && m_pwData != IntPtr.Zero)
                    {
                        //内存前4个字节记载后面数据的双字节长度值
                        byte[] bytLeader = BitConverter.GetBytes(bytData.Length);
                        byte[] bytDataTotal = new byte[bytLeader.Length + bytData.Length];
                        Array.Copy(bytLeader, bytDataTotal, bytLeader.Length);
                        Array.Copy(bytData, 0, bytDataTotal, bytLeader.Length, bytData.Length);
                        // A single Marshal.Copy writes the whole block, so the prefix and payload
                        // land together; bytes past it keep whatever an earlier, longer write left
                        // there.
                        lock (m_hSharedMemoryFileLock)
                        {
                            //写入共享内存
                            Marshal.Copy(bytDataTotal, 0, m_pwData, bytDataTotal.Length);
                        }
                        returnVal = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, whether from the wait or the copy, reports 2, the same code
                    // as an oversize write.
                    returnVal = 2;
                }
                finally
                {
                    if (m_ShareMemoryMutex != null)
                    {
                        //释放互斥标志
                        m_ShareMemoryMutex.ReleaseMutex();
                    }
                }
            }
            else
            {
                // Returned when Init has not succeeded or Close has already run.
                returnVal = 1;//请未初始化此对象
            }
            return returnVal;
        }
    }
}

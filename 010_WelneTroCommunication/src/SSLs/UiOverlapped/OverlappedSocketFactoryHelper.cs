/*
 * Lazily creates one UiOverlappedSocketFactory for normal sockets and one for SSL sockets, keeps
 * each in a static field, and returns that same instance on every later request for the same type.
 */
using System;

using WelneTro.UiMessage;

namespace WelneTro.Communication.SSLs.UiOverlapped
{
    class OverlappedSocketFactoryHelper
    {
        private static UiOverlappedSocketFactory s_sslSocketFactory;
        private static UiOverlappedSocketFactory s_normalSocketFactory;
        /// <summary>
        /// threadCount is used only when the factory for that type is first created; later calls
        /// with a different count get the existing factory unchanged. A socket type other than the
        /// two handled cases returns null.
        /// </summary>
        public static UiOverlappedSocketFactory GetSocketFactory(UiOverlappedSocketFactory.SocketType socketType, UInt32 threadCount = 0)
        {
            UiOverlappedSocketFactory socketFactory = null;
            switch (socketType)
            {
                case UiOverlappedSocketFactory.SocketType.NormalSocket:
                    {
                        if (s_normalSocketFactory == null)
                        {
                            s_normalSocketFactory = UiOverlappedSocketFactory.CreateObject(socketType, threadCount);
                        }
                        socketFactory = s_normalSocketFactory;
                        break;
                    }
                case UiOverlappedSocketFactory.SocketType.SSLSocket:
                    {
                        if (s_sslSocketFactory == null)
                        {
                            s_sslSocketFactory = UiOverlappedSocketFactory.CreateObject(socketType, threadCount);
                        }
                        socketFactory = s_sslSocketFactory;
                        break;
                    }
            }

            return socketFactory;
        }

    }
}

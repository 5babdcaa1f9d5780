/*
 * Runs one message connection over a transport that derived classes supply through
 * SendDataToRemote, CloseCore and calls to ReceiveDataFromRemote. Outgoing bags get an OrderID
 * from a per-instance counter and are serialized, optionally inside a wrap protocol. When a
 * response callback is given, the bag is registered by OrderID, so a later incoming bag with the
 * same OrderID runs that callback. Incoming bytes pass through the optional wrap handler and then
 * the MessagePackager, whose PackageSucceeded event parses a bag, dispatches the matching callback
 * and raises MessageBagReceived. System.Timers timers drive a periodic timeout sweep, a
 * wrap-protocol keepalive and a one-shot reconnect after a close that Close did not request. Close
 * sets IsManualClosed before anything else, so their handlers stop rearming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using WelneTro.MessagePackaging;
using WelneTro.Communication.CheckCodeAlgorithm;
using System.Threading.Tasks;
using System.Diagnostics;
using WelneTro.Communication.WrapMessage;
using WelneTro.DataSerialization;

namespace WelneTro.Communication
{
    //通讯控制器
    public abstract partial class Communicator<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        #region 变量

        //超时检查的时间间隔, 单位: 毫秒
        protected const int TIMEOUT_CHECK_INTERVAL = 30000;
        //保活包超时检查时间间隔, 单位: 毫秒
        protected const int KEEPALIVE_CHECK_INTERVAL = 10000;
        //重联超时时间间隔
        private const int RECONNECT_INTERVAL = 6000;

        //消息包命令ID, 每个连接有自己的命令ID发生器
        private int m_orderID;

        //发送带回调的消息包后，缓存回调数据对象
        private Dictionary<int , MessageBagInteractiveData<TMessageBagHead , TMessageBag>> m_messageBagInteractiveDataDic;

        //消息包打包器
        private MessagePackager<TMessageBagHead> m_messagePackager;

        //消息包包装器
        private WrapMessageHandler<TMessageBagHead , TMessageBag> m_wrapMessageHandler;

        //超时的消息包数量
        private int m_timeoutMsgBagCount;
        //最大超时消息包数量
        private Int32 MAX_TIMEOUT_MSGBAG_COUNT = 10;

        //超时检查计时器
        private System.Timers.Timer m_timeoutChecker;
        //保活检查计时器
        private System.Timers.Timer m_keepAliveChecker;
        //重联计时器
        private System.Timers.Timer m_reconnecter;

        //消息包回调时锁的同步对象
        private object m_msgBagCallbackLock;

        //发送消息的时间
        private DateTime m_lastSendMessageBagTime;

        //消息包的命令ID同步对象
        private object m_orderLock = new object();
        private object m_receiveDataLock = new object();
        /// <summary>
        /// Guards creation and teardown of m_timeoutChecker, so a restart from the Elapsed handler
        /// and a stop from Close do not interleave on the field.
        /// </summary>
        private object m_timeoutLock = new object();
        /// <summary>
        /// Same role for m_keepAliveChecker.
        /// </summary>
        private object m_keepAliveLock = new object();
        /// <summary>
        /// Same role for m_reconnecter; StartReconnecter and StopReconnecter both take it.
        /// </summary>
        private object m_reconnectLock = new object();

        //消息事件参数集合
        private List < MessageBagEventArgs < TMessageBagHead , TMessageBag > > m_pendingMsgEventArgsList;

        //消息事件参数集合的同步对象
        private object m_pendingMsgEventArgsListLock;

        //处理Pending消息的标志, 因为只要引发了消息包接收事件就只能有一个线程进行事件回调, 所以为了保证回调顺序, 以及回调异常而使其它回调不执行的问题, 就需要设计一个消息包回调列表
        private bool m_isProcessingPendingMsg = false;

        //消息回调比列表的同步对象
        private Dictionary<int, List<Action>> m_responseCallbackDic;
        #endregion

        //消息包接收事件
        public event EventHandler < MessageBagEventArgs < TMessageBagHead , TMessageBag >> MessageBagReceived;
        //连接关闭事件
        public event EventHandler < EventArgs > Closed;
        //连接打开事件
        public event EventHandler < EventArgs > Opened;

        /// <summary>
        /// 根连接是否打开
        /// </summary>
        public abstract bool IsOpen { get; }

        //派生类是否使用小的整数作为序列号
        public bool UseLittleOrderID { get; set; }

        #region 构造函数

        /// <summary>
        /// The order of steps matters for derived classes. StartTimeoutCheck, StartWrapKeepAlive
        /// and InitMessagePacker read virtual members such as TimeoutCheckInterval,
        /// ShouldUseWrapMessageBagKeepAlive and MsgHeadLength from the base constructor. Overrides
        /// of those members therefore run before the derived constructor body, and must not depend
        /// on fields that body sets.
        /// </summary>
        protected Communicator()
        {
            // Reconnect stays off until a derived class sets AutoReconnectEnabled, and order IDs
            // start in the positive range.
            this.IsManualClosed = false;
            this.AutoReconnectEnabled = false;
            this.UseLittleOrderID = false;

            //初始化变量
            this.m_timeoutMsgBagCount = 0;
            // With m_orderID at 0, the first request gets OrderID 1, or -1 when UseLittleOrderID
            // is set.
            this.m_orderID = 0;
            this.m_messageBagInteractiveDataDic = new Dictionary<int , MessageBagInteractiveData<TMessageBagHead , TMessageBag>>();
            this.m_msgBagCallbackLock = new object();

            //开始超时检查
            this.StartTimeoutCheck();
            //开始保活
            this.StartWrapKeepAlive();

            //连接关闭事件
            this.Closed += new EventHandler<EventArgs>( this.Communicator_Closed );
            //连接打开事件
            this.Opened += new EventHandler<EventArgs>( this.Communicator_Opened );

            //初始化回调参数
            this.m_responseCallbackDic = new Dictionary<int, List<Action>>();

            //消息事件参数集合
            this.m_pendingMsgEventArgsList = new List<MessageBagEventArgs<TMessageBagHead, TMessageBag>>();

            //消息事件参数集合的同步对象
            this.m_pendingMsgEventArgsListLock = new object();

            //最后发送的时间
            this.m_lastSendMessageBagTime = DateTime.MinValue;

            //包装器
            this.m_wrapMessageHandler = new WelneTro.Communication.WrapMessage.WrapMessageHandler<TMessageBagHead, TMessageBag>();
            // Wrapped traffic reaches the handler from ReceiveDataFromRemote; the handler below
            // feeds each unwrapped payload back into ReceiveTDataFromRemote.
            this.m_wrapMessageHandler.MessageBagReceived += new EventHandler<MessageBagEventArgs<WrapMessageHead, WrapMessageBag>>(m_wrapMessageHandler_MessageBagReceived);
            this.m_wrapMessageHandler.MessageBagParsedFailed += new EventHandler<EventArgs>(m_wrapMessageHandler_MessageBagParsedFailed);

            //初始化打包/解包器
            this.InitMessagePacker();

            TestHelper.OutputMsg(string.Format("超时应该在主线程引发回调({0}), 连接类型({1})", this.FireMessageBagCallBackOnMainThreadWhenTimeout, this.GetType()), true);
        }
        #endregion 构造函数

        #region 解包包装协议处理
        /// <summary>
        /// Handles corrupt wrap-protocol input by closing the transport through CloseCore rather
        /// than Close. IsManualClosed therefore stays false, and the timeout and keepalive timers
        /// keep rearming.
        /// </summary>
        void m_wrapMessageHandler_MessageBagParsedFailed(object sender, EventArgs e)
        {
            TestHelper.OutputMsg(string.Format("连接({0})解析包装协议失败", this.ToString()), true);
            this.CloseCore();
        }

        /// <summary>
        /// Unwraps each complete wrap-protocol bag and passes the inner bytes to the
        /// MessagePackager; when TryUnwrapTMessageBag returns false, the bag goes no further.
        /// </summary>
        void m_wrapMessageHandler_MessageBagReceived(object sender, MessageBagEventArgs<WrapMessageHead, WrapMessageBag> e)
        {
            var wrapMessageBag = e.MessageBag;
            byte[] data;
            if (this.m_wrapMessageHandler.TryUnwrapTMessageBag(wrapMessageBag, out data))
            {
                this.ReceiveTDataFromRemote(data);
            }
        }
        #endregion 解包包装协议处理

        #region Closed/Opened事件处理

        /// <summary>
        /// Only a close not requested through Close starts the reconnect timer, because Close sets
        /// IsManualClosed before it calls CloseCore.
        /// </summary>
        void Communicator_Closed( object sender , EventArgs e )
        {
            if ( !this.IsManualClosed ) this.StartReconnecter();
        }

        /// <summary>
        /// A successful open cancels any pending reconnect attempt.
        /// </summary>
        void Communicator_Opened( object sender , EventArgs e )
        {
            this.StopReconnecter();
        }

        #endregion Closed/Opened事件处理

        #region 重连相关

        // 重连超时间隔时间
        public virtual int ReconnectInterval { get { return RECONNECT_INTERVAL; } }

        /// <summary>
        /// 是否自动重连, 派生类由此属性决定是否启动自动重连
        /// </summary>
        public bool AutoReconnectEnabled { get; protected set; }

        // 开始重连计时器
        private void StartReconnecter()
        {
            // Stopping first leaves at most one reconnect timer alive, even if Closed is raised
            // several times in a row.
            this.StopReconnecter();

            // No timer is created when ReconnectInterval is zero or below, or when
            // AutoReconnectEnabled is left false (the default); the connection then stays closed.
            if ( this.ReconnectInterval > 0 && this.AutoReconnectEnabled )
            {
                lock ( this.m_reconnectLock )
                {
                    // A fresh timer is created on every start. With the default 6000 ms, Reconnect
                    // is first called about six seconds after Closed.
                    this.m_reconnecter = new System.Timers.Timer();
                    this.m_reconnecter.Interval = this.ReconnectInterval;
                    this.m_reconnecter.Elapsed += new ElapsedEventHandler( this.m_reconnecter_Elapsed );
                    this.m_reconnecter.Start();
                }
            }
        }

        // 重联时间到时
        private void m_reconnecter_Elapsed( object sender , ElapsedEventArgs e )
        {
            // The timer is stopped and disposed before Reconnect runs, so it acts once per start;
            // a further attempt needs another Closed event.
            this.StopReconnecter();

            // Checked again because Close may have been called while the timer was pending.
            if ( !this.IsManualClosed ) this.Reconnect();
        }

        // 停止重连计时器
        private void StopReconnecter()
        {
            lock ( this.m_reconnectLock )
            {
                if ( this.m_reconnecter != null )
                {
                    // Detaching, stopping and disposing under m_reconnectLock, then nulling the
                    // field, makes repeated stops harmless and lets StartReconnecter build a new
                    // timer.
                    this.m_reconnecter.Elapsed -= new ElapsedEventHandler( this.m_reconnecter_Elapsed );
                    this.m_reconnecter.Stop();
                    this.m_reconnecter.Dispose();
                    this.m_reconnecter = null;
                }
            }
        }

        /// <summary>
        /// 手动触发连接(由派生类进行实现)
        /// </summary>
        public virtual void Set()
        {
        }

        /// <summary>
        /// 连接被关闭时进行重连(由派生类进行实现)是否需要重连由派生类自己处理
        /// </summary>
        protected virtual void Reconnect()
        {
            //这样提示, 不让重连
            TestHelper.OutputMsg( "重连方法未在子类中重写, 所以不支持自动重连!" , true );
        }
        #endregion 重连相关


        #region 包协议

        /// <summary>
        /// 消息包打包器
        /// </summary>
        public MessagePackager<TMessageBagHead> MessagePackager
        {
            get { return this.m_messagePackager; }
        }

        /// <summary>
        /// 操作的通讯信包头长度
        /// </summary>
        public virtual int MsgHeadLength
        {
            // At 0, the parameterless InitMessagePacker creates no packager, and
            // ReceiveTDataFromRemote then discards all incoming data. Derived classes override
            // this value to enable parsing.
            get { return 0; }
        }

        /// <summary>
        /// 校验码长度
        /// </summary>
        public int CheckCodeLength
        {
            // Not virtual, so this property is always 4, and BodyLengthParser and MessageChecker
            // always use 4 bytes.
            get { return 4; }
        }

        /// <summary>
        /// 校验码位置
        /// </summary>
        public virtual CheckCodePosition CheckCodePosition
        {
            // Default placement of the check code passed to the packager; derived classes may
            // override it.
            get { return CheckCodePosition.BackwardOfHead; }
        }

        /// <summary>
        /// 使用此协议进行打包/解包
        /// </summary>
        /// <param name="messageBagHeadLength">通讯包的头长度</param>
        /// <param name="checkCodeLength">校验码长度</param>
        /// <param name="checkCodePosition">校验码位置</param>
        protected void InitMessagePacker( int messageBagHeadLength , int checkCodeLength = 0 , CheckCodePosition checkCodePosition = CheckCodePosition.BackwardOfHead )
        {
            // Creates the packager with the given layout and wires its two result events;
            // PackageSucceeded is where every parsed bag enters this class.
            this.m_messagePackager = new MessagePackager<TMessageBagHead>( messageBagHeadLength , checkCodeLength , checkCodePosition );
            this.m_messagePackager.PackageFailed += new EventHandler<MessagePackageEventArgs>( this.m_messagePackager_PackageFailed );
            this.m_messagePackager.PackageSucceeded += new EventHandler<MessagePackagSuceededEventArgs<TMessageBagHead>>( this.m_messagePackager_PackageSucceeded );
        }

        protected virtual void InitMessagePacker()
        {
            // The three delegates are installed only together with the packager, so a head length
            // of 0 leaves none of them in place.
            if ( this.MsgHeadLength > 0 )
            {
                this.InitMessagePacker( this.MsgHeadLength , this.CheckCodeLength , this.CheckCodePosition );
                this.MessagePackager.HeadChecker = this.HeadChecker;
                this.MessagePackager.BodyLengthParser = this.BodyLengthParser;
                this.MessagePackager.MessageChecker = this.MessageChecker;
            }
        }

        /// <summary>
        /// 解析头信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual TMessageBagHead ParseHead( byte[] data )
        {
            // Returns null by default, since TMessageBagHead is constrained to a class type;
            // derived classes parse their own head layout.
            return default( TMessageBagHead );
        }

        /// <summary>
        /// 根据消息包头创建消息实例包体
        /// </summary>
        /// <param name="messageBagHead"></param>
        /// <returns></returns>
        protected virtual TMessageBag MessageBagByMsgHead( TMessageBagHead messageBagHead )
        {
            // The default null makes ParseMessageBag(head, body, check) return null, which sends
            // parsing on to the byte-array overload.
            return default( TMessageBag );
        }

        #region 使用Protocol进行打包/解包

        /// <summary>
        /// 头检查关
        /// </summary>
        /// <param name="headData"></param>
        /// <returns></returns>
        private TMessageBagHead HeadChecker( byte[] messageHeadInBytes )
        {
            // Delegates straight to the virtual ParseHead, so derived classes control head
            // parsing.
            return this.ParseHead( messageHeadInBytes );
        }

        /// <summary>
        /// 消息包体的长度
        /// </summary>
        /// <param name="msgHead">消息包的头</param>
        /// <returns>消息包体的长度</returns>
        private int BodyLengthParser( TMessageBagHead msgHead )
        {
            // Number of bytes to read after the head: the body plus the check code. A head
            // reporting BodyLength 20 gives 20 + 4 = 24; a null head gives 0.
            Int32 length = 0;
            if ( msgHead != null ) length = msgHead.BodyLength + this.CheckCodeLength;
            return length;
        }

        /// <summary>
        /// 检查消息包
        /// </summary>
        /// <param name="messageBytes">消息的内部数据包括头和体</param>
        /// <param name="checkCodeBytes">校校验码</param>
        /// <returns></returns>
        private bool MessageChecker( byte[] messageBytes , byte[] checkCodeBytes )
        {
            Boolean checkOK = false;

            // Fails unless the message is at least MsgHeadLength bytes and the check code is
            // exactly CheckCodeLength (4) bytes; a null message or null check code also fails.
            if ( messageBytes != null
                    && messageBytes.Length >= this.MsgHeadLength
                    && checkCodeBytes != null
                    && checkCodeBytes.Length == this.CheckCodeLength )
            {
                Int32 checkCodeIndex = 0;
                // The check passes when the value CheckCodeAlgorithmHelper.Sum computes over the
                // head-plus-body bytes equals the UInt32 read from index 0 of the check-code
                // bytes.
                UInt32 checkSum = CheckCodeAlgorithmHelper.Sum( messageBytes );
                UInt32 originalCheckCode = BaseParseUtility.ReadUInt32( checkCodeBytes , ref checkCodeIndex );
                checkOK = checkSum == originalCheckCode;
            }

            return checkOK;
        }

        private void m_messagePackager_PackageFailed( object sender , MessagePackageEventArgs e )
        {
            // Packaging failures are only logged; the connection stays open.
            TestHelper.OutputMsg( e.PackageLog , true );
        }
        #endregion 使用Protocol进行打包/解包
        #endregion 包协议

        #region 包解析

        // PackageSucceeded事件处理
        private void m_messagePackager_PackageSucceeded( object sender , MessagePackagSuceededEventArgs < TMessageBagHead > e )
        {
            //解析消息
            TMessageBag messageBag = this.ParseMessageBag( e.MessageHead , e.BodyByteArray , e.CheckCodeArray );
            // Fallback for derived classes that parse the whole raw message instead of a head and
            // a body. With neither override, the bag stays null and only MessageBagParsed sees it.
            if ( messageBag == null )
            {
                messageBag = this.ParseMessageBag( e.MessageDataArray );
            }

            //解析后回调
            this.MessageBagParsed( messageBag );

            //处理异常
            if ( messageBag != null )
            {
                // Same lock as the registration in SendMessageBagCore, so the callback dictionary
                // is never read and changed at the same time.
                lock ( this.m_msgBagCallbackLock )
                {
                    MessageBagInteractiveData < TMessageBagHead , TMessageBag > messageBagInteractiveData;
                    // A bag counts as a response only when its OrderID matches a request sent with
                    // a callback. Other bags, including unsolicited ones, go straight to the
                    // receive event.
                    if ( this.m_messageBagInteractiveDataDic.TryGetValue( messageBag.OrderID , out messageBagInteractiveData ) )
                    {
                        messageBag.IsCallbackMsg = true;

                        // The entry is removed on the last message. While HasFollowMsg is set, the
                        // entry stays and RequestTime is refreshed, so each follow-up with the
                        // same OrderID reaches the same callback.
                        if ( !messageBag.HasFollowMsg )
                        {
                            this.m_messageBagInteractiveDataDic.Remove( messageBag.OrderID );
                        }else
                        {
                            messageBagInteractiveData.RequestTime = DateTime.Now;
                        }

                        if ( messageBagInteractiveData.ResponseCallback != null )
                        {
                            // For a response (isTimeout false), FireResponseCallBack does not call
                            // the user callback itself. It either queues the callback per OrderID
                            // on a task or passes it to InvokeAsyncProcessCommMethod.
                            try
                            {
                                // 这是在网络线程上调用的

                                this.FireResponseCallBack( messageBagInteractiveData.ResponseCallback , messageBagInteractiveData.MessageBagRequester , messageBag , messageBagInteractiveData.RequestMessageBag , false , messageBagInteractiveData.UserData );

                                
                            }
                            catch ( Exception ex )
                            {
                                TestHelper.OutputMsg( string.Format( "引发消息包回调出错, 原因: {0}" , ex.Message ) , true );
                            }
                        }
                    }
                }

                //引发事件
                try
                {
                    // 是否应该回到主线程引发消息接收事件
                    if ( this.ShouldFireMessageBagReceivedOnMainThread != null && this.ShouldFireMessageBagReceivedOnMainThread( messageBag.MessageBagHead.MsgID ) )
                    {
                        // Main-thread delivery depends on
                        // CommunicatorHelper.AsyncProcessCommMethod or a derived override of
                        // InvokeAsyncProcessCommMethod; otherwise the event is raised directly on
                        // the current thread.
                        this.InvokeAsyncProcessCommMethod( new Action<MessageBagEventArgs<TMessageBagHead , TMessageBag>>( this.OnMessageBagReceived ) , new MessageBagEventArgs<TMessageBagHead , TMessageBag>( messageBag ) );
                    }
                    else
                    {
                        this.OnMessageBagReceived( new MessageBagEventArgs<TMessageBagHead , TMessageBag>( messageBag ) );
                    }
                }
                catch ( Exception ex )
                {
                    // Only exceptions escaping OnMessageBagReceived itself land here, since that
                    // method catches each subscriber's exception separately.
                    TestHelper.OutputMsg( string.Format( "引发消息包(类型: {1}; 消息ID: 0x{2:X})接收事件出错, 原因: {0}" , ex.StackTrace , messageBag , messageBag.MessageBagHead.MsgID ) , true );
                }
            }
        }

        // 派生类会在使用WinForm时重写本方法, 以便在主线程上执行(否则在WinForm上进行界面操作会出异常)
        protected virtual void InvokeAsyncProcessCommMethod(Delegate method , params object[] param)
        {
            // A null method is ignored. When CommunicatorHelper.AsyncProcessCommMethod is not set,
            // the call is dropped after a log line, so a callback or event routed to the main
            // thread does not run in that setup.
            if ( method != null )
            {
                if ( CommunicatorHelper.AsyncProcessCommMethod != null )
                {
                    try
                    {
                        // Exceptions from the dispatcher call are logged rather than passed back
                        // up to the packager's event.
                        CommunicatorHelper.AsyncProcessCommMethod(method,param);
                    }
                    catch(Exception ex)
                    {
                        TestHelper.OutputMsg( string.Format( "在主线程上回调了消息委托异常, 原因: {0}" , ex.Message ) , true );
                    }

                }
                else
                {
                    TestHelper.OutputMsg(string.Format( "在主线程上回调方法时既没有重写InvokeAsyncProcessCommMethod方法也没有设置CommunicatorHelper.AsyncProcessCommMethod委托, 连接类型({0})", this.GetType()), true);
                }
            }
        }

        //禁莺实现:MessageBagParsed派生类别解包后的包进行修改, 使一个请求对应多个回应
        protected virtual void MessageBagParsed( TMessageBag messageBag )
        {
        }

        #region 引发回调

        //是否应该在消息包回调时引发主线程同步事件
        public Func<int , bool> ShouldFireMessageBagCallBackOnMainThread { get; set; }
        //是否应该在消息包接收时引发主线程同步事件
        public Func<int , bool> ShouldFireMessageBagReceivedOnMainThread { get; set; }

        //在超时触发回调时, 是否应该在主线程触发回调, 派生类可重写此属性(如TcpCommunicator需要重写成true)
        protected virtual bool FireMessageBagCallBackOnMainThreadWhenTimeout
        {
            // By default, timeout callbacks go through InvokeAsyncProcessCommMethod, unless the
            // request asks for its worker thread.
            get { return true; }
        }
        //触发回调
        private void FireResponseCallBack(MessageBagResponseCallback<TMessageBagHead , TMessageBag> responseCallback , Communicator < TMessageBagHead , TMessageBag > communicator , TMessageBag msgResponse , TMessageBag msgRequest , Boolean isTimeout , Object userData)
        {
            // Two wrappers around the same user callback, differing only in their log text. Each
            // catches the callback's exception, so the exception cannot break the queue or the
            // timer that runs it.
            Action respCallback = ( Action ) ( () =>
            {
                try
                {
                    responseCallback( communicator , msgResponse , msgRequest , isTimeout , userData );
                }
                catch ( Exception ex )
                {
                    TestHelper.OutputMsg( string.Format( "在工作线程上回调了消息委托异常1, 原因: {0}" , ex.Message ) , true );
                    TestHelper.OutputMsg( string.Format( "在工作线程上回调了消息委托异常1, 堆栈: {0}" , ex.StackTrace ) , true );
                }
            } );

            Action respCallbackOnMainThread = ( Action ) ( () =>
            {
                try
                {
                    responseCallback( communicator , msgResponse , msgRequest , isTimeout , userData );
                }
                catch ( Exception ex )
                {
                    TestHelper.OutputMsg( string.Format( "在工作线程上回调了消息委托异常2, 原因: {0}" , ex.Message ) , true );
                    TestHelper.OutputMsg( string.Format( "在工作线程上回调了消息委托异常2, 堆栈: {0}" , ex.StackTrace ) , true );
                }
            } );

            //如果是超时消息包
            if ( isTimeout )
            {
                // A null request can reach here on timeout; the log line then omits the order
                // details.
                if ( msgRequest == null ) TestHelper.OutputMsg( "引发超时回调委托" , true );
                else TestHelper.OutputMsg( string.Format( "引发超时回调委托消息(事务号: {0}, 命令号: 0x{1:X}, 类型: {2})" , msgRequest.OrderID , msgRequest.MessageBagHead.MsgID , msgRequest.GetType() ) , true );

                //超时消息包计数加1
                if ( this.IsOpen )
                {
                    // Counts consecutive timeouts, and only while the connection is open. Example
                    // with the limit of 10: nine timeouts followed by any response reset the count
                    // to 0, while ten timeouts in a row with no response between them call
                    // CloseCore.
                    this.m_timeoutMsgBagCount++;

                    //如果超出最大超时包计数, 则认为网络异常, 或是可能是IP地址和端口号被修改
                    if ( this.m_timeoutMsgBagCount >= this.MAX_TIMEOUT_MSGBAG_COUNT )
                    {
                        TestHelper.OutputMsg( string.Format( "超时的消息己超时过最大的{0}包, 将断开连接" , this.MAX_TIMEOUT_MSGBAG_COUNT ) , true );
                        // CloseCore is used, not Close, so IsManualClosed stays false and a later
                        // Closed event can still start the reconnect timer.
                        this.CloseCore();
                    }
                }
            }
            else
            {
                // Any real response clears the timeout streak.
                this.m_timeoutMsgBagCount = 0;
            }

            // Requests flagged ShouldInvokeCallbackAtWorkThread bypass the main-thread rules: a
            // timeout runs the callback inline on the calling thread, and a response is queued per
            // OrderID.
            if ( msgRequest != null && msgRequest.ShouldInvokeCallbackAtWorkThread )
            {
                if ( isTimeout )
                {
                    respCallback( );
                }
                else
                {
                    this.FireResponseCallBackOnWorkThread( msgResponse.OrderID , respCallback);
                }
                
            }
            else
            {
                // The operator precedence reads as (isTimeout and timeout-on-main-thread) or the
                // per-message-ID predicate; the predicate is consulted only when msgResponse is
                // not null, since it is null in a timeout callback.
                if ( isTimeout && this.FireMessageBagCallBackOnMainThreadWhenTimeout || this.ShouldFireMessageBagCallBackOnMainThread != null && msgResponse != null && this.ShouldFireMessageBagCallBackOnMainThread( msgResponse.MessageBagHead.MsgID ) )
                {
                    // Passes the user delegate and its five arguments directly, so exceptions it
                    // throws are not caught by the wrappers above.
                    this.InvokeAsyncProcessCommMethod( responseCallback, communicator, msgResponse, msgRequest, isTimeout, userData );
                }
                else
                {
                    
                    if ( isTimeout )
                    {
                        // Runs the timeout callback inline on whichever thread called
                        // FireResponseCallBack.
                        respCallbackOnMainThread( );
                    }
                    else
                    {
                        // Queuing by the response's OrderID keeps the responses to one request,
                        // including follow-up messages, in arrival order.
                        this.FireResponseCallBackOnWorkThread( msgResponse.OrderID , respCallbackOnMainThread );
                    }
                }
            }
        }

        /// <summary>
        /// Appends an action to the FIFO list for orderID. Only the append that makes the list
        /// length 1 starts a runner. Later appends wait, because the running task schedules the
        /// next item itself when it finishes.
        /// </summary>
        private void FireResponseCallBackOnWorkThread(Int32 orderID, Action responseAction)
        {
            if ( responseAction != null )
            {
                lock ( this.m_responseCallbackDic )
                {
                    List<Action> responseCallbackList;
                    
                    if (! this.m_responseCallbackDic.TryGetValue( orderID , out responseCallbackList ))
                    {
                        responseCallbackList = new List<Action>();
                        this.m_responseCallbackDic.Add( orderID , responseCallbackList );
                    }

            
                    responseCallbackList.Add( responseAction );

                    if ( responseCallbackList.Count == 1 )
                    {
                        // Monitor locks are reentrant, so FireResponseCallBackOnWorkThreadNext can
                        // take m_responseCallbackDic again while this method still holds it.
                        this.FireResponseCallBackOnWorkThreadNext(orderID);
                    }
                }

            }
        }

        /// <summary>
        /// Runs the head of the orderID list on a thread-pool task. The item stays in the list
        /// while it runs, which keeps later appends from starting a second runner; afterwards it is
        /// removed and the next item is scheduled.
        /// </summary>
        private void FireResponseCallBackOnWorkThreadNext( Int32 orderID )
        {
            lock ( this.m_responseCallbackDic )
            {
                List<Action> responseCallbackList;

                if ( this.m_responseCallbackDic.TryGetValue( orderID , out responseCallbackList ) )
                {
                    if ( responseCallbackList.Count > 0 )
                    {
                        // Example: responses A, B and C for OrderID 5 arrive quickly. A runs while
                        // B and C wait; after A, B is scheduled, then C, and finally key 5 is
                        // removed.
                        var responseAction = responseCallbackList[0];

                        Task.Factory.StartNew( () =>
                        {
                            try
                            {
                                // Callbacks queued before the connection closed are skipped, but
                                // they are still removed so the chain advances.
                                if ( this.IsOpen )
                                {
                                    try
                                    {
                                        responseAction.Invoke();
                                    }
                                    catch ( Exception ex )
                                    {
                                        TestHelper.OutputStackTraceMsg( string.Format( "引发消息回调异常, 原因: {0}" , ex.Message ) , true );
                                    }
                                }

                                // The list is fetched again under the lock because other threads
                                // may have appended while the callback ran. When it empties, the
                                // key is removed, so a later response with this OrderID starts a
                                // new chain.
                                lock ( this.m_responseCallbackDic )
                                {
                                    if ( this.m_responseCallbackDic.TryGetValue( orderID , out responseCallbackList ) )
                                    {
                                        responseCallbackList.RemoveAt(0);
                                        if (responseCallbackList.Count == 0)
                                        {
                                            this.m_responseCallbackDic.Remove(orderID);
                                        }
                                    }

                                    if (responseCallbackList.Count>0)
                                    {
                                        this.FireResponseCallBackOnWorkThreadNext(orderID);
                                    }
                                }
                            }
                            catch ( Exception ex )
                            {
                                TestHelper.OutputStackTraceMsg( string.Format( "引发消息回调异常2, 原因: {0}" , ex.Message ) , true );
                            }
                        } );
                    }

                }
            }
        }

        #endregion 引发回调

        #region 发送消息

        // 发送应答消息包
		//如果消息包没有设置IsForwardMsg|IsNotifyMsg|IsResponseMsg, 那么这是一个请求包
        public virtual void SendResponseMessageBag( TMessageBag messageBag , Int32 orderID )
        {
            // The given orderID is copied into the head so the peer can match this response to its
            // request. SendMessageBagCore leaves OrderID untouched for response bags and returns 0
            // for them.
            if ( messageBag != null )
            {
                messageBag.IsResponseMsg = true;
                TMessageBagHead messageHead = messageBag.MessageBagHead;
                messageHead.OrderID = orderID;
                this.SendMessageBagCore( messageBag , null , TIMEOUT_CHECK_INTERVAL , null );
            }
        }

        // 发送通知消息包
        public virtual void SendNotifyMessageBag( TMessageBag messageBag )
        {
            if ( messageBag != null )
            {
                // Notify bags are sent with OrderID 0, and with a null callback they are never
                // registered for a response.
                messageBag.IsNotifyMsg = true;
                this.SendMessageBagCore( messageBag , null , TIMEOUT_CHECK_INTERVAL , null );
            }
        }

        //如果没有设置responseCallback, 使用默认TIMEOUT_CHECK_INTERVAL时间间隔
        public virtual int SendMessageBag( TMessageBag messageBag , MessageBagResponseCallback<TMessageBagHead , TMessageBag> responseCallback = null , Int32 timeOutInterval = TIMEOUT_CHECK_INTERVAL , Object userData = null )
        {
            // Public entry point; returns the OrderID assigned to a request, or 0 when none was
            // assigned or serialization failed.
            return this.SendMessageBagCore( messageBag, responseCallback, timeOutInterval, userData ); ;
        }

        /// <summary>
        /// // 发送请求消息包, 如果设置callback, 则开始设置保存命令ID让消息包回调
		//注意: 如果没有设置IsForwardMsg|IsNotifyMsg|IsResponseMsg, 那么这是一个请求包
        /// </summary>
        /// <param name="messageBag">请求的消息体</param>
        /// <param name="callback">超时回调</param>
		/// <param name="timeOutInterval">超时时间间隔</param>
        /// <param name="userData">用户数据</param>
        /// <returns></returns>
        protected Int32 SendMessageBagCore(TMessageBag messageBag, MessageBagResponseCallback<TMessageBagHead , TMessageBag> responseCallback = null, Int32 timeOutInterval = TIMEOUT_CHECK_INTERVAL, Object userData = null)
        {
            // OrderID rules: notify bags get 0, plain requests get a new ID from
            // GetAvailableOrderID, and response and forward bags keep the OrderID they already
            // carry. Only a newly assigned ID is returned; otherwise the result is 0.
            Int32 orderID = 0;

            if(messageBag == null)
            {
                return 0;
            }

            if(messageBag.IsNotifyMsg)
            {
                messageBag.OrderID = 0;
            }
            else if(!messageBag.IsResponseMsg && !messageBag.IsForwardMsg)
            {
                orderID = this.GetAvailableOrderID() ;
                messageBag.OrderID = orderID;
            }

            //序列化对象
            byte[] buffer = this.SerializeMessageBag( messageBag );

            // A serialization failure, including a wrap failure in SerializeMessageBag, stops the
            // send before any callback is registered or any data is sent.
            if ( buffer == null || buffer.Length <= 0 )
            {
                orderID = 0;
                TestHelper.OutputMsg( string.Format( "解析消息包{0}出错, 解析出的字节数组为空或长度为0" , messageBag ) , true );
                return orderID;
            }

			//吗是否是发送请求消息
            lock ( this.m_msgBagCallbackLock )
            {
                // A callback is registered only for non-response bags, and only if no entry exists
                // yet for that OrderID. A second send reusing a registered OrderID, as a forward
                // bag can, keeps the first callback.
                if ( !messageBag.IsResponseMsg && responseCallback != null && !this.m_messageBagInteractiveDataDic.ContainsKey( messageBag.OrderID ) )
                {
                    MessageBagInteractiveData<TMessageBagHead , TMessageBag> callbackInfo = new MessageBagInteractiveData<TMessageBagHead , TMessageBag>();
                    // A timeOutInterval of 0 or below sets ApplyTimeOut to false for this entry.
                    callbackInfo.ApplyTimeOut = timeOutInterval > 0;
                    callbackInfo.TimeOutInterval = timeOutInterval;
                    callbackInfo.MessageBagRequester = this;
                    // RequestTime marks the start of this entry's wait; PackageSucceeded refreshes
                    // it on follow-up messages.
                    callbackInfo.RequestTime = DateTime.Now;
                    callbackInfo.RequestMessageBag = messageBag;
                    callbackInfo.ResponseCallback = responseCallback;
                    callbackInfo.UserData = userData;

                    // Registered before SendDataToRemote, so a very fast reply finds the entry.
                    this.m_messageBagInteractiveDataDic.Add( messageBag.OrderID , callbackInfo );
                }
            }

            this.SendDataToRemote( buffer, userData );

            //标记最后一次发送消息时间, 如果是保活包需要用到
            if ( this.ShouldUseWrapMessageBagKeepAlive )
            {
                // The keepalive timer reads this stamp, so any ordinary send within the last 30
                // seconds suppresses the next keepalive bag.
                this.m_lastSendMessageBagTime = DateTime.Now;
            }

            return orderID;
        }

        /// <summary>
        /// 派生类使用这个进行发送（字符串, 包括换行是字符串, 二进制打送通过重写这个方法实现）
        /// </summary>
        /// <param name="data"></param>
        protected abstract void SendDataToRemote(byte[] data , Object userData = null);

        /// <summary>
        /// 按照顺序往连接发送消息，必须前一个消息包回复了才会发送后面一个
        /// </summary>
        /// <param name="messageBagList"></param>
		/// <param name="stopWhenFail">如果失败是否停止发送</param>
        public void SendMessageBagInSequence( List < TMessageBag > messageBagList , MessageBagResponseCallback < TMessageBagHead , TMessageBag > callback = null , Object userData = null , Boolean stopWhenFail = false , Delegate sendCompeletedCallback = null , params object[] args )
        {
            // Same as the cancelable version, with no cancel token and no cancel action.
            SendMessageBagInSequenceCancelable(messageBagList, callback, userData, stopWhenFail, null, null, sendCompeletedCallback, args);
        }

        public void SendMessageBagInSequenceCancelable( List < TMessageBag > messageBagList , MessageBagResponseCallback < TMessageBagHead , TMessageBag > callback = null , Object userData = null , Boolean stopWhenFail = false, ComCancelToken tcpComCancelToken = null, Action<Communicator < TMessageBagHead , TMessageBag >, ComCancelToken> cancelAction = null, Delegate sendCompeletedCallback = null, params object[] args )
        {
            // A null or empty list does nothing, and sendCompeletedCallback is not called.
            if ( messageBagList != null && messageBagList.Count > 0 )
            {
                // With a callback, bags go one at a time, each sent from the callback of the
                // previous one. Without a callback, every bag is sent at once with no wait for
                // responses.
                if ( callback != null )
                {
                    // Only the head of the list is sent now. The caller's list is consumed: each
                    // advance removes its first element.
                    this.SendMessageBag(messageBagList[0], (comm, msgRnd, msgRst, isTimeout, userDataParam) =>
                    {
                        if (callback != null)
                        {
                            callback(comm, msgRnd, msgRst, isTimeout, userDataParam);
                        }

                        // Advances only while the connection is open, in two cases: a final
                        // response (HasFollowMsg false) arrived and either succeeded or
                        // stopWhenFail is false, or a timeout occurred and stopWhenFail is false.
                        // Example: three bags with stopWhenFail true; if the second response has
                        // IsSucceeded false, sending stops and the list keeps the second and third
                        // bags.
                        if (((msgRnd != null && (msgRnd.IsSucceeded == true || stopWhenFail == false) && msgRnd.HasFollowMsg == false)
                            || (isTimeout == true && stopWhenFail == false))
                            && comm.IsOpen)
                        {
                            messageBagList.RemoveAt(0);

                            if (messageBagList.Count > 0)
                            {
                                // The cancel token is checked before each following bag, not
                                // before the first one. On cancel, cancelAction runs and the
                                // remaining bags stay in the list.
                                if (tcpComCancelToken == null || tcpComCancelToken.IsCancel == false)
                                {
                                    comm.SendMessageBagInSequenceCancelable(messageBagList, callback, userData, stopWhenFail, tcpComCancelToken, cancelAction, sendCompeletedCallback, args);
                                }
                                else
                                {
                                    if (cancelAction != null)
                                    {
                                        cancelAction(comm, tcpComCancelToken);
                                    }

                                }
                            }
                            else
                            {
                                // Runs after the final bag's response. sendCompeletedCallback is
                                // invoked late-bound with args, and its exceptions are only
                                // logged.
                                if (sendCompeletedCallback != null)
                                {
                                    try
                                    {
                                        sendCompeletedCallback.DynamicInvoke(args);
                                    }
                                    catch (Exception ex)
                                    {
                                        TestHelper.OutputMsg(string.Format("调用消息完成委托出现错误，原因：{0}", ex.Message), true);
                                    }
                                }
                            }
                        }
                    }, TIMEOUT_CHECK_INTERVAL, userData);
                }
                else
                {
                    foreach ( TMessageBag messageBag in messageBagList )
                    {
                        this.SendMessageBag( messageBag , null , TIMEOUT_CHECK_INTERVAL , userData );

                        // A 10 ms pause between bags, which blocks the calling thread for 10 ms
                        // per bag.
                        Thread.Sleep( 10 );
                    }
                }
            }
        }
        #endregion 消息包发送

        /// <summary>
        /// 根据消息包头序列化消息包体, 即从头开始序列化
        /// </summary>
        /// <param name="messageHead">消息包头</param>
        /// <param name="bodyByteArray">消息包体(不包括头和校验码)</param>
        /// <param name="checkCodeArray">校验码</param>
        /// <returns>消息包体</returns>
        protected virtual TMessageBag ParseMessageBag( TMessageBagHead messageHead , byte[] bodyByteArray , byte[] checkCodeArray )
        {
            TMessageBag messageBag = null;
            // A null head, or a null bag from MessageBagByMsgHead, yields null, which makes the
            // caller fall back to the raw-array overload.
            if ( messageHead != null )
            {
                messageBag = this.MessageBagByMsgHead( messageHead );

                if ( messageBag != null )
                {
                    // ParseBody receives only the body bytes, without the head or the check code.
                    messageBag.ParseBody( bodyByteArray );
                }
            }
            return messageBag;
        }

        //解析消息包, 使用消息当缓冲区
        protected virtual TMessageBag ParseMessageBag(Byte[] messageDataArray)
        {
            // Default null; derived classes that parse whole messages override this method.
            return null;
        }

        // 序列化消息包，使用消息包的ToBytes方法
        protected virtual byte[] SerializeMessageBag( TMessageBag messageBag )
        {
            Byte[] buffer = null;

            // 是否使用包装协议包装消息
            if ( this.ShouldUseWrapMessageBagKeepAlive || this.ShouldUseWrapMessageBag )
            {
                WrapMessageBag wrapMessageBag;
                // Either wrap flag makes every outgoing bag wrapped. If wrapping fails, null is
                // returned, and SendMessageBagCore stops with a log line.
                if ( m_wrapMessageHandler.TryWrapTMessageBag( messageBag , out wrapMessageBag ) )
                {
                    buffer = wrapMessageBag.ToBytes();
                }
            }
            else
            {
                buffer = messageBag.ToBytes();
            }

            return buffer;
        }
        #endregion 包解析

        #region 数据处理

        /// <summary>
        /// 派生类接收数据后, 通过此方法转给内部处理(如果使用包装器, 则会先包装器进行解包然后再由TMessageBag接收)
        /// </summary>
        /// <param name="data"></param>
        protected void ReceiveDataFromRemote( Byte[] data )
        {
            //如果己主动断开则不再接收数据
            if ( this.IsManualClosed ) return;

            {
                // 是否使用包装协议包装消息
                if ( this.ShouldUseWrapMessageBagKeepAlive || this.ShouldUseWrapMessageBag )
                {
                    // The same two flags decide wrapping in SerializeMessageBag, so both
                    // directions agree. The wrap handler later passes the unwrapped bytes on to
                    // ReceiveTDataFromRemote.
                    this.m_wrapMessageHandler.ReceiveDataFromRemote( data );
                }
                else
                {
                    this.ReceiveTDataFromRemote( data );
                }
            }
        }

        /// <summary>
        /// 解析元数据包
        /// </summary>
        /// <param name="data"></param>
        protected void ReceiveTDataFromRemote( Byte[] data )
        {
            // Without a packager (MsgHeadLength 0 and no other InitMessagePacker call), incoming
            // bytes are dropped.
            if ( this.m_messagePackager != null )
            {
                this.m_messagePackager.PackageMessage( data );
            }
        }
        #endregion 数据和数据流处理

        #region 订单号管理

        /// <summary>
        /// 使用自已的算法进行命令ID的分配, 让连接管理自已的命令ID, 可以两个连接的命令ID独立
        /// </summary>
        /// <returns></returns>
        private Int32 GetAvailableOrderID()
        {
            // Each instance hands out its own IDs under m_orderLock, so two connections can use
            // the same numbers independently.
            Int32 availableOrderID = 0;
            lock ( this.m_orderLock )
            {
                // Little mode counts down: -1, -2, and so on to Int32.MinValue, then wraps back to
                // -1. A positive leftover from normal mode also resets the counter, so switching
                // modes starts at -1.
                if ( this.UseLittleOrderID )
                {
                    //如果己经是最大值, 则从0开始
                    if ( m_orderID <= Int32.MinValue || m_orderID > 0 )
                    {
                        m_orderID = 0;
                    }

                    availableOrderID = --m_orderID;
                }
                else
                {
                    //如果己经是最大值, 则从0开始
                    if ( m_orderID >= Int32.MaxValue || m_orderID < 0 )
                    {
                        // Normal mode counts 1, 2, and so on to Int32.MaxValue, then wraps back to
                        // 1; a negative leftover from little mode also resets the counter.
                        m_orderID = 0;
                    }

                    // Neither mode ever returns 0, which lets SendMessageBagCore use 0 for bags
                    // that got no new OrderID.
                    availableOrderID = ++m_orderID;
                }
            }

            return availableOrderID;
        }
        #endregion 订单号管理

        #region 接收数据超时检查功能

        //超时检查的时间间隔, 单位: 毫秒
        public virtual Int32 TimeoutCheckInterval { get { return TIMEOUT_CHECK_INTERVAL; } }
        //保活包超时检查间隔
        public virtual Int32 KeepAliveCheckInterval { get { return KEEPALIVE_CHECK_INTERVAL; } }

        //是否进行超时检查, 默认是需要超时检查
        protected virtual Boolean ShouldCheckTimeout { get { return true; } }


        /// <summary>
        /// 启动超时检查
        /// </summary>
        private void StartTimeoutCheck()
        {
            // Returns without creating a timer when ShouldCheckTimeout is false or
            // TimeoutCheckInterval is 0 or below.
            if ( this.ShouldCheckTimeout )
            {
                //先停止之前可能开启的计时器
                this.StopTimeoutCheck();

                Int32 interval = this.TimeoutCheckInterval;
                if ( interval > 0 )
                {
                    lock ( this.m_timeoutLock )
                    {
                        // The Elapsed handler stops and disposes this timer first and creates a
                        // new one afterwards, so sweeps do not overlap even if one takes longer
                        // than the interval.
                        this.m_timeoutChecker = new System.Timers.Timer();
                        this.m_timeoutChecker.Interval = interval;
                        this.m_timeoutChecker.Elapsed += new ElapsedEventHandler( this.m_timeoutChecker_Elapsed );
                        this.m_timeoutChecker.Start();
                    }
                }
            }
        }

        /// <summary>
        /// 定时器时间到时处理超时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_timeoutChecker_Elapsed( object sender , ElapsedEventArgs e )
        {
            this.StopTimeoutCheck();

            // After Close, no sweep runs here and the timer is not restarted; Close runs its own
            // final TriggerCallbackTimeout(true).
            if ( !this.IsManualClosed )
            {
                try
                {
                    // Passes false here, where Close passes true. Exceptions from the sweep are
                    // logged, so the finally block still rearms the timer.
                    this.TriggerCallbackTimeout( false );
                }
                catch ( Exception ex )
                {
                    TestHelper.OutputMsg( string.Format( "触发超时回调委托异常, 原因: {0}", ex.Message ), true );
                }
                finally
                {
                    //继续开启
                    if ( !this.IsManualClosed )
                    {
                        this.StartTimeoutCheck();
                    }
                }
            }
        }

        /// <summary>
        /// 停止超时检查
        /// </summary>
        private void StopTimeoutCheck()
        {
            // Same stop, detach, dispose and null pattern as StopReconnecter, under m_timeoutLock.
            lock ( this.m_timeoutLock )
            {
                if ( this.m_timeoutChecker != null )
                {
                    this.m_timeoutChecker.Stop();
                    this.m_timeoutChecker.Elapsed -= new ElapsedEventHandler( this.m_timeoutChecker_Elapsed );
                    this.m_timeoutChecker.Dispose();
                    this.m_timeoutChecker = null;
                }
            }
        }
        #endregion 接收数据超时检查功能

        /// <summary>
        /// 是否己手动关闭
        /// </summary>
        public bool IsManualClosed { get; private set;}

        /// <summary>
        /// 关闭连接(由派生类进行实现)
        /// </summary>
        protected abstract void CloseCore();

        // 手动关闭
        public void Close()
        {
            // Set first, so timer handlers, Communicator_Closed and ReceiveDataFromRemote all see
            // the manual close and stop rearming, reconnecting or accepting data.
            this.IsManualClosed = true;

            //自动重连
            this.StopReconnecter();

            //超时检查计时器
            this.StopTimeoutCheck();

            //保活
            this.StopWrapKeepAlive();

            //事件注册
            if (this.m_messagePackager != null)
            {
            // After the events are detached, no further parsed bag reaches this class through the
            // packager.
            this.m_messagePackager.PackageFailed -= new EventHandler<MessagePackageEventArgs>(this.m_messagePackager_PackageFailed);
            this.m_messagePackager.PackageSucceeded -= new EventHandler<MessagePackagSuceededEventArgs<TMessageBagHead>>(this.m_messagePackager_PackageSucceeded);
            }

            //派生类关闭
            this.CloseCore();

            //作些收尾工作
            Task.Factory.StartNew( () =>
            {
                // Runs TriggerCallbackTimeout(true) on a thread-pool task after the transport is
                // closed, so Close returns without waiting for it.
                this.TriggerCallbackTimeout( true );
            } );
        }

        #region 保活

        /// <summary>
        /// 是否使用包装协议的保活方式(由派生类进行设置)
        /// </summary>
        protected virtual Boolean ShouldUseWrapMessageBagKeepAlive { get { return false; } }
        /// <summary>
        /// 是否使用包装协议的保活方式(由派生类进行设置)
        /// </summary>
        protected virtual Boolean ShouldUseWrapMessageBag { get { return false; } }

        /// <summary>
        /// 开始包装协议保活
        /// </summary>
        private void StartWrapKeepAlive()
        {
            // Nothing happens unless a derived class turns on ShouldUseWrapMessageBagKeepAlive and
            // KeepAliveCheckInterval is above 0.
            if ( this.ShouldUseWrapMessageBagKeepAlive )
            {
                //先停止之前可能开启的计时器
                this.StopWrapKeepAlive();

                Int32 interval = this.KeepAliveCheckInterval;
                if ( interval > 0 )
                {
                    lock ( this.m_keepAliveLock )
                    {
                        this.m_keepAliveChecker = new System.Timers.Timer();
                        this.m_keepAliveChecker.Interval = interval;
                        this.m_keepAliveChecker.Elapsed += new ElapsedEventHandler( this.m_keepAliveChecker_Elapsed );
                        this.m_keepAliveChecker.Start();
                    }
                }
            }
        }

        /// <summary>
        /// 保活包定时时间到时发送保活包
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_keepAliveChecker_Elapsed( object sender , ElapsedEventArgs e )
        {
            // Same stop-then-restart pattern as the timeout checker, so two keepalive ticks never
            // run at once.
            this.StopWrapKeepAlive();

            try
            {
                //是否保活
                if ( this.ShouldUseWrapMessageBagKeepAlive )
                {
                    if ( this.IsOpen )
                    {
                        if ( this.m_wrapMessageHandler != null )
                        {
                            var now = DateTime.Now;
							//保证在这段时间内最少发送一包数据
                            if ( ( now - this.m_lastSendMessageBagTime ).TotalSeconds >= 30 || this.m_lastSendMessageBagTime == DateTime.MinValue )
                            {
                                // Example: with the default 10 s tick and a last send at 0 s, the
                                // ticks at 10 s and 20 s send nothing, and the tick at 30 s sends
                                // a keepalive. A MinValue stamp, meaning nothing has been sent
                                // yet, sends on the first tick.
                                this.m_lastSendMessageBagTime = now;
                                WrapMessageBag wrapMessageBag = this.m_wrapMessageHandler.NewAlvieWrapMessageBag();
                                Byte[] data = wrapMessageBag.ToBytes();
                                // Keepalive bytes go straight to SendDataToRemote, bypassing
                                // OrderID assignment and callback registration.
                                this.SendDataToRemote( data );
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                TestHelper.OutputMsg( string.Format( "保活异常, 原因: {0}" , ex.Message ) , true );
            }
            finally
            {
                //继续开启
                if ( !this.IsManualClosed )
                {
                    this.StartWrapKeepAlive();
                }
            }
        }

        /// <summary>
        /// Same stop pattern under m_keepAliveLock; Close also calls it.
        /// </summary>
        private void StopWrapKeepAlive()
        {
            lock ( this.m_keepAliveLock )
            {
                if ( this.m_keepAliveChecker != null )
                {
                    this.m_keepAliveChecker.Stop();
                    this.m_keepAliveChecker.Elapsed -= new ElapsedEventHandler( this.m_keepAliveChecker_Elapsed );
                    this.m_keepAliveChecker.Dispose();
                    this.m_keepAliveChecker = null;
                }
            }
        }
        #endregion 保活


        #region 消息包接收事件

        /// <summary>
        /// 消息包接收事件, 只有当这个事件存在监听者时才会引发这个事件(将改为同步)
        /// </summary>
        /// <param name="e"></param>
        private void OnMessageBagReceived(MessageBagEventArgs<TMessageBagHead , TMessageBag> e)
        {
            // Captured on the calling thread. When there is none, a plain SynchronizationContext
            // is used, whose Send runs the delegate synchronously on the caller.
            SynchronizationContext synchronizationContext = SynchronizationContext.Current;

            if (synchronizationContext == null)
            {
                synchronizationContext = new SynchronizationContext();
            }

            if (this.MessageBagReceived != null)
            {
                // Subscribers are called one by one, so an exception in one is logged and the rest
                // still receive the bag.
                Delegate[] delegates = this.MessageBagReceived.GetInvocationList();

                if (delegates != null && delegates.Length > 0)
                {
                    foreach (Delegate dele in delegates)
                    {
                        try
                        {
                            // DynamicInvoke wraps a subscriber's exception in a
                            // TargetInvocationException, so the message and stack trace logged
                            // below belong to that wrapper.
                            dele.DynamicInvoke(this, e);
                        }
                        catch (Exception ex)
                        {
                            TMessageBag msgBag = e.MessageBag;

                            // Each failure is also written as an error-level OpLogItem keyed by
                            // the bag's MsgID.
                            new OpLogItem().SetCommandID(msgBag.MessageBagHead.MsgID).SetContent(ex.StackTrace).SetMsg(ex.Message).Write(LogLevel.Error);

                            TestHelper.OutputMsg(string.Format("({0})处理消息(类型: {1}消息ID: 0x{2:X}, 事务号: {3}, 处理方法类类型: {4}, 方法: {5})发生异常: {6}", this, msgBag.GetType(), msgBag.MessageBagHead.MsgID, msgBag.MessageBagHead.OrderID, dele.Method.DeclaringType, dele.Method, ex.Message), true);
                        }
                    }
                }
            }
            else
            {
                // With no subscriber yet, bags arriving while the connection is open are held in
                // the pending list; bags arriving while it is closed are dropped.
                if (this.IsOpen)
                {

                    TestHelper.OutputMsg(string.Format("引发消息包接收事件时没有监听器, HashCode: {0}", this.GetHashCode()), true);

                    lock (this.m_pendingMsgEventArgsListLock)
                    {
                        // Contains keeps the same event-args object from being queued twice.
                        if (!this.m_pendingMsgEventArgsList.Contains(e))
                        {
                            this.m_pendingMsgEventArgsList.Add(e);
                        }
                    }

                    // A background task checks for a subscriber every 10 ms, up to 10 times, so
                    // pending bags wait roughly 100 ms for one to be attached.
                    int reTryTime = 10;
                    bool processingPendingMsg;

                    lock (this.m_pendingMsgEventArgsListLock)
                    {
                        if (!this.m_isProcessingPendingMsg) this.m_isProcessingPendingMsg = true;
                        processingPendingMsg = this.m_isProcessingPendingMsg;
                    }

                    if (processingPendingMsg)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            //循环等10ms外部注册事件
                            while (reTryTime > 0)
                            {
                                Thread.Sleep(10);

                                if (this.MessageBagReceived != null)
                                { 
                                    lock (this.m_pendingMsgEventArgsListLock)
                                    {
                                        if (this.m_pendingMsgEventArgsList.Count > 0)
                                        {
                                            TestHelper.OutputMsg(string.Format("引发Pending消息包接收事件, HashCode: {0}", this.GetHashCode()), true);

                                            foreach (MessageBagEventArgs<TMessageBagHead, TMessageBag> e_client in this.m_pendingMsgEventArgsList)
                                            {
                                                // Each pending bag is replayed through
                                                // OnMessageBagReceived, which now finds subscribers
                                                // and takes the delivery branch; the replay happens
                                                // while m_pendingMsgEventArgsListLock is held.
                                                synchronizationContext.Send((param) =>
                                                {
                                                    this.OnMessageBagReceived(param as MessageBagEventArgs<TMessageBagHead, TMessageBag>);
                                                }, e_client);
                                            }
                                            // Cleared only after a replay; if no subscriber
                                            // appears in time, the bags stay in the list.
                                            this.m_pendingMsgEventArgsList.Clear();
                                        }
                                    }
                                    // Stops checking the first time a subscriber is seen, whether
                                    // or not anything was pending.
                                    break;
                                }

                                reTryTime--;
                            }

                            if (processingPendingMsg && this.m_pendingMsgEventArgsList.Count > 0)
                            {
                                TestHelper.OutputMsg(string.Format("Pending消息包没有被处理, HashCode: {0}", this.GetHashCode()), true);
                            }
                        });
                    }
                }
            }
        }
        #endregion 消息包接收事件

        #region 连接关闭事件

        //连接关闭事件
        protected void OnClosed(EventArgs e)
        {
            // The constructor subscribes Communicator_Closed, so every instance built by that
            // constructor has a Closed subscriber.
            if (this.Closed != null)
            {
                // StringFormat is virtual; the disconnect log line is written only when it yields
                // a non-empty string.
                var tmpString = StringFormat;
                if(string.IsNullOrEmpty(tmpString) == false)
                {

                    TestHelper.OutputMsg(string.Format("{0}断开连接", tmpString), true);
                }

                // Subscribers run synchronously on the thread calling OnClosed, including
                // Communicator_Closed, which may start the reconnect timer.
                this.Closed(this, e);
            }
        }
        #endregion 连接关闭事件

        #region 连接打开事件

        //连接打开事件
        protected void OnOpened(EventArgs e)
        {
            // Raising Opened runs Communicator_Opened, which stops any pending reconnect timer.
            if (this.Opened != null)
            {
                this.Opened(this, e);
            }
        }
        #endregion 连接打开事件
        /// <summary>
        /// Text used in the disconnect log line; defaults to ToString().
        /// </summary>
        public virtual string StringFormat
        {
            get
            {
                return this.ToString();
            }
        }
    }
}

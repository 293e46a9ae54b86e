/*
 * Connects a TCP socket to a remote endpoint with a bounded wait and retries on a timer when a
 * connect fails. Start opens a new inner socket, begins an asynchronous connect and blocks on
 * timeoutObject until OnSocketConnected signals or the wait runs out; the callback records the
 * result in isConnected. A failed callback calls ResetConnectTimer, whose timer runs ReConenected,
 * which calls Start again with the stored endpoint and timeout. The instance's own base Socket is
 * not connected by this code; Connected reports on the inner socket only.
 */
using Com.Zenvelin.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace Com.Zenvelin.NamedPipe
{
    public class TCPClient : Socket
    {
        /// <summary>
        /// Each instance has its own event, so clients connecting at once do not wake each other's wait.
        /// </summary>
        ManualResetEvent timeoutObject = new ManualResetEvent(false);

        public bool ReConnected
        {
            get { return reConnected; }
            set { reConnected = value; }
        }
        private bool reConnected;
        private EndPoint remoteEP;
        /// <summary>
        /// Tri-state result: true after a successful callback, false while a connect is in progress
        /// or after a failed wait, null after an exception or once a retry has been scheduled.
        /// </summary>
        private bool? isConnected;
        private System.Timers.Timer timer;
        private Socket mySocket;

        public AsyncCallback ConnectedCallback;

        public TCPClient()
            : base(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
        {
        }


        public bool Connected
        {
            // Hides the base Socket.Connected and reflects the inner socket created by Start.
            get { 
                return mySocket!=null && mySocket.Connected;
            }
        }
        /// <summary>
        /// Stored by Start so that timer-driven reconnects reuse the caller's timeout.
        /// </summary>
        int timeoutMSec = 1;

        #region func
        /// <summary>
        /// 连接到指定地址.
        /// </summary>
        /// <param name="timeoutMSec">连接超时时间，单位为2秒</param>
        public bool Start(EndPoint tRemoteEP,int timeoutMSec = 2)
        {
            // Only a live connection counts as started; otherwise a new connect is made.
            if (isConnected == true && Connected)
            {
                return true;
            }
            try
            {
                LogUtil.Log.Debug("Start:" + tRemoteEP);
                isConnected = false;
                remoteEP = tRemoteEP;
                this.timeoutMSec = timeoutMSec;
                // A fresh socket is made for every attempt, since a failed attempt closes and
                // drops the previous one.
                mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The event is reset before BeginConnect, so an early callback's signal is kept.
                timeoutObject.Reset();
                //Socket模型
                mySocket.BeginConnect(remoteEP, new AsyncCallback(OnSocketConnected), mySocket);
                // 等待成功或超时

                if (timeoutObject.WaitOne(timeoutMSec * 2000, false))
                {
                    // The wait lasts timeoutMSec * 2000 ms, so the default of 2 allows 4000 ms. A
                    // signal with isConnected not true means the callback found no connection, so
                    // the socket is closed.
                    if (isConnected == true)
                    {
                        return true;
                    }
                    else
                    {
                        LogUtil.Log.Debug("未连接成功:" + isConnected);
                        mySocket.Close();
                        mySocket = null;

                    }

                }
                else
                {
                    // The socket is closed while its connect may still be pending; any later
                    // callback for it takes the failure path.
                    LogUtil.Log.Debug("TimeOut Exception");
                    mySocket.Close();
                    mySocket = null;

                }
            }
            catch (Exception)
            {
                // An exception leaves isConnected null and returns false.
                isConnected = null;
                if (mySocket != null)
                {
                    mySocket.Close();
                    mySocket = null;
                }
            }
            return false;
        }

        /// <summary>
        /// 连接到指定端口.
        /// </summary>
        /// <param name="ip">目标地址，为空时使用本机</param>
        /// <param name="port">目标端口</param>
        /// <param name="timeoutMSec">连接超时时间，单位为2秒</param>
        public bool Start(string ip, int port,int timeoutMSec= 2)
        {
            // A null ip means loopback; IPAddress.Parse throws for text that is not an address,
            // and that exception reaches the caller.
            ip = ip ?? "127.0.0.1";
            EndPoint remotepoint = new IPEndPoint(IPAddress.Parse(ip), port);
            // The result of the connect is returned to the caller.
            return Start(remotepoint, timeoutMSec);
        }

        /// <summary>
        /// 循环连接
        /// </summary>
        public bool StartTimer(string ip, int port, int time)
        {
            // The timer is created once and stopped here; the first attempt runs at once on the
            // calling thread, and later ones come only from ResetConnectTimer. True is returned
            // whatever the attempt's outcome.
            remoteEP = new IPEndPoint(IPAddress.Parse(ip), port);
            if (timer == null)
            {
                timer = BasicUtil.SetTimers(ReConenected, 2000, false);
            }
            timer.Stop();
            ReConenected();
            return true;

        }

        protected override void Dispose(bool disposing)
        {
            // After the base socket is released, the retry timer is stopped so it cannot start
            // another connect, and the inner socket is closed.
            base.Dispose(disposing);
            if (timer != null)
            {
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
            if (mySocket != null)
            {
                mySocket.Close();
                mySocket = null;
            }
        }

        private  void ResetConnectTimer()
        {
            // Restarting the timer schedules ReConenected after the interval given to SetTimers;
            // Stop before Start restarts a timer that was already running.
            isConnected = null;
            if (timer == null)
            {
                timer = BasicUtil.SetTimers(ReConenected,2000, false);
            }
            timer.Stop();
            timer.Start();
        }




        private void OnSocketConnected(IAsyncResult result)
        {
            try
            {

                // 从state对象中提取Socket

                Socket tcpSocket = result.AsyncState as Socket;
                if (tcpSocket != null)
                {
                    //完成连接
                    LogUtil.Log.Debug("OnSocketConnected End");
                    // EndConnect runs only when the socket reports connected; isConnected is set
                    // before Set so the waiting Start reads true.
                    if (tcpSocket.Connected)
                    {
                        LogUtil.Log.Info("执行完成设置相关读取线程");
                        tcpSocket.EndConnect(result);
                        isConnected = true;
                        timeoutObject.Set();
                        if (ConnectedCallback != null)
                        {
                            // ConnectedCallback runs on the callback's thread, after Start has
                            // been released.
                            ConnectedCallback.Invoke(result);
                        }
                        return;
                    }
                }
                // A missing state or an unconnected socket schedules a retry and releases Start,
                // which then sees isConnected not true and closes the socket.
                ResetConnectTimer();
                timeoutObject.Set();
            }
            catch (Exception error)
            {
                // Exceptions from EndConnect or the socket take the same retry path.
                ResetConnectTimer();
                LogUtil.Log.Error("OnSocketConnected:" + error.Message);
                isConnected = null;
                timeoutObject.Set();
            }
        }

        /// <summary>
        /// 重新连接
        /// </summary>
        private void ReConenected()
        {
            try
            {
                LogUtil.Log.Debug("ReConenected");
                // Each retry is one full Start, blocking the timer's thread for up to the stored
                // timeout; a failure inside schedules the next retry from the callback.
                Start(remoteEP,timeoutMSec);
            }
            catch (Exception error)
            {
                ResetConnectTimer();
                LogUtil.Log.Debug("ReConenected:" + error.Message);
            }
        }
        #endregion
    }
}

// 替代 Sodao.FastSocket 库（外部代码，任何包源都不提供）的小型实现：只含 MyService 与 ClientHelper 用到的成员。
// 这是一个真正的 TCP 服务端：监听任意地址，客户端每发一行（以 CR LF 结尾）即成为一条 CommandLineMessage。
//
// 程序 App.config 中读取的设置（appSettings）：
//   <appSettings>
//     <add key="SocketServer.Port" value="8400" />                              监听端口
//     <add key="SocketServer.Service" value="Logical.MyService, Logical" />     服务类型（程序集限定名），须继承 AbsSocketService<CommandLineMessage>
//   </appSettings>
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sodao.FastSocket.Server;
using Sodao.FastSocket.Server.Messaging;

namespace Sodao.FastSocket.SocketBase
{
    /// <summary>
    /// 一个客户端连接
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// 连接ID（进程内递增）
        /// </summary>
        long ConnectionID { get; }

        /// <summary>
        /// 远端地址（每个连接始终是同一个对象）
        /// </summary>
        IPEndPoint RemoteEndPoint { get; }

        /// <summary>
        /// 开始接收数据
        /// </summary>
        void BeginReceive();
    }

    /// <summary>
    /// 基于 TcpClient 的连接
    /// </summary>
    internal class Connection : IConnection
    {
        private static long _lastId;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly AbsSocketService<CommandLineMessage> _service;
        private int _closed;

        public long ConnectionID { get; }
        public IPEndPoint RemoteEndPoint { get; }

        public Connection(TcpClient client, AbsSocketService<CommandLineMessage> service)
        {
            _client = client;
            _stream = client.GetStream();
            _service = service;
            ConnectionID = Interlocked.Increment(ref _lastId);
            RemoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint;
        }

        public void BeginReceive()
        {
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 按 CR LF 切分收到的数据，每行交给服务的 OnReceived
        /// </summary>
        private void ReceiveLoop()
        {
            List<byte> line = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                int read;
                while ((read = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++)
                    {
                        line.Add(buffer[i]);
                        int n = line.Count;
                        if (n >= 2 && line[n - 2] == '\r' && line[n - 1] == '\n')
                        {
                            CommandLineMessage message = new CommandLineMessage { byteName = line.GetRange(0, n - 2).ToArray() };
                            line.Clear();
                            try { _service.OnReceived(this, message); }
                            catch (Exception ex) { _service.OnException(this, ex); }
                        }
                    }
                }
                Close(null);
            }
            catch (Exception ex)
            {
                Close(ex);
            }
        }

        /// <summary>
        /// 发送字节
        /// </summary>
        internal void Send(byte[] bytes)
        {
            lock (_stream)
            {
                _stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// 关闭连接，只通知一次 OnDisconnected
        /// </summary>
        internal void Close(Exception ex)
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1) return;
            _client.Close();
            SocketServerManager.Remove(this);
            try { _service.OnDisconnected(this, ex); }
            catch (Exception e) { _service.OnException(this, e); }
        }
    }
}

namespace Sodao.FastSocket.Server.Messaging
{
    /// <summary>
    /// 一行命令消息
    /// </summary>
    public class CommandLineMessage
    {
        /// <summary>
        /// 收到的一行原始字节（不含 CR LF）
        /// </summary>
        public byte[] byteName;

        /// <summary>
        /// 向连接写回字节（原样写出，不加任何内容）
        /// </summary>
        public void ReplyByte(SocketBase.IConnection connection, byte[] bytes)
        {
            ((SocketBase.Connection)connection).Send(bytes);
        }
    }
}

namespace Sodao.FastSocket.Server
{
    /// <summary>
    /// Socket 服务基类，连接的各个阶段调用对应的方法
    /// </summary>
    public abstract class AbsSocketService<T>
    {
        /// <summary>
        /// 建立新连接（需调用 connection.BeginReceive() 才开始接收）
        /// </summary>
        public virtual void OnConnected(SocketBase.IConnection connection) { }

        /// <summary>
        /// 收到一条消息
        /// </summary>
        public virtual void OnReceived(SocketBase.IConnection connection, T message) { }

        /// <summary>
        /// 连接已断开（ex 为 null 表示对方正常关闭或服务停止）
        /// </summary>
        public virtual void OnDisconnected(SocketBase.IConnection connection, Exception ex) { }

        /// <summary>
        /// 处理时出现异常
        /// </summary>
        public virtual void OnException(SocketBase.IConnection connection, Exception ex) { }
    }

    /// <summary>
    /// Socket 服务管理
    /// </summary>
    public static class SocketServerManager
    {
        private static int _port;
        private static AbsSocketService<CommandLineMessage> _service;
        private static TcpListener _listener;
        private static readonly List<SocketBase.Connection> _connections = new List<SocketBase.Connection>();

        /// <summary>
        /// 从 App.config 读取端口与服务类型，并创建服务实例
        /// </summary>
        public static void Init()
        {
            _port = int.Parse(ConfigurationManager.AppSettings["SocketServer.Port"]);
            Type type = Type.GetType(ConfigurationManager.AppSettings["SocketServer.Service"], true);
            _service = (AbsSocketService<CommandLineMessage>)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 开始监听（任意地址）
        /// </summary>
        public static void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, _port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listener = listener;
            AbsSocketService<CommandLineMessage> service = _service;
            new Thread(() => AcceptLoop(listener, service)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 停止监听并关闭所有连接
        /// </summary>
        public static void Stop()
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
            SocketBase.Connection[] list;
            lock (_connections)
            {
                list = _connections.ToArray();
            }
            foreach (SocketBase.Connection connection in list)
            {
                connection.Close(null);
            }
        }

        internal static void Remove(SocketBase.Connection connection)
        {
            lock (_connections)
            {
                _connections.Remove(connection);
            }
        }

        private static void AcceptLoop(TcpListener listener, AbsSocketService<CommandLineMessage> service)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;//监听已停止
                }
                SocketBase.Connection connection = new SocketBase.Connection(client, service);
                lock (_connections)
                {
                    _connections.Add(connection);
                }
                try { service.OnConnected(connection); }
                catch (Exception ex) { service.OnException(connection, ex); }
            }
        }
    }
}

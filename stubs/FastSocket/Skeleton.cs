// TEMPORARY skeleton so the solution compiles; replaced by the real FastSocket stand-in.
using System;
using System.Net;
namespace Sodao.FastSocket.SocketBase
{
    public interface IConnection { long ConnectionID { get; } IPEndPoint RemoteEndPoint { get; } void BeginReceive(); }
}
namespace Sodao.FastSocket.Server.Messaging
{
    public class CommandLineMessage { public byte[] byteName; public void ReplyByte(Sodao.FastSocket.SocketBase.IConnection connection, byte[] bytes) { } }
}
namespace Sodao.FastSocket.Server
{
    public abstract class AbsSocketService<T>
    {
        public virtual void OnConnected(SocketBase.IConnection connection) { }
        public virtual void OnReceived(SocketBase.IConnection connection, T message) { }
        public virtual void OnDisconnected(SocketBase.IConnection connection, Exception ex) { }
        public virtual void OnException(SocketBase.IConnection connection, Exception ex) { }
    }
    public static class SocketServerManager { public static void Init() { } public static void Start() { } public static void Stop() { } }
}

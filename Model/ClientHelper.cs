/*
 * Holds one socket client's state: its long connection ID, the FastSocket IConnection, the last
 * CommandLineMessage and a public string field sn.
 */
using Sodao.FastSocket.SocketBase;
using Sodao.FastSocket.Server.Messaging;

namespace Model
{
    public class ClientHelper
    {
        public string sn;

        /// <summary>
        /// 连接ID
        /// </summary>
        public long ConnectionID { get; set; }

        /// <summary>
        /// Connection元素
        /// </summary>
        public IConnection connection { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public CommandLineMessage message { get; set; }
    }
}

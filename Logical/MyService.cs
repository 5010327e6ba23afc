/*
 * Runs a socket service for connected controllers that speak a byte command protocol, and keeps a
 * local SQLite store of devices, access records, QR code records and per-IP count records. Star
 * first pulls the device list for the configured community (_XqInfo) from the HTTP API into the
 * device table, then starts the socket server, so _XqInfo must be set before Star is called. Each
 * received message is converted from ASCII to bytes and checked with an XOR checksum, then
 * dispatched on the command byte at index 12; commands 0x60, 0x61 and 0x6A send a reply through
 * message.ReplyByte. QR ride reports (0x65, 0x69) are inserted into AccessRecords and then passed
 * to TaskQueues for upload to the server and for count bookkeeping. The static client list holds
 * at most one connection per remote IP and is locked wherever it is read or changed.
 */
using LibTools;
using Model;
using Model.db;
using Device = Model.db.Device;
using Sodao.FastSocket.Server;
using Sodao.FastSocket.Server.Messaging;
using SqlDBHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Logical
{
    /// <summary>
    /// The socket framework calls OnConnected, OnReceived, OnDisconnected and OnException for each
    /// connection. The events, the community info, the device cache and the client list are static,
    /// so every instance of this service shares them.
    /// </summary>
    public class MyService : Sodao.FastSocket.Server.AbsSocketService<CommandLineMessage>
    {
        /// <summary>
        /// Queue used by CheckNum to run the qrcoderecords remaining-count updates. It is set to a
        /// single thread with AutoCancelPreviousTask off, like the two queues below, so each kind
        /// of background work gets its own queue.
        /// </summary>
        private TaskQueue tqueue = new TaskQueue { AutoCancelPreviousTask = false, UseSingleThread = true };
        private TaskQueue ApiQueue = new TaskQueue { AutoCancelPreviousTask = false, UseSingleThread = true };//上传访客数据
        private TaskQueue RecordQueue = new TaskQueue { AutoCancelPreviousTask = false, UseSingleThread = true };//写访客索引剩余次数
        /// <summary>
        /// Lock object used only by CheckAccess, so duplicate lookups run one at a time.
        /// </summary>
        private object _Check = new object();

        #region 事件
        //连接
        public delegate void OnConnectedHandler(Sodao.FastSocket.SocketBase.IConnection connection, List<ClientHelper> Client);

        //设置文本
        public delegate void SetTextCallback(string text);

        //重启服务
        public delegate void ReStarCallBack();

        //连接事件
        public static event OnConnectedHandler onConnecte;

        //设置文本
        public static event SetTextCallback setText;

        //重启服务
        public static event ReStarCallBack Restar;
        #endregion

        //小区信息
        public static loginInfo _XqInfo = null;
        //数据库中的设备列表
        static List<Device> cacheDevice = new List<Device>();
        //保存连接的客户端信息
        public static List<ClientHelper> client = new List<ClientHelper>();

        //获取设备列表
        private static void GetDevice()
        {
            SqlConfig sqlConfig = new SqlConfig("", SqlType.SQLite);
            Dictionary<string, string> headInfo = new Dictionary<string, string>();
            // The community id goes both in a request header and in the form body of the POST.
            headInfo.Add("xqId", _XqInfo.xqId);
            // Blocking HTTP call; its JSON answer is parsed as restDeviceModel. If the parse gives
            // null, nothing below runs, and both cacheDevice and the device table keep their
            // previous contents.
            string result = NetWorkHelper.HttpPost("service=QrNetwork.GetDeviceList", "xqId=" + _XqInfo.xqId, headInfo);
            restDeviceModel device = JsonNewtonsoft.FromJSON<restDeviceModel>(result);
            if (device != null)
            {
                // A result code of 0 is the success path. Any other code reloads the cache from
                // the device table that a previous successful call wrote.
                if (device.result.code == 0)
                {
                    List<Device> DeviceList = new List<Device>();
                    // Each dtList entry becomes a type "1" device with its MAC ID, id, number,
                    // name, bluetooth MAC and two finger MACs. Later code depends on ltype "1" to
                    // pick pos 1 and to send DtMacID upstream.
                    for (int i = 0; i < device.result.info.dtList.Count(); i++)
                    {
                        Device dev = new Device();
                        dev.DtMacID = device.result.info.dtList[i].dt_mac_id;
                        dev.id = device.result.info.dtList[i].dtId;
                        dev.num = device.result.info.dtList[i].dtNumber;
                        dev.name = device.result.info.dtList[i].dtname;
                        dev.bluetoothmac = device.result.info.dtList[i].mac;
                        dev.fingermac1 = device.result.info.dtList[i].finger_mac1;
                        dev.fingermac2 = device.result.info.dtList[i].finger_mac2;
                        dev.ltype = "1";
                        DeviceList.Add(dev);
                    }
                    // Each doorList entry becomes a type "2" device with only number, name,
                    // bluetooth MAC and one finger MAC. Its id and DtMacID keep their default
                    // values.
                    for (int i = 0; i < device.result.info.doorList.Count(); i++)
                    {
                        Device dev2 = new Device();
                        dev2.num = device.result.info.doorList[i].mjNumber;
                        dev2.name = device.result.info.doorList[i].dtname;
                        dev2.bluetoothmac = device.result.info.doorList[i].mac;
                        dev2.fingermac1 = device.result.info.doorList[i].finger_mac;
                        dev2.ltype = "2";
                        DeviceList.Add(dev2);
                    }
                    // The table is replaced only when the API returned at least one device, so an
                    // empty answer never wipes stored devices. For example, 3 dtList and 2
                    // doorList entries delete every old row and insert those 5.
                    if (DeviceList.Count > 0)
                    {
                        //写入数据到sqlite中
                        string delcomm = "delete  from device";
                        // Deletes every existing row first, so the table holds only the newest
                        // list rather than a merge with older entries.
                        sqlConfig.UpdateSql(delcomm);
                        //有设备
                        string sql = "Insert into device values (@id, @num,@DtMacID, @name,@bluetoothmac,@fingermac1,@fingermac2,@ltype)";
                        // The insert has no column list, so the device table's column order must
                        // match the order of the parameters in the statement above.
                        sqlConfig.InsertBatch(sql, DeviceList);
                        //写入数据库的新的list
                        cacheDevice = DeviceList;
                    }
                    else
                    {
                        //快速的方式获取是否接口异常
                        string sql = "select * from device";
                        // An empty device list falls back to whatever the table already holds.
                        cacheDevice = sqlConfig.GetInfoList<Device>(sql);
                    }
                }
                else
                {
                    //快速的方式获取是否接口异常
                    string sql = "select * from device";
                    cacheDevice = sqlConfig.GetInfoList<Device>(sql);
                }
            }
        }

        /// <summary>
        /// 开启服务
        /// </summary>
        public static void Star()
        {
            // The device refresh blocks until the HTTP call returns and runs before the server
            // accepts connections. setText, onConnecte and Restar are raised without checks, so
            // they need subscribers before any connection arrives.
            GetDevice();
            SocketServerManager.Init();
            SocketServerManager.Start();
        }

        /// <summary>
        /// 重新开启服务
        /// </summary>
        public static void ReStar()
        {
            // Restarts the socket server only. The device list is not fetched again.
            SocketServerManager.Stop();
            SocketServerManager.Init();
            SocketServerManager.Start();
        }

        /// <summary>
        /// A new connection has been established.
        /// </summary>
        /// <param name="connection"></param>
        public override void OnConnected(Sodao.FastSocket.SocketBase.IConnection connection)
        {
            // The base handler runs first, before this handler starts receiving or records the
            // connection.
            base.OnConnected(connection);
            Console.WriteLine(connection.RemoteEndPoint.ToString() + " " + connection.ConnectionID.ToString() + " connected");
            // Receiving starts here; without this call OnReceived would not fire for this
            // connection.
            connection.BeginReceive();

            //将端口保存到服务中
            ClientHelper client1 = new ClientHelper();
            client1.connection = connection;
            client1.message = null;
            client1.ConnectionID = connection.ConnectionID;

            // The list is shared with OnReceived, OnDisconnected and SaveVisitorCount, which can
            // run on other threads.
            lock (client)
            {
                if (client.Where(m => m.connection.RemoteEndPoint.Address.Equals(connection.RemoteEndPoint.Address)).Count() == 0)
                {
                    client.Add(client1);
                }
                else
                {
                    ClientHelper Same = client.Where(m => m.connection.RemoteEndPoint.Address.Equals(connection.RemoteEndPoint.Address)).First();
                    client.Remove(Same);
                    client.Add(client1);
                }
            }
            // Handlers receive the shared list itself, after the lock has been released.
            onConnecte(connection, client);
            setText("Msg-->链接ID：" + connection.ConnectionID + "建立连接\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");

        }

        /// <summary>
        /// A message has beeb received(you can handle the business logic here).
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="message"></param>
        public override void OnReceived(Sodao.FastSocket.SocketBase.IConnection connection, CommandLineMessage message)
        {
            // The base handler runs before the message is recorded and dispatched.
            base.OnReceived(connection, message);
            // The newest message is stored on the entry with the same ConnectionID. A connection
            // whose entry was replaced by a newer one from the same address only gets an error
            // logged, and its message is still processed below.
            lock (client)
                if (client.Count > 0 && client.Where(m => m.ConnectionID == connection.ConnectionID).Count() > 0)
                {
                    client.Where(m => m.ConnectionID == connection.ConnectionID).FirstOrDefault().message = message;
                }
                else {

                setText("ERROR-->链接ID：" + connection.ConnectionID + "未检测到该链接   \r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                }
            // Fewer than 20 raw bytes is treated as a bad command, and the bytes are logged in
            // decimal.
            if (message.byteName.Length < 20)
            {
                //建立连接指令
                setText("Msg-->链接ID：" + connection.ConnectionID + "网口命令接收错误  \r\n接收:" + string.Join(" ", Array.ConvertAll<byte, string>(message.byteName, s => s.ToString())) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                // Restar is raised only when no raw byte has the value 210; otherwise the short
                // message is just logged.
                if (!message.byteName.Contains((Byte)210))
                {
                    Restar();
                }
            }
            else
            {
                //接收信息
                byte[] messageText = null;
                try
                {
                    // Converts the ASCII text payload into binary bytes. If the conversion throws,
                    // the message is logged and dropped with no reply.
                    messageText = LibTools.CommDatas.ASCIIToByte(message.byteName);
                }
                catch (Exception)
                {
                    setText("ERROR-->链接ID：" + connection.ConnectionID + "命令解析错误   " + string.Join(" ", Array.ConvertAll<byte, string>(message.byteName, s => s.ToString())) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                    return;
                }


                //做个容错处理
                if (messageText.Length < 13)
                {
                    setText("Msg-->链接ID：" + connection.ConnectionID + "解析后命令错误   " + string.Join(" ", Array.ConvertAll<byte, string>(messageText, s => s.ToString())) + "\r\n网口接收:" + string.Join(" ", message.byteName) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                }
                else
                {
                    // The checksum is the XOR of every byte from index 5 up to the second-to-last
                    // byte, compared with the last byte. For a 20-byte message, CheckText holds
                    // indices 5 to 18 and index 19 holds the checksum. A mismatch is dropped
                    // without any log.
                    byte[] CheckText = new byte[messageText.Length - 6];
                    Array.Copy(messageText, 5, CheckText, 0, CheckText.Length);
                    if (PublicLibHelper.xorArray(CheckText) == messageText[messageText.Length - 1])
                    {
                        // The command byte is logged as a decimal number, so 0x65 shows as 101.
                        setText("接收命令-->" + messageText[12] + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                        //接收命令
                        switch (messageText[12])
                        {
                            // Bytes 6 to 11 carry the device MAC. The spaced string from byteTo16
                            // is trimmed and its spaces turned into colons so it can be matched
                            // against bluetoothmac in the device table.
                            case 0x60:
                                {
                                    //读取mac地址

                                    //先缓存后查库
                                    byte[] MenCiMac = new byte[6];
                                    MenCiMac[0] = messageText[6];
                                    MenCiMac[1] = messageText[7];
                                    MenCiMac[2] = messageText[8];
                                    MenCiMac[3] = messageText[9];
                                    MenCiMac[4] = messageText[10];
                                    MenCiMac[5] = messageText[11];
                                    string strMac = PublicLibHelper.byteTo16(MenCiMac).Trim().Replace(" ", ":");
                                    //本机连接后查询数据库设备信息
                                    SqlConfig sqlConfig = new SqlConfig("", SqlType.SQLite);
                                    string comm = "select * from device where bluetoothmac=@mac";
                                    List<Device> devices = sqlConfig.GetInfoList<Device>(comm, new { mac = strMac });
                                    if (devices.Count > 0)
                                    { 
                                            // The reply is built from the received bytes, the
                                            // community card password and sector, and the number
                                            // and type of the first matching device. Any further
                                            // matches are ignored.
                                            message.ReplyByte(connection,  CommDatas.Setting(messageText, _XqInfo.cardPwd, devices[0].num, _XqInfo.shanqu, devices[0].ltype));
                                     
                                        setText("接收-->链接ID：" + connection.ConnectionID + "接受0x60【二维码设置命令】" + "\r\nMsg-->设备：" + strMac + "连接成功,进行相关配置" + "\r\nMsg-->梯号:" + devices[0].num + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    }
                                    else
                                    {
                                        // For an unknown MAC this handler only logs; nothing is
                                        // sent back to the device.
                                        setText("错误-->链接ID：" + connection.ConnectionID + "接受0x60【二维码设置命令】" + "\r\nWarning-->设备：" + strMac + "信息不存在" + "\r\nWarning-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    }
                                    break;
                                }
                            case 0x61://心跳命令
                                {
                                    try
                                    {
                                        // Answers the heartbeat by echoing data derived from the
                                        // received bytes. Errors while building or sending the
                                        // reply are logged here instead of ending the handler.
                                        message.ReplyByte(connection, CommDatas.Heartbeat(messageText));
                                        setText("心跳-->链接ID：" + connection.ConnectionID + "接受0x61【心跳命令】" + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    }
                                    catch (Exception ex)
                                    {
                                        setText("错误-->链接ID：" + connection.ConnectionID + "接受0x61【心跳命令出现异常】" + "\r\nERROR-->错误信息:" + ex.ToString() + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    }
                                    break;
                                }
                            case 0x62://终端慌应答命令 控制器接收到终端下发的访客索引剩余次数后回复的数据
                                {
                                    
                                    // Command 0x62 is only logged; there is no reply and no
                                    // database change.
                                    setText("应答-->链接ID：" + connection.ConnectionID + "应答0x62【终端应答下发次数】" + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    break;
                                }
                            case 0x64://访客索引充值命令
                                {
                                    // Bytes up to index 24 are read below, so a message shorter
                                    // than 25 bytes stops here.
                                    if (messageText.Length < 25)
                                    {
                                        setText("错误-->链接ID：" + connection.ConnectionID + "接受0x64【访客索引充值命令】" + "命令不完整\r\n命令为:" + string.Join(" ", messageText) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                        break;
                                    }
                                    int num = Convert.ToInt32(messageText[14]);
                                    byte[] indexes = new byte[4];
                                    indexes[0] = messageText[15];
                                    indexes[1] = messageText[16];
                                    indexes[2] = messageText[17];
                                    indexes[3] = messageText[18];
                                    string strIndexes = PublicLibHelper.byteTo16(indexes).Replace(" ", "");
                                    // The four index bytes are read as one big-endian hex number.
                                    // For example, 00 00 01 2C gives "0000012C", which is 300.
                                    // Values from 80 00 00 00 upward come out negative, because
                                    // Convert.ToInt32 with base 16 treats the 8 digits as two's
                                    // complement.
                                    int hexIndexes = Convert.ToInt32(strIndexes, 16);
                                    int count = Convert.ToInt32(messageText[19]);
                                    // Each date byte is printed as two hex digits and read as
                                    // decimal digits, so 0x24 gives "24". The century is taken
                                    // from the first two digits of the current year and byte 20
                                    // supplies the rest of the year.
                                    string dateTime = DateTime.Now.Year.ToString().Substring(0, 2) + messageText[20].ToString("X2") + "-" + messageText[21].ToString("X2") + "-" + messageText[22].ToString("X2") + " " + messageText[23].ToString("X2") + ":" + messageText[24].ToString("X2") + ":00";
                                    break;
                                }
                            case 0x65://二维码上报乘梯记录命令
                                {
                                    #region 来自App的二维码乘客数据
                                    // The fields read below go up to index 23, so 24 bytes is the
                                    // minimum.
                                    if (messageText.Length < 24)
                                    {
                                        setText("错误-->链接ID：" + connection.ConnectionID + "接受0x65【二维码上报乘梯命令】" + "命令不完整\r\n命令为:" + string.Join(" ", messageText) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    }
                                    else
                                    {

                                        //访客编号
                                        int turns = Convert.ToInt32(messageText[14]);

                                        //访客索引
                                        byte[] indexes = new byte[4];
                                        indexes[0] = messageText[15];
                                        indexes[1] = messageText[16];
                                        indexes[2] = messageText[17];
                                        indexes[3] = messageText[18];
                                        // The remaining count at byte 19 is kept as a decimal
                                        // string, for example 0x05 gives "5".
                                        string strCount = Convert.ToInt32(messageText[19]).ToString();
                                        //访客索引
                                        string strIndexes = PublicLibHelper.byteTo16(indexes).Replace(" ", "");
                                        // Same big-endian decoding as in 0x64, so index bytes 00
                                        // 00 00 0A give 10.
                                        int hexIndexes = Convert.ToInt32(strIndexes, 16);
                                        // Unlike 0x64, there is no year byte here. The current
                                        // year is used, bytes 20 to 23 give month, day, hour and
                                        // minute, and seconds are fixed at 00. For example, 03 15
                                        // 09 30 gives "YYYY-03-15 09:30:00".
                                        string dateTime = DateTime.Now.Year.ToString() + "-" + messageText[20].ToString("X2") + "-" + messageText[21].ToString("X2") + " " + messageText[22].ToString("X2") + ":" + messageText[23].ToString("X2") + ":00";
                                        //读取mac地址

                                        //先缓存后查库
                                        byte[] MenCiMac = new byte[6];
                                        MenCiMac[0] = messageText[6];
                                        MenCiMac[1] = messageText[7];
                                        MenCiMac[2] = messageText[8];
                                        MenCiMac[3] = messageText[9];
                                        MenCiMac[4] = messageText[10];
                                        MenCiMac[5] = messageText[11];
                                        // The MAC is built the same way as in 0x60 so both look up
                                        // the same bluetoothmac values.
                                        string strMac = PublicLibHelper.byteTo16(MenCiMac).Trim().Replace(" ", ":");
                                        //本机连接后查询数据库设备信息


                                        SqlConfig sqlConfig = new SqlConfig("", SqlType.SQLite);
                                        string comm = "select * from device where bluetoothmac=@mac";
                                        List<Device> devices = sqlConfig.GetInfoList<Device>(comm, new { mac = strMac });
                                        // For an unknown MAC the report is logged and dropped,
                                        // with no record saved, no upload and no count update.
                                        if (devices == null || devices.Count == 0)
                                        {
                                            setText("错误-->链接ID：" + connection.ConnectionID + "接受0x65【二维码上报乘梯命令】" + "Mac(" + strMac + ")地址不存在" + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                            break;
                                        }


                                        //检查是否已上报过,如果有就跳过
                                        if (CheckAccess(turns, hexIndexes, strMac, strCount))
                                        {
                                            //接受二维码乘梯命令
                                            setText("接收-->[重复上报乘梯]链接ID：" + connection.ConnectionID + "接受0x65【二维码上报乘梯命令】" + " 访客索引：" + turns + hexIndexes + " 剩余次数:" + strCount + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");

                                            // Reached when CheckAccess finds a visitor row with
                                            // the same combined id and the same remaining count.
                                            // Only log lines are written; nothing is stored,
                                            // uploaded or counted again.
                                            setText("应答-->[应答重复上报]链接ID：" + connection.ConnectionID + "应答0x65【二维码上报乘梯命令】" + " 访客索引：" + turns + hexIndexes + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                            break;
                                        }
                                        else
                                        {
                                            //接受二维码乘梯命令
                                            setText("接收-->链接ID：" + connection.ConnectionID + "接受0x65【二维码上报乘梯命令】" + " 访客索引：" + turns + hexIndexes + " 剩余次数:" + strCount + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");

                                            AccessRecords accessRecord = new AccessRecords();
                                            // The id is the decimal text of turns followed by the
                                            // unsigned value of the index. For example, turns 3
                                            // and index 300 give "3300", which is 3300; an index
                                            // that decoded as -1 becomes 4294967295.
                                            accessRecord.id = Convert.ToInt64(turns.ToString() + ((uint)hexIndexes).ToString());
                                            // ltype 2 marks a visitor record. ToPhpAPI sends any
                                            // record whose ltype is not 1 to the AccessLog
                                            // service, and CheckAccess only looks at ltype 2 rows.
                                            accessRecord.ltype = 2;
                                            accessRecord.mac = strMac;
                                            // Devices from dtList (ltype "1") supply their DtMacID
                                            // and give pos 1. Door devices give pos 2 and leave
                                            // dtmacid at its default value.
                                            if (devices.First().ltype == "1")
                                            {
                                                accessRecord.dtid = devices.First().id;
                                                accessRecord.dtmacid = devices.First().DtMacID;
                                                accessRecord.pos = 1;
                                            }
                                            else
                                            {
                                                accessRecord.dtid = devices.First().id;
                                                accessRecord.pos = 2;
                                            }
                                            accessRecord.ltype2 = 1;
                                            accessRecord.time = dateTime;
                                            accessRecord.CountNum = int.Parse(strCount);
                                            // The numeric fields are written straight into the
                                            // statement text, while mac and time are bound as
                                            // parameters.
                                            string upsql = " insert into AccessRecords(id,ltype,mac,dtid,dtmacid,pos,ltype2,time,CountNum) Values(" + accessRecord.id + "," + accessRecord.ltype + ",@mac," + accessRecord.dtid + "," + accessRecord.dtmacid + "," + accessRecord.pos + "," + accessRecord.ltype2 + ",@time," + accessRecord.CountNum + ") ";
                                            sqlConfig.UpdateSql(upsql, new { mac = accessRecord.mac, time = accessRecord.time });

                                            //上报乘客请求
                                            SaveToServerVisiter(ApiQueue, accessRecord);

                                            //写库
                                            SaveCount(RecordQueue, new VisitoCountRecord { Circle = turns, Indexs = hexIndexes, CountNum = int.Parse(strCount) });
                                            // Blocks this receive handler for 50 ms after the
                                            // upload and count work has been queued and before the
                                            // QR record update is queued.
                                            Thread.Sleep(50);
                                            //应答
                                            setText("应答-->链接ID：" + connection.ConnectionID + "应答0x65【二维码上报乘梯命令】" + " 访客索引：" + turns + hexIndexes + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                            // Passes the signed decimal text of the index and the
                                            // count; the validity time is empty. No reply bytes
                                            // are sent for 0x65; the reply text goes only to
                                            // setText.
                                            CheckNum(messageText, turns.ToString(), hexIndexes.ToString(), "", strCount);
                                            break;
                                        }
                                    }
                                    #endregion
                                    // Only the too-short branch reaches this break; every other
                                    // path breaks earlier.
                                    break;
                                }
                            case 0x69://二维码乘梯命令
                                {
                                    #region 来自App的二维码乘客数据
                                    // The index is read from bytes 14 to 17 and the date from
                                    // bytes 18 to 21, so 22 bytes is the minimum.
                                    if (messageText.Length < 22)
                                    {
                                        setText("错误-->链接ID：" + connection.ConnectionID + "接受0x69【二维码上报乘梯命令】" + "命令不完整\r\n命令为:" + string.Join(" ", messageText) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    }
                                    else
                                    {
                                        //访客索引
                                        byte[] indexes = new byte[4];
                                        indexes[0] = messageText[14];
                                        indexes[1] = messageText[15];
                                        indexes[2] = messageText[16];
                                        indexes[3] = messageText[17];
                                        //访客索引
                                        string strIndexes = PublicLibHelper.byteTo16(indexes).Replace(" ", "");
                                        int hexIndexes = Convert.ToInt32(strIndexes, 16);
                                        // Same date layout as in 0x65: the current year, then
                                        // month, day, hour and minute bytes read as two-digit hex
                                        // text.
                                        string dateTime = DateTime.Now.Year.ToString() + "-" + messageText[18].ToString("X2") + "-" + messageText[19].ToString("X2") + " " + messageText[20].ToString("X2") + ":" + messageText[21].ToString("X2") + ":00";

                                        //先缓存后查库
                                        byte[] MenCiMac = new byte[6];
                                        MenCiMac[0] = messageText[6];
                                        MenCiMac[1] = messageText[7];
                                        MenCiMac[2] = messageText[8];
                                        MenCiMac[3] = messageText[9];
                                        MenCiMac[4] = messageText[10];
                                        MenCiMac[5] = messageText[11];
                                        string strMac = PublicLibHelper.byteTo16(MenCiMac).Trim().Replace(" ", ":");
                                        SqlConfig sqlConfig = new SqlConfig();
                                        string comm = "select * from device where bluetoothmac=@mac";
                                        List<Device> devices = sqlConfig.GetInfoList<Device>(comm, new { mac = strMac });
                                        if (devices == null || devices.Count == 0)
                                        {
                                            setText("ERROR-->链接ID：" + connection.ConnectionID + "接受0x69【二维码乘梯命令】" + "Mac(" + strMac + ")地址不存在" + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                            break;
                                        }

                                        //接受二维码乘梯命令
                                        AccessRecords accessRecord = new AccessRecords();
                                        // The id is the decoded index by itself, and ltype 1 makes
                                        // ToPhpAPI send it as userId to OwnerAccessLog. This
                                        // command has no duplicate check and no count bookkeeping,
                                        // and CountNum is stored as 0.
                                        accessRecord.id = hexIndexes;
                                        accessRecord.ltype = 1;
                                        accessRecord.mac = strMac;
                                        if (devices.First().ltype == "1")
                                        {
                                            accessRecord.dtid = devices.First().id;
                                            accessRecord.dtmacid = devices.First().DtMacID;
                                            accessRecord.pos = 1;
                                        }
                                        else
                                        {
                                            accessRecord.dtid = devices.First().id;
                                            accessRecord.pos = 2;
                                        }
                                        accessRecord.ltype2 = 1;
                                        accessRecord.time = dateTime;
                                        accessRecord.CountNum = 0;
                                        string upsql = " insert into AccessRecords(id,ltype,mac,dtid,dtmacid,pos,ltype2,time,CountNum) Values(" + accessRecord.id + "," + accessRecord.ltype + ",@mac," + accessRecord.dtid + "," + accessRecord.dtmacid + "," + accessRecord.pos + "," + accessRecord.ltype2 + ",@time," + accessRecord.CountNum + ") ";
                                        sqlConfig.UpdateSql(upsql, new { mac = accessRecord.mac, time = accessRecord.time });
                                        setText("Msg-->链接ID：" + connection.ConnectionID + "接受0x69【二维码乘梯命令】" + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");

                                        //上报乘客请求
                                        SaveToServerVisiter(ApiQueue, accessRecord);
                                        break;
                                    }
                                    #endregion
                                    break;
                                }
                            case 0x6A://读取终端存储的访客索引剩余次数
                                {
                                    // The row limit is read from byte 14, so at least 15 bytes are
                                    // needed.
                                    if (messageText.Length < 15)
                                    {
                                        setText("错误-->链接ID：" + connection.ConnectionID + "请求0x6A【访客索引剩余次数】" + "命令不完整\r\n命令为:" + string.Join(" ", messageText) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                        break;
                                    }
                                    // Upper bound on the number of pending count records returned
                                    // to this controller.
                                    int num = Convert.ToInt32(messageText[14]);
                                    
                                    string ip = connection.RemoteEndPoint.Address.ToString();
                                    setText("接收-->链接ID：" + connection.ConnectionID + "请求0x6A【访客索引剩余次数】" + " IP：" + ip + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");

                                    SqlConfig sqlConfig = new SqlConfig();
                                    // Selects this controller's pending count records by the IP of
                                    // the connection, oldest id first. A limit of 0 returns an
                                    // empty list.
                                    string comm = " select * from VisitoCountRecord where IPAddress=@ip order by id asc limit " + num + "";
                                    List<VisitoCountRecord> VisitorList = sqlConfig.GetInfoList<VisitoCountRecord>(comm, new { ip = ip });
                                    

                                    // Replay6A builds the reply from the request bytes and the
                                    // selected records; the records stay in the table until 0x6B
                                    // arrives.
                                    message.ReplyByte(connection, CommDatas.Replay6A(messageText, VisitorList));
                                    setText("应答-->向链接ID：" + connection.ConnectionID + "应答0x6A【访客索引剩余次数】" + " IP：" + ip + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    break;
                                }
                            case 0x6B://终端应答访客索引命令
                                {
                                    // The acknowledged row count sits at byte 16, so at least 17
                                    // bytes are needed.
                                    if (messageText.Length < 17)
                                    {
                                        setText("错误-->链接ID：" + connection.ConnectionID + "请求0x6B【终端应答访客索引剩余次数】" + "命令不完整\r\n命令为:" + string.Join(" ", messageText) + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                        break;
                                    }
                                    int num = Convert.ToInt32(messageText[16]);
                                    string ip = connection.RemoteEndPoint.Address.ToString();
                                    setText("接收-->链接ID：" + connection.ConnectionID + "请求0x6B【终端应答访客索引剩余次数】" + " IP：" + ip + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    SqlConfig sqlConfig = new SqlConfig();
                                    // Runs the same query as 0x6A, so with the same count and no
                                    // new rows in between, it selects exactly the records the
                                    // controller was sent. Those records are then deleted by id.
                                    string comm = " select * from VisitoCountRecord where IPAddress=@ip order by id asc limit " + num + "";
                                    List<VisitoCountRecord> VisitorList = sqlConfig.GetInfoList<VisitoCountRecord>(comm, new { ip = ip });
                                    // Ids are joined with commas to build the IN list; for
                                    // example, ids 4, 7 and 9 give "4,7,9".
                                    string ids = string.Join(",", VisitorList.Select(m => m.id).ToArray());
                                    string upcmd = " delete from VisitoCountRecord where id in(" + ids + ") ";
                                    sqlConfig.UpdateSql(upcmd);
                                    setText("记录-->清除IP:" + ip + " 相关的访客索引剩余次数(" + num + "条)" + "\r\nMsg-->时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 判断访客信息是否存在
        /// </summary>
        /// <param name="turns">轮</param>
        /// <param name="num">编号</param>
        /// <returns></returns>
        public bool CheckAccess(int turns, int num, string strMac, string Total)
        {
            // The lock makes concurrent duplicate checks run one after another.
            lock (_Check)
            {
                bool result = false;
                SqlConfig sqlConfig = new SqlConfig("", SqlType.SQLite);

                // The id is composed exactly as in 0x65, so turns 3 and index 300 look up id 3300.
                // The count must match too, so a repeated index reporting a different count is
                // treated as a new ride.
                string comm = " select * from AccessRecords where id=" + turns.ToString() + ((uint)num).ToString() + " and ltype=2 and  CountNum=@Total";
                List<AccessRecords> record = sqlConfig.GetInfoList<AccessRecords>(comm, new { Total = Total });
                // Any matching row counts as a duplicate; a null or empty result means the report
                // is new.
                if (record != null && record.Count > 0)
                    result = true;
                else
                    result = false;
                return result;
            }
        }

        /// <summary>
        /// Rebuilds the numbers from their text forms; a negative index string parses back to the
        /// same negative value. Both total and remaining start at the reported count before
        /// SaveVisiter adjusts them.
        /// </summary>
        public void CheckNum(byte[] messageText, string turns, string num, string YxqTime, string total)
        {
            QrCodeRecords records = new QrCodeRecords();
            // int.Parse throws on text that is not a number, and that would end the 0x65 handler
            // before the work is queued.
            records.number = int.Parse(num);
            records.turns = int.Parse(turns);
            records.total = int.Parse(total);
            records.remaining = int.Parse(total);
            // Queued on tqueue, so the qrcoderecords updates run in the order the reports arrived.
            SaveVisiterMsg(tqueue, records, messageText);
        }

        /// <summary>
        ///保存访客信息到本地数据库
        /// </summary>
        /// <param name="tqueue"></param>
        /// <param name="Visiterdata"></param>
        private async void SaveVisiterMsg(TaskQueue tqueue, object Visiterdata, byte[] MessageText)
        {
            // Because the method is async void, the caller resumes at the first pending await and
            // cannot observe the result or an exception. The bool from SaveVisiter is discarded.
            await tqueue.Run(() =>
             {
                 return SaveVisiter((Visiterdata as QrCodeRecords), MessageText);
             }
            );
        }

        /// <summary>
        /// 保存访客数据到服务器
        /// </summary>
        /// <param name="tqueue"></param>
        /// <param name="Visiterdata"></param>
        private async void SaveToServerVisiter(TaskQueue tqueue, object Visiterdata)
        {
            // The upload runs on ApiQueue, so a slow HTTP call or its retry does not hold up the
            // QR record or count work on the other queues.
            await tqueue.Run(() =>
            {
                return ToPhpAPI((Visiterdata as AccessRecords));
            }
           );
        }

        /// <summary>
        /// 保存访客索引剩余次数
        /// </summary>
        /// <param name="tqueue"></param>
        /// <param name="Visiterdata"></param>
        private async void SaveCount(TaskQueue tqueue, object Visiterdata)
        {
            await tqueue.Run(() =>
            {
                // Passes the count record's fields as strings, which SaveVisitorCount binds as
                // query parameters.
                VisitoCountRecord records = (Visiterdata as VisitoCountRecord);
                SaveVisitorCount(records.Circle.ToString(), records.Indexs.ToString(), records.CountNum.ToString());
            }
           );
        }

        /// <summary>
        /// 写访客索引剩余次数
        /// </summary>
        /// <param name="records"></param>
        public void SaveVisitorCount(string turns, string num, string Count)
        {
            // Count records are kept per pair of Circle and Indexs, with one row for each
            // controller IP.
            SqlConfig sqlConfig = new SqlConfig("", SqlType.SQLite);
            string comm = " select * from VisitoCountRecord where Circle=@turns and Indexs=@num ";
            // Looks for rows for this pair across all IPs.
            List<VisitoCountRecord> Visitorinfo = sqlConfig.GetInfoList<VisitoCountRecord>(comm, new { turns = turns, num = num });
            // For a new pair, one row is inserted for each connected client's IP. Each controller
            // can then fetch its row with 0x6A and clear it with 0x6B. For example, 3 connected
            // controllers get 3 rows.
            if (Visitorinfo == null || Visitorinfo.Count == 0)
            {
                #region 下发次数
                // The client list is locked while it is read. Inside the loop the name client
                // refers to the loop entry, not to the static list.
                lock (client)
                foreach (ClientHelper client in client)
                {
                    if (client != null)
                    {
                        if (client.connection != null)
                        {
                            // The IP comes from the connection stored in the entry at the moment
                            // the loop reaches it.
                            string ip = client.connection.RemoteEndPoint.Address.ToString();
                            string upcmd = " insert into VisitoCountRecord(Circle,Indexs,IPAddress,CountNum)Values(@turns,@num,@ip,@Count)";
                            sqlConfig.UpdateSql(upcmd, new { turns = turns, num = num, ip = ip, Count = Count });
                        }
                    }
                }

                #endregion
            }
            else
            {
                // The stored count is only ever lowered, compared against the first existing row.
                // If it is lowered, every row for the pair is updated. For example, a stored 5
                // with a report of 3 becomes 3, while a report of 6 changes nothing. Rows that
                // 0x6B already deleted are not recreated.
                if (int.Parse(Count) < Visitorinfo.FirstOrDefault().CountNum)
                {
                    var oldid = string.Join(",", Visitorinfo.Select(m => m.id).ToArray());
                    string upcmd = " update VisitoCountRecord set CountNum=@Count where id in (" + oldid + ")";
                    sqlConfig.UpdateSql(upcmd, new { Count = Count });
                }
            }

        }

        /// <summary>
        /// 发送数据到服务端
        /// </summary>
        /// <param name="records"></param>
        /// <returns></returns>
        private bool ToPhpAPI(AccessRecords records)
        {
            // Records with ltype 1 go to OwnerAccessLog with the id as userId. All other records
            // go to AccessLog with the id as indexes and type=1. In both cases every value is sent
            // as a header and also in the form body.
            if (records.ltype == 1)
            {
                //住户刷卡记录
                Dictionary<string, string> headInfo = new Dictionary<string, string>();
                headInfo.Add("xqId", _XqInfo.xqId);
                headInfo.Add("dtId", records.dtid.ToString());
                headInfo.Add("dtMacId", records.dtmacid.ToString());
                headInfo.Add("userId", records.id.ToString());//userid 就是xh
                headInfo.Add("pos", records.pos.ToString());
                string result = NetWorkHelper.HttpPost("service=QrNetwork.OwnerAccessLog", "xqId=" + _XqInfo.xqId + "&dtId=" + records.dtid.ToString() + "&dtMacId=" + records.dtmacid.ToString() + "&userId=" + records.id.ToString() + "&pos=" + records.pos.ToString(), headInfo);
                restDeviceModel device = JsonNewtonsoft.FromJSON<restDeviceModel>(result);
                // A null parse result falls through to the final return false.
                if (device != null)
                {
                    if (device.result.code == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                //访客刷卡记录
                Dictionary<string, string> headInfo = new Dictionary<string, string>();
                headInfo.Add("xqId", _XqInfo.xqId);
                headInfo.Add("dtId", records.dtid.ToString());
                headInfo.Add("dtMacId", records.dtmacid.ToString());
                headInfo.Add("indexes", records.id.ToString());
                headInfo.Add("type", "1");
                headInfo.Add("pos", records.pos.ToString());
                string result = NetWorkHelper.HttpPost("service=QrNetwork.AccessLog", "xqId=" + _XqInfo.xqId + "&dtId=" + records.dtid.ToString() + "&dtMacId=" + records.dtmacid.ToString() + "&indexes=" + records.id.ToString() + "&type=1&pos=" + records.pos.ToString(), headInfo);
                restDeviceModel device = JsonNewtonsoft.FromJSON<restDeviceModel>(result);
                // A visitor upload that parses to null or returns a non-zero code is retried once
                // after 500 ms; there is no second retry.
                if (device != null && device.result.code == 0)
                {
                    return true;
                }
                else
                {
                    //提交失败进行第二次上传
                    Thread.Sleep(500);
                    result = NetWorkHelper.HttpPost("service=QrNetwork.AccessLog", "xqId=" + _XqInfo.xqId + "&dtId=" + records.dtid.ToString() + "&dtMacId=" + records.dtmacid.ToString() + "&indexes=" + records.id.ToString() + "&type=1&pos=" + records.pos.ToString(), headInfo);
                    device = JsonNewtonsoft.FromJSON<restDeviceModel>(result);
                    if (device != null)
                    {
                        if (device.result.code == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }


            // Reached when a response could not be parsed into a model.
            return false;
        }


        /// <summary>
        /// 保存访客信息
        /// </summary>
        /// <param name="VisiterMsg">访客信息</param>
        /// <returns></returns>
        private bool SaveVisiter(QrCodeRecords VisiterMsg, byte[] MessageText)
        {
            // A QR record is identified by the pair of turns and number.
            string comm = "select * from qrcoderecords where turns=" + VisiterMsg.turns + " and number=" + VisiterMsg.number + " ";
            SqlConfig sqlConfig = new SqlConfig("", SqlType.SQLite);
            List<QrCodeRecords> records = sqlConfig.GetInfoList<QrCodeRecords>(comm);
            // For an existing record, the stored remaining value is lowered by one and the
            // incoming total is ignored. For example, a stored 3 becomes 2.
            if (records != null && records.Count > 0)
            {
                //更新剩余次数
                QrCodeRecords record = records.First();
                record.remaining = record.remaining - 1;
                VisiterMsg = record;
            }
            else
            {
                //保存到访客信息到数据库
                string upsql = "insert into qrcoderecords values(" + VisiterMsg.turns + "," + VisiterMsg.number + "," + VisiterMsg.total + "," + VisiterMsg.total + ",'')";

                sqlConfig.UpdateSql(upsql);

            }
            #region  -更新数据库-
            try
            {


                SqlConfig sqlConfig2 = new SqlConfig("", SqlType.SQLite);
                // When remaining drops to 0 or less, the row is deleted instead of updated. A new
                // record whose count is 0 is therefore deleted right after it is inserted.
                if (VisiterMsg.remaining <= 0)
                {
                    VisiterMsg.remaining = 0;
                    string delcomm = "delete from qrcoderecords where  turns=" + VisiterMsg.turns + " and number=" + VisiterMsg.number;
                    sqlConfig2.UpdateSql(delcomm);
                }
                else
                {
                    string upcommon = " Update qrcoderecords set remaining=" + VisiterMsg.remaining + " where turns=" + VisiterMsg.turns + " and number=" + VisiterMsg.number;

                    sqlConfig2.UpdateSql(upcommon);
                }

                return true;
            }
            catch (Exception ex)
            {
                //日志
                string LogDir = AppDomain.CurrentDomain.BaseDirectory + "/log/" + DateTime.Now.ToString("yyyyMMdd") + "/";
                // Failures go to a log folder named by date under the application base directory,
                // one file per failure named by time down to ten-thousandths of a second.
                if (!Directory.Exists(LogDir))
                {
                    Directory.CreateDirectory(LogDir);
                }
                var sw = new StreamWriter(LogDir + DateTime.Now.ToString("HHmmssffff") + ".log");
                StringBuilder sb = new StringBuilder();
                // The logged text always shows the update statement, including when the delete
                // branch was the one that failed.
                sb.Append("Sql: Update qrcoderecords set remaining=" + VisiterMsg.remaining + " where turns=" + VisiterMsg.turns + " and number=" + VisiterMsg.number);
                sb.Append(ex.ToString());

                sw.WriteLine(sb.ToString());
                sw.Close();
                sw.Dispose();
                return false;
            }
            #endregion


        }
        /// <summary>
        /// The connection has been disconnected.
        /// </summary>
        /// <param name="connection"></param>

        public override void OnDisconnected(Sodao.FastSocket.SocketBase.IConnection connection, Exception ex)
        {
            // The base handler runs before the entry is removed from the shared list.
            base.OnDisconnected(connection, ex);
            //连接丢弃设置设备列表状态为false
            lock (client)
            {
                //同一地址重连时旧连接已被替换，可能已不在列表中
                ClientHelper Disconnect = client.Where(m => m.connection.RemoteEndPoint == connection.RemoteEndPoint).FirstOrDefault();
                // When nothing matches, Disconnect is null and Remove returns false, so the list
                // stays as it was.
                client.Remove(Disconnect);
            }
            Console.WriteLine(connection.RemoteEndPoint.ToString() + " disconnected");
        }

        /// <summary>
        /// Occurred exception.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ex"></param>

        public override void OnException(Sodao.FastSocket.SocketBase.IConnection connection, Exception ex)
        {
            // Exceptions are written to the console only; the handler does not remove the
            // connection from the client list.
            base.OnException(connection, ex);
            Console.WriteLine(ex.ToString());
        }
    }
}

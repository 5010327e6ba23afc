/*
 * Runs the console service. It checks the arguments, prepares the database file, logs in with the
 * given user name and password, and stores the community in CommunityLogical and
 * MyService._XqInfo. It then attaches console output to the business classes' events, syncs data,
 * and starts the QR elevator service and the callback listener. A timer repeats CheckAll every
 * TimerInterval milliseconds while the main thread passes each standard-input line to
 * MQTTMessageRecv until input ends.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using Logical;
using Model;
using SqlDBHelper;

namespace FaceService
{
    /// <summary>
    /// 程序入口：登录平台，同步数据，启动二维码梯控服务和人脸机回调监听，定时巡检，并从标准输入接收MQTT消息
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Returns 2 when arguments are missing, 1 when login fails, and 0 once standard input
        /// closes.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("用法: FaceService.exe 用户名 密码");
                return 2;
            }
            PrepareDatabase();
            log4net.Config.XmlConfigurator.Configure();

            //登录
            restModel<loginInfo> login = LoginLogical.LoginApi(args[0], args[1]);
            if (login == null)
            {
                Console.WriteLine("登录失败：用户名或密码错误，或平台无法连接");
                return 1;
            }
            loginInfo xiaoqu = login.result.info;
            CommunityLogical.AddCommunity(xiaoqu);
            MyService._XqInfo = xiaoqu;
            Console.WriteLine("登录成功：" + xiaoqu.xqName + "(" + xiaoqu.xqId + ")");

            // Handlers are attached before GetSyncData and MyService.Star run, so the progress and
            // connection events those raise are already printed.
            Subscribe();

            //同步单元、设备和用户
            EquipmentMessageLogical.GetSyncData(xiaoqu.xqId);
            //二维码梯控服务和人脸机回调监听
            MyService.Star();
            // The object is not stored; only its constructor runs here, with Console.WriteLine as
            // its message sink.
            new HttpListenerLogical(Console.WriteLine);

            //定时巡检
            int interval = Convert.ToInt32(ConfigurationManager.AppSettings["TimerInterval"]);
            // interval is both the due time and the period in milliseconds. A missing
            // TimerInterval setting converts to 0, and with period 0 the timer fires CheckAll only
            // once. Ticks run on thread-pool threads, so a run slower than interval can overlap
            // the next.
            Timer timer = new Timer(state => CheckAll(xiaoqu.xqId), null, interval, interval);

            //每行一条MQTT消息，直到输入结束
            string line;
            // ReadLine returns null only at end of input, so the program runs until standard input
            // closes and handles each message on this thread.
            while ((line = Console.ReadLine()) != null)
            {
                MQTTMessageRecv.RecvMQTTMsg(line);
            }
            timer.Dispose();
            return 0;
        }

        /// <summary>
        /// 数据库不存在时按表结构创建，并添加通行记录上传状态字段
        /// </summary>
        public static void PrepareDatabase()
        {
            string dbFile = AppDomain.CurrentDomain.BaseDirectory + "Information.db";
            if (!File.Exists(dbFile))
            {
                // The schema script runs only when the file is absent; an existing file, even an
                // empty one, is kept.
                new SqlConfig().UpdateSql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Information.sql")));
            }
            // Runs on every start, including right after the script has just created the file.
            UpdateOnlineLogical.AddColumn();
        }

        /// <summary>
        /// 订阅各业务类的事件并输出到控制台
        /// </summary>
        public static void Subscribe()
        {
            MyService.setText += Console.WriteLine;
            MyService.onConnecte += (connection, client) => Console.WriteLine("连接数:" + client.Count);
            MyService.Restar += MyService.ReStar;
            EquipmentMessageLogical.EquipMentCallBack += count => Console.WriteLine("设备数:" + count);
            EquipmentMessageLogical.EquipMentProssBar += step => Console.WriteLine("设备进度:" + step);
            EquipmentMessageLogical.EquipmentFinish += () => Console.WriteLine("设备同步完成");
            EquipmentMessageLogical.SyncDataCallBack += Console.WriteLine;
            EquipmentMessageLogical.SyncDataFinished += () => Console.WriteLine("数据同步完成");
            EquipmentMessageLogical.CheckHeartMsg += Console.WriteLine;
            UserMessageLogical.OptionRecord += Console.WriteLine;
            UserMessageLogical.PullFace8UserCount += count => Console.WriteLine("Face8用户数:" + count);
            UserMessageLogical.PullFace8UserStep += () => Console.WriteLine("Face8用户下发一条");
            UserMessageLogical.PullFace8UserFinish += () => Console.WriteLine("Face8用户下发完成");
            UserMessageLogical.UserCount += count => Console.WriteLine("用户数:" + count);
            UserMessageLogical.UserStep += step => Console.WriteLine("用户进度:" + step);
            UserMessageLogical.UserFinish += () => Console.WriteLine("用户下发完成");
            UserMessageLogical.UserFaceCount += count => Console.WriteLine("人脸数:" + count);
            UserMessageLogical.UserFaceStep += step => Console.WriteLine("人脸进度:" + step);
            UserMessageLogical.UserFaceFinsh += () => Console.WriteLine("人脸下发完成");
            UserMessageLogical.UserOptionCount += count => Console.WriteLine("权限数:" + count);
            UserMessageLogical.UserOptionStep += step => Console.WriteLine("权限进度:" + step);
            UserMessageLogical.UserOptionFinish += () => Console.WriteLine("权限下发完成");
            RecordMessageLogical.OptionRecord += Console.WriteLine;
            RecordMessageLogical.UploadRecord += Console.WriteLine;

        }

        /// <summary>
        /// 定时任务：在线检测、通行记录、补传、有效期、删除用户
        /// </summary>
        private static void CheckAll(string xqId)
        {
            // The steps run in this order on each tick. An exception stops the remaining steps
            // until the next tick and is logged and printed, so it does not escape to the timer
            // thread.
            try
            {
                EquipmentMessageLogical.CheckUnonline(xqId);
                // xqId is parsed as an int here, so a non-numeric community id throws
                // FormatException on every tick, which is caught below.
                RecordMessageLogical.GetEquipmentRecord(Convert.ToInt32(xqId));
                RecordMessageLogical.ReUploadRecord();
                UserMessageLogical.CheckUserActiveDate();
                UserMessageLogical.CheckDeleteUser();
                UserMessageLogical.DeletePassTimeUser();
            }
            catch (Exception ex)
            {
                Log4NetHelper.WriteErrorLog("定时任务出错", ex);
                Console.WriteLine(ex.Message);
            }
        }
    }
}

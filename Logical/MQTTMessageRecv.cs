using Model.MQTT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Logical
{
    public class MQTTMessageRecv
    {
        /// <summary>
        /// Sends each message to a handler according to its "Order" field and always returns an
        /// empty string. A message with no Order, or an Order no case matches, is ignored.
        /// </summary>
        public static string RecvMQTTMsg(string MQTTMsg)
        {
            try
            {
                JObject jObj = JObject.Parse(MQTTMsg);
                JToken jObjOrder = jObj.SelectToken("Order");
                if (jObjOrder == null)
                    return "";

                // Update orders use the same handlers as their Add orders (Face_Update to
                // Face_Add, User_Update to User_Add). The handler has to cope with records that
                // already exist.
                switch (jObjOrder.ToString())
                { 
                    case "Face_Add"://配置用户人脸
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        Face_Add(_MQTTMsg);
                        break;
                    case "Face_Update":
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg4 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        Face_Add(_MQTTMsg4);
                        break;
                    case "User_Add"://配置用户权限
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg1 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        User_Add(_MQTTMsg1);
                        break;
                    case "User_Update":
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg7 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        User_Add(_MQTTMsg7);
                        break;
                    case "User_Delete":
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg2 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        User_Delete(_MQTTMsg2);
                        break;
                    case "PassTime_Set":
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg3 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        SetPassTime(_MQTTMsg3);
                        break;
                    case "Time_Set":
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg6 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        SetPermissions(_MQTTMsg6);
                        break;
                    case"Unit_Add":
                        MQTTMsg<Model.db.UnitMessage> _MQTTMsg8 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UnitMessage>>(MQTTMsg);
                        Unit_Add(_MQTTMsg8);
                        break;
                    case"Unit_Update":
                        MQTTMsg<Model.db.UnitMessage> _MQTTMsg9 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UnitMessage>>(MQTTMsg);
                        Unit_Update(_MQTTMsg9);
                        break;
                    case "Unit_Delete":
                        MQTTMsg<Model.db.UnitMessage> _MQTTMsg10 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UnitMessage>>(MQTTMsg);
                        Unit_Delete(_MQTTMsg10);
                        break;
                    case "Equ_Add":
                        MQTTMsg<Model.db.EquipmentMessage> _MQTTMsg11 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.EquipmentMessage>>(MQTTMsg);
                        // Equipment add and update pass only the data part of the message. Delete
                        // passes the whole message and reads its model.
                        Equ_Add(_MQTTMsg11.data);
                        break;
                    case "Equ_Update":
                        MQTTMsg<Model.db.EquipmentMessage> _MQTTMsg12 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.EquipmentMessage>>(MQTTMsg);
                        Equ_Update(_MQTTMsg12.data);
                        break;
                    case "Equ_Delete":
                        MQTTMsg<Model.db.EquipmentMessage> _MQTTMsg13 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.EquipmentMessage>>(MQTTMsg);
                        Equ_Delete(_MQTTMsg13);
                        break;
                    case "VisitFace":
                        MQTTMsg<Model.db.UserMessage> _MQTTMsg5 = JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg);
                        VisitFace(_MQTTMsg5);
                        break;
                }
                return ""; 
            }
            catch (Exception e)
            {
                // Parse and deserialize failures are logged with the raw message text. Failures
                // inside started threads or awaited tasks are not caught here.
                Log4NetHelper.WriteErrorLog("接收到mqtt消息，消息内容：" + MQTTMsg,e);
                return "";
            }
        }

        /// <summary>
        /// 用户下发人脸功能
        /// </summary>
        private static void Face_Add(MQTTMsg<Model.db.UserMessage> Msg)
        {
            if (Msg != null && Msg.data != null)
            {
                // Each face message runs on its own new thread, so this method returns before the
                // push is done. The order in which several messages finish is not guaranteed.
                System.Threading.Thread FaceThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.PULLFace));
                FaceThread.Start(Msg.data);
            }
        }

        /// <summary>
        /// 用户下发权限
        /// </summary>
        private static void User_Add(MQTTMsg<Model.db.UserMessage> Msg)
        {
            if (Msg != null && Msg.data != null)
            {
                System.Threading.Thread del = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.PullUser));
                del.Start(Msg.data);
            }
        }

        /// <summary>
        /// 用户下发删除权限
        /// </summary>
        private static void User_Delete(MQTTMsg<Model.db.UserMessage> Msg)
        {
            if (Msg != null && Msg.data != null)
            {
                System.Threading.Thread del = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.DeleteUser));
                del.Start(Msg.data);
            }
        }

        /// <summary>
        /// 学生有效时间下发
        /// </summary>
        private static void SetPassTime(MQTTMsg<Model.db.UserMessage> Msg)
        {
            if (Msg != null && Msg.data != null)
            {
                System.Threading.Thread del = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.SetUserPassTime));
                del.Start(Msg.data);
            }
        }

        /// <summary>
        /// 学生权限时间下发
        /// </summary>
        private static void SetPermissions(MQTTMsg<Model.db.UserMessage> Msg)
        {
            if (Msg != null && Msg.data != null)
            {
                System.Threading.Thread del = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.SetUserPermissions));
                del.Start(Msg.data);
            }
        }

        

        /// <summary>
        /// 单元添加
        /// </summary>
        private static async void Unit_Add(MQTTMsg<Model.db.UnitMessage> Msg)
        {
            // Unit, equipment-delete and visitor handlers read Msg.model, while user handlers read
            // Msg.data. A message with only the other field filled is ignored.
            if (Msg != null && Msg.model != null)
            {
                await Task.Run(() =>
                {
                    UnitMessageLogical.InsertElevator(Msg.model);
                });
            }
        }
        /// <summary>
        /// 修改楼层
        /// </summary>
        private static async void Unit_Update(MQTTMsg<Model.db.UnitMessage> Msg)
        {
            if (Msg != null && Msg.model != null)
            {
                await Task.Run(() =>
                {
                    UnitMessageLogical.UpdateElevator(Msg.model);
                });
            }
        }

        /// <summary>
        /// 删除单元
        /// </summary>
        private static async void Unit_Delete(MQTTMsg<Model.db.UnitMessage> Msg)
        {
            try
            {
                if (Msg != null && Msg.model != null)
                {
                    await Task.Run(() =>
                    {
                        UnitMessageLogical.DeleteElevator(Msg.model);
                    });
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.WriteErrorLog("Unit_Delete,接收到mqtt消息，消息内容：" + JsonConvert.SerializeObject(Msg), ex);
            }
        }

        /// <summary>
        /// 修改门禁机信息
        /// </summary>
        private static async void Equ_Add(Object Msg)
        {
            try
            {
                if (Msg != null)
                {
                        await Task.Run(() =>
                        {
                            // If data did not deserialize as a List of EquipmentMessage, the "as"
                            // cast gives null, and null is passed on to UpdateEquipments.
                            List<Model.db.EquipmentMessage> messages = Msg as List<Model.db.EquipmentMessage>;
                            EquipmentMessageLogical.UpdateEquipments(messages);
                        });
                }
            }
            catch (Exception ex)
            {
                // An exception thrown inside the awaited task comes back out at the await, so it
                // is logged here.
                Log4NetHelper.WriteErrorLog("Equ_Add,接收到mqtt消息，消息内容：" + Msg.ToString(), ex);
            }
        }

        /// <summary>
        /// 修改门禁机信息
        /// </summary>
        private static async void Equ_Update(Object Msg)
        {
            try
            {
                if (Msg != null)
                {
                    await Task.Run(() =>
                    {
                        List<Model.db.EquipmentMessage> messages = Msg as List<Model.db.EquipmentMessage>;
                        EquipmentMessageLogical.UpdateEquipments(messages);
                    });
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.WriteErrorLog("Equ_Update,接收到mqtt消息，消息内容：" + Msg.ToString(), ex);
            }
        }

        /// <summary>
        /// 删除门禁机
        /// </summary>
        private static async void Equ_Delete(MQTTMsg<Model.db.EquipmentMessage> Msg)
        {
            try
            {
                if (Msg != null && Msg.model != null)
                {
                    await Task.Run(() =>
                    {
                        EquipmentMessageLogical.DeleteEquipment(Msg.model);
                    });
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.WriteErrorLog("Equ_Delete,接收到mqtt消息，消息内容：" + JsonConvert.SerializeObject(Msg), ex);
            }
        }
        /// <summary>
        /// 访客人脸下发
        /// </summary>
        private static void VisitFace(MQTTMsg<Model.db.UserMessage> Msg)
        {
            if (Msg != null && Msg.model != null)
            {
                // Visitor faces also run on their own thread, started with the model object rather
                // than data.
                System.Threading.Thread FaceThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.PullVisiter));
                FaceThread.Start(Msg.model);
            }
        }
    }
}

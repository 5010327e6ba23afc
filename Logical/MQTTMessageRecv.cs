/*
 * Takes a raw MQTT JSON message, reads its top-level "Order" field, and deserializes the same text
 * again as an MQTTMsg holding user, unit or equipment data for the matching handler. User and
 * visitor handlers start a new thread that runs a UserMessageLogical method with the payload. Unit
 * and equipment handlers are async void and run their UnitMessageLogical or
 * EquipmentMessageLogical work through Task.Run. RecvMQTTMsg returns "" in every path and gives
 * control back before that work finishes, so the caller never learns whether processing worked.
 * Errors in parsing, deserializing or the synchronous start of a handler are logged with the raw
 * message.
 */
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
        public static string RecvMQTTMsg(string MQTTMsg)
        {
            try
            {
                JObject jObj = JObject.Parse(MQTTMsg);
                // A message with no top-level Order property is ignored and returns "" without
                // logging.
                JToken jObjOrder = jObj.SelectToken("Order");
                if (jObjOrder == null)
                    return "";

                // For a string token, ToString gives the bare text without quotes, so it matches
                // the case labels directly; an unknown order falls through and returns "".
                switch (jObjOrder.ToString())
                { 
                    case "Face_Add"://配置用户人脸
                        Face_Add(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    // Update orders reuse the add handlers: Face_Update goes to Face_Add, and
                    // User_Update goes to User_Add.
                    case "Face_Update":
                        Face_Add(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    case "User_Add"://配置用户权限
                        User_Add(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    case "User_Update":
                        User_Add(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    case "User_Delete":
                        User_Delete(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    case "PassTime_Set":
                        SetPassTime(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    case "Time_Set":
                        // Time_Set goes to SetPermissions, while PassTime_Set goes to SetPassTime.
                        SetPermissions(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                    case"Unit_Add":
                        Unit_Add(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UnitMessage>>(MQTTMsg));
                        break;
                    case"Unit_Update":
                        Unit_Update(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UnitMessage>>(MQTTMsg));
                        break;
                    case "Unit_Delete":
                        Unit_Delete(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UnitMessage>>(MQTTMsg));
                        break;
                    case "Equ_Add":
                        // If deserialization returns null, reading .data throws a
                        // NullReferenceException, which the catch below logs.
                        Equ_Add(JsonConvert.DeserializeObject<MQTTMsg<Model.db.EquipmentMessage>>(MQTTMsg).data);
                        break;
                    case "Equ_Update":
                        Equ_Update(JsonConvert.DeserializeObject<MQTTMsg<Model.db.EquipmentMessage>>(MQTTMsg).data);
                        break;
                    case "Equ_Delete":
                        Equ_Delete(JsonConvert.DeserializeObject<MQTTMsg<Model.db.EquipmentMessage>>(MQTTMsg));
                        break;
                    case "VisitFace":
                        VisitFace(JsonConvert.DeserializeObject<MQTTMsg<Model.db.UserMessage>>(MQTTMsg));
                        break;
                }
                return ""; 
            }
            catch (Exception e)
            {
                // Exceptions thrown later on the worker threads, or inside the async handlers
                // after their first await, are not caught here.
                Log4NetHelper.WriteErrorLog("接收到mqtt消息，消息内容：" + MQTTMsg,e);
                return "";
            }
        }

        /// <summary>
        /// 用户下发人脸功能
        /// </summary>
        private static void Face_Add(MQTTMsg<Model.db.UserMessage> Msg)
        {
            // This check reads Msg.data, while the unit, Equ_Delete and VisitFace handlers check
            // Msg.model.
            if (Msg != null && Msg.data != null)
            {
                // Each message gets its own thread. The payload reaches PULLFace as an object
                // through ParameterizedThreadStart, and the thread keeps running after RecvMQTTMsg
                // returns.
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
                // The delete work runs on its own thread, so it can overlap with add or update
                // threads started for the same user.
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
            if (Msg != null && Msg.model != null)
            {
                // The handler returns to RecvMQTTMsg at this await, and the elevator insert
                // finishes on a thread-pool thread.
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
                        // The await rethrows any exception from DeleteElevator inside this try, so
                        // the catch below logs it with the serialized message.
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
                            // The as cast gives null rather than throwing when data is not a
                            // List<EquipmentMessage>, and that null is passed on to
                            // UpdateEquipments.
                            List<Model.db.EquipmentMessage> messages = Msg as List<Model.db.EquipmentMessage>;
                            EquipmentMessageLogical.UpdateEquipments(messages);
                        });
                }
            }
            catch (Exception ex)
            {
                // If Msg is null nothing runs, so the catch only sees a non-null Msg.
                Log4NetHelper.WriteErrorLog("Equ_Add,接收到mqtt消息，消息内容：" + Msg.ToString(), ex);
            }
        }

        /// <summary>
        /// 修改门禁机信息
        /// </summary>
        private static async void Equ_Update(Object Msg)
        {
            // Equ_Update matches Equ_Add: both send the list to UpdateEquipments.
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
                        // Deletion uses Msg.model, while the add and update orders pass Msg.data.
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
            // Unlike Face_Add, this checks and passes Msg.model rather than Msg.data to the
            // PullVisiter thread.
            if (Msg != null && Msg.model != null)
            {
                System.Threading.Thread FaceThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Logical.UserMessageLogical.PullVisiter));
                FaceThread.Start(Msg.model);
            }
        }
    }
}

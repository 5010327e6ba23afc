using System;
using System.Net;
using System.Text;
using DataFace.Model.NetModel;
using Newtonsoft.Json;

namespace DataFace
{
    /// <summary>
    /// Face8终端(EquipmentType 2)的HTTP接口:把 FaceAPI 请求以JSON提交到 http://{ip}:8090/路径,
    /// 返回终端的 FaceAPI 应答(Code 1 为成功)。终端无应答时返回 Code 0 的应答,Message 为原因。
    /// </summary>
    public static class CFaceHelper
    {
        /// <summary>
        /// 查询设备信息
        /// </summary>
        public static global::Model.FaceAPI<object> GetDeviceInfo(string ip, global::Model.FaceAPI<object> request)
        {
            return Post<object, object>(ip, "/face8/deviceInfo", request);
        }

        /// <summary>
        /// 开门(输出保持 ContinueSeconds 秒)
        /// </summary>
        public static global::Model.FaceAPI<object> SetFaceIO(string ip, global::Model.FaceAPI<global::Model.FaceIO> request)
        {
            return Post<global::Model.FaceIO, object>(ip, "/face8/ioControl", request);
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        public static global::Model.FaceAPI<object> ReStar(string ip, global::Model.FaceAPI<object> request)
        {
            return Post<object, object>(ip, "/face8/restart", request);
        }

        /// <summary>
        /// 人员操作(Data.Action: getPerson/addPerson/editPerson/deletePerson)
        /// </summary>
        public static global::Model.FaceAPI<global::Model.Face.CFaceRequest> EditPerson(string ip, global::Model.FaceAPI<global::Model.Face.CFaceRequest> request)
        {
            return Post<global::Model.Face.CFaceRequest, global::Model.Face.CFaceRequest>(ip, "/face8/person", request);
        }

        /// <summary>
        /// Only EditPerson reads typed data back; the other methods use object for R.
        /// </summary>
        private static global::Model.FaceAPI<R> Post<T, R>(string ip, string path, global::Model.FaceAPI<T> request)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // UploadString posts the body. An HTTP error status or a network failure
                    // throws WebException, which the catch below handles, as it does malformed
                    // JSON.
                    string reply = client.UploadString("http://" + ip + ":" + DeviceNet.Port + path, JsonConvert.SerializeObject(request));
                    // DeserializeObject returns null for an empty body, hence the fallback result.
                    return JsonConvert.DeserializeObject<global::Model.FaceAPI<R>>(reply)
                        ?? new global::Model.FaceAPI<R> { Name = request.Name, Session = request.Session, Code = 0, Message = "设备应答为空" };
                }
            }
            catch (Exception ex)
            {
                return new global::Model.FaceAPI<R> { Name = request.Name, Session = request.Session, Code = 0, Message = "设备请求失败:" + ex.Message };
            }
        }
    }
}

using System.Collections.Generic;

namespace Model.MQTT
{
    /// <summary>
    /// Message sent over MQTT. Order names the command. Either data or model holds the payload.
    /// </summary>
    public class MQTTMsg<T>
    {
        /// <summary>
        /// 指令
        /// </summary>
        public string Order { get; set; }

        /// <summary>
        /// 集合
        /// </summary>
        public List<T> data { get; set; }

        /// <summary>
        /// 单个实体类
        /// </summary>
        public T model { get; set; }
    }
}

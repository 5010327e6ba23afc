/*
 * Generic envelope around a typed Data payload, with common header fields (name, UUID, sign,
 * session, timestamp) and reply fields (code, message, result). T picks the payload, such as
 * RegisterModel.
 */
namespace Model
{
    public class FaceAPI<T>
    {
        #region Common

        public string Name { get; set; }

        public string UUID { get; set; }

        public string Sign { get; set; }

        public string Session { get; set; }

        public long TimeStamp { get; set; }

        #endregion

        #region Data set and get

        public T Data { get; set; }

        #endregion

        #region Reply

        public int Code { get; set; }

        public string Message { get; set; }

        public int Result { get; set; }

        #endregion
    }
}

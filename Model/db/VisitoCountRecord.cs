/*
 * Plain row with an id, the integers Circle and Indexs, an IP address string and a CountNum total.
 */
namespace Model.db
{
    public class VisitoCountRecord
    {
        /// <summary>
        /// 编号
        /// </summary>
        public int id { get; set; }

        public int Circle { get; set; }

        public int Indexs { get; set; }

        public string IPAddress { get; set; }

        public int CountNum { get; set; }
    }
}

/*
 * Generic response envelope holding ret and msg strings around a resultModel<T>.
 */
namespace Model
{
    public class restModel<T>
    {
        public string ret { get; set; }

        public resultModel<T> result { get; set; }

        public string msg { get; set; }
    }
}

/*
 * Generic inner result with an integer code, a typed info payload and a message string.
 */
namespace Model
{
    public class resultModel<T>
    {
        public int code { get; set; }

        public T info { get; set; }

        public string msg { get; set; }
    }
}

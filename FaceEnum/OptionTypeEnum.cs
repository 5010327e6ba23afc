/*
 * Holds option-type names as static read-only string properties, each returning text identical to
 * its own name.
 */
namespace FaceEnum
{
    public static class OptionTypeEnum
    {
        public static string RECEIVE_MQTT
        {
            get
            {
                return "RECEIVE_MQTT";
            }
        }
        public static string REQUEST_PHPAPI
        {
            get
            {
                return "REQUEST_PHPAPI";
            }
        }
    }
}

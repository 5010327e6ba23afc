/*
 * Login settings held as strings. Only isUFace has logic, which supplies a default.
 */
namespace Model
{
    public class loginInfo
    {
        public string xqId { get; set; }

        public string xqName { get; set; }

        public string shanqu { get; set; }

        public string cardPwd { get; set; }

        public string duankou { get; set; }

        public string isNew { get; set; }

        private string _isUFace;

        public string isUFace {
            get
            {
                // Null or empty reads as "0"; any other text, whitespace included, is returned
                // unchanged, so a default needs no call to the setter.
                return string.IsNullOrEmpty(_isUFace) ? "0" : _isUFace;
            }
            set
            {
                _isUFace = value;
            }
        }

        public string roleType { get; set; }

        public string Isenables { get; set; }

        public string Isqrcode { get; set; }
    }
}

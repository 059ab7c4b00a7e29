/*
 * Keeps one process-wide LoginUserInfo in a static field; reading it creates an empty one when
 * unset or after null is assigned.
 */
namespace Global
{
    public sealed class LoginInstance
    {
        private static LoginUserInfo _UserInfo;
        public static LoginUserInfo UserInfo
        {
            get
            {
                if (_UserInfo == null)
                    _UserInfo = new LoginUserInfo();
                return _UserInfo;
            }
            set { _UserInfo = value; }
        }
    }
}

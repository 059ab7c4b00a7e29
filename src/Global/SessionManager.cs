/*
 * Static properties read and write the current request's session under fixed keys, so they need an
 * active HTTP request with session state.
 */
using System.Web;
namespace Global
{
    /// <summary>
    /// 寄存用户在Session中,所有登录层的逻辑东西，现在都要克服，以Session常量判断为主
    /// </summary>
    public sealed class SessionManager
    {
        public static LoginUserInfo UserInfo
        {
            // Gives null when nothing is stored or the stored value is not a LoginUserInfo.
            get { return HttpContext.Current.Session["LoginUser"] as LoginUserInfo; }
            set { HttpContext.Current.Session["LoginUser"] = value; }
        }

        public static string OtherSession1
        {
            get { return HttpContext.Current.Session["OtherSession1"] as string; }
            set { HttpContext.Current.Session["OtherSession1"] = value; }
        }
    }
}

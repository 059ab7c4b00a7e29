/*
 * Defines the plain data held for a logged-in user and the menu entries that user may open.
 * LoginUserInfo stores identity, password, display and desktop strings, a list of FunInfo entries,
 * a login time and a timeout in minutes, all as simple get/set fields. Its only computed member,
 * LoginTimeIsOut, compares the minutes elapsed since LoginTime with LoginOutMinute, so both must
 * be set before its answer means anything.
 */
using System;
using System.Collections.Generic;

namespace Global
{

    /// <summary>
    /// 用户登录信息
    /// </summary>
    public sealed class LoginUserInfo
    {
        /// <summary>
        /// 管理员序号
        /// </summary>
        private int _UserId;
        public int UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        /// <summary>
        /// 密码
        /// </summary>
        private string _PassWord;
        public string PassWord
        {
            get { return _PassWord; }
            set { _PassWord = value; }
        }

        /// <summary>
        /// 真实姓名
        /// </summary>
        private string _RealName;
        public string RealName
        {
            get { return _RealName; }
            set { _RealName = value; }
        }

        private string _FirstMenuCode;
        public string FirstMenuCode
        {
            get { return _FirstMenuCode; }
            set { _FirstMenuCode = value; }
        }

        private string _LeftDeskTop;
        public string LeftDeskTop
        {
            get { return _LeftDeskTop; }
            set { _LeftDeskTop = value; }
        }

        private string _RightDeskTop;
        public string RightDeskTop
        {
            get { return _RightDeskTop; }
            set { _RightDeskTop = value; }
        }

        /// <summary>
        /// 权限功能
        /// </summary>
        private List<FunInfo> _PermFun;
        /// <summary>
        /// Starts null; callers must assign a list before iterating it.
        /// </summary>
        public List<FunInfo> PermFun
        {
            get { return _PermFun; }
            set { _PermFun = value; }
        }

        /// <summary>
        /// 用户登录时间
        /// </summary>
        private DateTime _LoginTime;
        public DateTime LoginTime
        {
            get { return _LoginTime; }
            set { _LoginTime = value; }
        }
        /// <summary>
        /// 用户登录退出分钟
        /// </summary>
        private int _LoginOutMinute;
        public int LoginOutMinute
        {
            get { return _LoginOutMinute; }
            set { _LoginOutMinute = value; }
        }
        /// <summary>
        /// 是否超过退出分钟
        /// </summary>
        public bool LoginTimeIsOut
        {
            get
            {
                // Casting TotalMinutes to int truncates toward zero: a login at 10:00 read at
                // 10:30:59 gives 30.98 minutes, so Minute is 30.
                int Minute = (int)(System.DateTime.Now - this.LoginTime).TotalMinutes;
                // Strictly greater: with LoginOutMinute 30, 30 elapsed minutes still counts as
                // logged in and 31 is out; a LoginTime left at its default DateTime.MinValue
                // exceeds any timeout, and a zero LoginOutMinute times out after the first full
                // minute.
                if (Minute > this.LoginOutMinute)
                    return true;
                else
                    return false;
            }
        }
    }
    /// <summary>
    /// One menu entry a user is permitted: code, display name and image file name, held as plain
    /// strings.
    /// </summary>
    public class FunInfo
    {
        /// <summary>
        /// 菜单编号
        /// </summary>
        private string _MenuCode;
        public string MenuCode
        {
            get { return _MenuCode; }
            set { _MenuCode = value; }
        }

        /// <summary>
        /// 菜单名称
        /// </summary>
        private string _MenuName;
        public string MenuName
        {
            get { return _MenuName; }
            set { _MenuName = value; }
        }

        /// <summary>
        /// 菜单图片文件名
        /// </summary>
        private string _MenuImage;
        public string MenuImage
        {
            get { return _MenuImage; }
            set { _MenuImage = value; }
        }
    }
}

namespace RenmeFen.Barcode.Global
{
	/// <summary>
	/// 全局常量
	/// </summary>
	public class Consts 
	{		
        /// <summary>
        /// 加密用户密码所采用的密钥 
        /// </summary>
        public static string ENCRY_KEY = "CHANGEME";		
		
		/// <summary>
		/// 提供服务的机器名与端口号
		/// </summary>
		public static string SERVICE_MESSAGE = "labelhost.example";
		/// <summary>
		/// 服务端口号
		/// </summary>
		public static int SERVICE_PORT = 40427;		
	}	
}

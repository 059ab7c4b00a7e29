/*
 * Static helpers used across the barcode code: DES encryption and decryption of strings with the
 * shared key from Consts, bool/"1"-"0" conversion, left-padding with spaces, barcode label
 * classification by length and prefix, and an all-digits check. The methods do not share state;
 * IsDigitStr calls IsDigitChar, which scans the NUMBERS array.
 */
using System;
using Systron.Components.Security;

namespace RenmeFen.Barcode.Global
{
	/// <summary>
	/// 全局函数集
	/// </summary>
	public class Functions
	{		
		/// <summary>
		/// 数字符集
		/// </summary>
		private static char[] NUMBERS = new char[]{'1','2','3','4','5','6','7','8','9','0'};		

        /// <summary>
        /// 解密
        /// </summary>
        public static string Decrypt(string Text)
        {
            // Only text made by Encrypt with the same Consts.ENCRY_KEY decrypts correctly, so
            // changing that key strands earlier ciphertexts.
            return Systron.Components.Security.Security.DecryptDES(Text, Consts.ENCRY_KEY);
        }

        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string Text)
        {
            return Systron.Components.Security.Security.EncryptDES(Text, Consts.ENCRY_KEY);
        }

        /// <summary>
        /// 布尔型转化为字符
        /// </summary>
        public static string BoolToStr(bool b)
        {
            if(b)
            {
                return "1";
            }else
            {
                return "0";
            }
        }

        /// <summary>
        /// 字符转化为布尔型
        /// </summary>
        public static bool StrToBool(string str)
        {
            // Only exactly "1" gives true; "true", " 1" or null give false.
            return (str == "1");
        }

		/// <summary>
		/// 将指定的字符串扩展为指定的长度
		/// </summary>
		/// <param name="str">字符串</param>
		/// <param name="len">长度</param>
		/// <returns>扩展后的字符串</returns>
		public static string ExpandString(string str, int len)
		{
			string tmpStr = str;
			// Adds one space in front per pass, e.g. "42" with len 5 becomes "   42"; strings
			// already at or above len come back unchanged.
			while(tmpStr.Length < len)
			{
				tmpStr = " " + tmpStr;
			}
			return tmpStr;
		}

		/// <summary>
		/// 判断标签条码的类型
		/// </summary>
		/// <param name="Barcode">条码</param>
		/// <returns>标签类型</returns>
		public static LabelKind BarLabelKind(string Barcode)
		{
			// Length 15 means packaging; 14 starting with "B" is also packaging, otherwise QCPASS;
			// any other length, empty included, counts as defective.
			if(Barcode.Length==15)
				return LabelKind.包装标签;
			else if(Barcode.Length==14)
			{
				if(Barcode.StartsWith("B"))
				{
					return LabelKind.包装标签;
				}
				else
				{
					return LabelKind.QCPASS标签;
				}
			}
			else
			{
				return LabelKind.不良品标签;
			}
		}
		
		private static bool IsDigitChar( char ch )
		{		
		    // Only ASCII '0' to '9' match, so full-width or other Unicode digits return false.
		    foreach(char c in NUMBERS)
			{
				if( ch.Equals(c) )
				{
					return true;
				}
			}			
            		
			return false;
		}

        /// <summary>
        /// 判断字符串是否全部为数字字符
        /// </summary>
        /// <param name="str">被判字符串</param>
        /// <returns>true 传入的字符串全为数字字符 false 其它</returns>
        public static bool IsDigitStr(string str)
        {
            // Empty input is rejected here, since the loop alone would return true for it.
            if (str == null || str.Equals(""))
                return false;

            for (int i = 0; i < str.Length; ++i)
            {
                if (!IsDigitChar(str[i]))
                    return false;                
            }

            return true;
        }

	}
}

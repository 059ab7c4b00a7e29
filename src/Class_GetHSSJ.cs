/*
 * Picks which of two table names a query should use for an account set and period, by reading the
 * set's current period from tb_his_zt. Each GetHSSJ method checks its name parts, stores the
 * caller's connection in the shared m_conn, then runs the lookup through GetSingValue. It returns
 * the padded non-Total name when the period differs from the current one and the _Total name when
 * it matches.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
namespace VELRETRO
{
    public class Class_GetHSSJ
    {
        public static string strConnString;
        /// <summary>
        /// Overwritten by every GetHSSJ call before GetSingValue runs; ExecuteSQL uses whatever
        /// connection was stored last.
        /// </summary>
        public static SqlConnection m_conn;

        public Class_GetHSSJ()
        {
        }

        #region 公共方法

        public static string GetRecorderString(SqlDataReader reader, int i)
        {
            // NULL becomes "", so callers cannot tell NULL from an empty string; a non-string
            // column makes GetString throw.
            if (reader.IsDBNull(i))
                return "";
            else 
                return reader.GetString(i);
        }

        /// <summary>
        /// Yields the first column of the first row, or "" when there is no row, the value is NULL
        /// or a SqlException occurs; other exceptions propagate.
        /// </summary>
        public static string GetSingValue(string sql)
        {
            string result = "";
            SqlCommand cmd = null;
            SqlDataReader dr = null;
            try
            {
                cmd = new SqlCommand(sql, m_conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    result = GetRecorderString(dr, 0);
                }

            }
            catch (SqlException)
            {
                result = "";
            }
            finally
            {
                if (dr != null)
                    dr.Close();
            }
            return result;
        }

        public static int ExecuteSQL(String sql)
        {
            Int32 result = -1;
            SqlCommand cmd = new SqlCommand(sql, m_conn);
            // Zero removes the time limit, so long statements are never cut off by the client.
            cmd.CommandTimeout = 0;
            try
            {
                result = cmd.ExecuteNonQuery();
            }
            catch (SqlException)
            {
                return -1;
            }
            return result;
        }
        #endregion


        /// <summary>
        /// Parts are pasted into table names, so only Unicode letters, digits and underscore pass;
        /// null is allowed, and the exception message is the parameter name.
        /// </summary>
        private static void CheckNamePart(string part, string paramName)
        {
            if (part == null)
                return;
            foreach (char c in part)
            {
                if (!char.IsLetterOrDigit(c) && c != '_')
                    throw new ArgumentException(paramName);
            }
        }

        public static string GetHSSJ_SR_R(string strZT, string strDate, SqlConnection conn)
        {
            CheckNamePart(strZT, "strZT");
            CheckNamePart(strDate, "strDate");
            m_conn = conn;
            // Compares the first six characters of the set's dqsj with strDate, so strDate must be
            // in the same six-character form; for example "202403" names March 2024 as the current
            // period. When the lookup returns "" (no row, NULL, or SqlException) or a value shorter
            // than six, it is padded with spaces and so does not match.
            if (GetSingValue(" select dqsj from tb_his_zt where bh='" + (strZT ?? "").Replace("'", "''") + "'").PadRight(6).Substring(0, 6) != strDate)
                return " tb" + strZT + strDate + "_SR_R ";
            else
                return " tb" + strZT + strDate + "_SR_R_Total ";
        }

        /// <summary>
        /// Same lookup as GetHSSJ_SR_R, but yields _ZC_R or _ZC_R_Total names.
        /// </summary>
        public static string GetHSSJ_ZC_R(string strZT, string strDate, SqlConnection conn)
        {
            CheckNamePart(strZT, "strZT");
            CheckNamePart(strDate, "strDate");
            m_conn = conn;
            if (GetSingValue(" select dqsj from tb_his_zt where bh='" + (strZT ?? "").Replace("'", "''") + "'").PadRight(6).Substring(0, 6) != strDate)
                return " tb" + strZT + strDate + "_ZC_R ";
            else
                return " tb" + strZT + strDate + "_ZC_R_Total ";
        }

    }
}

// An outside program's part, no more: what a web page or another program does with the report calls the program
// keeps for it (ClassKHCacu/ClassYSCacu.WebGetPage, ClassFormulaVer2.GetTableData/_gys, Class_GetHSSJ). It starts
// the session as the program's start does, calls each on the reports named, and prints what each returns.
// Arguments: folder, assessment report, budget report, formula-script report, its VAR value, an earlier period.
extern alias app;
using System;
using System.Collections;
using Microsoft.Office.Interop.Owc11;
using VELRETRO;
using SqlConnection = app::System.Data.SqlClient.SqlConnection;

namespace VELRETRO.Example
{
    static class OutsideProgram
    {
        static void Main(string[] args)
        {
            string folder = args[0];
            if (Program.Start() == null) return;
            Console.WriteLine("session: account set " + Global.m_strZT + ", period " + Global.m_strDate + ", staff " + Global.m_strOperator);

            System.IO.Directory.CreateDirectory(folder + "/kh");
            System.IO.Directory.CreateDirectory(folder + "/ys");
            Console.WriteLine("ClassKHCacu.WebGetPage(" + args[1] + "): " + ClassKHCacu.WebGetPage(args[1], "", Global.m_strDate, "考核查询", folder + "/kh", new SpreadsheetClass()) + " in " + folder + "/kh");
            Console.WriteLine("ClassYSCacu.WebGetPage(" + args[2] + "): " + ClassYSCacu.WebGetPage(args[2], "", Global.m_strDate, "考核查询", folder + "/ys", new SpreadsheetClass()) + " in " + folder + "/ys");

            ArrayList parameters = new ArrayList { args[4] };
            Console.WriteLine("ClassFormulaVer2.GetTableData(" + args[3] + "): " + ClassFormulaVer2.GetTableData(args[3], Global.m_strDate, Global.m_strZT, parameters, "报表", folder, true, true));
            Console.WriteLine("ClassFormulaVer2.GetTableData_gys(" + args[3] + "): " + ClassFormulaVer2.GetTableData_gys(args[3], Global.m_strDate, Global.m_strZT, parameters, "报表", folder, true, true));

            using (SqlConnection conn = new SqlConnection(Global.strConnString))
            {
                conn.Open();
                foreach (string kjq in new[] { Global.m_strDate, args[5] })
                    Console.WriteLine("Class_GetHSSJ " + kjq + ": income " + Class_GetHSSJ.GetHSSJ_SR_R(Global.m_strZT, kjq, conn) + ", expense " + Class_GetHSSJ.GetHSSJ_ZC_R(Global.m_strZT, kjq, conn));
            }
        }
    }
}

/*
 * Builds the SQL side of the report formula engine: temporary tables keyed by responsibility
 * centre (zrzx) and staff number (rygh), WHERE filters built from /K, /R and /X selectors,
 * aggregate functions, and the binary operators that combine numbers, tables and item references.
 * Each operator either folds two numbers into numeric text or creates a fresh temp table, fills it
 * with one INSERT ... SELECT, and returns the table name, which becomes the operand of the next
 * step. The shared counter m_random keeps temp table names distinct. The shared flag g_bzb, which
 * operate_gs sets, switches ledger mode: tables gain tdatetime and zy columns and constant fills
 * are skipped. stb_ks names the table whose xmbm, zrzx, rygh and sj rows the \x item references
 * are summed from.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms; 
using System.Collections;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls; 
using System.Data.SqlClient;

namespace VELRETRO
{ 
	#region 预算的计算

	public partial class ClassYSCacu
	{
		/// <summary>
		/// 创建零时个人数据表
		/// </summary>
		/// <returns></returns>
		static string   CreateTB_gr()
		{
              // Incrementing the shared counter before building the name gives each call its own
              // table, e.g. prefix+"7" and then prefix+"8".
              m_random++;
			  string stb=Global.GetTempTableName()+m_random.ToString();
			  // sj defaults to 0, so an insert that leaves it out still stores a number that later
			  // arithmetic can use.
			  string sc=" create table "+stb+"(zrzx varchar(50),rygh varchar(50),sj float default 0) ";   

			  // In ledger mode two trailing columns carry each row's date and memo; the
			  // operate_calcu_* helpers append ",tdatetime,zy" after sj, so the column order here
			  // must stay zrzx, rygh, sj, tdatetime, zy.
			  if(g_bzb==true)
				sc=" create table "+stb+"(zrzx varchar(50),rygh varchar(50),sj float default 0,tdatetime varchar(50),zy varchar(500)) ";   
			  
		      
			  // The table is created at once, and only its name is returned; the caller owns it
			  // from here.
			  Global.ExecuteSQL(sc);
			  return stb;
		}
		/// <summary>
		/// 创建零时项目数据表
		/// </summary>
		/// <returns></returns>
		static string   CreateTB_xm()
		{
              m_random++;
              string stb=Global.GetTempTableName()+m_random.ToString();
			  // xmbm comes first so operate_Countv can put a literal item code ahead of zrzx; sj
			  // has no default in this table.
			  string sc=" create table "+stb+" ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";       
		      Global.ExecuteSQL(sc);
			  return stb;
		}
		 
		 
		

		/// <summary>
		/// 拆分
		/// </summary>
		/// <param name="org"></param>
		/// <param name="sa"></param>
		/// <returns></returns>
		static void splitItem(string org,ArrayList sa, string split)
		{ 
			// Any token that occurs inside this string is treated as an operator or bracket and is
			// skipped.
			string syf="$^+-*/()!";
			int pos;
			pos=0;
			while(pos<org.Length)
			{
				// A trailing "!" is appended as an end marker; read must move pos forward past
				// each token, and an empty token ends the scan so the loop cannot spin.
				string sread=read(ref pos,org+"!");
				if(sread=="") return ;
               
               
				if(syf.IndexOf(sread)==-1)
				{
					// Only tokens that start with the prefix count; the prefix is cut off and
					// repeats are ignored, so with split "\x" a token "\x101" adds "101" once
					// however often it appears.
					if(sread.IndexOf(split)==0)
					{ 
						string item=sread.Substring(split.Length);
						if(sa.Contains(item)==false)
							sa.Add(item);
					}
				}
                
			}   
                   
		}

        
		/// <summary>
		/// 设置常数
		/// </summary>
		/// <param name="stb"></param>
		/// <param name="type"></param>
		/// <param name="sj"></param>
		static void SetConstSJ(string stb,string type,string sj)
		{
			// In ledger mode constants are never written as rows, and the target table stays as it
			// is.
			if (g_bzb==true) return;
	
			string sc;
			// "ks" writes one row per unit (BM from m_strKHDY); any other type writes one row per
			// person from m_strKHRY. sj is pasted in as SQL text, so it has to be a numeric
			// literal such as "1".
			if(type=="ks")
				sc=" insert into "+stb+" (zrzx,sj ) select BM , "+sj+" from "+m_strKHDY;
			else
				sc=" insert into "+stb+" (zrzx,rygh,sj ) select  zrzx ,gh, "+sj+" from "+m_strKHRY;
			Global.ExecuteSQL(sc);
		}
		
		/// <summary>
		/// 填充设置常数
		/// </summary>
		/// <param name="stb"></param>
		/// <param name="type"></param>
		/// <param name="sj"></param>
		static void FillConstSJ(string stb,string type,string sj)
		{
			// Ledger mode skips the fill here as well.
			if (g_bzb==true) return;
	
			string sc;
           // Only keys that are missing from stb are added, so values already present are kept;
           // person rows are matched on the joined text zrzx+gh.
           if(type=="ks")
				sc=" insert into "+stb+" (zrzx,sj) select BM , "+sj+" from "+m_strKHDY+
				   " where   bm not in (select zrzx from "+stb+")";
			else
				sc=" insert into "+stb+" (zrzx,rygh,sj ) select zrzx ,gh, "+sj+" from "+m_strKHRY+
				   " where  zrzx+gh not in (select zrzx+rygh from "+stb+")";
            
			Global.ExecuteSQL(sc);
		}
        

		/// <summary>
		/// 删除现有数据
		/// </summary>
		/// <param name="type"></param>
		/// <param name="stb"></param>
		static void DeleteSJ(string stb,string type)
		{
			string sc;
			// Both branches build the same DELETE, so type has no effect on the result.
			if(type=="ks")
				sc=" delete from "+stb;
			else
				sc=" delete from  "+stb;
			Global.ExecuteSQL(sc);
		}
        
		 

		
		
		/// <summary>
		/// 获得查看表达式的sql where 语句
		/// </summary>
		/// <param name="sf">表达式</param>
		/// <param name="kjq">口径期间</param>
		/// <returns></returns>
		static public string GetSqlWhere(string sf,string kjq)
		{
			// This overload throws away the partial clauses and the /X table name and returns only
			// the combined filter.
			string sqlk="";
			string sqlx="";
            string sqlr="";
            string tbxm="";
             
            return GetSqlWhere(sf,kjq,ref sqlk,ref sqlx,ref sqlr,ref tbxm);
		}
		/// <summary>
		/// Returns unit, person and item clauses joined with AND. Each clause either points at a
		/// temp table of the selected keys or is " 1=1 " when its selector is absent. Any /L
		/// selector that cannot be resolved returns "1=2" at once, so the filter then matches
		/// nothing. The ref outputs expose each clause and the /X table name.
		/// </summary>
		static public string GetSqlWhere(string sf,string kjq,ref string sqlk,
			ref string sqlx,ref string sqlr,ref string   tbxm )
		{ 
			String sc;
			string str_ys_yszb=Global.str_ys_yszb;
			string str_ys_zrzx=Global.str_ys_zrzx;        
                
			ArrayList sa=new ArrayList();
			// GetFormulaPart gathers the /K segments of sf into sa; the same list is passed again
			// for /R and /X.
			Global.GetFormulaPart(sf,"/K","/",sa);
			if (sa.Count>0)
			{
				string stk=Global.GetTempTableName()+"_ks";
				sc=" create table "+stk+" ( zrzx varchar(50))";
				Global.ExecuteSQL(sc);
				for(int i=0;i<sa.Count;i++)
				{
					string tm=sa[i].ToString().Trim();  
					    
	                    // Backslash spellings of /L and /V are turned into slash form before the
	                    // "/L" test.
	                    tm=tm.Replace(@"\L","/L");
			            tm=tm.Replace(@"\V","/V");
                    bool bsame=false;
					// A "^" anywhere marks the codes as exact units, and the first character is
					// removed, so "^A01" becomes "A01".
					if(tm.IndexOf("^")!=-1) {bsame=true;tm=tm.Substring(1);}
                    
					// A bare /K resets the selection to every unit in str_ys_zrzx.
					if (tm=="")
					{
						sc =" delete from "+stk;
						Global.ExecuteSQL(sc);
						sc=" insert into "+stk+" select bm from "+str_ys_zrzx;
						Global.ExecuteSQL(sc);
					}
					else if(tm.IndexOf("/L")!=-1)
					{
						string s1="";
						string s2="";
						// GetLV splits the selector into s1 and s2; an empty s2 makes the whole
						// filter select nothing.
						Global.GetLV(tm,ref s1,ref s2); 
						if(s2=="")
						{
							return "1=2";
						}
						sc=Global.GetSubSql("责任中心",s1,s2,"");
						// A condition that comes back as "(1=1" is treated as unresolved, and the
						// filter again becomes "1=2".
						if(sc.Trim()=="(1=1")
						{ 
							return "1=2";
						}
						sc=" select bm from "+str_ys_zrzx+" where "+sc;
						// Deleting before inserting keeps each unit once when several segments
						// select it.
						Global.ExecuteSQL(" delete from "+stk+ " where zrzx in ("+sc+") ");
						Global.ExecuteSQL(" insert into "+stk+" "+sc+" ");
                        
					}
					else if(tm.IndexOf("tb_")!=-1)
					{ 
						 
						// A "tb_" reference replaces the working table outright; sqlk then reads
						// zrzx from that table, and units gathered by earlier segments drop out.
						stk=tm;
					}
						
						
					else
					{
						// Comma list of codes, e.g. "A01,A02"; empty entries are skipped.
						string [] items= tm.Split(',');
                        
                        
						for(var j=0;j<items.GetLength(0);j++)
						{
							tm=items[j].Trim();
							if(tm=="") continue; 

                        
							 
							// With "^" each code is taken literally. Otherwise GetSubZRZX turns
							// the code into a table, and every zrzx in that table is added.
							if(bsame==true)
							{
								// List entries after the first can carry their own "^", which is
								// dropped here.
								if(tm[0]=='^')tm=tm.Substring(1);
                                 
								sc=" delete from "+stk+" where zrzx ='"+tm.Replace("'","''")+"'";
								Global.ExecuteSQL(sc);
								sc=" insert into "+stk+" values('"+tm.Replace("'","''")+"')";
								Global.ExecuteSQL(sc);
							}
							else
							{
								string tbksdm = Global.GetSubZRZX(tm,str_ys_zrzx);
								ArrayList a1=new ArrayList();
								Global.FillArrayList1(a1," select zrzx from "+tbksdm);
                                 
                                
								foreach(string s in a1)
								{
                                 
									sc=" delete from "+stk+" where zrzx ='"+s.Replace("'","''")+"'";
									Global.ExecuteSQL(sc);
									sc=" insert into "+stk+" values('"+s.Replace("'","''")+"')";
									Global.ExecuteSQL(sc); 
								}
							} 
						}
					}
				} //end for 
				// The unit clause becomes a subquery over the gathered table, e.g. " zrzx in (
				// select zrzx from X_ks) ".
				sqlk=" zrzx in ( select zrzx from "+stk+") ";
			}
			else
				sqlk=" 1=1 ";
             
			////人员
			///////////////////////////////////////////////
			Global.GetFormulaPart(sf,"/R","/",sa);
			// Person selection follows the same pattern. The key is zrzx+' '+rygh, and the space
			// keeps "A0"+"1007" apart from "A01"+"007".
			if (sa.Count>0)
			{
				string str=Global.GetTempTableName()+"_ry";
				sc=" create table "+str+" ( zrzx varchar(50),rygh varchar(50))";
				Global.ExecuteSQL(sc); 
				for(int i=0;i<sa.Count;i++)
				{
					string tm=sa[i].ToString().Trim();  
					 
					if (tm=="")
					{
						sc =" delete from "+str;
						Global.ExecuteSQL(sc);
						// A bare /R selects every person in str_t_khry.
						sc=" insert into "+str+" select zrzx,gh from "+Global.str_t_khry;
						Global.ExecuteSQL(sc);
					}
					else if(tm.IndexOf("/L")!=-1)
					{
						string s1="";
						string s2="";
						Global.GetLV(tm,ref s1,ref s2); 
						if(s2=="")
						{
							return "1=2";
						}
						sc=Global.GetSubSql("责任个人",s1,s2,"");
						if(sc.Trim()=="(1=1")
						{ 
							return "1=2";
						}
						 
						// The delete uses the same zrzx+' '+gh key that the insert produces, so
						// segments that overlap add no duplicates.
						Global.ExecuteSQL(" delete from "+str+ " where zrzx+' '+rygh in (select zrzx+' '+gh from "+Global.str_t_khry+" where "+sc+" )");
						Global.ExecuteSQL(" insert into "+str+" select zrzx,gh from "+Global.str_t_khry+" where "+sc);
                         
					}
                     
					else
					{
						string [] items= tm.Split(',');
		
						for(var j=0;j<items.GetLength(0);j++)
						{
							tm=items[j].Trim();
							if(tm=="") continue;
							 
	 
							// A listed code is matched on gh, so every (zrzx, gh) row with that
							// staff number is added; a person listed under two units gives two
							// rows.
							sc=" delete from "+str+" where gh ='"+tm.Replace("'","''")+"'";
							Global.ExecuteSQL(sc);
							sc=" insert into "+str+" select zrzx,gh from "+Global.str_t_khry+" where gh='"+tm.Replace("'","''")+"'";
							Global.ExecuteSQL(sc);
						} 
					}
				} //end for 
				sqlr=" zrzx+' '+rygh in ( select zrzx+' '+rygh from "+str+") ";
			}
			else
				sqlr=" 1=1 ";
			////////////////
			////考核项目
			/////////////////////////
			tbxm=Global.GetTempTableName()+"_xm";
			Global.GetFormulaPart(sf,"/X","/",sa);
			if (sa.Count>0)
			{ 
				sc=" create table "+tbxm+" ( xmbm varchar(50))";
				Global.ExecuteSQL(sc);
				for(int i=0;i<sa.Count;i++)
				{
					string tm=sa[i].ToString().Trim();  
					 
					 
					// /X has no bare-selector case: an empty segment splits into one blank entry,
					// nothing is added, and sqlx then matches no items.
					if(tm.IndexOf("/L")!=-1)
					{
						string s1="";
						string s2="";
						Global.GetLV(tm,ref s1,ref s2); 
						if(s2=="")
						{
							return "1=2";
						}
						sc=Global.GetSubSql("考核项目",s1,s2,"");
						if(sc.Trim()=="(1=1")
						{ 
							return "1=2";
						}
						// Item codes are resolved against str_ys_yszb.
						sc=" select bm from "+str_ys_yszb+" where "+sc;
						Global.ExecuteSQL(" delete from "+tbxm+ " where xmbm in ("+sc+") ");
						Global.ExecuteSQL(" insert into "+tbxm+" "+sc+" ");
                         
					} 
					else
					{
						string [] items= tm.Split(',');
		
						for(var j=0;j<items.GetLength(0);j++)
						{
							tm=items[j].Trim();
							if(tm=="") continue; 
	 
							sc=" delete from "+tbxm+" where xmbm ='"+tm.Replace("'","''")+"'";
							Global.ExecuteSQL(sc);
							sc=" insert into "+tbxm+" values('"+tm.Replace("'","''")+"')";
							Global.ExecuteSQL(sc);
						} 
					}
				} //end for 
				sqlx=" xmbm in ( select xmbm from "+tbxm+") ";
			} 
			else
				sqlx=" 1=1 ";
			 
			// With only /K given the result is "zrzx in (...) and  1=1  and  1=1 ".
			return sqlk+" and "+sqlr+" and "+sqlx;
		}

		/// <summary>
		/// 平均值
		/// </summary>
		/// <param name="by">表达式</param>
		/// <param name="ks"></param>
		/// <param name="kjq">口径期间</param>
		/// <returns></returns>
		static string operate_Averagef(string by,bool ks,string kjq)
		{
			string swhere,stb;
			// The operand is "table" or "table;selector". The text before the first ";" names the
			// table and the rest goes to GetSqlWhere, e.g. "tb_x;/KA01" averages sj over the rows
			// of tb_x for unit A01.
			if(by.IndexOf(";")==-1)
			{
				swhere="";
				stb=by;
			}
			else
			{
				stb=by.Substring(0,by.IndexOf(";"));
				by=by.Substring(1+by.IndexOf(";"));
				swhere=" where "+GetSqlWhere(by,kjq);
			}
			string sc=" select avg(sj) from "+stb+" "+swhere;
			// The value is returned as numeric text so that operate_gs can use it as a number.
			return Global.GetSingValueDouble(sc).ToString();
		}

		/// <summary>
		/// 合计值
		/// </summary>
		/// <param name="by">表达式</param>
		/// <param name="ks"></param>
		/// <param name="kjq">口径期间</param>
		/// <returns></returns>
		static string operate_Countf(string by,bool ks,string kjq)
		{
			string swhere,stb;
			if(by.IndexOf(";")==-1)
			{
				swhere="";
				stb=by;
			}
			else
			{
				stb=by.Substring(0,by.IndexOf(";"));
				by=by.Substring(1+by.IndexOf(";"));
				swhere=" where "+GetSqlWhere(by,kjq);
			}
			// Returns the sum of sj over the filtered rows.
			string sc=" select sum(sj) from "+stb+" "+swhere;
			return Global.GetSingValueDouble(sc).ToString();
		}

		/// <summary>
		/// 按责任中心计数
		/// </summary>
		/// <param name="by">表达式</param>
		/// <param name="ks"></param>
		/// <param name="kjq">口径期间</param>
		/// <returns></returns>
		static string operate_Countv(string by,bool ks,string kjq)
		{
			// Counts rows per unit into a new project table, with the literal 'count' as xmbm and
			// a blank rygh; it returns the table name, not a number.
			string stbr=CreateTB_xm();
			string swhere,stb;
			if(by.IndexOf(";")==-1)
			{
				swhere="";
				stb=by;
			}
			else
			{
				stb=by.Substring(0,by.IndexOf(";"));
				by=by.Substring(1+by.IndexOf(";"));
				swhere=" where "+GetSqlWhere(by,kjq);
			}
			string sc=" insert into "+stbr+" select  'count',zrzx, ' ',count(*) from "+stb+" "+swhere+" group by zrzx ";
			Global.ExecuteSQL(sc);
			return stbr;
		}

		/// <summary>
		/// 公式合计值
		/// </summary>
		/// <param name="by">表达式</param>
		/// <param name="ks"></param>
		/// <param name="kjq">口径期间</param>
		/// <returns></returns>
		static string operate_Sumf(string by,bool ks,string kjq)
		{
			string swhere,sgs;
			if(by.IndexOf(";")==-1)
			{
				swhere="";
				sgs=by;
			}
			else
			{
				sgs=by.Substring(0,by.IndexOf(";"));
				by=by.Substring(1+by.IndexOf(";"));
				swhere=" where "+GetSqlWhere(by,kjq);
			}
			// The text before ";" is a formula. It is wrapped as an assignment to the item "####",
			// evaluated by CacuGS into a fresh project table, and then summed under the selector.
			sgs="/X####="+sgs;
			string stb=CreateTB_xm();
			stb=CacuGS(sgs,stb,kjq,ks,null);
			string sc=" select sum(sj) from "+stb+" "+swhere;
			return Global.GetSingValueDouble(sc).ToString();
		}

        /// <summary>
        /// 由类型得到操作符号
        /// </summary>
        /// <param name="a">第一个操作数</param>
        /// <param name="theta">算术运算符,class global中定义</param>
        ///  <param name="b">第二个操作数</param>
        /// <param name="type">ks,gr</param>
        /// <returns></returns>  
        static   string    operate_gs(string a,string theta,string b,string type,bool bzb)
        {
            // The caller's mode is stored in the shared g_bzb before any table is created, so
            // CreateTB_gr and the calcu helpers below follow it.
            g_bzb=bzb;
            bool sa=IsDigit(a);
            bool sb=IsDigit(b);
            double aa=0;
            double bb=0;
            double sc=0;
       
            if(sa==true) aa=Convert.ToDouble(a);
            if(sb==true) bb=Convert.ToDouble(b);
            // When both operands are numeric the result is computed here and returned as text, and
            // no table is created.
            if(sa==true && sb==true)
            {
                switch(theta[0])
                {
                    case '+':
                          sc=aa+bb;
                          break;
                    case '-':
                          sc=aa-bb;
                          break;
                    case '*':
                        sc=aa*bb;
                        break;
                    case '/':
                        // Division by zero gives 0 instead of infinity.
                        if (bb==0) sc=0 ;else
                              sc=aa/bb;
                        break;
                    case '^': //不要乱用,不支持很大的指数,
                        sc= Math.Pow(aa,bb);
                        // A result beyond ±1e200 throws, so the caller gets an exception and no
                        // value.
                        if(sc< (-1e200) || sc > 1e200) 
                        {sc=0;
                        throw new System.ArgumentException("指数运算不合法!");
                        }
                          
                        break;
                    default:
                        throw new System.ArgumentException("未知符号");                        
                }   
                string ts=Convert.ToString(sc);               
                return ts;
            }  
            else
            {
                string  stb;  
                // When exactly one side is numeric, the other side is a "tb_" table (tn/nt) or a
                // "\x" item (in/ni). If neither pattern matches, the empty new table is returned.
                if(sa==true || sb==true)
                {
                if(type=="ks") 
                    stb=CreateTB_ks();
                else
                    stb=CreateTB_gr();

                if ((a.IndexOf("tb_")!=-1) || (b.IndexOf("tb_")!=-1))
                {
                    if( a.IndexOf("tb_")!=-1)
                        operate_calcu_tn(stb,a,  b,  theta,type);
                    else
                        operate_calcu_nt(stb,a,  b,  theta,type);
                }
                else    
                if ((a.IndexOf(@"\x")!=-1) || (b.IndexOf(@"\x")!=-1))
                {
                    if( a.IndexOf(@"\x")!=-1)
                        operate_calcu_in(stb,a,  b,  theta,type);
                    else
                        operate_calcu_ni(stb,a,  b,  theta,type);   
                }
                return stb;
                }
                else
                {  
                if(type=="ks") 
                    stb=CreateTB_ks();
                else
                    stb=CreateTB_gr();
                // When neither side is numeric, the helper is chosen by which side names a "tb_"
                // table: tt, ti, it, or ii when neither does.
                if( a.IndexOf("tb_")!=-1 && b.IndexOf("tb_")!=-1)
                    operate_calcu_tt(stb,a,  b,  theta,type);
                else
                    if(a.IndexOf("tb_")!=-1 && b.IndexOf("tb_")==-1)
                    operate_calcu_ti(stb,a,  b,  theta,type);
                else
                    if(a.IndexOf("tb_")==-1 && b.IndexOf("tb_")!=-1)
                    operate_calcu_it(stb,a,  b,  theta,type);
                else
                    operate_calcu_ii(stb,a,  b,  theta,type);                    
                return stb;  
                }      
                   
            }    
        }
        /// <summary>
        /// 考核项目金额 按率
        /// </summary>
        /// <param name="stb"></param> 
        /// <param name="by">表达式</param>
        /// <param name="typefp">计算方式</param>
        /// <param name="kslx">考核类型</param>

        static void operate_by(string stb,string by,string typefp,string kslx)
        {
            // Unit weighting: each unit's share is the value of the item expression for that unit
            // divided by the grand total over all units, e.g. by "\x01+\x02" uses items "01" and
            // "02".
            ArrayList sa = new ArrayList();
            splitItem(by , sa , @"\x");
            if(sa.Count<=0)
            {
                // Without item references every unit gets the constant weight 1.
                SetConstSJ(stb,"ks","1");
            }
            else
            {
                m_random++;	
                string stbr=Global.GetTempTableName()+m_random.ToString();  
                string sc="  create table "+stbr+" (zrzx varchar(50)" ;
                int i=0;
                for(;i<sa.Count;i++)
                    sc=sc+",x"+sa[i].ToString()+"  float default 0";
                sc=sc+")";
                Global.ExecuteSQL(sc); 
                    
                sc=" insert into "+stbr+" select zrzx ";
                for(i=0;i<sa.Count;i++)
                    sc=sc+", case when  xmbm ='"+sa[i].ToString()+"' then  sj  else 0  end ";

                sc=sc+" from "+stb_ks;
                   
                Global.ExecuteSQL(sc);   

                by=by.Replace(@"\x","x");  
                // The denominator covers every unit, e.g. unit totals of 30 and 70 give da=100.
                sc="  select sum("+by+") from "+stbr;  
                                       
                double da=Global.GetSingValueDouble(sc); 
                // A total near zero falls back to weight 1 and avoids division by zero.
                if(Math.Abs(da)<=0.00001) SetConstSJ(stb,"ks","1"); else
                {
                    // Only units whose typefp column in m_strKHDY equals kslx are written; with
                    // da=100 a unit with 30 gets 0.3. Because the denominator includes every unit,
                    // the shares written here can add up to less than 1.
                    sc=" insert into "+stb+" select zrzx,sum("+by+")/("+da.ToString()+")"+" from "+stbr+
                        "  where zrzx in ( select bm from "+m_strKHDY+" where "+typefp+"='"+kslx.Replace("'","''")+ "') group by zrzx ";

                   Global.ExecuteSQL(sc);
                }
            } 
            
        }
        /// <summary>
        /// 考核项目金额 按率
        /// </summary>
        /// <param name="stb"></param> 
        /// <param name="by">表达式</param>
        /// <param name="typekhdy"></param>
        /// <param name="kslx">考核类型</param>
        /// <param name="typefp">计算方式,应为某个定义行</param>
        /// <param name="rylx">人员类型</param>
		/// <param name="ry">人员</param> 
        static void operate_by(string stb,string by,string typekhdy,string kslx,string typefp,
            string rylx,string ry)
        {
            // Person weighting: same pivot as the unit version, keyed by zrzx and rygh, and
            // limited to people whose role matches ry.
            ArrayList sa = new ArrayList();
            splitItem(by , sa , @"\x");
            if(sa.Count<=0)
            {
                  
                    SetConstSJ(stb,"gr","1");           
            }
            else
            {
                m_random++;	
                string stbr=Global.GetTempTableName()+m_random.ToString();  
                string sc="  create table "+stbr+" (zrzx varchar(50),rygh varchar(50) " ;
                int i=0;
                for(;i<sa.Count;i++)
                    sc=sc+",x"+sa[i].ToString()+"  float default 0";
                sc=sc+")";
                Global.ExecuteSQL(sc); 
                    
                sc=" insert into "+stbr+" select zrzx,rygh ";
                for(i=0;i<sa.Count;i++)
                    sc=sc+", case when  xmbm ='"+sa[i].ToString()+"' then  sj  else 0  end ";

                sc=sc+" from "+stb_ks;
                   
                    Global.ExecuteSQL(sc);   

                sc="  select zrzx,rygh ";
                for(i=0;i<sa.Count;i++)
                    sc=sc+", sum(x"+sa[i].ToString()+")+0.0000000001 x"+sa[i].ToString()+"  ";
                 sc=sc+"   into "+stbr+"1 from "+stbr+" group by zrzx,rygh";   
                    
                Global.ExecuteSQL(sc);  
                stbr+="1";
                by=by.Replace(@"\x","x");  
                string[] str=null;

                // ry is a comma list of role codes. Each code is looked up in str_t_sxdy under
                // dxlx '员工角色' and the sxlx from GetSXItem_reverse, and the name found is compared
                // with the typefp column.
                str=ry.Split(',');


                string sbb = Global.GetSXItem_reverse("责任个人", typefp);

                // Starting from " 1=2 " means the OR chain matches nobody until a role adds a
                // condition.
                string swhere = " 1=2 ";

                for(int m=0;m<str.GetLength(0);m++)
                {
                    string sty = Global.GetSingValue(" select mc from " + Global.str_t_sxdy + " where dxlx='员工角色' and sxlx='" + sbb.Replace("'","''") + "' and dm='" + str[m].Trim().Replace("'","''") + "'");
                    swhere = swhere + " or " + typefp + "='" + sty.Replace("'","''") + "'";
                }

                // A blank ry removes the role filter, so everyone in m_strKHRY counts.
                if (str.GetLength(0) == 0 || ry.Trim() == "")
                    swhere = "1=1";
                

                // Here the denominator uses the same people as the numerator, so the shares
                // written add up to about 1 across them.
                sc=" select sum("+by+") from "+stbr + " where zrzx+' '+rygh in ( select zrzx+' '+gh from "+m_strKHRY+" where "+swhere+")"; 
                    
                 double da=Global.GetSingValueDouble(sc); 
                 if(Math.Abs(da)<=0.00001) SetConstSJ(stb,"gr","1"); else
                    {  
                        sc=" insert into "+stb+" select zrzx,rygh,sum("+by+")/("+da.ToString()+")"+" from "+stbr+
                            " where zrzx+' '+rygh in ( select zrzx+' '+gh from "+m_strKHRY+" where "+swhere+")     group by zrzx,rygh  ";
                        Global.ExecuteSQL(sc);
                    }
            } 
            
        }

        /// <summary>
        /// 考核项目金额 按项目比例
        /// </summary>
        /// <param name="stb"></param> 
        /// <param name="by">表达式</param>
        /// <param name="typefp">计算方式</param>
        /// <param name="kslx">考核类型</param>
        static void  operate_bl(string stb,string by,string typefp,string kslx)
        {
            // Unit weighting by item ratio: same pivot as the unit operate_by, but the total
            // counts only units whose typefp equals kslx, so their shares add up to 1.
            ArrayList sa = new ArrayList();
            splitItem(by , sa , @"\x");
            if(sa.Count<=0)
            {
                SetConstSJ(stb,"ks","1");
            }
            else
            {
                m_random++;	
                string stbr=Global.GetTempTableName()+m_random.ToString();  
                string sc="  create table "+stbr+" (zrzx varchar(50)" ;
                int i=0;
                for(;i<sa.Count;i++)
                    sc=sc+",x"+sa[i].ToString()+"  float default 0";
                sc=sc+")";
                Global.ExecuteSQL(sc); 
                    
                sc=" insert into "+stbr+" select zrzx ";
                for(i=0;i<sa.Count;i++)
                    sc=sc+", case when  xmbm ='"+sa[i].ToString()+"' then  sj  else 0  end ";

                sc=sc+" from "+stb_ks;
                   
                Global.ExecuteSQL(sc);   

                by=by.Replace(@"\x","x");  
                // E.g. two matching units with 20 and 60 give da=80, and weights of 0.25 and 0.75.
                sc="  select sum("+by+") from "+stbr+" where zrzx in ( select bm from "+m_strKHDY+" where "+typefp+"='"+kslx.Replace("'","''")+ "') "; 
                                       
                double da=Global.GetSingValueDouble(sc); 
                if(Math.Abs(da)<=0.00001) SetConstSJ(stb,"ks","1"); else
                {
                    sc=" insert into "+stb+" select zrzx,sum("+by+")/("+da.ToString()+")"+" from "+stbr+
                        "  where zrzx in ( select bm from "+m_strKHDY+" where "+typefp+"='"+kslx.Replace("'","''")+ "') group by zrzx ";
                   Global.ExecuteSQL(sc);
                }
            } 
            
            
        }

        #region calcu  

        /// <summary>
        /// // tbkh \operate &\number
        /// </summary>
        /// <param name="stbr"></param>
        /// <param name="stb"></param>
        /// <param name="snum"></param>
        /// <param name="theta"></param>
        static void operate_calcu_tn(string stbr,string stb,string snum,string theta,string type)
        {
            string sc;
            string sdesc="";
            // In ledger mode tdatetime and zy are copied from the source after sj, in the column
            // order that CreateTB_gr uses.
            if(g_bzb==true) sdesc=",tdatetime,zy ";
            // The number is wrapped in brackets, so theta "-" with snum "-5" gives "sj-(-5)"; each
            // source row gives one result row.
            if(type=="ks") 
              sc=" insert into "+stbr+" select zrzx, sj"+theta+
                "("+snum+") "+sdesc+" from "+stb;
            else
                sc=" insert into "+stbr+" select zrzx,rygh, sj"+theta+
                "("+snum+") "+sdesc+" from "+stb;
               
            Global.ExecuteSQL(sc);
        }
        /// <summary>
        /// // \number &\operate tbkh
        /// </summary>
        /// <param name="stbr"></param>
        /// <param name="snum"></param>
        /// <param name="stb"></param> 
        /// <param name="theta"></param>
        static void operate_calcu_nt(string stbr,string  snum,string stb,string theta,string type)
        {
         
                string sc;
            string sdesc="";
            if(g_bzb==true) sdesc=",tdatetime,zy ";          
            // Mirror of operate_calcu_tn with the number on the left, e.g. "(100)/sj".
            if(type=="ks") 
                sc=" insert into "+stbr+" select zrzx, ("+snum+")"+theta+
                 "sj "+sdesc+" from "+stb;
            else
                sc=" insert into "+stbr+" select zrzx,rygh, ("+snum+")"+theta+
                    "sj "+sdesc+" from "+stb;
            Global.ExecuteSQL(sc);
        }
        /// <summary>
        /// // tbkh \operate \xm
        /// </summary>
        /// <param name="stbr"></param>
        /// <param name="stb"></param>
        /// <param name="sxm"></param>
        /// <param name="theta"></param>
        static void operate_calcu_ti(string stbr,string stb,string sxm,string theta,string type)
        {
            // The item code stays once "\x" is removed. Its stb_ks rows are summed into a temp
            // table, which operate_calcu_tt then combines with stb row by row.
            sxm=sxm.Replace(@"\x","");
            
            string stb1;
            string sc;
            string sdesc="";
           if(g_bzb==true) sdesc=",tdatetime,zy ";
            
           if(type=="ks")
               {
                   stb1=CreateTB_ks();
                   sc="insert into "+stb1+" select zrzx,sum(sj) sj "+sdesc+" from "+stb_ks+" where xmbm='"+sxm.Replace("'","''")+"'  "+
                       " group by zrzx  "+sdesc;
                   Global.ExecuteSQL(sc);             
               }
            else
                {stb1=CreateTB_gr();
                    sc="insert into "+stb1+ @"  select zrzx,rygh,sum(sj) sj  "+sdesc+@" from "+stb_ks+" where xmbm='"+sxm.Replace("'","''")+@"'  "+
                       @"  group by zrzx,rygh "+sdesc;
                Global.ExecuteSQL(sc);}

            // The item table is the right operand, which keeps the formula's operand order.
            operate_calcu_tt(stbr,stb,stb1,theta,type);
               
        }
        /// <summary>
        /// // \kh &\operate &tbxm
        /// </summary>
        /// <param name="stbr"></param>
        /// <param name="sxm"></param>
        /// <param name="stb"></param>
        /// <param name="theta"></param>
        static void operate_calcu_it(string stbr,string sxm,string stb,string theta,string type)
        {

            // Same as operate_calcu_ti, with the item on the left of the operator.
            sxm=sxm.Replace(@"\x","");
            
            string stb1;
            string sc;
            string sdesc="";
            if(g_bzb==true) sdesc=",tdatetime,zy ";
            
            if(type=="ks")
            {
                stb1=CreateTB_ks();
                sc="insert into "+stb1+" select zrzx,sum(sj) sj "+sdesc+" from "+stb_ks+" where xmbm='"+sxm.Replace("'","''")+@"' "+
                    @"   group by zrzx "+sdesc;
                Global.ExecuteSQL(sc); 	        
            }
                
            else
            {stb1=CreateTB_gr();
                sc="insert into "+stb1+@"  select zrzx,rygh,sum(sj) sj  "+sdesc+@" from "+stb_ks+" where xmbm='"+sxm.Replace("'","''")+@"'  "+
                @"  group by zrzx,rygh "+sdesc;
            Global.ExecuteSQL(sc);}

            // The item table is passed as the left operand.
            operate_calcu_tt(stbr,stb1,stb,theta,type); 
        }

	#endregion
	}
	#endregion
}

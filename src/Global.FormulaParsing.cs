/*
 * Checks and evaluates formula text made of coded references, operators and date ranges.
 * HasInvalidateChar records each bad span as a CSelection whose RTF text marks it at its offset in
 * the whole text, and Check and CacuAll split the text into lines and hand each line, with that
 * offset, to Cacu. read and Precede split operands from operators and give the priority between
 * two operators, while operate and operate_gs apply an operator; operate_gs first turns each
 * operand into a number by parsing it, by cacuCell, or by gsjs for text with backslash codes.
 * cacuCell prefers values already in htResult over cells read through m_wk, and Check and CacuAll
 * clear htResult before each run. YearProcess, MonthProcess and DayProcess rewrite "from~to" date
 * terms against a report date, and GetNo and GetLV pull bounds out of backslash-letter codes.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace VELRETRO
{
	public partial class Global
	{
		/// <summary>
		/// Builds an RTF fragment for one error span and queues it as a CSelection with the span's
		/// start and length. The fragment has a three-entry color table and a wavy underline, uses
		/// background color 1 and foreground color 2, then resets both colors. Backslashes are
		/// doubled first because RTF reads a lone backslash as the start of a control word; braces
		/// are left as they are in this overload. An empty str leaves str2 null, which adds nothing
		/// to the fragment.
		/// </summary>
		public static void SetErrorSel(ArrayList alSelection,int nPos,int nLen,string str)
		{
			string strColorTbl="{\\colortbl;\\red0\\green0\\blue240;\\red255\\green0\\blue0;\\red0\\green0\\blue0;}";
			string str2=null;
			int i;
			//将字符串的 "\"符号转换成"\\" 后将字符串传出给第7行，否则不能显示。
			for(i=0;i<str.Length;i++)
				if(str[i]=='\\')
					str2+="\\\\";
				else
					str2+=str[i];
			str=str2;

			CSelection cs=new CSelection();
			cs.start=nPos;
			cs.length=nLen;
			cs.sRtf="{\\rtf1\\ansicpg936 "+strColorTbl+"\\ulwave\\cb1\\cf2 "+str+"\\cb0\\cf0 }";
			alSelection.Add(cs);
		}

		/// <summary>
		/// This overload takes a char and escapes backslashes and braces for RTF.
		/// </summary>
		public static void SetErrorSel(ArrayList alSelection,int nPos,int nLen,char str)
		{
			string strColorTbl="{\\colortbl;\\red0\\green0\\blue240;\\red255\\green0\\blue0;\\red0\\green0\\blue0;}";
			CSelection cs=new CSelection();
			cs.start=nPos;
			cs.length=nLen;
			string sCh=(str=='{'||str=='}'||str=='\\')?"\\"+str:str.ToString();
			cs.sRtf="{\\rtf1\\ansicpg936 "+strColorTbl+"\\ulwave\\cb1\\cf2 "+sCh+"\\cb0\\cf0 }";
			alSelection.Add(cs);
		}
		/// <summary>
		/// Scans s one character at a time and queues an error selection for each fault, offset by
		/// nPos so that positions refer to the whole formula text. It keeps scanning after a fault
		/// and returns true if it found any. Example: s="A#" with nPos 10 flags the '#' at position
		/// 11, because '#' must follow 'M'.
		/// </summary>
		public static bool HasInvalidateChar(string s,ArrayList alSelection,int nPos)
		{
			string InvalChar="@$^{}[]\":;?><,";
			// Letters allowed right after a backslash: "\K" passes, while "\X" is flagged as one
			// two-character span covering both characters.
			string InvalChar2="YMDIKRZSLVBGC";
			bool bFind=false;
			for(int i=0;i<s.Length;i++)
			{
				//检查特殊非法字符：@ $ ^ { } [ ] " : ; < > , ? 
				if(InvalChar.IndexOf(s[i])!=-1)
				{
					bFind=true;
					SetErrorSel(alSelection,nPos+i,1,s[i]);// 使这个字符的背景为红色。
					continue;
				}
				// 若发现反斜杠那么它后面一定跟有合法的字符。
				if(s[i]=='\\')
				{
					// Unlike the other checks, this branch does not continue, so the character
					// after the backslash is checked again on the next pass: "\@" flags both the
					// pair and the '@'.
					if(i+1==s.Length)// 则判断格式不合法
					{
						bFind=true;
						SetErrorSel(alSelection,nPos+i,1,"\\");// 使这个字符的背景为红色。
					}
					else if(InvalChar2.IndexOf(s[i+1])==-1)
					{
						bFind=true;
						SetErrorSel(alSelection,nPos+i,2,"\\"+s[i+1]);// 使这个字符的背景为红色。
					}
				}
				// 检查 '#' '&' '%'是否出现在一开始。
				if((s[i]=='#'||s[i]=='&'||s[i]=='%')&&i==0)
				{
					bFind=true;
					SetErrorSel(alSelection,nPos+i,1,s[i]);// 使这个字符的背景为红色。
					continue;
				}
				//检查'#' '&' '%'是否单独使用。
				if(((s[i]=='#'&&s[i-1]!='M')||(s[i]=='&'&&s[i-1]!='Y')||(s[i]=='%'&&s[i-1]!='D')))
				{
					bFind=true;
					SetErrorSel(alSelection,nPos+i,1,s[i]);// 使这个字符的背景为红色。
				}
			}// for 结束
			return bFind;
		}//函数结束
		/// <summary>
		/// Evaluates every line with Cacu in calculating mode (bCacu true) and returns only whether
		/// all lines succeeded. Selections and per-line messages go to local lists and are dropped.
		/// htResult is cleared first so that cacuCell, which prefers htResult entries over sheet
		/// values, does not see results from an earlier run.
		/// </summary>
		public static bool CacuAll(string sFormula,Hashtable htResult)
		{
			ArrayList alSelection= new ArrayList();
			ArrayList alError=new ArrayList();
			Global.GetTableName();
			htResult.Clear();
			alSelection.Clear();
			string sErrInfo=null;
			int nPos=0;
			int nCount=1;
			// The do-while runs at least once, so an empty formula still passes one empty line to
			// Cacu. A trailing newline ends the loop without adding an extra empty line.
			do
			{
				string sLine=null;
				if(sFormula.IndexOf("\n")!=-1)
				{
					sLine=sFormula.Substring(0,sFormula.IndexOf("\n"));
					sFormula=sFormula.Substring(sFormula.IndexOf("\n")+1);
				}
				else
				{
					sLine=sFormula;
					sFormula="";
				}
				// nPos is the offset of sLine in the original text, and the +1 skips the newline,
				// so "ab\ncd" gives lines starting at 0 and 3.
				if(!Cacu(sLine,nPos,htResult,alSelection,true,ref sErrInfo,0))
					alError.Add(nCount+"行  "+sErrInfo);
				nPos=nPos+sLine.Length+1;
				nCount++;
			}while(sFormula.Length>0);
			if(alError.Count>0) return false;
			return true;
		}


		/// <summary>
		/// Splits lines the same way as CacuAll but with bCacu false, and sends selections and
		/// messages to the caller's lists, each message prefixed with its 1-based line number.
		/// alSelection is cleared here but alError is not, so any entries already in alError also
		/// make the result false.
		/// </summary>
		public static bool Check(string sFormula,Hashtable htResult,ArrayList alSelection,ArrayList alError)
		{
			Global.GetTableName();
			htResult.Clear();
			alSelection.Clear();
			string sErrInfo=null;
			int nPos=0;
			int nCount=1;
			do
			{
				string sLine=null;
				if(sFormula.IndexOf("\n")!=-1)
				{
					sLine=sFormula.Substring(0,sFormula.IndexOf("\n"));
					sFormula=sFormula.Substring(sFormula.IndexOf("\n")+1);
				}
				else
				{
					sLine=sFormula;
					sFormula="";
				}
				if(!Cacu(sLine,nPos,htResult,alSelection,false,ref sErrInfo,0))
					alError.Add(nCount+"行  "+sErrInfo);
				nPos=nPos+sLine.Length+1;
				nCount++;
			}while(sFormula.Length>0);
			if(alError.Count>0)return false;
			return true;
		}

		/// <summary>
		/// not equal. Because of "NOT" is a key word in SQL
		/// </summary>
		private static bool NOTEQ(char a,string b)
		{
			// True only when a matches no character of b; an empty b gives true.
			bool bTemp=true;
			for(int j=0;j<(b.Length);j++)
				bTemp=bTemp&&!(a==b[j]);
			return bTemp;
		}

		/// <summary>
		/// Returns the characters before the first '.', so "12.7" gives "12" and "-3" gives "-3",
		/// with no rounding. It returns null for an empty string or for one that starts with '.'.
		/// </summary>
		private static string intString(string sTmp)
		{
			string sTmp2=null;
			for(int p=0;p<sTmp.Length;p++)
			{
				if(sTmp[p]!='.')
					sTmp2+=sTmp[p];
				else
					break;
			}
			return sTmp2;
		}

		/// <summary>
		/// Rewrites a year term "left~right" in place as two four-digit years. Each side is a base,
		/// optionally followed by '+' or '-' and an offset; a side that starts with the sign uses
		/// the first four characters of p_ReportDate as its base. Two-digit bases above 49 become
		/// 19xx and the others 20xx. Example: "99-1~05" gives "1998~2005". Without '~', the right
		/// side copies the left, so "98" gives "1998~1998".
		/// </summary>
		private static void YearProcess(ref string w,string p_ReportDate)
		{
			int i,j;
			string p1=null;
			string p2=null;
			string p3=null;
			string p4=null;
			string p5=null;
			//get the p1
			for(i=0;i<w.Length;i++)
			{
				if(w[i]!='~')
					p1+=w[i];
				else
					break;
			}
			//get the p2
			for(j=(i+1);j<w.Length;j++)
			{
				p2+=w[j];
			}
			//i is the position of '~'
			//process the left side of the '~'
			for(i=0;i<p1.Length;i++)
			{
				if(p1[i]!='+'&&p1[i]!='-')
					p3+=p1[i];
				else
				{
					p5=System.Convert.ToString(p1[i]);
					break;
				}
			}
			// i is 0 only when the side starts with its sign, meaning the value is relative to the
			// report year.
			if(i==0)
				p3=p_ReportDate.Substring(0,4);

			if(p3.Length==2)
			{
				if(System.Convert.ToInt32(p3)>49)
					p3="19"+p3;
				else
					p3="20"+p3;
			}


			for(j=(i+1);j<p1.Length;j++)
			{
				p4+=p1[j];
			}
			// A sign with no text after it also leaves p4 null, so "99+" keeps 1999.
			if(p4==null)
				p1=p3;
			else
				p1=intString(operate(p3,p5,p4));

			//reset the value
			p3=null;
			// The right side reuses p3 and p4, which are built by appending, so both must start
			// again from null. p5 may still hold the left sign, but it is only used when p4 is
			// set.
			p4=null;
			//process the right side of the '~'
			if(p2!=null)
			{
				for(i=0;i<p2.Length;i++)
				{
					if(p2[i]!='+'&&p2[i]!='-')
						p3+=p2[i];
					else
					{
						p5=System.Convert.ToString(p2[i]);
						break;
					}
				}
				if(i==0)
					p3=p_ReportDate.Substring(0,4);
				if(p3.Length==2)
				{
					if(System.Convert.ToInt32(p3)>49)
						p3="19"+p3;
					else
					p3="20"+p3;
				}
				for(j=(i+1);j<p2.Length;j++)
				{
					p4+=p2[j];
				}
				if(p4==null)
					p2=p3;
				else
					p2=intString(operate(p3,p5,p4));
			}
			else
				p2=p1;
			w=p1+"~"+p2;
		}

		/// <summary>
		/// Splits the term the same way as YearProcess, but takes the base from characters 5 and 6
		/// of p_ReportDate and skips the century step. Negative results are clamped to "0" and
		/// single digits get a leading zero. So "3+2" gives "05~05", and "-2" with report month 01
		/// gives -1, then "0", then "00~00".
		/// </summary>
		private static void MonthProcess(ref string w,string p_ReportDate)
		{
			int i,j;
			string p1=null;
			string p2=null;
			string p3=null;
			string p4=null;
			string p5=null;

			//get the p1
			for(i=0;i<w.Length;i++)
			{
				if(w[i]!='~')
					p1+=w[i];
				else
					break;
			}
			//get the p2
			for(j=(i+1);j<w.Length;j++)
			{
				p2+=w[j];
			}
			//i is the position of '~'
			//process the left side of the '~'
			for(i=0;i<p1.Length;i++)
			{
				if(p1[i]!='+'&&p1[i]!='-')
					p3+=p1[i];
				else
				{
					p5=System.Convert.ToString(p1[i]);
					break;
				}
			}
			if(i==0)
				p3=p_ReportDate.Substring(4,2);

			for(j=(i+1);j<p1.Length;j++)
			{
				p4+=p1[j];
			}
			if(p4==null)
				p1=p3;
			else
				p1=intString(operate(p3,p5,p4));
			if(p1[0]=='-')
				p1="0";

			//reset the value
			p3=null;
			p4=null;
			//process the right side of the '~'
			if(p2!=null)
			{
				for(i=0;i<p2.Length;i++)
				{
					if(p2[i]!='+'&&p2[i]!='-')
						p3+=p2[i];
					else
					{
						p5=System.Convert.ToString(p2[i]);
						break;
					}
				}
				if(i==0)
					p3=p_ReportDate.Substring(4,2);

				for(j=(i+1);j<p2.Length;j++)
				{
					p4+=p2[j];
				}
				if(p4==null)
					p2=p3;
				else
					p2=intString(operate(p3,p5,p4));
			}
			else
				p2=p1;
			if(p2[0]=='-')
				p2="0";

			// Padding runs after p2 copies p1, so both sides get it; values of three or more
			// digits stay unchanged.
			if(p1.Length==1)
				p1="0"+p1;
			if(p2.Length==1)
				p2="0"+p2;
			w=p1+"~"+p2;	
		}
	
		/// <summary>
		/// Works like MonthProcess but takes the base from characters 7 and 8 of p_ReportDate, with
		/// the same clamping and zero padding. So "5~+3" with report day 10 gives "05~13".
		/// </summary>
		private static void DayProcess(ref string w,string p_ReportDate)
		{
			int i,j;
			string p1=null;
			string p2=null;
			string p3=null;
			string p4=null;
			string p5=null;

			//get the p1
			for(i=0;i<w.Length;i++)
			{
				if(w[i]!='~')
					p1+=w[i];
				else
					break;
			}
			//get the p2
			for(j=(i+1);j<w.Length;j++)
			{
				p2+=w[j];
			}
			//i is the position of '~'
			//process the left side of the '~'
			for(i=0;i<p1.Length;i++)
			{
				if(p1[i]!='+'&&p1[i]!='-')
					p3+=p1[i];
				else
				{
					p5=System.Convert.ToString(p1[i]);
					break;
				}
			}
			if(i==0)
				p3=p_ReportDate.Substring(6,2);

			for(j=(i+1);j<p1.Length;j++)
			{
				p4+=p1[j];
			}
			if(p4==null)
				p1=p3;
			else
				p1=intString(operate(p3,p5,p4));

			if(p1[0]=='-')
				p1="0";

			//reset the value
			p3=null;
			p4=null;
			//process the right side of the '~'
			if(p2!=null)
			{
				for(i=0;i<p2.Length;i++)
				{
					if(p2[i]!='+'&&p2[i]!='-')
						p3+=p2[i];
					else
					{
						p5=System.Convert.ToString(p2[i]);
						break;
					}
				}
				if(i==0)
					p3=p_ReportDate.Substring(6,2);

				for(j=(i+1);j<p2.Length;j++)
				{
					p4+=p2[j];
				}
				if(p4==null)
					p2=p3;
				else
					p2=intString(operate(p3,p5,p4));
			}
			else
				p2=p1;
			if(p2[0]=='-')
				p2="0";
			if(p1.Length==1)
				p1="0"+p1;
			if(p2.Length==1)
				p2="0"+p2;
			w=p1+"~"+p2;	
		}

		private static string read(ref int i,string vsFormula)
		{
			string sTEMP=null;
			sTEMP=System.Convert.ToString(vsFormula[i]);
			if(!(NOTEQ(vsFormula[i],"+-*/()$^!")))
			{
				i=i+1;
				return sTEMP;
			}
			else
			{
				do
				{
					i=i+1;
					if(!(NOTEQ(vsFormula[i],"+-*/()$^!")))
						return sTEMP;
					sTEMP=sTEMP+vsFormula[i];
				}while(i<(vsFormula.Length));
				return sTEMP;
			}
		}

		/// <summary>
		/// Looks up the priority between the stacked operator (m_opStr, the row) and the incoming
		/// one (m_foStr, the column), using only the first character of each. '&lt;' means the
		/// incoming operator binds tighter, '&gt;' means the stacked one is applied first, '='
		/// pairs '(' with ')' and '!' with '!', and a blank means no relation. Example:
		/// Precede("+","*") is '&lt;' and Precede("*","+") is '&gt;'. A character not in sOperation
		/// gives index -1 and throws.
		/// </summary>
		private static char Precede(string m_opStr,string m_foStr)
		{
			string sOperation="$^+-*/()!";//operators sets
			//this array store the priority of the operators corresponding to 
			//those showed in the array sOperation
			string []a={">>>>>><>>","<>>>>><>>","<<>><<<>>","<<>><<<>>",
						  "<<>>>><>>","<<>>>><>>","<<<<<<<= ",">>>>>> >>",
						  "<<<<<<< ="};
			int m,n;
			m=sOperation.IndexOf(m_opStr[0]);
			n=sOperation.IndexOf(m_foStr[0]);
			return a[m][n];
		}
		/// <summary>
		/// Finds the first two-character marker type, such as "\L", in vsVar and reads the text
		/// after it up to '~' or a backslash as sLA. Text after a '~' up to the next backslash
		/// becomes sUA; otherwise sUA equals sLA. "\L5~9\V" gives 5 and 9, and "\L5\V" gives 5 for
		/// both. Results are appended to the ref strings, so callers pass them in as null. If the
		/// marker is absent, both become null and it returns false.
		/// </summary>
		private static bool GetNo(ref string sLA,ref string sUA,string type,string vsVar)
		{
			int i=0;
			int j=0;
			bool bFind=true;
			int nLength=vsVar.Length;
			for(i=1;i<nLength;i++)// 只要没有发现一个"\C"就循环i++
			{
				if(vsVar[i-1]==type[0]&&vsVar[i]==type[1]) break;// 特征值 "\C","\R"等
			}
			if(i>=nLength)
			{
				sLA=null;
				sUA=null;
				bFind=false;
			}
			else
			{
				for(j=i+1;j<nLength;j++)
				{                          // '\'是为了单个编码也能执行        
					if(vsVar[j]=='~'||vsVar[j]=='\\')
						break;
					sLA+=vsVar[j];
				}
				// For "\C" the end index steps back one, so a bound that runs to the end of vsVar
				// does not reach the exception below. For the other markers, such a bound throws
				// ArgumentException.
				if(type=="\\C")j--; // 计算边界时，不用这两个符号。
				if(j>=nLength)
				{
					throw new System.ArgumentException("编码错误");
				}
				if(vsVar[j]=='~')
				{
					for(i=j+1;i<nLength;i++)
					{
						if(vsVar[i]=='\\')
							break;
						sUA+=vsVar[i];
					}
				}
				else     // 单个编码也能执行
				{
					sUA=sLA;
				}
			}
			return bFind;
		}

		/// <summary>
		/// Parses a and b as doubles and applies theta's first character. Division by zero gives 0,
		/// and '^' throws when the result passes 1e200 in size. '$' with b equal to 1000 keeps the
		/// integer part, so operate("12.7","$","1000") gives "12"; any other b keeps a through
		/// TailN. Unknown operators throw ArgumentException.
		/// </summary>
		private static string operate(string a,string theta,string b)
		{
			double c;
			double va=System.Convert.ToDouble(a);
			double vb=System.Convert.ToDouble(b);
			string sReturn=null;
            switch (theta[0])
            {
				case '+':
					c=va+vb;
					break;
				case '-':
					c=va-vb;
					break;
				case '*':
					c=va*vb;
					break;
				case '/':
					if(vb==0)
						c=0;
					else
						c=va/vb;
					break;
                case '^':
                    c = Math.Pow(va, vb);
                    if (c < -1e+200 || c > 1e+200)
                    {
                        c = 0;
                        throw new System.ArgumentException("指数运算不合法!");
                    }
					break;
                case '$':
                    sReturn = System.Convert.ToString(va);
                    if (Math.Abs(vb-1000)<0.00001)

                        sReturn=intString(sReturn);
                    else
                        sReturn = TailN(sReturn, (int)vb);//取后N位
                    c = System.Convert.ToDouble(sReturn);
                break;
				default:
					throw new System.ArgumentException("未知符号");
            }//switch
			sReturn=System.Convert.ToString(c);
			return sReturn;
		}
	
		/// <summary>
		/// Returns f unchanged, whatever n is.
		/// </summary>
		private static string TailN(string f,int n)
		{
			string s=f;
			// 注 ：为了处理财务汇总账需要，此处理不处理负号，财务汇总处理。
			return s;
		}

		/// <summary>
		/// Turns a reference or a '~' range into a number. A single reference is looked up in
		/// htResult first and otherwise read from m_wk, and a value that won't convert counts as 0.
		/// A range is expanded into single references whose values are summed the same way.
		/// </summary>
		private static double cacuCell(string sLeftE,Hashtable htResult)
		{
			double lngAnswer=0;
			Microsoft.Office.Interop.Owc11.Range rg;
			if(sLeftE.IndexOf("~")==-1)// 没有发现，也就是单个编码，如<PC101,1,0001,04~04>
			{
				if(htResult[sLeftE]==null)
				{
					rg=m_wk.get_Range(sLeftE,sLeftE);
					try
					{
						lngAnswer=System.Convert.ToDouble(rg.get_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault));
					}
					catch
					{
						lngAnswer=0;
					}
				}
				else
					lngAnswer=System.Convert.ToDouble(htResult[sLeftE]);
				return lngAnswer;
			}// sLeftE 不会为空。
			else
			{
				ArrayList sPC=new ArrayList();//存储字符列
				ArrayList sCells=new ArrayList();
				string sRoot=sLeftE.Substring(0,sLeftE.IndexOf("~"));// 发现波浪线！编码前编码
				string sLastest=sLeftE.Substring(sLeftE.IndexOf("~")+1);// 编码后编码
				int nPos=0;
				nPos=0;// nPos 增加下面的while语句能够执行。
				while(nPos<(sRoot.Length)&&!(sRoot[nPos]>='0'&&sRoot[nPos]<='9'))nPos++;// 以防没有数字编码，如<PC10~102,1,0001,04~04>。
				string sNaVar;
				string sLastest1;
				                                                                                                    // C50~C49,1,0001,04~04
				int rs,end;
				// When the left side has digits, the right side must be a bare row number:
				// "C50~52" gives rs=52-50+1=3 and sums C50, C51 and C52. An rs of zero or less
				// sums nothing.
				if(nPos<(sRoot.Length))// 剔除数字成为两个编码。
				{
					sNaVar=sRoot.Substring(0,nPos);// 前编码
					sLastest1=sRoot.Substring(nPos);// 数字编码
					rs= Convert.ToInt32(sLastest)- Convert.ToInt32(sLastest1)+1;// 如果上文是50 下文是100那么rs==50 (100-50==50)(即编码所含个数)
					for(int j=0;j<rs;j++)
					{
						int c=Convert.ToInt32(sLastest1)+j;
						sCells.Add(sNaVar+c.ToString());// 将编码形成单个编码如"C50" "C51" 一直到"C100"
					}
				}
				else// 不发现任何数字编码
				{
					// With no digits on the left, as in "A~C5", the left is a column and the right
					// holds the last column plus the row. end comes from a2i of both columns, and
					// each column from ColPlus is joined with the right side's row digits.
					sNaVar=sRoot;// 编码
					nPos=0;
					while(nPos<(sLastest.Length)&&!(sLastest[nPos]>='0'&&sLastest[nPos]<='9'))nPos++;// 剔除0~23
					sLastest1=sLastest.Substring(0,nPos);// 后编码
					end=a2i(sLastest1)-a2i(sNaVar)+1;
					for(int j=0;j<end;j++)
					{
						string sEa=ColPlus(sNaVar,j);
						sCells.Add(sEa+sLastest.Substring(nPos));// 转化后都是单个编码如A0,A1,..一直到A23.
					}
				}
				for(int j=0;j<(int)Convert.ToInt32(sCells.Count);j++)
				{
					if(htResult[sCells[j]]==null)
					{
						string str=sCells[j].ToString();
						rg=m_wk.get_Range(str,str);
						try
						{
							lngAnswer=lngAnswer+System.Convert.ToDouble(rg.get_Value(Microsoft.Office.Interop.Owc11.XlRangeValueType.xlRangeValueDefault));
						}
						catch
						{
							lngAnswer=lngAnswer+0;
						}
					}
					else
						lngAnswer=lngAnswer+System.Convert.ToDouble(htResult[sCells[j]]);
				}
				return lngAnswer;
			}// 对于C50~C49 这样的编码将数值加起来返回。
		}

		//此方法用于做汇总的四则运算。
		private static string operate_gs(string a,string theta,string b,string vsReportDate,bool bCacu,Hashtable htResult)
		{
			double c=0;
			double va=0;
			double vb=0;
			bool bFind=true;
			int i=0;
			int j=0;
			// Each operand is resolved one of three ways. Text with a backslash goes to gsjs with
			// the report date and bCacu. An optional sign followed only by digits and points is
			// parsed directly, so "-10" gives -10. Anything else, such as "C5", goes to cacuCell,
			// where a failure counts as 0.
			if(a[0]=='-'||a[0]=='+') j=1;//主要是为了处理如-10这样的数
			for(i=j;i<a.Length;i++)
			{
				// IndexOf searches the whole of a, so a backslash anywhere sends it to gsjs.
				if(a.IndexOf('\\')!=-1)
				{
					bFind=false;
					break;
				}
			}

			string sArray="0123456789";
			if(bFind)
			{
				bool bIsAsciOrPoint=false;// 有用于辨别是否混有字符
				for(i=j;i<a.Length;i++)
				{
					if(sArray.IndexOf(a[i])==-1&&a[i]!='.')
					{
						bIsAsciOrPoint=true;
						break;
					}
				}
				if(!bIsAsciOrPoint)// 不能混有字符
					va=System.Convert.ToDouble(a);// 不管有多少小数点还是可以转化的
				else
				{
					try
					{
						va=cacuCell(a,(Hashtable)htResult);// 用编码计算各编码所代表
					}
					catch
					{
						va=0;
					}
				}
			}
			else
				va=gsjs(a,vsReportDate,bCacu);

			bFind=true;
			j=0;
			if(b[0]=='-'||b[0]=='+') j=1;
			for(i=j;i<b.Length;i++)
			{
				if(b.IndexOf('\\')!=-1)
				{
					bFind=false;
					break;
				}
			}
			if(bFind)
			{
				bool bIsAsciOrPoint=false;
				for(i=j;i<b.Length;i++)
				{
					if(sArray.IndexOf(b[i])==-1&&b[i]!='.')
					{
						bIsAsciOrPoint=true;
						break;
					}
				}
				if(!bIsAsciOrPoint)
					vb=System.Convert.ToDouble(b);
				else
				{
					try
					{
						vb=cacuCell(b,(Hashtable)htResult);
					}
					catch
					{
						vb=0;
					}
				}
			}
			else
				vb=gsjs(b,vsReportDate,bCacu);

			// The operator is applied as in operate: division by zero gives 0, '^' past 1e200
			// throws, and '$' with 1000 keeps the integer part.
			string sReturn=null;
            switch (theta[0])
            {
			case '+':
				c=va+vb;
				break;
			case '-':
				c=va-vb;
				break;
			case '*':
				c=va*vb;
				break;
			case '/':
				if(vb==0)
					c=0;
				else
					c=va/vb;
				break;
			case '^':
				c=Math.Pow(va,vb);
                 
				if(c<-1e200||c>1e200)
				{
					c=0;
					throw new System.ArgumentException("指数运算不合法!");
				}
				break;
			case '$':
				sReturn=System.Convert.ToString(va);
				if(Math.Abs(vb-1000)<0.00001)


					sReturn=intString(sReturn);
				else
					sReturn=TailN(sReturn,(int)vb);
				c=System.Convert.ToDouble(sReturn);
				break;
			default:
				throw new System.ArgumentException("未知符号");
			}//switch
			sReturn=System.Convert.ToString(c);
			return sReturn;
		}

		/// <summary>
		/// Collects each \L/\V attribute group in s into three tables keyed by element category:
		/// htL gets the \L code, and htLV and htUV get the lower and upper \V bounds. \L must be a
		/// single value, \V may be a range, and the two must appear together. Example: "\R\L5\V3~7"
		/// stores 5, 3 and 7 under the key for R; the rest after that \V, "3~7", has no \L, so the
		/// method returns.
		/// </summary>
		private static void GetLV(Hashtable htL,Hashtable htLV,Hashtable htUV,string s)
		{
			string sFormula=s;
			int nPos=0,p=0;
			while(true)
			{
				// These start as null on each pass because GetNo appends to its ref arguments.
				string LN=null,LN2=null;
				string LV=null,sUpperV=null;
				string LC=null;
				GetNo(ref LN,ref LN2,"\\L",sFormula);// 赋值LN和LN2
				if(LN!=null&&LN!=LN2) throw new System.ArgumentException("属性类\\L定义错误,不能定义范围");
				if(LN==null) return;
				GetNo(ref LV,ref sUpperV,"\\V",sFormula);// 赋值LV和sUpperV
				if(LV==null&&LN!=null||LN==null&&LV!=null) throw new System.ArgumentException("属性类\\L和 \\V 必须同时定义");
				if(LV==null)
				{
					break;
				}
				p=sFormula.IndexOf("\\V");//提取"\V"的索引，假如说<0110,0,,0800,Rb110,0,,0800\L\R~\L,0,,0800,\V>，那么p==32;
				int pos=-1,k;
				// Walking back from just before "\V", the first backslash found is taken as the
				// attribute's marker and the one before it as the element marker, whose letter
				// must be K, R, Z or S.
				nPos=p-1;
				for(;nPos>=0;nPos--)// 发现"\V"后，一直往前搜索。
				{
					if(sFormula[nPos]=='\\')// 发现'\'后将其索引赋值给pos，并退出循环。
					{	pos=nPos;break;}
				}
				if(pos==-1)
					throw new System.ArgumentException("属性类\\L和 \\V 必须同时定义");
				k=-1;
				nPos=pos-1;
				for(;nPos>=0;nPos--)
				{
					if(sFormula[nPos]=='\\')
					{	k=nPos;break;}
				}
				if(k==-1)
					throw new System.ArgumentException("属性类\\L和 \\V 的前方必须定义一个要素");

				string s1="KRZS";
				if(s1.IndexOf(sFormula[k+1])==-1)
					throw new System.ArgumentException("属性类\\L和 \\V 的前方必须定义一个要素");
				LC=sFormula[k+1].ToString();
				if(LC==null)
					throw new System.ArgumentException("属性类\\L和 \\V 的前方必须定义一个要素");
				// Each letter maps to a fixed category name used as the key, so a later group for
				// the same category overwrites an earlier one.
				if(LC=="K")
					LC="责任中心";
				else if(LC=="R")
					LC="员工角色";
				else if(LC=="Z")
					LC="支出项目";
				else if(LC=="S")
					LC="收入项目";
				//给hashtable赋值。
				htL[LC]=LN;
				htLV[LC]=LV;
				htUV[LC]=sUpperV;
				// Cutting the text after "\V" lets the next pass find the following group, while
				// the tables keep every group found so far.
				sFormula=sFormula.Substring(p+2);// 此句完后，假如上文只剩下了\L~\L,0,,0800,\V，那么while语句还要再执行一次。
			}//while循环
		}//函数结束
	}


}

// Part of the OleDb / SqlClient stand-in (see OleDb.cs): turns one statement of the program's SQL Server dialect
// into PostgreSQL. What PostgreSQL can be taught (len, isnull, getdate, charindex, + between strings, ...) lives in
// tsql.sql; only what it can't be taught is rewritten here, one statement at a time.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal static class PgDialect
    {
        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Name = @"[\w#]+";

        /// <summary>The statement in PostgreSQL, with the positional ? placeholders named @p0, @p1, ...</summary>
        public static string Translate(string sql)
        {
            List<string> literals = new List<string>();
            string s = Mask(sql, literals);
            Match proc = Regex.Match(s, @"^\s*create\s+proc(edure)?\s+(" + Name + @")\s+as\s+(.*)$", I);
            if (proc.Success)
                return Procedure(proc.Groups[2].Value, proc.Groups[3].Value, literals);

            s = Regex.Replace(s, @"\[([^\]\r\n]+)\]", m => Regex.IsMatch(m.Groups[1].Value, @"^\w+$") ? m.Groups[1].Value : "\"" + m.Groups[1].Value + "\"");
            s = Regex.Replace(s, @"\bwith\s*\(\s*nolock\s*\)", " ", I);
            // [server].db.dbo.T, db.dbo.T, db..T, dbo.T
            s = Regex.Replace(s, @"(?:""[^""\r\n]+""\.|\b\w+\.)?\b(\w+)\.dbo\.(" + Name + ")", "$1.$2", I);
            s = Regex.Replace(s, @"\b(\w+)\.\.(" + Name + ")", "$1.$2", I);
            s = Regex.Replace(s, @"(?<![\w.])dbo\.(" + Name + ")", "$1", I);
            s = Regex.Replace(s, @"\b(?:master\.)?sysdatabases\b", "public.tsql_sysdatabases", I);
            s = Regex.Replace(s, @"\binformation_schema\.tables\b", "public.tsql_tables", I);
            s = Regex.Replace(s, @"^(\s*)insert(?!\s+into\b)\s+", "$1insert into ", I);
            s = Regex.Replace(s, @"\b0x([0-9a-f]+)\b", "decode('$1', 'hex')", I);
            s = Regex.Replace(s, @"^\s*exec(ute)?\s+(?!sp_)(" + Name + @")\s*$", "call $2()", I);
            if (Regex.IsMatch(s, @"^\s*create\s+table\b", I))
                s = Regex.Replace(s, @"([^\s,(])(\s+)(primary\s+key\s*(clustered\s*)?\()", "$1,$2$3", I);
            // a comma before the closing bracket of the columns, which SQL Server lets pass
            if (Regex.IsMatch(s, @"^\s*create\s+table\b", I))
                s = Regex.Replace(s, @",(\s*\)\s*)$", "$1");
            s = UpdateFrom(s);
            s = Top(s);
            s = Parameters(s);
            return Unmask(s, literals);
        }

        /// <summary>
        /// create procedure P as ...: a PostgreSQL procedure that runs the body's statements one by one, each translated
        /// like any other (select ... into T becomes create table T as select, which PL/pgSQL can run). T-SQL needs
        /// nothing between statements: the body is cut before each word that starts one, outside brackets.
        /// </summary>
        static string Procedure(string name, string body, List<string> literals)
        {
            StringBuilder b = new StringBuilder("create procedure " + name + "() language plpgsql as $tsql$ begin ");
            int depth = 0, start = 0;
            List<string> statements = new List<string>();
            foreach (Match m in Regex.Matches(body, @"[()]|\b(insert|update|delete|create|drop|truncate|exec|execute|select|declare)\b", I))
            {
                if (m.Value == "(") depth++;
                else if (m.Value == ")") depth--;
                else if (depth == 0)
                {
                    string before = body.Substring(start, m.Index - start);
                    bool select = m.Value.Equals("select", StringComparison.OrdinalIgnoreCase);
                    if (before.Trim() == "" || select && (Regex.IsMatch(before, @"\b(union(\s+all)?|except|intersect|as)\s*$", I)
                        || Regex.IsMatch(before, @"^\s*insert\b", I) && !Regex.IsMatch(before, @"\b(select|values)\b", I)))
                        continue;
                    statements.Add(before);
                    start = m.Index;
                }
            }
            statements.Add(body.Substring(start));
            foreach (string statement in statements)
            {
                string s = Regex.Replace(statement.Trim().TrimEnd(';'), @"^select\s+(.*?)\s+into\s+(" + Name + @"(?:\.\w+)?)\s+(from\b.*)$", "create table $2 as select $1 $3", I);
                if (s != "") b.Append("execute $stmt$").Append(Translate(Unmask(s, literals))).Append("$stmt$; ");
            }
            return b.Append("end $tsql$").ToString();
        }

        /// <summary>Hides string literals behind \u0001n\u0001 so rewrites can't touch them.</summary>
        static string Mask(string sql, List<string> literals)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    b.Append('\n');
                    continue;
                }
                if (c != '\'') { b.Append(c); continue; }
                int j = i + 1;
                while (j < sql.Length && !(sql[j] == '\'' && (j + 1 >= sql.Length || sql[j + 1] != '\''))) j += sql[j] == '\'' ? 2 : 1;
                literals.Add(sql.Substring(i, Math.Min(j + 1, sql.Length) - i));
                b.Append('\u0001').Append(literals.Count - 1).Append('\u0001');
                i = j;
            }
            return b.ToString();
        }

        static string Unmask(string s, List<string> literals)
        {
            return Regex.Replace(s, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>update T set c=b.x from T a, X b where ... → update T a set c=b.x from X b where ...</summary>
        static string UpdateFrom(string s)
        {
            Match m = Regex.Match(s, @"^(\s*update\s+)(" + Name + @"(?:\.\w+)?)(\s+set\s+)(.*?)(\s+from\s+)(" + Name + @"(?:\.\w+)?)(?:\s+as)?\s+(\w+)\s*,(.*)$", I);
            if (!m.Success) return s;
            string target = m.Groups[2].Value, table = m.Groups[6].Value, alias = m.Groups[7].Value;
            if (!target.Equals(table, StringComparison.OrdinalIgnoreCase) && !target.Equals(alias, StringComparison.OrdinalIgnoreCase))
                return s;
            string set = Regex.Replace(m.Groups[4].Value, @"(^|,)\s*" + Regex.Escape(alias) + @"\.(\w+)\s*=", "$1 $2=", I);
            return m.Groups[1].Value + table + " " + alias + m.Groups[3].Value + set + m.Groups[5].Value + m.Groups[8].Value;
        }

        /// <summary>select top n ... → select ... limit n, at the end of that select (its bracket or the statement).</summary>
        static string Top(string s)
        {
            for (Match m = Regex.Match(s, @"\bselect(\s+distinct)?\s+top\s+\(?(\d+)\)?(\s+percent)?\s", I); m.Success; m = Regex.Match(s, @"\bselect(\s+distinct)?\s+top\s+\(?(\d+)\)?(\s+percent)?\s", I))
            {
                int depth = 0, end = s.Length;
                for (int i = m.Index + m.Length; i < s.Length; i++)
                {
                    if (s[i] == '(') depth++;
                    else if (s[i] == ')' && depth-- == 0) { end = i; break; }
                }
                string body = s.Substring(m.Index + m.Length, end - m.Index - m.Length).TrimEnd();
                if (body.EndsWith(";")) body = body.Substring(0, body.Length - 1);
                s = s.Substring(0, m.Index) + "select" + m.Groups[1].Value + " " + body + " limit " + m.Groups[2].Value + " " + s.Substring(end);
            }
            return s;
        }

        static string Parameters(string s)
        {
            int n = 0;
            return Regex.Replace(s, @"\?", m => "@p" + n++);
        }
    }
}

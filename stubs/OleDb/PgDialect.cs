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

            if (Regex.IsMatch(s, @"^\s*(exec(ute)?\s+)?(master\.dbo\.)?sp_(addlinkedserver|addlinkedsrvlogin)\b", I))
                return "select 1";
            s = Regex.Replace(s, @"\[([^\]\r\n]+)\]", m => Regex.IsMatch(m.Groups[1].Value, @"^\w+$") ? m.Groups[1].Value : "\"" + m.Groups[1].Value + "\"");
            s = Regex.Replace(s, @"\bwith\s*\(\s*nolock\s*\)", " ", I);
            // [server].db.dbo.T, db.dbo.T, db..T, dbo.T
            s = Regex.Replace(s, @"(?:""[^""\r\n]+""\.|\b\w+\.)?\b(\w+)\.dbo\.(" + Name + ")", "$1.$2", I);
            s = Regex.Replace(s, @"\b(\w+)\.\.(" + Name + ")", "$1.$2", I);
            s = Regex.Replace(s, @"(?<![\w.])dbo\.(" + Name + ")", "$1", I);
            s = Regex.Replace(s, @"\b(?:master\.)?sysdatabases\b", "public.tsql_sysdatabases", I);
            s = Regex.Replace(s, @"\binformation_schema\.tables\b", "public.tsql_tables", I);
            s = Regex.Replace(s, @"^(\s*)insert(?!\s+into\b)\s+", "$1insert into ", I);
            s = Regex.Replace(s, @"^\s*create\s+proc(edure)?\s+(" + Name + @")\s+as\s+", "create or replace view $2 as ", I);
            s = Regex.Replace(s, @"^\s*drop\s+proc(edure)?\s+", "drop view if exists ", I);
            s = Regex.Replace(s, @"^\s*exec(ute)?\s+(?!sp_)(" + Name + @")\s*$", "select * from $2", I);
            if (Regex.IsMatch(s, @"^\s*create\s+table\b", I))
                s = Regex.Replace(s, @"([^\s,(])(\s+)(primary\s+key\s*(clustered\s*)?\()", "$1,$2$3", I);
            s = UpdateFrom(s);
            s = Top(s);
            s = Parameters(s);
            return Unmask(s, literals);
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

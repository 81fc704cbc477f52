// Part of the SQL Server stand-in (see Provider.cs): runs the T-SQL that the library sends on SQLite,
// rewriting only the T-SQL forms that the library's code uses.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    public static class TSql
    {
        private enum Kind { Word, Quoted, Text, Number, Param, Punct }

        private sealed class Tok
        {
            public Kind K;
            public string T;
            public Tok(Kind k, string t) { K = k; T = t; }
            public bool Is(string word) { return (K == Kind.Word) && string.Equals(T, word, StringComparison.OrdinalIgnoreCase); }
            public string Name { get { return K == Kind.Quoted ? T.Substring(1, T.Length - 2) : T; } }
            public override string ToString() { return T; }
        }

        private static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "DROP", "CREATE", "ALTER", "IF", "ELSE", "WITH" };
        private static readonly string[] Verbs = { "SELECT", "INSERT", "UPDATE", "DELETE" };

        /// <summary>Runs a batch of T-SQL on the connection, in its open transaction if it has one.</summary>
        public static Batch Execute(StandInConnection conn, string sql, StandInParameterCollection parameters)
        {
            var batch = new Batch();
            List<List<Tok>> statements = Split(Tokenize(sql));
            int i = 0;
            while (i < statements.Count) Run(conn, statements, ref i, parameters, batch);
            return batch;
        }

        private static void Run(StandInConnection conn, List<List<Tok>> statements, ref int i, StandInParameterCollection parameters, Batch batch)
        {
            List<Tok> s = statements[i++];
            if (!s[0].Is("IF"))
            {
                Translate(conn, s, parameters, batch);
                return;
            }
            var test = new List<Tok> { W("SELECT"), W("CASE"), W("WHEN") };
            test.AddRange(s.Skip(1));
            test.AddRange(new[] { W("THEN"), new Tok(Kind.Number, "1"), W("ELSE"), new Tok(Kind.Number, "0"), W("END") });
            var probe = new Batch();
            Translate(conn, test, parameters, probe);
            bool yes = System.Convert.ToInt32(probe.Results[0].Rows[0][0]) == 1;
            if (yes) Run(conn, statements, ref i, parameters, batch); else Skip(statements, ref i);
            if (i < statements.Count && statements[i].Count == 1 && statements[i][0].Is("ELSE"))
            {
                i++;
                if (yes) Skip(statements, ref i); else Run(conn, statements, ref i, parameters, batch);
            }
        }

        private static void Skip(List<List<Tok>> statements, ref int i)
        {
            List<Tok> s = statements[i++];
            if (!s[0].Is("IF")) return;
            Skip(statements, ref i);
            if (i < statements.Count && statements[i].Count == 1 && statements[i][0].Is("ELSE"))
            {
                i++;
                Skip(statements, ref i);
            }
        }

        private static Tok W(string word) { return new Tok(Kind.Word, word); }

        #region 词法与分句

        private static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                int start = i;
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    // 二进制常量 0x… -> X'…'
                    i += 2;
                    while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    list.Add(new Tok(Kind.Text, "X'" + sql.Substring(start + 2, i - start - 2) + "'"));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < n) { if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') i += 2; else break; } else i++; }
                    i++;
                    list.Add(new Tok(Kind.Text, sql.Substring(start, i - start)));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    int e = sql.IndexOf(close, i + 1);
                    i = e + 1;
                    list.Add(new Tok(Kind.Quoted, "[" + sql.Substring(start + 1, e - start - 1) + "]"));
                }
                else if (char.IsDigit(c))
                {
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    list.Add(new Tok(Kind.Number, sql.Substring(start, i - start)));
                }
                else if (IsWordChar(c) || c == '@')
                {
                    i++;
                    while (i < n && (IsWordChar(sql[i]) || char.IsDigit(sql[i]) || sql[i] == '@')) i++;
                    list.Add(new Tok(c == '@' ? Kind.Param : Kind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "||") { list.Add(new Tok(Kind.Punct, two)); i += 2; }
                    else { list.Add(new Tok(Kind.Punct, c.ToString())); i++; }
                }
            }
            return list;
        }

        private static bool IsWordChar(char c) { return char.IsLetter(c) || c == '_' || c == '#' || c == '$' || c > 127; }

        // T-SQL 批次中的语句可以只用换行分隔：在第 0 层遇到语句开头的关键字即分句
        private static List<List<Tok>> Split(List<Tok> tokens)
        {
            var result = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0, caseDepth = 0;
            bool hasVerb = false;
            foreach (Tok t in tokens)
            {
                if (t.T == "(") depth++;
                else if (t.T == ")") depth--;
                if (depth == 0 && t.K == Kind.Punct && t.T == ";")
                {
                    if (cur.Count > 0) result.Add(cur);
                    cur = new List<Tok>();
                    hasVerb = false;
                    continue;
                }
                if (depth == 0 && t.Is("CASE")) caseDepth++;
                if (depth == 0 && t.Is("END") && caseDepth > 0) caseDepth--;
                bool starter = depth == 0 && t.K == Kind.Word && Starters.Any(t.Is) && !(t.Is("ELSE") && caseDepth > 0);
                if (starter && cur.Count > 0 && !JoinsCurrent(cur, t, hasVerb))
                {
                    result.Add(cur);
                    cur = new List<Tok>();
                    hasVerb = false;
                }
                else if (starter && cur.Count > 0 && Verbs.Any(t.Is)) hasVerb = true;
                if (cur.Count == 0 && Verbs.Any(t.Is)) hasVerb = t.Is("SELECT");
                cur.Add(t);
            }
            if (cur.Count > 0) result.Add(cur);
            return result;
        }

        private static bool JoinsCurrent(List<Tok> cur, Tok t, bool hasVerb)
        {
            Tok first = cur[0], prev = cur[cur.Count - 1];
            if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) return true;
            if (first.Is("ALTER") && (t.Is("DROP") || t.Is("ADD"))) return true;
            if (first.Is("WITH") && !hasVerb && Verbs.Any(t.Is)) return true;
            if ((first.Is("INSERT") || first.Is("CREATE")) && t.Is("SELECT") && !hasVerb) return true;
            return false;
        }

        #endregion

        #region 改写与执行

        private static void Translate(StandInConnection conn, List<Tok> s, StandInParameterCollection parameters, Batch batch)
        {
            s = Rewrite(new List<Tok>(s));
            Tok first = s[0];
            int verb = MainVerb(s);
            if (verb >= 0 && s[verb].Is("DELETE")) s = RewriteDelete(s, verb);
            if (verb >= 0 && s[verb].Is("SELECT"))
            {
                int into = IndexAtDepth0(s, verb, "INTO");
                if (into > 0)
                {
                    string table = s[into + 1].Name;
                    s.RemoveRange(into, 2);
                    SelectInto(conn, table, Join(s), parameters, batch);
                    return;
                }
            }
            // Index names become [table_IX], e.g. IX on Orders gives [Orders_IX], because SQLite
            // keeps one name space for all indexes in a file while SQL Server scopes index names
            // to their table.
            if (first.Is("CREATE") && s.Count > 1 && !s[1].Is("TABLE") && !s[1].Is("VIEW")) s = RewriteIndex(s);
            if (first.Is("CREATE") && s.Count > 1 && s[1].Is("TABLE")) s = RewriteCreateTable(s);
            if (first.Is("ALTER") && s.Count > 3 && s[3].Is("ADD"))
            {
                int identity = s.FindIndex(t => t.Is("IDENTITY"));
                if (identity > 0) s.RemoveRange(identity, s.Count - identity);
                s.Insert(4, W("COLUMN"));
                Exec(conn, Join(s), parameters, batch, false);
                if (identity > 0)
                {
                    string table = s[2].T, column = s[5].T;
                    // Existing rows are numbered 1, 2, 3 in rowid order, but the IDENTITY clause
                    // was removed above, so rows inserted later get no generated value, unlike a
                    // SQL Server IDENTITY column.
                    Exec(conn, string.Format("UPDATE {0} SET {1} = r.n FROM (SELECT rowid AS id, ROW_NUMBER() OVER (ORDER BY rowid) AS n FROM {0}) AS r WHERE r.id = {0}.rowid", table, column), parameters, null, false);
                }
                return;
            }
            Exec(conn, Join(s), parameters, batch, verb >= 0 && !s[verb].Is("SELECT"));
        }

        private static int MainVerb(List<Tok> s)
        {
            int depth = 0;
            for (int i = 0; i < s.Count; i++)
            {
                if (s[i].T == "(") depth++;
                else if (s[i].T == ")") depth--;
                else if (depth == 0 && Verbs.Any(s[i].Is)) return i;
            }
            return -1;
        }

        private static int IndexAtDepth0(List<Tok> s, int from, string word)
        {
            int depth = 0;
            for (int i = from; i < s.Count; i++)
            {
                if (s[i].T == "(") depth++;
                else if (s[i].T == ")") depth--;
                else if (depth == 0 && s[i].Is(word) && !s[i - 1].Is("INSERT")) return i;
            }
            return -1;
        }

        private static List<Tok> Rewrite(List<Tok> s)
        {
            for (int i = 0; i < s.Count; i++)
            {
                Tok t = s[i];
                // [库名].dbo.[表] 及 dbo.[表]：所有资料都在同一个文件中
                if (i + 3 < s.Count && s[i + 1].T == "." && s[i + 2].Is("dbo") && s[i + 3].T == ".") { s.RemoveRange(i, 4); i--; continue; }
                if (t.Is("dbo") && i + 1 < s.Count && s[i + 1].T == "." && (i == 0 || s[i - 1].T != ".")) { s.RemoveRange(i, 2); i--; continue; }
                if (i + 4 < s.Count && s[i + 1].T == "." && s[i + 2].Is("sys") && s[i + 3].T == ".") { s.RemoveRange(i, 2); t = s[i]; }
                if (t.Is("sys") && i + 2 < s.Count && s[i + 1].T == ".")
                {
                    string view = SysView(s[i + 2].T);
                    s.RemoveRange(i, 3);
                    s.Insert(i, new Tok(Kind.Word, view));
                    continue;
                }
                if (t.Is("ISNULL") && i + 1 < s.Count && s[i + 1].T == "(") { s[i] = W("ifnull"); continue; }
                // 日期以文字存放：CAST(… AS DATETIME) 保持文字
                if ((t.Is("DATETIME") || t.Is("DATE")) && i > 0 && s[i - 1].Is("AS")) { s[i] = W("TEXT"); continue; }
                if (t.Is("DATEDIFF") && i + 2 < s.Count && s[i + 2].K == Kind.Word) { s[i + 2] = new Tok(Kind.Text, "'" + s[i + 2].T + "'"); continue; }
                if (t.Is("IDENTITY") && i + 2 < s.Count && s[i + 2].K == Kind.Word)
                {
                    // Seed and increment are dropped: IDENTITY(int, 100, 5) numbers rows 100, 105,
                    // 110 in SQL Server but 1, 2, 3 here.
                    int close = Close(s, i + 1);
                    s.RemoveRange(i, close - i + 1);
                    s.InsertRange(i, Tokenize("ROW_NUMBER() OVER ()"));
                    continue;
                }
                if (t.Is("CONVERT") && i + 1 < s.Count && s[i + 1].T == "(") { RewriteConvert(s, i); continue; }
                if (t.Is("TOP") && i > 0 && (s[i - 1].Is("SELECT") || s[i - 1].Is("DISTINCT")))
                {
                    int width = s[i + 1].T == "(" ? 4 : 2;
                    string count = s[i + (width == 4 ? 2 : 1)].T;
                    s.RemoveRange(i, width);
                    int end = GroupEnd(s, i);
                    s.InsertRange(end, new[] { W("LIMIT"), new Tok(Kind.Number, count) });
                    i--;
                }
            }
            return s;
        }

        // sys.columns / sys.tables / sys.parameters 的对应查询；object_id() 返回小写的表名
        private static string SysView(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "columns":
                    return "(SELECT lower(m.name) AS object_id, p.name COLLATE NOCASE AS name FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view'))";
                case "tables":
                    return "(SELECT lower(name) AS object_id, name COLLATE NOCASE AS name FROM sqlite_master WHERE type = 'table')";
                case "parameters":
                    // Starts with a row of NULLs that SQL Server's view has no counterpart for; an
                    // object_id comparison never matches it, but an unfiltered count includes it.
                    var sb = new StringBuilder("(SELECT NULL AS object_id, NULL AS name");
                    foreach (var p in Procedures.Parameters)
                        foreach (string param in p.Value)
                            sb.AppendFormat(" UNION ALL SELECT '{0}', '@{1}' COLLATE NOCASE", p.Key.ToLowerInvariant(), param);
                    return sb.Append(")").ToString();
                default:
                    throw new NotSupportedException("sys." + name);
            }
        }

        private static int Close(List<Tok> s, int open)
        {
            int depth = 0;
            for (int i = open; i < s.Count; i++)
            {
                if (s[i].T == "(") depth++;
                else if (s[i].T == ")" && --depth == 0) return i;
            }
            return s.Count - 1;
        }

        private static int GroupEnd(List<Tok> s, int from)
        {
            int depth = 0;
            for (int i = from; i < s.Count; i++)
            {
                if (s[i].T == "(") depth++;
                else if (s[i].T == ")" && depth-- == 0) return i;
            }
            return s.Count;
        }

        // CONVERT(VARCHAR(n), 日期, 120) 取文字前 n 位 (日期以 yyyy-MM-dd HH:mm:ss 存放)；其他写法按 CAST 处理
        private static void RewriteConvert(List<Tok> s, int i)
        {
            int close = Close(s, i + 1);
            var args = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int k = i + 2; k < close; k++)
            {
                if (s[k].T == "(") depth++;
                if (s[k].T == ")") depth--;
                if (depth == 0 && s[k].T == ",") { args.Add(new List<Tok>()); continue; }
                args[args.Count - 1].Add(s[k]);
            }
            string type = Join(args[0]), expr = Join(args[1]);
            string text;
            // Only three-argument CHAR conversions are cut to length; other forms become a plain
            // CAST, and SQLite ignores the n in VARCHAR(n), so CONVERT(VARCHAR(3), 'abcdef') stays
            // abcdef where SQL Server gives abc.
            if (args.Count > 2 && type.ToUpperInvariant().Contains("CHAR"))
            {
                int width = args[0].Count > 2 ? int.Parse(args[0][2].T) : 30;
                // The style argument is ignored: CONVERT(VARCHAR(8), d, 112) gives yyyyMMdd in SQL
                // Server but yyyy-MM-, the first 8 characters of the stored text, here; widths
                // above 19 are cut to 19.
                text = string.Format("substr(CAST({0} AS TEXT), 1, {1})", expr, Math.Min(width, 19));
            }
            else text = string.Format("CAST({0} AS {1})", expr, type);
            s.RemoveRange(i, close - i + 1);
            s.InsertRange(i, Tokenize(text));
        }

        // DELETE 表 WHERE …；DELETE 别名 FROM 表 别名 JOIN … WHERE …
        private static List<Tok> RewriteDelete(List<Tok> s, int d)
        {
            if (s[d + 1].Is("FROM")) return s;
            if (d + 2 >= s.Count || !s[d + 2].Is("FROM"))
            {
                s.Insert(d + 1, W("FROM"));
                return s;
            }
            Tok alias = s[d + 1];
            int from = d + 2;
            Tok table = s[from + 1];
            for (int k = from + 2; k < s.Count; k++)
            {
                if (string.Equals(s[k].Name, alias.Name, StringComparison.OrdinalIgnoreCase) && s[k - 1].K != Kind.Punct)
                {
                    table = s[k - 1].Is("AS") ? s[k - 2] : s[k - 1];
                    break;
                }
            }
            var result = s.Take(d).ToList();
            result.AddRange(new[] { W("DELETE"), W("FROM"), table, W("WHERE"), W("rowid"), W("IN"), new Tok(Kind.Punct, "("), W("SELECT"), alias, new Tok(Kind.Punct, "."), W("rowid") });
            result.AddRange(s.Skip(from));
            result.Add(new Tok(Kind.Punct, ")"));
            return result;
        }

        // 索引名属于其表：CREATE [NON]CLUSTERED INDEX IX ON [表] (…) -> CREATE INDEX [表_IX] ON [表] (…)
        private static List<Tok> RewriteIndex(List<Tok> s)
        {
            s.RemoveAll(t => t.Is("CLUSTERED") || t.Is("NONCLUSTERED"));
            int index = s.FindIndex(t => t.Is("INDEX"));
            Tok table = s[index + 3];
            s[index + 1] = new Tok(Kind.Quoted, "[" + table.Name + "_" + s[index + 1].Name + "]");
            return s;
        }

        // SQL Server 的默认排序规则不区分大小写
        private static List<Tok> RewriteCreateTable(List<Tok> s)
        {
            for (int i = 3; i < s.Count; i++)
            {
                if (s[i].K != Kind.Word || !(s[i].T.ToUpperInvariant().Contains("CHAR") || s[i].Is("TEXT")) || !(s[i - 1].K == Kind.Word || s[i - 1].K == Kind.Quoted)) continue;
                int at = i + 1;
                if (at < s.Count && s[at].T == "(") at = Close(s, at) + 1;
                // SQLite's NOCASE folds only ASCII letters, so 'É' and 'é' compare unequal here,
                // while SQL Server's case-insensitive collations treat them as equal.
                s.InsertRange(at, new[] { W("COLLATE"), W("NOCASE") });
            }
            return s;
        }

        private static string Join(List<Tok> s)
        {
            return string.Join(" ", s.Select(t => t.T));
        }

        private static SqliteCommand Command(StandInConnection conn, string sql, StandInParameterCollection parameters)
        {
            SqliteCommand cmd = conn.Inner.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = conn.Current;
            if (parameters != null)
                foreach (StandInParameter p in parameters)
                {
                    if (p.Direction == ParameterDirection.Output) continue;
                    string name = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                    if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                        cmd.Parameters.AddWithValue(name, p.Value ?? DBNull.Value);
                }
            return cmd;
        }

        internal static void Exec(StandInConnection conn, string sql, StandInParameterCollection parameters, Batch batch, bool countsRows)
        {
            using (SqliteCommand cmd = Command(conn, sql, parameters))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount > 0 && batch != null) batch.Results.Add(ResultSet.Read(reader, DeclTypes(conn, sql)));
                } while (reader.NextResult());
                reader.Close();
                if (batch != null && countsRows) batch.Add(reader.RecordsAffected);
            }
        }

        private static string[] DeclTypes(StandInConnection conn, string sql)
        {
            if (raw.sqlite3_prepare_v2(conn.Inner.Handle, sql, out sqlite3_stmt stmt) != raw.SQLITE_OK) return null;
            using (stmt)
            {
                int n = raw.sqlite3_column_count(stmt);
                var types = new string[n];
                for (int i = 0; i < n; i++) types[i] = raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
                return types;
            }
        }

        // SELECT … INTO 表：按来源栏位的类型建表，再写入资料
        private static void SelectInto(StandInConnection conn, string table, string select, StandInParameterCollection parameters, Batch batch)
        {
            var probe = new Batch();
            Exec(conn, select, parameters, probe, false);
            ResultSet rs = probe.Results[0];
            var columns = rs.Names.Select((name, i) =>
            {
                string decl = rs.Declared[i];
                if (decl.ToUpperInvariant().Contains("CHAR")) decl += " COLLATE NOCASE";
                return "[" + name + "] " + decl;
            });
            Exec(conn, string.Format("CREATE TABLE [{0}] ({1})", table, string.Join(", ", columns)), null, null, false);
            string insert = string.Format("INSERT INTO [{0}] VALUES ({1})", table, string.Join(", ", rs.Names.Select((n, i) => "@p" + i)));
            using (SqliteCommand cmd = Command(conn, insert, null))
            {
                for (int i = 0; i < rs.Names.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, DBNull.Value));
                foreach (object[] row in rs.Raw)
                {
                    for (int i = 0; i < row.Length; i++) cmd.Parameters[i].Value = row[i];
                    cmd.ExecuteNonQuery();
                }
            }
            batch.Add(rs.Raw.Count);
        }

        #endregion
    }
}

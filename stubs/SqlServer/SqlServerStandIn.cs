// Stand-in for SQL Server: no SQL Server runs on these machines, so this provider hands the T-SQL that
// COSystemLib and WorkFlowLib send on to SQLite (Microsoft.Data.Sqlite), rewriting only the forms they use.
// The connection string is a SQLite one, e.g. "Data Source=work.db".
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// 代替 SqlClientFactory.Instance 设给 DataSource.Factory
    /// </summary>
    public sealed class SqlServerStandIn : DbProviderFactory
    {
        public static readonly SqlServerStandIn Instance = new SqlServerStandIn();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        private sealed class StandInConnection : SqliteConnection
        {
            protected override DbCommand CreateDbCommand()
            {
                return new StandInCommand { Connection = this };
            }
        }

        private sealed class StandInCommand : SqliteCommand
        {
            private static readonly Regex IfExists = new Regex(@"^\s*IF\s+(NOT\s+)?EXISTS\s*\(", RegexOptions.IgnoreCase);
            private static readonly Regex BlockWord = new Regex(@"\b(BEGIN|CASE|END)\b", RegexOptions.IgnoreCase);

            /// <summary>
            /// 改写 T-SQL 后交给 SQLite;ExecuteNonQuery 与 ExecuteScalar 也经由此处
            /// </summary>
            public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
            {
                List<string> literals = new List<string>();
                string text = Regex.Replace(CommandText, "'(?:[^']|'')*'", m =>
                {
                    literals.Add(m.Value);
                    return "\u0001" + (literals.Count - 1) + "\u0002";
                });
                // Only IF [NOT] EXISTS blocks, WITH (NOLOCK), ISNULL, CONVERT(varchar, …), +
                // beside such a cast or before a string literal, IDENTITY(1,1) and TOP(n) are
                // rewritten; other T-SQL that SQL Server accepts reaches SQLite unchanged.
                CommandText = Restore(Translate(Choose(text, literals)), literals);
                return base.ExecuteReader(behavior);
            }

            /// <summary>
            /// SQLite 按第一个值定列类型,SQL Server 给 CASE 一个类型:结果列一律为 object
            /// </summary>
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
            {
                DataTable table = new DataTable();
                using (SqliteDataReader reader = ExecuteReader(behavior))
                {
                    // Every column is typed object here, whereas a table loaded from SqlClient
                    // gets each column's .NET type from its SQL type.
                    for (int i = 0; i < reader.FieldCount; i++)
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                return table.CreateDataReader();
            }

            /// <summary>
            /// IF [NOT] EXISTS (query) BEGIN ... END [ELSE BEGIN ... END]:执行 query,留下选中的分支
            /// </summary>
            private string Choose(string text, List<string> literals)
            {
                Match m = IfExists.Match(text);
                if (!m.Success)
                    return text;
                int close = m.Index + m.Length;
                for (int depth = 1; depth > 0; close++)
                    depth += text[close] == '(' ? 1 : text[close] == ')' ? -1 : 0;
                string query = text.Substring(m.Index + m.Length, close - 1 - m.Index - m.Length);
                bool exists;
                using (SqliteCommand check = new SqliteCommand("SELECT EXISTS(" + Restore(Translate(query), literals) + ")", Connection, Transaction))
                {
                    exists = (long)check.ExecuteScalar() == 1;
                }
                string chosen = string.Empty;
                int end = Block(text, close, out string then);
                if (exists != m.Groups[1].Success)
                    chosen = then;
                Match other = new Regex(@"\G\s*ELSE\b", RegexOptions.IgnoreCase).Match(text, end);
                if (other.Success)
                {
                    end = Block(text, other.Index + other.Length, out string otherwise);
                    if (exists == m.Groups[1].Success)
                        chosen = otherwise;
                }
                return Choose(chosen, literals) + text.Substring(end);
            }

            /// <summary>
            /// 从 start 起的 BEGIN ... END,body 为其间语句,返回 END 之后的位置
            /// </summary>
            private static int Block(string text, int start, out string body)
            {
                Match word = new Regex(@"\G\s*BEGIN\b", RegexOptions.IgnoreCase).Match(text, start);
                int depth = 0;
                for (Match t = BlockWord.Match(text, word.Index + word.Length); t.Success; t = t.NextMatch())
                {
                    depth += string.Equals(t.Value, "END", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                    if (depth < 0)
                    {
                        body = text.Substring(word.Index + word.Length, t.Index - word.Index - word.Length);
                        return t.Index + t.Length;
                    }
                }
                throw new SqliteException("BEGIN 没有对应的 END", 1);
            }

            /// <summary>
            /// 字符串常量之外的 T-SQL 写法改为 SQLite 的
            /// </summary>
            private static string Translate(string text)
            {
                text = Regex.Replace(text, @"\bwith\s*\(\s*nolock\s*\)", "", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"\bconvert\s*\(\s*varchar\s*,\s*([^()]*?)\s*\)", "CAST($1 AS TEXT)", RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"(?<=AS TEXT\)\s*)\+|\+(?=\s*(CAST\(|\u0001))", "||");
                text = Regex.Replace(text, @"\b(\d+)([A-Za-z])", "$1 $2");
                text = Regex.Replace(text, @"\s*\bidentity\s*\(\s*1\s*,\s*1\s*\)", "", RegexOptions.IgnoreCase);
                // Only the first TOP(n) is rewritten, and it becomes LIMIT n at the end of the
                // whole text, which matches SQL Server only for a single SELECT.
                Match top = Regex.Match(text, @"\btop\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
                if (top.Success)
                    text = text.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
                return text;
            }

            private static string Restore(string text, List<string> literals)
            {
                return Regex.Replace(text, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
            }
        }
    }
}

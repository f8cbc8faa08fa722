// Stand-in for Entity Framework's SQL Server provider: EF's own SqlProviderServices writes the SQL,
// this class rewrites it for PostgreSQL and runs it through Npgsql. Registered in Web.config for
// the invariant name "Npgsql".
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace CalculadoraTallas.Stubs
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // Always returns "2012" without opening the connection. SqlProviderServices instead
            // reads the server version to choose its token.
            return "2012";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand sql = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var cmd = new NpgsqlCommand(Rewrite(sql.CommandText)) { CommandType = sql.CommandType };
            foreach (DbParameter p in sql.Parameters)
            {
                cmd.Parameters.Add(new NpgsqlParameter
                {
                    ParameterName = p.ParameterName.TrimStart('@'),
                    Direction = p.Direction,
                    DbType = p.DbType,
                    Value = p.Value ?? DBNull.Value
                });
            }
            return CreateCommandDefinition(cmd);
        }

        private static readonly Regex Identity = new Regex(@"\s*SELECT ""(\w+)""\s+FROM [^\n]+\s+WHERE @@ROWCOUNT > 0 AND ""\w+"" = scope_identity\(\)", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"\GTOP \(([^)]*)\)\s*", RegexOptions.IgnoreCase);

        /// <summary>
        /// Rewrites T-SQL as EF writes it into PostgreSQL, leaving string literals alone.
        /// </summary>
        public static string Rewrite(string sql)
        {
            var sb = new StringBuilder();
            var limits = new Stack<Tuple<int, string>>();
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int end = i + 1;
                    while (end < sql.Length && (sql[end] != '\'' || (end + 1 < sql.Length && sql[end + 1] == '\'')))
                        end += sql[end] == '\'' ? 2 : 1;
                    if (sb.Length > 0 && sb[sb.Length - 1] == 'N' && (sb.Length == 1 || !char.IsLetterOrDigit(sb[sb.Length - 2])))
                        sb.Length--;
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '[' || c == ']')
                    sb.Append('"');
                else if (c == '(')
                {
                    depth++;
                    sb.Append(c);
                }
                else if (c == ')')
                {
                    CloseLimits(sb, limits, depth);
                    depth--;
                    sb.Append(c);
                }
                else
                {
                    sb.Append(c);
                    if (EndsWithWord(sb, "SELECT") && i + 1 < sql.Length)
                    {
                        Match top = Top.Match(sql, i + 2);
                        if (sql[i + 1] == ' ' && top.Success)
                        {
                            limits.Push(Tuple.Create(depth, top.Groups[1].Value));
                            sb.Append(' ');
                            i = top.Index + top.Length - 1;
                        }
                    }
                }
            }
            CloseLimits(sb, limits, 0);
            string text = Identity.Replace(sb.ToString(), " RETURNING \"$1\"");
            text = Regex.Replace(text, @"^INSERT ", "INSERT INTO ", RegexOptions.Multiline);
            return Regex.Replace(text, @"^DELETE ", "DELETE FROM ", RegexOptions.Multiline);
        }

        private static void CloseLimits(StringBuilder sb, Stack<Tuple<int, string>> limits, int depth)
        {
            while (limits.Count > 0 && limits.Peek().Item1 >= depth)
                sb.Append(" LIMIT ").Append(limits.Pop().Item2);
        }

        private static bool EndsWithWord(StringBuilder sb, string word)
        {
            int start = sb.Length - word.Length;
            if (start < 0 || (start > 0 && char.IsLetterOrDigit(sb[start - 1])))
                return false;
            return string.Compare(sb.ToString(start, word.Length), word, true) == 0;
        }
    }
}

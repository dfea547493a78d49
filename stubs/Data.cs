// Stands in for the Norrovia platform (Norrovia.Data): the module's data layer, handing its SQL Server
// statements on to PostgreSQL through Npgsql. The connection string comes from NORROVIA_CONNECTION_STRING.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace Norrovia.Data
{
    /// <summary>
    /// Builds a command from fragments whose {0}, {1}… placeholders become command parameters.
    /// </summary>
    public class CommandBuilder
    {
        private readonly List<KeyValuePair<string, object[]>> fragments = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// Appends a fragment; each {n} in it stands for <paramref name="args"/>[n].
        /// </summary>
        public void Add(string text, params object[] args)
        {
            fragments.Add(new KeyValuePair<string, object[]>(text, args ?? Array.Empty<object>()));
        }

        /// <summary>
        /// Appends the fragments of another builder with their parameters.
        /// </summary>
        public void Add(CommandBuilder commands)
        {
            fragments.AddRange(commands.fragments);
        }

        /// <summary>
        /// Returns the command text with @p0, @p1… in place of the placeholders, and adds their values to <paramref name="parameters"/>.
        /// </summary>
        internal string Build(List<object> parameters)
        {
            var text = new StringBuilder();
            foreach (var fragment in fragments)
            {
                int offset = parameters.Count;
                text.AppendLine(Regex.Replace(fragment.Key, @"\{(\d+)\}", match =>
                {
                    int index = int.Parse(match.Groups[1].Value);
                    return index < fragment.Value.Length ? "@p" + (offset + index) : match.Value;
                }));
                parameters.AddRange(fragment.Value);
            }

            return text.ToString();
        }
    }

    /// <summary>
    /// Runs commands against the database.
    /// </summary>
    public static class Database
    {
        private static readonly string ConnectionString = System.Environment.GetEnvironmentVariable("NORROVIA_CONNECTION_STRING")
            ?? "Host=localhost;Username=norrovia;Password=norrovia;Database=norrovia";

        /// <summary>
        /// T-SQL forms that PostgreSQL lacks, with what PostgreSQL takes instead; applied outside string literals.
        /// </summary>
        private static readonly KeyValuePair<Regex, string>[] Rewrites =
        {
            Rewrite(@"\[(\w+)\]", "$1"),
            Rewrite(@"\bMERGE\s+(\w+)\s+WITH\s*\(\s*\w+\s*\)", "MERGE INTO $1"),
            Rewrite(@"(\bSET\s+|,\s*)\w+\.(\w+)(?=\s*=)", "$1$2"),
            Rewrite(@"\bNVARCHAR\s*\(\s*MAX\s*\)", "TEXT"),
            Rewrite(@"\bNVARCHAR\b", "VARCHAR"),
            Rewrite(@"\bDATETIME\b", "TIMESTAMP")
        };

        /// <summary>
        /// PostgreSQL keeps unquoted names in lower case, so a table name is compared ignoring case.
        /// </summary>
        private static readonly Regex TableName = new Regex(@"(\bTABLE_NAME)\s*=\s*$", RegexOptions.IgnoreCase);

        public static IDataReader CreateDataReader(CommandBuilder commands)
        {
            var command = CreateCommand(commands);
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                command.Connection.Dispose();
                throw;
            }
        }

        public static int ExecuteNonQuery(CommandBuilder commands)
        {
            using (var command = CreateCommand(commands))
            using (command.Connection)
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(CommandBuilder commands)
        {
            using (var command = CreateCommand(commands))
            using (command.Connection)
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Escapes <paramref name="text"/> for use inside a quoted literal; with <paramref name="escapeWildcards"/>
        /// also LIKE's wildcards, so that a LIKE pattern finds the text as it is.
        /// </summary>
        public static string SqlEscapeInjection(string text, bool escapeWildcards)
        {
            text = text.Replace("'", "''");
            // The backslash is PostgreSQL's LIKE escape character.
            return escapeWildcards ? Regex.Replace(text, @"[\\%_]", @"\$0") : text;
        }

        private static NpgsqlCommand CreateCommand(CommandBuilder commands)
        {
            var values = new List<object>();
            var command = new NpgsqlCommand(ToPostgreSql(commands.Build(values)));
            for (int i = 0; i < values.Count; i++)
            {
                var value = values[i] is Enum ? Convert.ToInt32(values[i]) : values[i] ?? DBNull.Value;
                command.Parameters.AddWithValue("p" + i, value);
            }

            command.Connection = new NpgsqlConnection(ConnectionString);
            command.Connection.Open();
            return command;
        }

        private static string ToPostgreSql(string sql)
        {
            // Odd items are the string literals, which stay as they are.
            var parts = Regex.Split(sql, @"('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                foreach (var rewrite in Rewrites)
                {
                    parts[i] = rewrite.Key.Replace(parts[i], rewrite.Value);
                }

                if (i + 1 < parts.Length && TableName.IsMatch(parts[i]))
                {
                    parts[i] = TableName.Replace(parts[i], "LOWER($1) = LOWER(");
                    parts[i + 1] += ")";
                }
            }

            return string.Concat(parts);
        }

        private static KeyValuePair<Regex, string> Rewrite(string pattern, string replacement)
        {
            return new KeyValuePair<Regex, string>(new Regex(pattern, RegexOptions.IgnoreCase), replacement);
        }
    }
}

// Stand-in for SQL Server (see Program.cs): runs the T-SQL that Tiger.Common sends on SQLite in
// memory. It bridges only these T-SQL forms: CREATE PROCEDURE name @p type [= default] AS body,
// a procedure called by name (with positional arguments in a batch, or by RPC), INSERT without
// INTO, N'...' literals, and several INSERT statements in one batch with no separator.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>One result set: column names, a type code each (i int, b bigint, f float,
    /// d datetime, s nvarchar) and the rows.</summary>
    public class ResultSet
    {
        public string[] Names;
        public char[] Kinds;
        public List<object[]> Rows = new List<object[]>();
    }

    public class Procedure
    {
        public string Body;
        public List<string> Parameters = new List<string>();
        public Dictionary<string, object> Defaults = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public class SqlBridge
    {
        private readonly SqliteConnection _db = new SqliteConnection("Data Source=:memory:");
        private readonly Dictionary<string, Procedure> _procs = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parameter types are matched but thrown away, so arguments keep the type the client sent,
        /// unlike SQL Server, which converts each to its declared type.
        /// </summary>
        private static readonly Regex CreateProc = new Regex(
            @"^\s*create\s+proc(?:edure)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bas\b(.*)$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ProcParam = new Regex(
            @"(@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*(N?'(?:[^']|'')*'|[-+\w.]+))?",
            RegexOptions.IgnoreCase);
        private static readonly Regex ProcCall = new Regex(
            @"^\s*(?:exec(?:ute)?\s+)?(?:\[?dbo\]?\.)?\[?(\w+)\]?(?:\s+(.*?))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex BeginEnd = new Regex(@"^\s*begin\b(.*)\bend\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public SqlBridge()
        {
            _db.Open();
        }

        /// <summary>
        /// Runs one batch. With parameters (from RPC) a procedure name binds them by name, or in
        /// order where they have none; other text binds them by name. Returns the result sets and
        /// the rows changed.
        /// </summary>
        public List<ResultSet> Execute(string sql, List<KeyValuePair<string, object>> parameters, out int affected)
        {
            // One lock runs batches from all connections one at a time, unlike SQL Server, which
            // runs sessions concurrently.
            lock (this)
            {
                affected = 0;
                Match m = CreateProc.Match(sql);
                if (m.Success)
                {
                    Procedure p = new Procedure();
                    Match body = BeginEnd.Match(m.Groups[3].Value);
                    p.Body = body.Success ? body.Groups[1].Value : m.Groups[3].Value;
                    foreach (Match pm in ProcParam.Matches(m.Groups[2].Value))
                    {
                        p.Parameters.Add(pm.Groups[1].Value);
                        if (pm.Groups[2].Success)
                            p.Defaults[pm.Groups[1].Value] = Evaluate(pm.Groups[2].Value)[0];
                    }
                    // A procedure of the same name is silently replaced, unlike SQL Server, where
                    // CREATE PROCEDURE fails if the name already exists.
                    _procs[m.Groups[1].Value] = p;
                    return new List<ResultSet>();
                }

                Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                m = ProcCall.Match(sql);
                Procedure proc;
                if (m.Success && _procs.TryGetValue(m.Groups[1].Value, out proc))
                {
                    foreach (KeyValuePair<string, object> d in proc.Defaults)
                        values[d.Key] = d.Value;
                    if (parameters == null && m.Groups[2].Success && m.Groups[2].Value.Length > 0)
                    {
                        object[] args = Evaluate(m.Groups[2].Value);
                        for (int i = 0; i < args.Length && i < proc.Parameters.Count; i++)
                            values[proc.Parameters[i]] = args[i];
                    }
                    for (int i = 0; parameters != null && i < parameters.Count; i++)
                    {
                        string name = parameters[i].Key.Length > 0 ? parameters[i].Key
                            : (i < proc.Parameters.Count ? proc.Parameters[i] : "@" + i);
                        values[name.StartsWith("@") ? name : "@" + name] = parameters[i].Value;
                    }
                    foreach (string name in proc.Parameters)
                    {
                        if (!values.ContainsKey(name))
                            throw new ArgumentException("Procedure or function '" + m.Groups[1].Value
                                + "' expects parameter '" + name + "', which was not supplied.");
                    }
                    return Run(proc.Body, values, out affected);
                }

                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> p in parameters)
                        values[p.Key.StartsWith("@") ? p.Key : "@" + p.Key] = p.Value;
                }
                return Run(sql, values, out affected);
            }
        }

        /// <summary>Gives the values of a comma-separated list of literals or expressions.</summary>
        private object[] Evaluate(string list)
        {
            int affected;
            List<ResultSet> sets = Run("SELECT " + list, null, out affected);
            return sets[0].Rows[0];
        }

        private List<ResultSet> Run(string sql, Dictionary<string, object> values, out int affected)
        {
            List<ResultSet> sets = new List<ResultSet>();
            using (SqliteCommand cmd = _db.CreateCommand())
            {
                cmd.CommandText = Translate(sql);
                if (values != null)
                {
                    foreach (KeyValuePair<string, object> v in values)
                        cmd.Parameters.AddWithValue(v.Key, ToSqlite(v.Value));
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        ResultSet rs = new ResultSet();
                        int n = reader.FieldCount;
                        rs.Names = new string[n];
                        string[] declared = new string[n];
                        for (int i = 0; i < n; i++)
                        {
                            rs.Names[i] = reader.GetName(i);
                            declared[i] = DeclaredType(reader, i);
                        }
                        while (reader.Read())
                        {
                            object[] row = new object[n];
                            for (int i = 0; i < n; i++)
                            {
                                row[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetValue(i);
                                if (declared[i] == null)
                                    declared[i] = DeclaredType(reader, i);
                            }
                            rs.Rows.Add(row);
                        }
                        rs.Kinds = new char[n];
                        for (int i = 0; i < n; i++)
                            rs.Kinds[i] = Kind(declared[i] ?? "", rs.Rows, i);
                        sets.Add(rs);
                    } while (reader.NextResult());
                    affected = reader.RecordsAffected;
                }
            }
            return sets;
        }

        private static string DeclaredType(SqliteDataReader reader, int i)
        {
            try
            {
                return reader.GetDataTypeName(i);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>The TDS type of a column: from its declared type, else from its values.</summary>
        private static char Kind(string declared, List<object[]> rows, int col)
        {
            string d = declared.ToLowerInvariant();
            bool big = false, allLong = true, allNumber = true;
            foreach (object[] row in rows)
            {
                object v = row[col];
                if (v is DBNull) continue;
                allLong &= v is long;
                allNumber &= v is long || v is double;
                if (v is long && ((long)v > int.MaxValue || (long)v < int.MinValue)) big = true;
            }
            // Decimal, numeric and money columns are reported as float, and a column with no
            // declared type is judged from its values, unlike SQL Server, which keeps each
            // declared type.
            if (d.Contains("int"))
                return d.Contains("big") || big ? 'b' : 'i';
            if (d.Contains("date") || d.Contains("time"))
                return 'd';
            if (d.Contains("char") || d.Contains("text") || d.Contains("clob"))
                return 's';
            if (d.Contains("real") || d.Contains("floa") || d.Contains("doub") || d.Contains("dec") || d.Contains("num") || d.Contains("money"))
                return 'f';
            if (rows.Count == 0 || !allNumber)
                return 's';
            return allLong ? (big ? 'b' : 'i') : 'f';
        }

        private static object ToSqlite(object v)
        {
            // Dates go to SQLite as text to the millisecond, booleans as 1 or 0 and decimals as
            // double, so decimal values can lose precision, unlike SQL Server, which keeps them
            // exact.
            if (v is DateTime)
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff");
            if (v is bool)
                return (bool)v ? 1 : 0;
            if (v is decimal)
                return (double)(decimal)v;
            return v ?? DBNull.Value;
        }

        /// <summary>
        /// Rewrites the T-SQL forms that SQLite lacks: drops the N of N'...' literals, adds INTO to
        /// INSERT, and ends the statement before each INSERT that follows another statement.
        /// </summary>
        public static string Translate(string sql)
        {
            // Only these rewrites are made; any other T-SQL syntax reaches SQLite unchanged and
            // fails or behaves as SQLite decides.
            StringBuilder sb = new StringBuilder(sql.Length + 16);
            int i = 0;
            bool statementOpen = false;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int start = i++;
                    while (i < sql.Length && !(sql[i] == '\'' && (i + 1 >= sql.Length || sql[i + 1] != '\'')))
                        i += sql[i] == '\'' ? 2 : 1;
                    i++;
                    sb.Append(sql, start, Math.Min(i, sql.Length) - start);
                    statementOpen = true;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                    sb.Append(sql, i, end - i);
                    i = end;
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                        i++;
                    string word = sql.Substring(start, i - start);
                    if ((word == "N" || word == "n") && i < sql.Length && sql[i] == '\'')
                        continue;
                    if (word.Equals("insert", StringComparison.OrdinalIgnoreCase))
                    {
                        if (statementOpen)
                            sb.Append(';');
                        sb.Append(word);
                        if (!Regex.IsMatch(sql.Substring(i), @"^\s+into\b", RegexOptions.IgnoreCase))
                            sb.Append(" into");
                    }
                    else
                    {
                        sb.Append(word);
                    }
                    statementOpen = true;
                }
                else
                {
                    if (c == ';')
                        statementOpen = false;
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }
    }
}

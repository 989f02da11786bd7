// Stands in for SQL Server, which cannot run here: runs the translated statements on SQLite, keeps
// the stored procedures of the schema script and types the results as their columns declare.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// One statement's outcome: a result set (Names set) or a row count (-1 for none).
    /// </summary>
    internal sealed class Result
    {
        public List<string> Names;
        public List<ColType> Types;
        public List<bool> Plp;
        public List<object[]> Rows;
        public int Count = -1;
    }

    /// <summary>
    /// A stored procedure from the schema script: its parameters and its body.
    /// </summary>
    internal sealed class Procedure
    {
        public string Name;
        public List<string> Parameters = new List<string>();
        public string Body;

        /// <summary>
        /// Reads CREATE PROC[EDURE] name @a type, ... AS [BEGIN] body [END].
        /// </summary>
        public static Procedure Parse(string text)
        {
            Match m = Regex.Match(text, @"^CREATE\s+PROC(?:EDURE)?\s+(\S+)\s*(.*?)\bAS\b\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
            {
                return null;
            }
            var procedure = new Procedure { Name = Sql.Name(m.Groups[1].Value), Body = m.Groups[3].Value.Trim() };
            string list = m.Groups[2].Value.Trim();
            if (list.StartsWith("(") && Sql.CloseParen(list, 0) == list.Length - 1)
            {
                list = list.Substring(1, list.Length - 2);
            }
            foreach (string item in Sql.SplitTopLevel(list))
            {
                procedure.Parameters.Add(Regex.Match(item.Trim(), @"^@\w+").Value);
            }
            Match block = Regex.Match(procedure.Body, @"^BEGIN\b(.*)\bEND\s*;?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (block.Success)
            {
                procedure.Body = block.Groups[1].Value;
            }
            return procedure;
        }
    }

    /// <summary>
    /// The database: one SQLite connection, used by one session at a time. A session that begins a
    /// transaction keeps the database until it commits or rolls back.
    /// </summary>
    internal sealed class Engine
    {
        private readonly SqliteConnection db;
        private readonly bool trace;
        private readonly object sync = new object();
        private readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Declared T-SQL types by "Table.Column", and by "Column" where all tables agree ("" where
        /// they differ).
        /// </summary>
        private readonly Dictionary<string, string> columnTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Session owner;

        /// <summary>
        /// Opens the database file and reads the schema script: its tables' column types and its
        /// procedures always, and all its statements when the database has no tables yet.
        /// </summary>
        public Engine(string databaseFile, string schemaFile, bool trace)
        {
            this.trace = trace;
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString());
            db.Open();
            Execute("PRAGMA foreign_keys = ON");
            bool fresh = Convert.ToInt64(Command("SELECT count(*) FROM sqlite_master").ExecuteScalar()) == 0;
            if (fresh)
            {
                Execute("BEGIN");
            }
            foreach (string chunk in Regex.Split(File.ReadAllText(schemaFile), @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                string text = Sql.WithoutComments(chunk).Trim();
                Procedure procedure = Procedure.Parse(text);
                if (procedure != null)
                {
                    procedures[procedure.Name] = procedure;
                    continue;
                }
                foreach (string statement in Sql.Split(text))
                {
                    if (Regex.IsMatch(statement, @"^CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
                    {
                        Sql.TranslateCreateTable(statement, Record);
                    }
                }
                if (fresh && text.Length > 0)
                {
                    RunBatch(text, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), new List<Result>());
                }
            }
            if (fresh)
            {
                Execute("COMMIT");
            }
            Log("-- procedures: " + string.Join(", ", procedures.Keys));
        }

        /// <summary>
        /// Waits until no other session holds the database, then takes it.
        /// </summary>
        public void Enter(Session session)
        {
            lock (sync)
            {
                // The whole database goes to one session at a time, and a wait gives up after 30
                // seconds with error 1222, whereas SQL Server locks rows, pages or tables and by
                // default waits without limit.
                while (owner != null && owner != session)
                {
                    if (!System.Threading.Monitor.Wait(sync, 30000))
                    {
                        throw new SqlError(1222, "Lock request time out period exceeded.");
                    }
                }
                owner = session;
            }
        }

        /// <summary>
        /// Gives the database up, unless the session is inside a transaction.
        /// </summary>
        public void Leave(Session session)
        {
            lock (sync)
            {
                if (owner == session && !session.InTransaction)
                {
                    owner = null;
                    System.Threading.Monitor.PulseAll(sync);
                }
            }
        }

        public void BeginTransaction(Session session)
        {
            Enter(session);
            try
            {
                Execute("BEGIN");
            }
            catch (SqlError)
            {
                Leave(session);
                throw;
            }
        }

        public void EndTransaction(Session session, bool commit)
        {
            Enter(session);
            try
            {
                Execute(commit ? "COMMIT" : "ROLLBACK");
            }
            catch (SqlError) when (!commit)
            {
                // SQLite has ended the transaction already.
            }
            finally
            {
                Leave(session);
            }
        }

        public void Log(string line)
        {
            if (trace)
            {
                lock (Console.Out)
                {
                    Console.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Runs each statement of a T-SQL batch with the given parameters. EXEC runs a stored
        /// procedure and stores its return status in the variable it names; SET options are ignored.
        /// </summary>
        public void RunBatch(string batch, Dictionary<string, object> values, List<Result> results)
        {
            foreach (string statement in Sql.Split(batch))
            {
                Log("<< " + statement);
                // SET options such as NOCOUNT are skipped and change nothing here, while SQL
                // Server applies them for the session.
                if (Regex.IsMatch(statement, @"^SET\s+(?!@)", RegexOptions.IgnoreCase))
                {
                    continue;
                }
                Match exec = Regex.Match(statement, @"^EXEC(?:UTE)?\s+(?:(@\w+)\s*=\s*)?([\w\.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (exec.Success)
                {
                    int status = RunExec(exec.Groups[2].Value, exec.Groups[3].Value, values, results);
                    if (exec.Groups[1].Success)
                    {
                        values[exec.Groups[1].Value] = status;
                    }
                    continue;
                }
                string translated = Regex.IsMatch(statement, @"^CREATE\s+TABLE\b", RegexOptions.IgnoreCase)
                    ? Sql.TranslateCreateTable(statement, (t, c, d) => { })
                    : Sql.Translate(statement);
                Log(">> " + translated);
                results.Add(Query(translated, values));
            }
        }

        /// <summary>
        /// Runs a stored procedure with the arguments by name; missing ones are NULL. Returns the
        /// return status, 0.
        /// </summary>
        public int RunProcedure(string name, Dictionary<string, object> arguments, List<Result> results)
        {
            if (!procedures.TryGetValue(Sql.Name(name), out Procedure procedure))
            {
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            }
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < procedure.Parameters.Count; i++)
            {
                string parameter = procedure.Parameters[i];
                // A parameter left out becomes NULL, where SQL Server raises error 201 unless the
                // procedure gives that parameter a default.
                values[parameter] = arguments.TryGetValue(parameter, out object value) ? value : null;
            }
            Log("<< EXEC " + procedure.Name + " " + string.Join(", ", procedure.Parameters.ConvertAll(p => p + " = " + (values[p] ?? "NULL"))));
            RunBatch(procedure.Body, values, results);
            // The status is 0 in every case, while SQL Server returns the value given by a RETURN
            // statement in the procedure.
            return 0;
        }

        /// <summary>
        /// EXEC name @a = expr, ...: each argument is evaluated with the batch's parameters.
        /// </summary>
        private int RunExec(string name, string argumentText, Dictionary<string, object> values, List<Result> results)
        {
            var arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string item in Sql.SplitTopLevel(argumentText))
            {
                Match named = Regex.Match(item.Trim(), @"^(@\w+)\s*=\s*(.*?)(\s+OUT(PUT)?)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // An argument marked OUTPUT is evaluated like any other, and its value is not
                // copied back into the caller's variable after the call, unlike SQL Server, which
                // writes the parameter's final value there.
                arguments[named.Groups[1].Value] = Evaluate(named.Groups[2].Value, values);
            }
            return RunProcedure(name, arguments, results);
        }

        private object Evaluate(string expression, Dictionary<string, object> values)
        {
            if (Regex.IsMatch(expression, @"^@\w+$"))
            {
                return values.TryGetValue(expression, out object value) ? value : null;
            }
            Result result = Query("SELECT " + Sql.Translate(expression), values);
            return result.Rows[0][0];
        }

        /// <summary>
        /// Runs one translated statement. Result columns take the type their table declares, or the
        /// type the select list gives them, or else the type of their values.
        /// </summary>
        private Result Query(string sql, Dictionary<string, object> values)
        {
            using (SqliteCommand command = Command(sql))
            {
                foreach (string name in Sql.Parameters(sql))
                {
                    if (!values.TryGetValue(name, out object value))
                    {
                        throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".");
                    }
                    command.Parameters.AddWithValue(name, ToSqlite(value));
                }
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                        {
                            return new Result { Count = reader.RecordsAffected };
                        }
                        return Read(reader, sql);
                    }
                }
                catch (SqliteException e)
                {
                    throw Error(e);
                }
            }
        }

        private Result Read(SqliteDataReader reader, string sql)
        {
            var result = new Result { Names = new List<string>(), Types = new List<ColType>(), Plp = new List<bool>(), Rows = new List<object[]>() };
            DataTable schema = reader.GetSchemaTable();
            List<string> hints = Sql.SelectListTypes(sql, ColumnType);
            var declared = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                result.Names.Add(reader.GetName(i));
                object table = schema.Rows[i]["BaseTableName"];
                object column = schema.Rows[i]["BaseColumnName"];
                if (table is string && column is string)
                {
                    columnTypes.TryGetValue(table + "." + column, out declared[i]);
                }
                declared[i] = declared[i] ?? (i < hints.Count ? hints[i] : null);
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                result.Rows.Add(row);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                ColType? type = TypeOfName(declared[i]);
                if (type == null)
                {
                    // With no declared type the column takes the type of its first non-null value,
                    // and a column of only nulls is typed by Writer.TypeOf from null; SQL Server
                    // types a result column from its expression, not from its values.
                    object sample = result.Rows.Find(r => r[i] != null)?[i];
                    type = Writer.TypeOf(sample);
                    if (type == ColType.Int && result.Rows.Exists(r => r[i] is long n && (n < int.MinValue || n > int.MaxValue)))
                    {
                        type = ColType.BigInt;
                    }
                }
                result.Types.Add(type.Value);
                foreach (object[] row in result.Rows)
                {
                    row[i] = FromSqlite(type.Value, row[i]);
                }
                result.Plp.Add(result.Rows.Exists(r => r[i] is string s && s.Length > 4000));
            }
            return result;
        }

        private void Record(string table, string column, string type)
        {
            columnTypes[table + "." + column] = type;
            columnTypes[column] = columnTypes.TryGetValue(column, out string known) && known != type ? "" : type;
        }

        private string ColumnType(string column)
        {
            return columnTypes.TryGetValue(column, out string type) && type.Length > 0 ? type : null;
        }

        private static ColType? TypeOfName(string name)
        {
            string n = (name ?? "").ToUpperInvariant();
            if (n.Length == 0)
            {
                return null;
            }
            if (n.StartsWith("BIGINT"))
            {
                return ColType.BigInt;
            }
            if (n.Contains("DATE"))
            {
                return ColType.DateTime;
            }
            if (n.Contains("INT"))
            {
                return ColType.Int;
            }
            // Only these names are recognised: BIT, DECIMAL, FLOAT and the like get no type and
            // fall back to their values, and VARCHAR and CHAR come out as NVarChar.
            return Regex.IsMatch(n, "CHAR|TEXT|XML") ? ColType.NVarChar : (ColType?)null;
        }

        /// <summary>
        /// Values go to SQLite as integers or text (dates as yyyy-MM-dd HH:mm:ss.fff).
        /// </summary>
        private static object ToSqlite(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DateTime date:
                    return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        private static object FromSqlite(ColType type, object value)
        {
            if (value == null)
            {
                return null;
            }
            switch (type)
            {
                case ColType.Int:
                case ColType.BigInt:
                    return value is double real ? (long)real : Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case ColType.DateTime:
                    return value is string text
                        ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)
                        : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// SQLite's errors under the numbers SQL Server gives the same faults.
        /// </summary>
        private static SqlError Error(SqliteException e)
        {
            string message = e.Message;
            // An SQLite error whose message matches none of these is reported as 102, SQL Server's
            // number for a syntax error, whatever its cause.
            int number = message.Contains("UNIQUE constraint") ? 2627
                : message.Contains("FOREIGN KEY constraint") ? 547
                : message.Contains("NOT NULL constraint") ? 515
                : message.Contains("CHECK constraint") ? 8152
                : message.Contains("no such table") ? 208
                : message.Contains("no such column") ? 207
                : 102;
            if (number == 8152)
            {
                message = "String or binary data would be truncated. (" + message + ")";
            }
            return new SqlError(number, message);
        }

        private SqliteCommand Command(string sql)
        {
            SqliteCommand command = db.CreateCommand();
            command.CommandText = sql;
            return command;
        }

        private void Execute(string sql)
        {
            try
            {
                using (SqliteCommand command = Command(sql))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (SqliteException e)
            {
                throw Error(e);
            }
        }
    }
}

// Stand-in for the in-house data library IXVONO.Hub.Core (namespace IXVONO.Hub.Core.Database.Repository),
// which can't be had here. SQL Server can't run here either, so SQLServer runs each command's T-SQL on
// SQLite (Microsoft.Data.Sqlite; the connection string is a SQLite one) after a few fixed rewrites.
using IXVONO.Hub.Core.Database.Command;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVONO.Hub.Core.Database.Repository
{
    public class SQLServer
    {
        private const string Now = "datetime('now','localtime')";
        private readonly string connectionString;

        public SQLServer(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Runs the command's query with its parameters and hands the last result set (an empty table when
        /// there is none) to setData.
        /// </summary>
        public void execute(IDatabaseCommand command)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var sql = connection.CreateCommand())
                {
                    sql.CommandText = ToSQLite(command.getQuery());
                    // as under SqlClient, a parameter whose Value is null is not supplied, and the query fails
                    foreach (var p in command.getParameters().Where(p => p.Value != null))
                    {
                        sql.Parameters.AddWithValue(p.ParameterName, ToSQLite(p.Value));
                    }
                    var table = new DataTable();
                    using (var reader = sql.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                                table = Read(reader);
                        } while (reader.NextResult());
                    }
                    command.setData(table);
                }
            }
        }

        /// <summary>
        /// Runs the command like execute; no scope is kept.
        /// </summary>
        public IScope transact(IDatabaseCommand command)
        {
            execute(command);
            return null;
        }

        /// <summary>
        /// The T-SQL that SQLite won't take as written, rewritten to what SQLite does the same with.
        /// </summary>
        public static string ToSQLite(string query)
        {
            // smalldatetime is rounded to the minute
            query = Regex.Replace(query, @"CAST\s*\(\s*(GETDATE\(\)|'[^']*'|[\w.]+)\s+AS\s+SMALLDATETIME\s*\)",
                "strftime('%Y-%m-%d %H:%M:00', $1, '+30 seconds')", RegexOptions.IgnoreCase);
            query = Regex.Replace(query, @"GETDATE\(\)", Now, RegexOptions.IgnoreCase);
            query = Regex.Replace(query, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            query = Regex.Replace(query, @"\bINSERT\s+(?!INTO\b)(\w+)", "INSERT INTO $1", RegexOptions.IgnoreCase);
            query = Regex.Replace(query, @"\+(\s*'[^']*'\s*)\+", "||$1||");
            query = Regex.Replace(query, @"OUTPUT\s+INSERTED\.\*([^;]*)(;|$)", "$1 RETURNING *$2", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(query, @"(CREATE|ALTER)\s+TABLE", RegexOptions.IgnoreCase))
            {
                query = Regex.Replace(query, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER PRIMARY KEY", RegexOptions.IgnoreCase);
                // text compares ignore case, as under SQL Server's default collation
                query = Regex.Replace(query, @"\b(N?VARCHAR|N?CHAR|N?TEXT|UNIQUEIDENTIFIER)\b(\s*\(\s*(\d+|MAX)\s*\))?", "$1 COLLATE NOCASE", RegexOptions.IgnoreCase);
            }
            return query;
        }

        private static object ToSQLite(object value)
        {
            switch (value)
            {
                case DateTime date:
                    return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                case Guid guid:
                    return guid.ToString().ToUpperInvariant();
                default:
                    return value;
            }
        }

        /// <summary>
        /// The rows of the current result set, each column typed from its declared SQL type, or from its
        /// values where it has none; integers that fit are Int32, as SQL Server's int.
        /// </summary>
        private static DataTable Read(SqliteDataReader reader)
        {
            var rows = new List<object[]>();
            var declared = new string[reader.FieldCount];
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                if (rows.Count == 0)
                    for (int i = 0; i < row.Length; i++)
                        declared[i] = reader.GetDataTypeName(i).ToUpperInvariant();
                rows.Add(row);
            }

            var table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                var values = rows.Select(r => r[i]).Where(v => v != DBNull.Value).ToList();
                var type = ColumnType(declared[i], values);
                var converted = values.Select(v => Convert(v, type)).ToList();
                if (converted.Contains(null))
                    type = typeof(string);

                var name = reader.GetName(i);
                for (int n = 1; table.Columns.Contains(name); n++)
                    name = reader.GetName(i) + n;
                table.Columns.Add(name, type);
            }
            foreach (var row in rows)
            {
                var cells = new object[row.Length];
                for (int i = 0; i < row.Length; i++)
                    cells[i] = row[i] == DBNull.Value ? DBNull.Value : Convert(row[i], table.Columns[i].DataType) ?? row[i].ToString();
                table.Rows.Add(cells);
            }
            return table;
        }

        private static Type ColumnType(string declared, List<object> values)
        {
            if (declared == null || declared == "NULL")
                declared = values.Count == 0 ? "TEXT" : values[0] is long ? "INT" : values[0] is double ? "REAL" : values[0] is byte[] ? "BLOB" : "TEXT";
            if (declared.Contains("TINYINT"))
                return typeof(byte);
            if (declared.Contains("BIT"))
                return typeof(bool);
            if (declared.Contains("INT"))
                return values.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? typeof(int) : typeof(long);
            if (declared.Contains("DATE") || declared.Contains("TIME"))
                return typeof(DateTime);
            if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") || declared.Contains("DEC") || declared.Contains("NUMERIC") || declared.Contains("MONEY"))
                return typeof(double);
            if (declared.Contains("BLOB"))
                return typeof(byte[]);
            return typeof(string);
        }

        /// <summary>
        /// The value as the column's type, or null when it can't be.
        /// </summary>
        private static object Convert(object value, Type type)
        {
            try
            {
                if (type == typeof(string))
                    return value is double d ? d.ToString(CultureInfo.InvariantCulture) : value.ToString();
                if (type == typeof(DateTime))
                    return value is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : null;
                if (type == typeof(byte[]))
                    return value as byte[];
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

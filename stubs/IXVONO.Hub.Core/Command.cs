// Stand-in for the in-house data library IXVONO.Hub.Core (namespace IXVONO.Hub.Core.Database.Command),
// which can't be had here: the command types, written from what this project's commands and mappers call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace IXVONO.Hub.Core.Database.Command
{
    /// <summary>
    /// A query with its parameters that a repository runs, handing the rows back through setData.
    /// </summary>
    public interface IDatabaseCommand
    {
        string getQuery();
        SqlParameter[] getParameters();
        void setData(DataTable data);
        bool isSuccess();
    }

    /// <summary>
    /// Reads the columns of the current row.
    /// </summary>
    public interface IDataTable
    {
        T Get<T>(string field);
        bool IsNull(string field);
    }

    /// <summary>
    /// What a transaction hands back.
    /// </summary>
    public interface IScope
    {
    }

    /// <summary>
    /// A command whose rows are kept in a DataTable and read one at a time through results().
    /// </summary>
    public abstract class BaseDataTableCommand : IDataTable, IDatabaseCommand
    {
        protected DataTable data;
        private DataRow current;
        private bool success;

        public abstract string getQuery();
        public abstract SqlParameter[] getParameters();

        public void setData(DataTable data)
        {
            this.data = data;
            success = true;
        }

        public bool isSuccess()
        {
            return success;
        }

        /// <summary>
        /// Yields once per row, in order, making that row the one Get and IsNull read.
        /// </summary>
        protected IEnumerable<int> results()
        {
            if (data == null)
                yield break;
            for (int i = 0; i < data.Rows.Count; i++)
            {
                current = data.Rows[i];
                yield return i;
            }
        }

        /// <summary>
        /// True for a DBNull cell and for a column the row doesn't have; names are matched ignoring case.
        /// </summary>
        public bool IsNull(string field)
        {
            return current == null || !current.Table.Columns.Contains(field) || current.IsNull(field);
        }

        /// <summary>
        /// The cell converted to T; default(T) when IsNull.
        /// </summary>
        public T Get<T>(string field)
        {
            if (IsNull(field))
                return default(T);
            object value = current[field];
            if (value is T typed)
                return typed;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(Guid))
                return (T)(object)Guid.Parse(value.ToString());
            if (type == typeof(DateTime) && value is string text)
                return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Pages the rows of another data-table command. The wrapped query is embedded in a CTE that
 * numbers its rows by ID ascending, attaches the total row count to every row, and keeps only the
 * row numbers between two bounds. getQuery and getParameters join the inner command's SQL and
 * parameters with the paging ones. setData captures the total before passing the table on to the
 * inner command, and the other calls forward to it. GetTotal holds a count only after setData has
 * run.
 */
using IXVONO.Hub.Core.Database.Command;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace BribeRix.Database.Adapter
{
    public class PagedByIDAdapter<T> : IDataTable, IDatabaseCommand where T : BaseDataTableCommand
    {
        protected T innerCommand;
        protected int start;
        protected int end;
        protected int total;
        protected readonly string paginationString = @"
            WITH _pagination_data AS(
                {0}
                ), _pagination AS(
                select
                    *,
                    row_number() OVER(ORDER BY ID ASC) As _pagination_rownum,
                   (select COUNT(*) from _pagination_data) As _pagination_totalrows
                FROM _pagination_data
                )
                SELECT *
                    FROM
                _pagination
                WHERE _pagination_rownum between @_pagination_start and @_pagination_end ";
        public PagedByIDAdapter(T command, int page, int perPage)
        {
            innerCommand = command;
            // Bounds are one-based and inclusive. Page 3 with perPage 10 gives start 21 and end
            // 30, and any page of 1 or less gives rows 1 to perPage.
            start = page > 1 ? (page - 1) * perPage + 1 : 1;
            end = page > 1 ? page * perPage : perPage;
        }

        public T1 Get<T1>(string field)
        {
            return innerCommand.Get<T1>(field);
        }

        public SqlParameter[] getParameters()
        {
            List<SqlParameter> qParam = new List<SqlParameter>();
            qParam.AddRange(innerCommand.getParameters());
            qParam.AddRange(new SqlParameter[]
            {
                new SqlParameter("@_pagination_start", start),
                new SqlParameter("@_pagination_end", end)
            });
            return qParam.ToArray();
        }

        public string getQuery()
        {
            return string.Format(paginationString, innerCommand.getQuery());
        }

        public bool IsNull(string field)
        {
            return innerCommand.IsNull(field);
        }

        public void setData(DataTable data)
        {
            // An empty page leaves total unchanged, which is zero on a new adapter.
            if(data.Rows.Count > 0)
            {
                total = data.Rows[0].Field<int>("_pagination_totalrows");
            }
            innerCommand.setData(data);
        }

        public bool isSuccess()
        {
            return innerCommand.isSuccess();
        }

        public T InnerCommand()
        {
            return innerCommand;
        }

        public int GetTotal()
        {
            return total;
        }
    }
}

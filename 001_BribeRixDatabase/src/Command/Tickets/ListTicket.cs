/*
 * Lists every published ticket form from the per-instance SDForms table, with the same columns and
 * DateUpdate-then-CreatedDate timestamp as the single lookup. AppID picks the table, no parameters
 * are bound, and Result lazily yields one Ticket per row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Tickets
{
    public class ListTicket : BaseCommand
    {
        /// <summary>
        /// As in the single lookup, 27 means the unsuffixed table and any other value is appended,
        /// so 4 reads SDForms4.
        /// </summary>
        protected int AppID;

        public ListTicket(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            // The only varying part, the table name, is formatted into the query text, so nothing
            // needs binding.
            return new SqlParameter[0];
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            if (AppID != 27)
                suffix = AppID.ToString();

            // Example timestamps: an in-range DateUpdate is returned as is, and one older than the
            // lower bound is raised to it. A NULL DateUpdate with a future CreatedDate gives the
            // current time. string.Format fills only {0}; the constant is concatenated in
            // beforehand.
            return string.Format(
            @"SELECT f.FormID AS Id, f.UserID, f.FormTitle AS Title, f.FormDescription AS Description, " +
            " CASE " +
            " WHEN f.DateUpdate BETWEEN '" + Constants.LowerBoundAcceptableDate + "' and GETDATE() THEN CAST(f.DateUpdate AS SMALLDATETIME) " +
            " WHEN f.DateUpdate < '" + Constants.LowerBoundAcceptableDate + "' THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
            " WHEN f.DateUpdate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) " +

            " WHEN f.CreatedDate IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
            " WHEN f.CreatedDate BETWEEN '" + Constants.LowerBoundAcceptableDate + "' and GETDATE() THEN CAST(f.CreatedDate AS SMALLDATETIME) " +
            " WHEN f.CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) " +
            " WHEN f.CreatedDate < '" + Constants.LowerBoundAcceptableDate + "' THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
            " ELSE CAST(GETDATE() AS SMALLDATETIME) " +
            " END as Timestamp " +
            " FROM SDForms{0} f" +
            " WHERE f.Publish = 'yes'", suffix);
        }

        public IEnumerable<Ticket> Result()
        {
            // The query runs lazily on enumeration, and again on each new enumeration; each row
            // gets a fresh model.
            foreach (var r in results())
            {
                Ticket model = new Ticket();
                TicketMapper.From(model, this);
                yield return model;
            }
        }
    }
}

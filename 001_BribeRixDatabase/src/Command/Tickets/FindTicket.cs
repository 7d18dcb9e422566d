/*
 * Fetches one published ticket form by FormID from a per-instance SDForms table, renaming
 * FormTitle and FormDescription to Title and Description. getQuery chooses the table from AppID,
 * getParameters binds @ItemID, and Result maps the first row with TicketMapper or returns null.
 * The Timestamp prefers DateUpdate and falls back to CreatedDate.
 */
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Tickets
{
    public class FindTicket : BaseCommand
    {
        /// <summary>
        /// 27 selects the unsuffixed SDForms table; other values are appended to the name.
        /// </summary>
        protected int AppID;
        protected int ItemID;

        public FindTicket(IRepository Repository, int AppID, int ItemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = ItemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] {
                new SqlParameter("@ItemID", ItemID)
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // Example: AppID 27 reads SDForms and AppID 4 reads SDForms4. Only the table name
            // comes from AppID; the form id stays a parameter.
            if (AppID != 27)
                suffix = AppID.ToString();

            // A NULL DateUpdate matches none of its three WHEN branches, so CreatedDate decides,
            // and a NULL CreatedDate then yields the lower bound. Forms whose Publish is not 'yes'
            // are not found.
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
            " WHERE f.Publish = 'yes' AND f.FormID = @ItemID", suffix);
        }

        public Ticket Result()
        {
            Ticket model = new Ticket();
            // Maps the first row only; no match gives null.
            foreach (var r in results())
            {
                TicketMapper.From(model, this);
                return model;
            }

            return null;
        }

    }
}

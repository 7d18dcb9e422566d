/*
 * Lists every posted training calendar entry with its category name, reading the per-instance
 * TrainingCalendar and TrainingCategories tables chosen by AppID. It shares the column list and
 * DateEntered clamping with the single-entry lookup, binds no parameters, and yields one model per
 * row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.TrainingCalendars
{
    public class ListTrainingCalendar : BaseCommand
    {
        /// <summary>
        /// 10 means the unsuffixed tables; other values are appended to both table names.
        /// </summary>
        protected int AppID;

        public ListTrainingCalendar(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[0];
        }

        public override string getQuery()
        {
            string suffix = string.Empty;
            // Example: AppID 6 gives TrainingCalendar6 joined to TrainingCategories6.
            if (AppID != 10)
                suffix = AppID.ToString();

            // The INNER JOIN leaves out entries without a matching category. Rows arrive in server
            // order, since there is no ORDER BY.
            return string.Format(
            @"SELECT t.ID as Id, t.Title, t.Description, t.CategoryID, t.UserID, " +
                " CASE " +
                " WHEN t.DateEntered IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
                " WHEN t.DateEntered BETWEEN '" + Constants.LowerBoundAcceptableDate + "' and GETDATE() THEN CAST(t.DateEntered AS SMALLDATETIME) " +
                " WHEN t.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) " +
                " WHEN t.DateEntered < '" + Constants.LowerBoundAcceptableDate + "' THEN CAST('" + Constants.LowerBoundAcceptableDate + "' AS SMALLDATETIME) " +
                " ELSE CAST(GETDATE() AS SMALLDATETIME) " +
                " END as Timestamp, " +
                " tc.Category, t.Location, t.Instructor, t.LinkDesc, t.DocDesc, t.FileName, t.Comments, t.RegistrantComments," +
                " t.TextFieldOne, t.TextFieldTwo, t.TextFieldThree, t.TextFieldFour, t.TextFieldFive" +
                " FROM TrainingCalendar{0} t" +
                " INNER JOIN TrainingCategories{0} tc on t.CategoryID = tc.CategoryID" +
                " WHERE t.Post = 'yes'",
                suffix);
        }

        public IEnumerable<TrainingCalendar> Result()
        {
            // Execution is deferred: results() runs when enumeration begins and again on each new
            // enumeration. A new model per row keeps yielded items independent.
            foreach (var r in results())
            {
                TrainingCalendar model = new TrainingCalendar();
                TrainingCalendarMapper.From(model, this);
                yield return model;
            }
        }
    }
}

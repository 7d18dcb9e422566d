/*
 * Loads one posted training calendar entry by id, together with its category name, from a
 * per-instance pair of TrainingCalendar and TrainingCategories tables. getQuery picks both table
 * names from AppID, and getParameters binds @ItemID. Result maps the first row through
 * TrainingCalendarMapper or returns null.
 */
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using System.Data.SqlClient;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.TrainingCalendars
{
    public class FindTrainingCalendar : BaseCommand
    {
        /// <summary>
        /// 10 selects the unsuffixed tables; any other value is appended to both names.
        /// </summary>
        protected int AppID;
        protected int ItemID;

        public FindTrainingCalendar(IRepository Repository, int AppID, int ItemID)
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
            // Example: AppID 10 joins TrainingCalendar to TrainingCategories, and AppID 3 joins
            // TrainingCalendar3 to TrainingCategories3. {0} appears twice, so both tables get the
            // same suffix.
            if (AppID != 10)
                suffix = AppID.ToString();

            // The INNER JOIN drops entries whose CategoryID has no matching category, so such an
            // entry returns null even when posted. DateEntered is clamped as in the other
            // commands: NULL or too old gives the lower bound, and a future date gives now.
            return string.Format(
                "SELECT t.ID as Id, t.Title, t.Description, t.CategoryID, t.UserID, " +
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
                " WHERE t.Post = 'yes' AND ID = @ItemID", suffix);
        }
        public TrainingCalendar Result()
        {
            TrainingCalendar model = new TrainingCalendar();
            // Maps the first row only; no row gives null.
            foreach (var r in results())
            {
                TrainingCalendarMapper.From(model, this);
                return model;
            }

            return null;
        }

    }
}

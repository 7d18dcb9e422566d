/*
 * Loads one form that is not marked deleted, by FormID, from the single Form table, which takes no
 * AppID suffix, and maps it through FormMapper. Result returns the first row's model, or null. The
 * Timestamp column prefers ModifiedDate and falls back to CreatedDate, clamping either one to the
 * range from LowerBoundAcceptableDate to now.
 */
using BribeRix.Database;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Forms
{
    public class FindForm : BaseCommand
    {
        protected int FormID;

        public FindForm(IRepository Repository, int FormID)
        {
            this.Repository = Repository;
            this.FormID = FormID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@FormID", FormID)
            };
        }

        public override string getQuery()
        {
            // A NULL ModifiedDate fails all three of its comparisons, so evaluation falls through
            // to the CreatedDate branches. For example, ModifiedDate NULL with CreatedDate in
            // range gives CreatedDate, and both NULL gives the lower bound. A non-null
            // ModifiedDate always decides, whatever CreatedDate holds. Deleted != 1 also drops
            // rows whose Deleted is NULL, because that comparison is unknown.
            return @"SELECT 
			            FormID as Id,
			            Title,
			            OneLineDesc,
                        UserID,
			            CategoryID,
                        FormTypeID,
                        FileName,
                        Keywords,
                        Link,
                        CASE
	                        WHEN ModifiedDate BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(ModifiedDate AS SMALLDATETIME)
	                        WHEN ModifiedDate < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN ModifiedDate > GETDATE() THEN CAST(GETDATE()     AS SMALLDATETIME)
	                        WHEN CreatedDate IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        WHEN CreatedDate BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(CreatedDate AS SMALLDATETIME)
	                        WHEN CreatedDate > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
	                        WHEN CreatedDate < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
	                        ELSE CAST(GETDATE() AS SMALLDATETIME)
                        END as Timestamp			            
		            FROM 
			            Form
		            WHERE 
			            FormID = @FormID
		            AND
			            Deleted != 1";
        }

        /// <summary>
        /// Maps only the first row; a missing or deleted form returns null.
        /// </summary>
        public Models.Form Result()
        {
            Models.Form model = new Models.Form();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.FormMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}

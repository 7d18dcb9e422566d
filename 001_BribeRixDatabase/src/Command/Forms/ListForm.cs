/*
 * Lists every form with a positive FormID that is not marked deleted, using the same columns and
 * Timestamp rule as the single-form lookup, and yields one Form model per row. The query has no
 * SQL parameters, so getParameters returns an empty array. Result is an iterator, so the query
 * does not run until the caller enumerates it.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.Forms
{
    public class ListForm : BaseCommand
    {
        public ListForm(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
            };
        }

        public override string getQuery()
        {
            // The Timestamp CASE takes the clamped ModifiedDate when it is set, otherwise the
            // clamped CreatedDate, and the lower bound when both are NULL. FormID > 0 leaves out
            // zero and negative IDs. Deleted != 1 also leaves out rows whose Deleted is NULL.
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
                    FROM Form
		            WHERE 
			            FormID > 0
		            AND
			            Deleted != 1";
        }

        /// <summary>
        /// A new Form is created for each row, so models already handed to the caller are not
        /// overwritten by later rows. Enumerating the result twice runs results() again.
        /// </summary>
        public IEnumerable<Models.Form> Result()
        {
            foreach (int i in results())
            {
                Models.Form model = new Models.Form();
                Database.Extensions.Mapper.FormMapper.From(model, this);
                yield return model;
            }
        }
    }
}

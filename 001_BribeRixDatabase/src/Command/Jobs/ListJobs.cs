/*
 * Lists every posted job posting, yielding one Job per row built by JobMapper. The SQL is the
 * single-posting query without the ID filter, so each Job gets the same columns, including
 * Qualifications as Description and the clamped DateEntered Timestamp. No parameters are used.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.Jobs
{
    public class ListJobs : BaseCommand
    {
        public ListJobs(IRepository Repository)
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
            // Only rows with Post = 'yes' appear. A NULL or too-early DateEntered shows as the
            // lower bound, and a future one shows as the current time.
            return @"SELECT	
				        j.jobPostingNumber,
				        j.company,
				        j.division,	
				        j.department,
				        j.hours,
				        j.salary,
				        j.comments,
				        j.linkDesc,
				        j.docDesc,
				        j.Id,
				        j.CategoryID,
                        j.UserID,
				        j.Title,
				        j.Qualifications AS Description,
                        CASE WHEN j.DateEntered IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
                                WHEN j.DateEntered BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(j.DateEntered AS SMALLDATETIME)
                                WHEN j.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
                                WHEN j.DateEntered < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
                                ELSE CAST(GETDATE() AS SMALLDATETIME)
                                END as Timestamp
			        FROM JobPostings j
			        WHERE j.Post = 'yes'";
        }

        /// <summary>
        /// Deferred iterator: the query runs when the caller enumerates, with a new Job for each
        /// row.
        /// </summary>
        public IEnumerable<Job> Result()
        {
            foreach (int i in results())
            {
                Job model = new Job();
                Database.Extensions.Mapper.JobMapper.From(model, this);
                yield return model;
            }
        }
    }
}

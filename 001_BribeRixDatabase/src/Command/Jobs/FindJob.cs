/*
 * Loads one posted job posting by ID from the single JobPostings table, which takes no AppID
 * suffix. It maps the first row into a Job through JobMapper, or returns null. Qualifications is
 * returned under the name Description.
 */
using BribeRix.Database;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Jobs
{
    public class FindJob : BaseCommand
    {
        protected int JobID;

        public FindJob(IRepository Repository, int JobID)
        {
            this.Repository = Repository;
            this.JobID = JobID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@JobID", JobID)
            };
        }

        public override string getQuery()
        {
            // Timestamp uses DateEntered only. A NULL date, or one earlier than
            // LowerBoundAcceptableDate, gives the lower bound; a date later than now gives
            // GETDATE(); a value in range is kept. Every result is cast to SMALLDATETIME. Both
            // Post = 'yes' and the ID must match.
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
			        WHERE j.Post = 'yes'
                    AND ID = @JobID";
        }

        /// <summary>
        /// The first row is mapped and returned; a missing or unposted posting gives null.
        /// </summary>
        public Models.Job Result()
        {
            Models.Job model = new Models.Job();

            foreach (int i in results())
            {
                Database.Extensions.Mapper.JobMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}

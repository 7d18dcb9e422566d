/*
 * Lists every posted library entry in the Library table that AppID selects, yielding one Library
 * model per row through LibraryMapper. Besides the stored columns, the query builds LibraryAuthor
 * from the author's first and last names and clamps DateEntered into Timestamp. No parameters are
 * sent; AppID only sets the table name.
 */
using BribeRix.Database;
using BribeRix.Models;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace BribeRix.Database.Command.Libraries
{
    public class ListLibrary : BaseCommand
    {
        protected int AppID;

        public ListLibrary(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // AppID 12 reads the bare Library table; any other value is appended, so AppID 8 reads
            // Library8.
            if (AppID != 12)
            {
                suffix = AppID.ToString();
            }

            // LibraryAuthor joins the names with one space, so 'Ann' and 'Lee' give 'Ann Lee'.
            // Under SQL Server's default null handling, a NULL in either name makes LibraryAuthor
            // NULL. Timestamp: a NULL date, or one before the lower bound, gives the lower bound,
            // and a future date gives GETDATE().
            return string.Format(@"SELECT 
                                        ID as Id, 
                                        UserID, 
                                        Title, 
                                        Location, 
                                        Description, 
                                        CASE 
                                            WHEN DateEntered IS NULL THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
                                            WHEN DateEntered BETWEEN '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(DateEntered AS SMALLDATETIME)
                                            WHEN DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
                                            WHEN DateEntered < '" + AppSettings.Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + AppSettings.Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME)
                                            ELSE CAST(GETDATE() AS SMALLDATETIME)
                                            END as Timestamp, 
                                        Auth_FirstName, 
                                        Auth_LastName,
                                        Auth_FirstName + ' ' + Auth_LastName AS LibraryAuthor, 
                                        Post, 
                                        Catalogue_Num, 
                                        Reference_Num, 
                                        Library_Num 
                                        FROM Library{0} 
                                        WHERE Post = 'yes'", suffix);
        }

        /// <summary>
        /// Lazy: rows are read only while the caller enumerates, each into its own Library.
        /// </summary>
        public IEnumerable<Library> Result()
        {
            foreach (int i in results())
            {
                Library model = new Library();
                Database.Extensions.Mapper.LibraryMapper.From(model, this);
                yield return model;
            }
        }
    }
}

/*
 * Lists every posted marketplace item, with the same columns and timestamp clamping as the
 * single-item lookup but without an id filter. No parameters are bound, and Result lazily yields
 * one new model per row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.Marketplaces
{
    public class ListMarketplace : BaseCommand
    {

        public ListMarketplace(IRepository Repository)
        {
            this.Repository = Repository;
        }

        public override SqlParameter[] getParameters()
        {
            // The query has no placeholders, so an empty array is returned rather than null.
            return new SqlParameter[0];
        }

        public override string getQuery()
        {
            // With no ORDER BY, rows come back in whatever order the server returns them.
            return
            ($@"SELECT
			            m.ID as Id,
			            m.CategoryID,
                        m.UserID,
			            m.Title,
			            m.oneLineDesc,
			            m.ItemDesc AS Description,
                        CASE WHEN m.DateEntered IS NULL THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
                                WHEN m.DateEntered BETWEEN '{Constants.LowerBoundAcceptableDate}' and GETDATE() THEN CAST(m.DateEntered AS SMALLDATETIME)
                                WHEN m.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME)
                                WHEN m.DateEntered < '{Constants.LowerBoundAcceptableDate}' THEN CAST('{Constants.LowerBoundAcceptableDate}' AS SMALLDATETIME)
                                ELSE CAST(GETDATE() AS SMALLDATETIME)
                                END as Timestamp,
			            m.Comments
                    FROM
			            Marketplace m
		            WHERE
			            Post = 'yes'");
        }

        public IEnumerable<Marketplace> Result()
        {
            // This is an iterator method: nothing runs until the caller enumerates, and each fresh
            // enumeration calls results() again. A new model per row keeps yielded items
            // independent, and an empty table yields an empty sequence.
            foreach (var r in results())
            {
                Marketplace model = new Marketplace();
                MarketplaceMapper.From(model, this);
                yield return model;
            }

        }
    }
}

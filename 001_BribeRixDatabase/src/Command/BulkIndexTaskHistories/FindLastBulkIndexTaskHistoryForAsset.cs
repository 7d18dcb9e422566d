using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.BulkIndexTaskHistories
{
    /// <summary>
    /// Looks up the history of an asset by AssetID and maps its last row.
    /// </summary>
    public class FindLastBulkIndexTaskHistoryForAsset: BaseCommand
    {
        protected int AssetID;

        public FindLastBulkIndexTaskHistoryForAsset(IRepository Repository, int AssetID)
        {
            this.Repository = Repository;
            this.AssetID = AssetID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@AssetID", AssetID),
            };
        }

        public override string getQuery()
        {

            // SELECT * means any columns added to the table are also passed to the mapper.
            return @"SELECT 
                        *
                    FROM 
                        BulkIndexTaskHistory
                    WHERE
                        AssetID = @AssetID
                    ORDER BY
                        ID DESC;";
        }

        /// <summary>
        /// Only the first row the server returns is mapped: the newest, as rows come newest first.
        /// When the asset has no history, a default-constructed model is returned.
        /// </summary>
        public BulkIndexTaskHistory Result()
        {
            var model = new BulkIndexTaskHistory();

            foreach (var i in this.results())
            {
                BulkIndexTaskHistoryMapper.From(model, this);
                break;
            }

            return model;
        }
    }
}

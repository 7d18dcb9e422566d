/*
 * Records the result of one bulk index run for one asset. The constructor captures the values,
 * getParameters binds them, and getQuery supplies an INSERT that echoes the new row back. Result
 * then maps that returned row into a BulkIndexTaskHistory model.
 */
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.BulkIndexTaskHistories
{
    public class AddBulkIndexTaskHistory : BaseCommand
    {
        protected int BulkIndexTaskID;
        protected int AssetID;
        protected int ItemCount;
        protected string ETag;
        protected string Errors;
        protected int ErrorCount;

        public AddBulkIndexTaskHistory(IRepository Repository, int BulkIndexTaskID, int AssetID, int ItemCount, string ETag, string Errors, int ErrorCount)
        {
            this.Repository = Repository;
            this.BulkIndexTaskID = BulkIndexTaskID;
            this.AssetID = AssetID;
            this.ItemCount = ItemCount;
            this.ETag = ETag;
            this.Errors = Errors;
            this.ErrorCount = ErrorCount;
        }

        public override SqlParameter[] getParameters()
        {
            // A SqlParameter whose Value is null is treated as not supplied and the command fails.
            // DBNull.Value sends SQL NULL instead, so a run without errors or ETag can still be recorded.
            var errorsParameter = Errors != null ?
                new SqlParameter("@Errors", Errors) :
                new SqlParameter("@Errors", System.DBNull.Value);

            return new SqlParameter[]
            {
                new SqlParameter("@BulkIndexTaskID", BulkIndexTaskID),
                new SqlParameter("@AssetID", AssetID),
                new SqlParameter("@ItemCount", ItemCount),
                new SqlParameter("@ETag", (object)ETag ?? System.DBNull.Value),
                errorsParameter,
                new SqlParameter("@ErrorCount", ErrorCount)
            };
        }

        public override string getQuery()
        {

            return @"INSERT BulkIndexTaskHistory (BulkIndexTaskID, AssetID, ItemCount, ETag, Errors, ErrorCount) 
                    OUTPUT INSERTED.*                        
                    VALUES 
                        (@BulkIndexTaskID, @AssetID, @ItemCount, @ETag, @Errors, @ErrorCount);";
        }

        /// <summary>
        /// Maps only the first returned row. If none comes back, an empty model is returned rather
        /// than null.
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

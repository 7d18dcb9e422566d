/*
 * Sets the end time of an existing BulkIndexTask, chosen by ID, after trimming its milliseconds
 * the same way AddBulkIndexTask trims TaskStart.
 */
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.BulkIndexTasks
{
    public class ChangeBulkIndexTask : BaseCommand
    {
        protected int ID;
        protected DateTime TaskEnd;

        public ChangeBulkIndexTask(IRepository Repository, int ID, DateTime TaskEnd)
        {
            this.Repository = Repository;
            this.ID = ID;
            this.TaskEnd = TaskEnd;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@ID", ID),
                new SqlParameter("@TaskEnd", TaskEnd - new TimeSpan(0, 0, 0, 0, TaskEnd.TimeOfDay.Milliseconds)),
            };
        }

        public override string getQuery()
        {

            // An ID that matches no row updates nothing and raises no error.
            return @"UPDATE BulkIndexTask 
                    SET TaskEnd = @TaskEnd 
                    WHERE
                        ID = @ID;";
        }

        /// <summary>
        /// The UPDATE has no OUTPUT clause, so it returns no result set. When results() yields no
        /// rows, the default-constructed model is returned unchanged.
        /// </summary>
        public BulkIndexTask Result()
        {
            var model = new BulkIndexTask();

            foreach (var i in this.results())
            {
                BulkIndexTaskMapper.From(model, this);
                break;
            }

            return model;
        }
    }
}

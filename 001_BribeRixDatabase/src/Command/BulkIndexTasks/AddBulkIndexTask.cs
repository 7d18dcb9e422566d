/*
 * Inserts a new BulkIndexTask row with a type and start time, then maps the inserted row, returned
 * through OUTPUT INSERTED.*, into a BulkIndexTask model.
 */
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.BulkIndexTasks
{
    public class AddBulkIndexTask : BaseCommand
    {
        protected DateTime TaskStart;
        protected string Type;

        public AddBulkIndexTask(IRepository Repository, string Type, DateTime TaskStart)
        {
            this.Repository = Repository;
            this.Type = Type;
            this.TaskStart = TaskStart;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@TaskStart", TaskStart - new TimeSpan(0, 0, 0, 0, TaskStart.TimeOfDay.Milliseconds)),
                new SqlParameter("@Type", Type)
            };
        }

        public override string getQuery()
        {

            return @"INSERT BulkIndexTask (Type, TaskStart) 
                    OUTPUT INSERTED.*                        
                    VALUES 
                        (@Type, @TaskStart);";
        }

        /// <summary>
        /// Maps the first row only. An empty result gives a default model, not null.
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

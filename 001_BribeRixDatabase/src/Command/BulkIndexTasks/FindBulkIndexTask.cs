/*
 * Reads one BulkIndexTask by ID, selecting its four columns, and maps the first matching row into
 * a model.
 */
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.BulkIndexTasks
{
    public class FindBulkIndexTask : BaseCommand
    {
        protected int ID;

        public FindBulkIndexTask(IRepository Repository, int ID)
        {
            this.Repository = Repository;
            this.ID = ID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@ID", ID),
            };
        }

        public override string getQuery()
        {

            return @"SELECT 
                        ID, Type, TaskStart, TaskEnd
                    FROM 
                        BulkIndexTask
                    WHERE
                        ID = @ID;";
        }

        /// <summary>
        /// Unlike the CompanyStore and Employee finders, a missing ID yields a default-constructed
        /// model rather than null. Callers must inspect its fields to tell that nothing matched.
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

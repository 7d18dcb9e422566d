/*
 * Looks up the API key row whose client name and credential both match, and maps it into an APIKey
 * model. The constructor stores the repository and search values, getParameters and getQuery
 * supply the SQL, and Result reads the loaded rows.
 */
using BribeRix.Models;
using System;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.APIKeys 
{
    public class FindAPIKey : BaseCommand
    {
        protected string ClientName;
        protected Guid Credential;

        public FindAPIKey(IRepository Repository, string ClientName, Guid Credential)
        {
            this.Repository = Repository;
            this.ClientName = ClientName;
            this.Credential = Credential;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@ClientName", this.ClientName),
                new SqlParameter("@Credential", this.Credential)
            };
        }

        public override string getQuery()
        {
            return @"SELECT 
                        ID, ClientName, Credential, Reserved
                    FROM 
                        APIKey
                    WHERE
                        ClientName=@ClientName AND
                        Credential=@Credential";
        }

        public APIKey Result()
        {
            var key = new APIKey();
            // Maps only the first row that results() yields and returns at once. With no matching
            // row the method returns null, not an empty key.
            foreach (int i in results())
            {
                APIKeyMapper.From(key, this);
                return key;
            }
            return null;
        }
    }
}

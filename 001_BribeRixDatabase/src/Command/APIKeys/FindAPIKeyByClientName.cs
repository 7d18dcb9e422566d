/*
 * Fetches the API key row for a client name alone, without checking the credential, and maps it
 * into an APIKey with the same mapper as the credential lookup.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.APIKeys
{
    public class FindAPIKeyByClientName : BaseCommand
    {
        protected string ClientName;

        public FindAPIKeyByClientName(IRepository Repository, string ClientName)
        {
            this.Repository = Repository;
            this.ClientName = ClientName;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@ClientName", this.ClientName)
            };
        }

        public override string getQuery()
        {
            return @"SELECT 
                        ID, ClientName, Credential, Reserved
                    FROM 
                        APIKey
                    WHERE
                        ClientName=@ClientName";
        }

        public APIKey Result()
        {
            var key = new APIKey();
            // If several rows share the client name, only the first one returned is mapped. With
            // none, Result returns null.
            foreach (int i in results())
            {
                APIKeyMapper.From(key, this);
                return key;
            }
            return null;
        }
    }
}

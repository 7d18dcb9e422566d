/*
 * Looks up API keys through the shared repository by building a command object, running execute,
 * and reading Result only when execute reports success. A failed lookup returns null rather than
 * throwing.
 */
using Autofac.Extras.DynamicProxy;
using BribeRix.Database;
using BribeRix.Database.Command.APIKeys;
using BribeRix.Models;
using BribeRix.Services.Interceptors;
using System;

namespace BribeRix.Services
{
    [Intercept(typeof(InvocationLogger))]
    public class APIKeyService : IAPIKeyService
    {
        protected IRepository repository;

        public APIKeyService(IRepository repository)
        {
            this.repository = repository;
        }

        /// <summary>
        /// Matches on both the client name and the credential GUID; callers must handle a null
        /// result.
        /// </summary>
        public APIKey FindAPIKey(string ClientName, Guid Credential)
        {
            var find = new FindAPIKey(repository, ClientName, Credential);

            if(find.execute())
            {
                return find.Result();
            }

            return null;
        }

        /// <summary>
        /// Looks up by client name alone, with the same null-on-failure behaviour as FindAPIKey.
        /// </summary>
        public APIKey FindAPIKeyByClientName(string ClientName)
        {
            var find = new FindAPIKeyByClientName(repository, ClientName);

            if (find.execute())
            {
                return find.Result();
            }

            return null;
        }
    }
}

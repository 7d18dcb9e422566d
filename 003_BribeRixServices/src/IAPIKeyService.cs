/*
 * Declares API key lookups: by client name plus GUID credential, or by client name alone.
 */
using BribeRix.Database;
using BribeRix.Database.Command.APIKeys;
using BribeRix.Models;
using System;

namespace BribeRix.Services
{
    public interface IAPIKeyService
    {
        APIKey FindAPIKey(string ClientName, Guid Credential);
        APIKey FindAPIKeyByClientName(string ClientName);
    }
}

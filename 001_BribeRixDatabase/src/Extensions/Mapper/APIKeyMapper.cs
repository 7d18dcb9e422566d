/*
 * Fills an APIKey from the current row of a data-table command, reading ID, ClientName, Credential
 * and Reserved with no null checks.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class APIKeyMapper
    {
        public static void From(this APIKey model, IDataTable command)
        {
            model.ID = command.Get<int>("ID");
            model.ClientName = command.Get<string>("ClientName");
            model.Credential = command.Get<Guid>("Credential");
            model.Reserved = command.Get<bool>("Reserved");
        }
    }
}

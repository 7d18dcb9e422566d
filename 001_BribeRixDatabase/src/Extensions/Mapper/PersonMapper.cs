/*
 * Fills a Person's name and email from one row without null checks, and its Picture only when that
 * column is non-null. No Id is read here.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class PersonMapper
    {
        public static void From(this Person model, IDataTable command)
        {
            model.FirstName = command.Get<String>("FirstName");
            model.LastName = command.Get<String>("LastName");
            model.Email = command.Get<String>("Email");
            if (!command.IsNull("Picture")) model.Picture = command.Get<String>("Picture");
        }        
    }
}

/*
 * Appends three name/path pairs from one row, in the order site, app, item, to the breadcrumb's
 * existing Path collection. Path is not cleared first, so calling this twice yields six entries.
 */
using System;
using System.Collections.Generic;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class BreadcrumbMapper
    {
        public static void From(this Breadcrumb model, IDataTable command)
        {            
            model.Path.Add(new KeyValuePair<string,string>(command.Get<String>("SiteName"), command.Get<String>("SitePath")));
            model.Path.Add(new KeyValuePair<string,string>(command.Get<String>("AppName"), command.Get<String>("AppPath")));
            model.Path.Add(new KeyValuePair<string,string>(command.Get<String>("ItemName"), command.Get<String>("ItemPath")));
        }        
    }
}

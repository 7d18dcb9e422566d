/*
 * Lists the name, email and picture of every person with at least one UserProfile row, yielding
 * one Person model per row.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.People
{
    public class ListPeople :  BaseCommand
    {
        public ListPeople(IRepository Repository)
        {
            this.Repository = Repository;
        }
        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[0];
        }

        public override string getQuery()
        {
            // There is no WHERE and no parameter. A person with two profiles appears twice,
            // because the join produces one row per profile.
            return
            $@"SELECT 
                        FirstName,
                        LastName,
                        Email,
                        Picture
                    FROM
                        Person p
                    INNER JOIN
                        UserProfile up ON up.PersonID = p.PersonID";
        }

        /// <summary>
        /// Every person with a profile, one model per returned row; empty if there are none.
        /// </summary>
        public IEnumerable<Person> Result()
        {
            // This is a lazy iterator: the query runs when enumeration starts, once per
            // enumeration.
            foreach (var r in results())
            {
                Person model = new Person();
                PersonMapper.From(model, this);
                yield return model;
            }
        }
    }
}

/*
 * Finds the name, email and picture of the person linked to a user id through UserProfile, or
 * returns null when no profile carries that UserID.
 */
using System.Data.SqlClient;
using BribeRix.Models;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Database.Command.AppSettings;

namespace BribeRix.Database.Command.People
{
    public class FindPersonByUser : BaseCommand
    {
        protected int UserID;

        public FindPersonByUser(IRepository Repository, int UserID)
        {
            this.Repository = Repository;
            this.UserID = UserID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] {
                new SqlParameter("@UserID", UserID)
            };
        }

        public override string getQuery()
        {
            // No Id column is selected, so each row holds only these four columns. The INNER JOIN
            // drops people who have no profile.
            return
            $@"SELECT 
                        FirstName,
                        LastName,
                        Email,
                        Picture
                    FROM
                        Person p
                    INNER JOIN
                        UserProfile up ON up.PersonID = p.PersonID
                    WHERE
                        up.UserID=@UserID;";
        }

        public Person Result()
        {
            Person model = new Person();
            // If several profiles share the UserID, only the first returned row is mapped.
            foreach (var r in results())
            {
                PersonMapper.From(model, this);
                return model;
            }
            return null;
        }
    }
}

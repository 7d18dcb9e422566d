/*
 * Loads a single app builder link by LinkID and maps its menu, item, address and text into an
 * AppBuilderLink.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.AppBuilderLinks{
    public class FindAppBuilderLink : BaseCommand
    {
        protected int LinkID;

        public FindAppBuilderLink(IRepository Repository, int LinkID)
        {
            this.Repository = Repository;
            this.LinkID = LinkID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { new SqlParameter("@LinkID", this.LinkID) };
        }

        public override string getQuery()
        {
            // LinkID comes back under the name Id.
            return @"SELECT
                        LinkID AS Id,
                        MenuID,
                        ItemID,
                        LinkAddress,
                        LinkText
                    FROM AppbuilderLinks
                    WHERE LinkID = @LinkID";
        }

        public AppBuilderLink Result()
        {
            var appBuilderLink = new AppBuilderLink();
            // The first row is mapped and returned. An unknown LinkID gives null.
            foreach (int i in base.results())
            {
                AppBuilderLinkMapper.From(appBuilderLink, this);
                return appBuilderLink;
            }
            return null;
        }
    }
}

/*
 * Reads the tag assignments for one item in one application from the TagID table and yields each
 * row as a Tag model.
 */
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.Tags
{
    public class ListTags : BaseCommand
    {
        protected int AppID;
        protected int ItemID;

        public ListTags(IRepository Repository, int appID, int itemID)
        {
            this.Repository = Repository;
            this.AppID = appID;
            this.ItemID = itemID;
        }

        public override SqlParameter[] getParameters()
        {
            // Unlike the other commands here, AppID is bound as a parameter rather than used as a
            // table suffix, and it is matched against the MenuID column.
            return new SqlParameter[]
            {
                new SqlParameter("@AppID", AppID),
                new SqlParameter("@ItemID", ItemID)
            };
        }

        public override string getQuery()
        {
            return @"SELECT 
                        ID,
                        MenuID,
                        TagID,
                        CategoryID,
                        ItemID
                    FROM TagID
                    WHERE MenuID = @AppID 
                    AND ItemID = @ItemID";
        }

        /// <summary>
        /// Yields an empty sequence, not null, when the item has no tags.
        /// </summary>
        public IEnumerable<Tag> Result()
        {
            foreach (int i in this.results())
            {
                var model = new Tag();
                TagMapper.From(model, this);

                yield return model;
            }

            yield break;
        }
    }
}

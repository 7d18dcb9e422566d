/*
 * Loads single records from an application's CompanyStore tables: one posted, undeleted item by
 * ID, or one category or subcategory name by ID. Each class picks its table by an AppID suffix and
 * binds only the row ID as a parameter. Each maps the first returned row and returns null when
 * nothing matches.
 */
using BribeRix.Database.Command.AppSettings;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.CompanyStores
{
    public class FindCompanyStore : BaseCommand
    {
        protected int AppID;
        protected int ItemID;

        public FindCompanyStore(IRepository Repository, int AppID, int ItemID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.ItemID = ItemID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@ItemID", ItemID)
            };
        }

        public override string getQuery()
        {
            // AppID 29 reads the unsuffixed CompanyStore table, and any other ID is appended, so
            // AppID 31 reads CompanyStore31. The suffix goes into the SQL text because a parameter
            // cannot name a table.
            string suffix = string.Empty;

            if (this.AppID != 29)
                suffix = this.AppID.ToString();

            // Timestamp takes UpdatedOn clamped between the lower bound constant and now: a value
            // before the bound becomes the bound, and a future value becomes GETDATE(). Only when
            // UpdatedOn is NULL do all its comparisons fail, and DateEntered is then tried the
            // same way; a NULL DateEntered gives the bound. CAST to SMALLDATETIME rounds to the
            // minute.
            return string.Format(@"SELECT cs.productNumber, cs.Id, cs.UserID, cs.ProductName AS title, cs.Description, cs.OneLineDesc, 
                                    CASE WHEN cs.UpdatedOn BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(cs.UpdatedOn AS SMALLDATETIME) 
                                         WHEN cs.UpdatedOn < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                         WHEN cs.UpdatedOn > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) 
                                         WHEN cs.DateEntered IS NULL THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                         WHEN cs.DateEntered BETWEEN '" + Constants.LowerBoundAcceptableDate + @"' and GETDATE() THEN CAST(cs.DateEntered AS SMALLDATETIME) 
                                         WHEN cs.DateEntered < '" + Constants.LowerBoundAcceptableDate + @"' THEN CAST('" + Constants.LowerBoundAcceptableDate + @"' AS SMALLDATETIME) 
                                         WHEN cs.DateEntered > GETDATE() THEN CAST(GETDATE() AS SMALLDATETIME) 
                                         ELSE CAST(GETDATE() AS SMALLDATETIME) 
                                    END as Timestamp, cs.CategoryID, cs.SubcategoryID, cs.Manufacturer, cs.Brand, cs.Supplier, cs.Warranty, cs.Location, cs.DeliveryInstructions, cs.AdministrationNotes, cs.FileDesc, cs.FileName 
                                    FROM CompanyStore{0} cs 
                                    WHERE cs.Post = 'yes' AND cs.DeletionFlag = 0 and Id = @ItemID", suffix);
        }

        /// <summary>
        /// Returns on the first row, so only one record is mapped even if several match. No row
        /// gives null, for example for an item whose Post is not 'yes' or whose DeletionFlag is not
        /// 0.
        /// </summary>
        public CompanyStore Result()
        {
            var model = new CompanyStore();

            foreach (var i in this.results())
            {
                CompanyStoreMapper.From(model, this);
                return model;
            }

            return null;
        }
    }

    public class FindCompanyStoreCategory : BaseCommand
    {
        protected int AppID;
        protected int CategoryID;

        public FindCompanyStoreCategory(IRepository Repository, int AppID, int CategoryID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.CategoryID = CategoryID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@CategoryID", CategoryID)
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            if (this.AppID != 29)
                suffix = this.AppID.ToString();

            // Aliases CategoryID and Category to Id and Name, the same names the subcategory query
            // below uses, so both results go through CategoryMapper into a Category.
            return string.Format(@"SELECT CategoryID As Id, Category AS Name FROM CompanyStoreCategories{0} WHERE CategoryID = @CategoryID", suffix);
        }

        /// <summary>
        /// Null when no category with this ID exists in the suffixed table.
        /// </summary>
        public Category Result()
        {
            var model = new Category();

            foreach (var i in this.results())
            {
                CategoryMapper.From(model, this);
                return model;
            }

            return null;
        }
    }

    public class FindCompanyStoreSubCategory : BaseCommand
    {
        protected int AppID;
        protected int SubCategoryID;

        public FindCompanyStoreSubCategory(IRepository Repository, int AppID, int SubCategoryID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.SubCategoryID = SubCategoryID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[]
            {
                new SqlParameter("@SubCategoryID", SubCategoryID)
            };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            if (this.AppID != 29)
                suffix = this.AppID.ToString();

            // Uses the same AppID-to-table-suffix rule as the item and category lookups. AppID
            // itself is not sent as a parameter.
            return string.Format(@"SELECT SubCategoryID As Id, SubCategory AS Name FROM CompanyStoreSubCategories{0} WHERE SubCategoryID = @SubCategoryID", suffix);
        }

        public Category Result()
        {
            var model = new Category();

            foreach (var i in this.results())
            {
                CategoryMapper.From(model, this);
                return model;
            }

            return null;
        }
    }
}

/*
 * Lists every posted, undeleted item in an application's CompanyStore table and streams each row
 * out as its own CompanyStore model. It uses the same columns and Timestamp rules as
 * FindCompanyStore, but with no ID filter.
 */
using BribeRix.Database.Command.AppSettings;
using BribeRix.Database.Extensions.Mapper;
using BribeRix.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace BribeRix.Database.Command.CompanyStores
{
    public class ListCompanyStores : BaseCommand
    {
        protected int AppID;

        public ListCompanyStores(IRepository Repository, int AppID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
        }

        public override SqlParameter[] getParameters()
        {
            // No values are bound, because the only input, AppID, becomes part of the table name
            // in getQuery.
            return new SqlParameter[] { };
        }

        public override string getQuery()
        {
            string suffix = string.Empty;

            // As in FindCompanyStore, AppID 29 maps to the plain CompanyStore table, and any other
            // value maps to CompanyStore followed by the number.
            if (this.AppID != 29)
                suffix = this.AppID.ToString();

            return string.Format(@" SELECT cs.productNumber, cs.Id, cs.UserID, cs.ProductName AS title, cs.Description, cs.OneLineDesc, 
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
                                    WHERE cs.Post = 'yes' AND cs.DeletionFlag = 0", suffix);
        }

        /// <summary>
        /// This is an iterator, so nothing runs, including the call to results(), until the caller
        /// starts enumerating. A new model is created per row because each yielded object is handed
        /// to the caller; reusing one instance would leave every collected item showing the last
        /// row's data.
        /// </summary>
        public IEnumerable<CompanyStore> Result()
        {
            foreach (int i in this.results())
            {
                var model = new CompanyStore();
                CompanyStoreMapper.From(model, this);

                yield return model;
            }

            yield break;
        }
    }
}

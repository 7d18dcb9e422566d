/*
 * Copies a company-store product row onto a CompanyStore model. Only Id is read without a guard.
 * Each other column, from the owner and category keys through the descriptive, supplier and
 * delivery text, is assigned only when non-null. A null column therefore leaves the property at
 * whatever value the model already holds.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class CompanyStoreMapper
    {
        public static void From(this CompanyStore model, IDataTable command)
        {
            model.Id = command.Get<System.Int32>("Id");
            if (!command.IsNull("UserID")) model.UserID = command.Get<System.Int32>("UserID");
            if (!command.IsNull("ProductNumber")) model.ProductNumber = command.Get<System.String>("ProductNumber");
            if (!command.IsNull("Title")) model.Title = command.Get<System.String>("Title");
            if (!command.IsNull("Description")) model.Description = command.Get<System.String>("Description");
            if (!command.IsNull("OneLineDesc")) model.OneLineDesc = command.Get<System.String>("OneLineDesc");
            // ToUniversalTime treats an Unspecified-kind value as local time, so on a machine at
            // UTC+2 a stored 10:00 becomes 08:00 UTC.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<System.DateTime>("Timestamp").ToUniversalTime();
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<System.Int32>("CategoryID");
            // SubCategoryID is assigned independently of CategoryID, and nothing here checks that
            // the two agree.
            if (!command.IsNull("SubCategoryID")) model.SubCategoryID = command.Get<System.Int32>("SubCategoryID");
            if (!command.IsNull("Manufacturer")) model.Manufacturer = command.Get<System.String>("Manufacturer");
            if (!command.IsNull("Brand")) model.Brand = command.Get<System.String>("Brand");
            if (!command.IsNull("Supplier")) model.Supplier = command.Get<System.String>("Supplier");
            if (!command.IsNull("Warranty")) model.Warranty = command.Get<System.String>("Warranty");
            if (!command.IsNull("Location")) model.Location = command.Get<System.String>("Location");
            if (!command.IsNull("FileDesc")) model.FileDesc = command.Get<System.String>("FileDesc");
            if (!command.IsNull("FileName")) model.FileName = command.Get<System.String>("FileName");
            if (!command.IsNull("DeliveryInstructions")) model.DeliveryInstructions = command.Get<System.String>("DeliveryInstructions");
            if (!command.IsNull("AdministrationNotes")) model.AdministrationNotes = command.Get<System.String>("AdministrationNotes");
        }        
    }
}

/*
 * Copies a training-calendar row onto a TrainingCalendar model. Id is the only unconditional read.
 * Every other column is assigned only when IsNull reports it non-null, so a null column leaves the
 * property unchanged. The row carries both a CategoryID and a Category name, along with location,
 * instructor, link, document and comment text and five generic text slots.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class TrainingCalendarMapper
    {
        public static void From(this TrainingCalendar model, IDataTable command)
        {
            model.Id = command.Get<System.Int32>("Id");
            if (!command.IsNull("Title")) model.Title = command.Get<System.String>("Title");         
            if (!command.IsNull("Description")) model.Description = command.Get<System.String>("Description");
            if (!command.IsNull("CategoryID")) model.CategoryID = command.Get<System.Int32>("CategoryID");            
            if (!command.IsNull("UserID")) model.UserID = command.Get<System.Int32>("UserID");           
            // ToUniversalTime reads an Unspecified-kind value as local time and shifts it, so on a
            // host at UTC-5 a stored 09:00 becomes 14:00 UTC.
            if (!command.IsNull("Timestamp")) model.Timestamp = command.Get<System.DateTime>("Timestamp").ToUniversalTime();            
            // Category is the text column read alongside CategoryID. The two are copied
            // independently, so nothing here keeps them consistent.
            if (!command.IsNull("Category")) model.Category = command.Get<System.String>("Category");                
            if (!command.IsNull("Location")) model.Location = command.Get<System.String>("Location");                
            if (!command.IsNull("Instructor")) model.Instructor = command.Get<System.String>("Instructor");              
            if (!command.IsNull("LinkDesc")) model.LinkDesc = command.Get<System.String>("LinkDesc");                
            if (!command.IsNull("DocDesc")) model.DocDesc = command.Get<System.String>("DocDesc");                
            if (!command.IsNull("FileName")) model.FileName = command.Get<System.String>("FileName");                
            if (!command.IsNull("Comments")) model.Comments = command.Get<System.String>("Comments");                
            if (!command.IsNull("RegistrantComments")) model.RegistrantComments = command.Get<System.String>("RegistrantComments");                
            // TextFieldOne to TextFieldFive are generic string slots copied as they are.
            if (!command.IsNull("TextFieldOne")) model.TextFieldOne = command.Get<System.String>("TextFieldOne");                
            if (!command.IsNull("TextFieldTwo")) model.TextFieldTwo = command.Get<System.String>("TextFieldTwo");                
            if (!command.IsNull("TextFieldThree")) model.TextFieldThree = command.Get<System.String>("TextFieldThree");                
            if (!command.IsNull("TextFieldFour")) model.TextFieldFour = command.Get<System.String>("TextFieldFour");                
            if (!command.IsNull("TextFieldFive")) model.TextFieldFive = command.Get<System.String>("TextFieldFive");   
        }        
    }
}

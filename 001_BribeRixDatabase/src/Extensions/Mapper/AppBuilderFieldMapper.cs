/*
 * Copies one row of an app-builder field definition from a data-table command onto an
 * AppBuilderField model. Id, MenuID and FieldTypeID are read unconditionally. Every other column
 * is read only when IsNull reports it non-null, so a null column leaves the model's existing value
 * in place instead of overwriting it. Flag-like columns such as Required, Hidden and Deleted
 * arrive as Int32 rather than bool.
 */
using System;
using IXVONO.Hub.Core.Database.Command;
using BribeRix.Models;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class AppBuilderFieldMapper
    {
        public static void From(this AppBuilderField model, IDataTable command)
        {
            // Id, MenuID and FieldTypeID have no IsNull guard, so rows passed in are expected to
            // carry values for them; any handling of a null there is left to IDataTable.Get.
            model.Id = command.Get<Int32>("Id");
            model.MenuID = command.Get<Int32>("MenuID");

            // On a null column the assignment is skipped entirely, so a model reused for several
            // rows keeps the previous row's value for that property.
            if (!command.IsNull("Label")) model.Label = command.Get<String>("Label");
            if (!command.IsNull("SortOrder")) model.SortOrder = command.Get<Int32>("SortOrder");
            model.FieldTypeID = command.Get<Int32>("FieldTypeID");
            if (!command.IsNull("Size")) model.Size = command.Get<Int32>("Size");
            if (!command.IsNull("MaxChars")) model.MaxChars = command.Get<Int32>("MaxChars");
            if (!command.IsNull("Width")) model.Width = command.Get<Int32>("Width");
            if (!command.IsNull("Height")) model.Height = command.Get<Int32>("Height");
            if (!command.IsNull("Cols"))    model.Cols = command.Get<Int32>("Cols");
            if (!command.IsNull("Rows")) model.Rows = command.Get<Int32>("Rows");
            if (!command.IsNull("ShowTime")) model.ShowTime = command.Get<Int32>("ShowTime");
            if (!command.IsNull("CalDefaultAddDays")) model.CalDefaultAddDays = command.Get<Int32>("CalDefaultAddDays");
            if (!command.IsNull("Regex")) model.Regex = command.Get<String>("Regex");
            if (!command.IsNull("Required")) model.Required = command.Get<Int32>("Required");
            if (!command.IsNull("Disabled")) model.Disabled = command.Get<Int32>("Disabled");
            if (!command.IsNull("Searchable")) model.Searchable = command.Get<Int32>("Searchable");
            if (!command.IsNull("Hidden")) model.Hidden = command.Get<Int32>("Hidden");
            if (!command.IsNull("DisplaySortOrder")) model.DisplaySortOrder = command.Get<Int32>("DisplaySortOrder");
            if (!command.IsNull("DisplaySortDirection")) model.DisplaySortDirection = command.Get<Int32>("DisplaySortDirection");
            if (!command.IsNull("SearchSortOrder")) model.SearchSortOrder = command.Get<Int32>("SearchSortOrder");
            if (!command.IsNull("SearchSortDirection")) model.SearchSortDirection = command.Get<Int32>("SearchSortDirection");
            if (!command.IsNull("Deleted")) model.Deleted = command.Get<Int32>("Deleted");
            if (!command.IsNull("FieldHint")) model.FieldHint = command.Get<String>("FieldHint");
            if (!command.IsNull("EmployeeNotify")) model.EmployeeNotify = command.Get<Int32>("EmployeeNotify");
            if (!command.IsNull("EmployeeNotifyMsg")) model.EmployeeNotifyMsg = command.Get<String>("EmployeeNotifyMsg");
            if (!command.IsNull("EmployeeNotifyMsgEditable")) model.EmployeeNotifyMsgEditable = command.Get<Int32>("EmployeeNotifyMsgEditable");
            // LinkType is the one column here read as Byte rather than Int32 or String.
            if (!command.IsNull("LinkType")) model.LinkType = command.Get<Byte>("LinkType");
            if (!command.IsNull("LinkFieldID")) model.LinkFieldID = command.Get<Int32>("LinkFieldID");
            if (!command.IsNull("EmployeeNotifySubj")) model.EmployeeNotifySubj = command.Get<String>("EmployeeNotifySubj");
        }
    }
}

/*
 * Finds a field of a given field type within one app and maps it into an AppBuilderField. The app
 * is matched against the MenuID column, so AppID here must hold the value that fields store as
 * their MenuID. The column list and the Id alias match the single-field lookup, so both commands
 * give the mapper rows of the same shape.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.AppBuilderFields{
    public class FindAppBuilderFieldByAppAndFieldType : BaseCommand
    {
        protected int AppID;
        protected int FieldTypeID;

        public FindAppBuilderFieldByAppAndFieldType(IRepository Repository, int AppID, int FieldTypeID)
        {
            this.Repository = Repository;
            this.AppID = AppID;
            this.FieldTypeID = FieldTypeID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { 
                new SqlParameter("@AppID", this.AppID),
                new SqlParameter("@FieldTypeID", this.FieldTypeID),
                };
        }

        public override string getQuery()
        {
            // An app can hold several fields of one type, and there is no ORDER BY, so the
            // database decides which one comes first. Deleted fields are not excluded.
            return @"SELECT
                        FieldID AS Id,
                        MenuID,
                        Label,
                        SortOrder,
                        FieldTypeID,
                        FieldTypeName,
                        Size,
                        MaxChars,
                        Width,
                        Height,
                        Cols,
                        Rows,
                        DropdownID,
                        ShowTime,
                        CalDefaultAddDays,
                        Regex,
                        Required,
                        Disabled,
                        Searchable,
                        Hidden,
                        DisplaySortOrder,
                        DisplaySortDirection,
                        SearchSortOrder,
                        SearchSortDirection,
                        Deleted,
                        FieldHint,
                        EmployeeNotify,
                        EmployeeNotifyMsg,
                        EmployeeNotifyMsgEditable,
                        LinkType,
                        LinkFieldID,
                        EmployeeNotifySubj
                    FROM AppbuilderFields
                    WHERE MenuID = @AppID
                    AND FieldTypeID = @FieldTypeID";
        }

        public AppBuilderField Result()
        {
            var field = new AppBuilderField();
            // Only that first row is mapped. The result is null when the app has no field of that
            // type.
            foreach (int i in base.results())
            {
                AppBuilderFieldMapper.From(field, this);
                return field;
            }
            return null;
        }
    }
}

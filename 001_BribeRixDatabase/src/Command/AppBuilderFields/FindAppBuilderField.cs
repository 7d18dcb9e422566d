/*
 * Loads one app builder field definition by its FieldID and maps it into an AppBuilderField.
 * getParameters and getQuery give the repository a single-parameter SELECT over the field's
 * setting columns, and Result turns the first loaded row into the model.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.AppBuilderFields
{
    public class FindAppBuilderField : BaseCommand
    {
        protected int FieldID;

        public FindAppBuilderField(IRepository Repository, int FieldID)
        {
            this.Repository = Repository;
            this.FieldID = FieldID;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { 
                new SqlParameter("@FieldID", this.FieldID),
                };
        }

        public override string getQuery()
        {
            // FieldID is returned under the alias Id, so anything reading this row sees the key as
            // Id. The query does not filter on Deleted, so a deleted field still comes back and
            // the caller must check its Deleted flag.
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
                    WHERE FieldID = @FieldID";
        }

        public AppBuilderField Result()
        {
            var field = new AppBuilderField();
            // Returns after mapping the first row. If no row has that ID, the method returns null.
            foreach (int i in base.results())
            {
                AppBuilderFieldMapper.From(field, this);
                return field;
            }
            return null;
        }
    }
}

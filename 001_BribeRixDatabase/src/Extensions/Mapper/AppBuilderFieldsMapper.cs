/*
 * Turns the FIELD-prefixed columns of an AppBuilderFields command's current row into a
 * name-to-text dictionary. Each column's .NET type chooses the formatting: strings are copied as
 * they are, doubles and ints go through ToString, and dates use a long month-name form. Null
 * values and unsupported types become empty strings.
 */
using BribeRix.Database.Command.Apps;
using System;
using System.Collections.Generic;
using System.Data;

namespace BribeRix.Database.Extensions.Mapper
{
    public static class AppBuilderFieldsMapper
    {
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so the dictionary must not already hold any of
        /// the FIELD column names, and calling this twice on the same dictionary fails.
        /// </summary>
        public static void From(this Dictionary<string,string> model, AppBuilderFields command)
        {
            foreach(DataColumn dc in command.getColumns())
            {
                String colname = dc.ColumnName;
                string type = dc.DataType.Name;
                // The prefix match ignores case, so both 'Field1' and 'FIELD_x' qualify. A name
                // shorter than five characters is rejected by the length check before Substring
                // could throw.
                if (colname.Length >= 5 && colname.Substring(0,5).ToUpper() == "FIELD")
                {
                    switch (type)
                    {
                        case "String":
                            if (!command.IsNull(colname))
                                model.Add(colname, command.Get<String>(colname));
                            else
                                model.Add(colname, "");
                            break;
                        case "Double":
                            if (!command.IsNull(colname))
                                model.Add(colname, command.Get<Double>(colname).ToString());
                            else
                                model.Add(colname, "");
                            break;
                        // The format gives the full month name, a two-digit day and a four-digit
                        // year, then 'at' and a 12-hour time with no space before AM/PM. Month
                        // names and AM/PM designators follow the current culture.
                        case "DateTime":
                            if (!command.IsNull(colname))
                                model.Add(colname, command.Get<DateTime>(colname).ToString("MMMM dd, yyyy 'at' h:mmtt"));
                            else
                                model.Add(colname, "");
                            break;
                        case "Int32":
                            if (!command.IsNull(colname))
                                model.Add(colname, command.Get<Int32>(colname).ToString());
                            else
                                model.Add(colname, "");
                            break;
                        // Any other column type, such as Boolean or Decimal, is still added, but
                        // always as an empty string.
                        default:
                            model.Add(colname, "");
                            break;
                    }
                }
            }
        }
    }
}

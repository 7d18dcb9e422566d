/*
 * Reads the Name and Value of one app setting by name and maps them into an AppSetting. The name
 * is sent as a parameter, not spliced into the SQL.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.AppSettings 
{
    public class FindAppSetting : BaseCommand 
    {
        protected string Name;

        public FindAppSetting(IRepository Repository, string Name) {
            this.Repository = Repository;
            this.Name = Name;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { new SqlParameter("@Name", this.Name) };
        }

        public override string getQuery()
        {
            return @"SELECT Name, Value
                    FROM 
                        AppSetting
                    WHERE
                        Name=@Name;";
        }

        public AppSetting Result() {
            var appsetting = new AppSetting();
            // Returns the first matching row. A name with no row gives null rather than an empty
            // setting.
            foreach (int i in base.results())
            {
                AppSettingMapper.From(appsetting, this);
                return appsetting;
            }
            return null;
        }
    }
}

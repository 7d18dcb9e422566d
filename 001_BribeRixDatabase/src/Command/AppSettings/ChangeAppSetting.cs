/*
 * Updates the value of a named app setting and returns the updated row as an AppSetting. The
 * OUTPUT INSERTED.* clause makes the UPDATE return the row with its new value, and that row is
 * what Result maps.
 */
using BribeRix.Models;
using System.Data.SqlClient;
using BribeRix.Database.Extensions.Mapper;

namespace BribeRix.Database.Command.AppSettings 
{
    public class ChangeAppSetting : BaseCommand 
    {
        protected string Name;
        protected string Value;

        public ChangeAppSetting(IRepository Repository, string Name, string Value) {
            this.Repository = Repository;
            this.Name = Name;
            this.Value = Value;
        }

        public override SqlParameter[] getParameters()
        {
            return new SqlParameter[] { 
                new SqlParameter("@Name", this.Name),
                new SqlParameter("@Value", this.Value)
            };
        }

        public override string getQuery()
        {
            return @"UPDATE AppSetting
                        SET Value=@Value
                    OUTPUT INSERTED.*                        
                    WHERE 
                        Name=@Name;";
        }

        public AppSetting Result() {
            var setting = new AppSetting();
            // Unlike the find commands, this Result never returns null. When no setting has that
            // name the loop does not run and an empty AppSetting comes back, so a miss cannot be
            // detected by a null check.
            foreach (int i in base.results())
            {
                AppSettingMapper.From(setting, this);
                break;
            }
            return setting;
        }
    }
}

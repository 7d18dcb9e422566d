/*
 * Settable record tying a link address and link text to a menu and an item by their integer ids;
 * it has no logic.
 */
namespace BribeRix.Models
{
    /// <summary>
    /// data source for links
    /// </summary>
    public class AppBuilderLink
    {
        public int Id { get; set; }
        public int MenuID { get; set; }
        public int ItemID { get; set; }
        public string LinkAddress { get; set; }
        public string LinkText { get; set; }
    }
}

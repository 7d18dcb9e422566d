namespace BribeRix.Models
{
    /// <summary>
    /// model for tags, relates to Tags application.
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// Links a tag to an item within an app menu and a category.
        /// </summary>
        public int ID { get; set; }
        public int MenuID { get; set; }
        public int TagID { get; set; }
        public int CategoryID { get; set; }
        public int ItemID { get; set; }
    }
}

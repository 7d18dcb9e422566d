using System.Linq;

namespace BribeRix.Models
{
    /// <summary>
    /// Model consumed from legacy API, maps XML data pulled from the Category Names application
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Maps an id and a name from the category data.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

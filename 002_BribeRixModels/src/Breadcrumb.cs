/*
 * Breadcrumb path of key and value pairs, which ToSearchPath flattens into one space-separated
 * string of keys.
 */
using System.Collections.Generic;

namespace BribeRix.Models
{
    public class Breadcrumb : IBreadcrumb
    {
        public List<KeyValuePair<string, string>> Path { get; set; }

        /// <summary>
        /// Keys Home and Docs give "Home Docs " with a trailing space, and an empty Path gives "".
        /// </summary>
        public string ToSearchPath()
        {
            var searchPath = "";
            foreach (var p in Path)
            {
                searchPath += p.Key + " ";
            }
            return searchPath;
        }
    }
}

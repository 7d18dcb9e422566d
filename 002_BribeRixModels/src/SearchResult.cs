using System;
using System.Collections.Generic;

namespace BribeRix.Models
{
    /// <summary>
    /// Generic to wrap search results, provides total count of search results, page number for pagination queries
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SearchResult<T>
    {
        //doesnt really match its name, its a paginated subset of total
        public int Total { get; set; }
        /// <summary>
        /// Total is the count of this paged subset, not of all matches.
        /// </summary>
        public int Page { get; set; }
        public IEnumerable<T> Results { get; set; }

        //should be somewhere else, but this endpoint isnt versioned so i cant add a new one with a very similar response and deprecate this endpoint, well, I can, but i think its easier to add this information here.
        //Should be TimeSpan if i get confirmation that it wont break other applications that consume this api
        //its not currently being used anywhere. planning to dump this data into prometheus in order to build more monitoring dashboards
        public int ElapsedMilliseconds { get; set; }
        /// <summary>
        /// Gives the validity of the response as a plain flag.
        /// </summary>
        public bool IsValid{ get; set; }
    }
}

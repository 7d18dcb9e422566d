namespace BribeRix.Models
{
    /// <summary>
    /// model for a person behind a user
    /// </summary>
    public class Person
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Picture { get; set; }
    }
}

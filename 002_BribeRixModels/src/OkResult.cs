namespace BribeRix.Models
{
    /// <summary>
    /// A successful answer carrying its content
    /// </summary>
    public class OkResult<T>
    {
        public OkResult(T content)
        {
            Content = content;
        }

        public T Content { get; }
    }
}

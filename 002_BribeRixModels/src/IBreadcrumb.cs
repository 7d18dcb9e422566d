namespace BribeRix.Models
{
    /// <summary>
    /// What Breadcrumb implements: a path of key and text pairs that can be searched.
    /// </summary>
    public interface IBreadcrumb
    {
    }
}

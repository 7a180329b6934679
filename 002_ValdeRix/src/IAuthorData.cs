namespace ValdeRix
{
    /// <summary>
    /// Content made by an author: lists whose AuthorId differs from this installation's are read-only.
    /// </summary>
    public interface IAuthorData
    {
        string AuthorId { get; set; }
    }
}

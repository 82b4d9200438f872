namespace Telerik.Blogs
{
	/// <summary>
	/// Names the module's assembly, which embeds its control templates.
	/// </summary>
	public class BlogManager
	{
	}
}

using System;
using System.Collections;

namespace Telerik.Blogs
{
	public interface IBlog
	{
		Guid ID { get; }
		string Name { get; set; }
		string Owner { get; set; }
		string Author { get; set; }
		string BlogPage { get; set; }
		bool AllowComments { get; set; }
		int PostsCount { get; }
		IList Posts { get; }
		int DynamicPostCount { get; }
		int CommentsCount { get; }
	}
}

/*
 * Declares two list queries: by owner, and by blog ID and dates.
 */
using System;
using System.Collections;

namespace Telerik.Blogs
{
	public interface IBlogProvider
	{
		IList GetBlogsForOwner(string owner);
		IList GetPostsForDateRange(Guid blogId, DateTime startDate, DateTime endDate);
	}
}

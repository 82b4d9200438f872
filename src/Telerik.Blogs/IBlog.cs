/*
 * The blog record a provider creates, saves and lists; its ID cannot be set.
 */
using System;

namespace Telerik.Blogs
{
	public interface IBlog
	{
		Guid ID { get; }
		string Name { get; set; }
		string Author { get; set; }
		string BlogPage { get; set; }
	}
}

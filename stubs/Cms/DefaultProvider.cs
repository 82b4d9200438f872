// Stands in for the CMS host (Sitefinity): the generic content provider that module providers extend,
// and the collection through which the CMS reaches its providers by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data;
using System.Linq;
using System.Web.UI;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Schema;
using Telerik.Cms.Engine.Collections;
using Telerik.Cms.Engine.Data.Providers;

namespace Telerik.Cms.Engine
{
	public static class ContentManager
	{
		private static ContentProviderCollection providers = new ContentProviderCollection();

		public static ContentProviderCollection Providers
		{
			get { return providers; }
		}
	}
}

namespace Telerik.Cms.Engine.Collections
{
	public class ContentProviderCollection : ProviderCollection
	{
		public new DefaultProvider this[string name]
		{
			get { return (DefaultProvider)base[name]; }
		}
	}
}

namespace Telerik.Cms.Engine.Data.Providers
{
	public abstract class DefaultProvider : ProviderBase
	{
		protected OdbDataProvider odbProvider;
		private string application;
		private Dictionary<string, string> metaKeys = new Dictionary<string, string>();
		private Dictionary<string, string> variables = new Dictionary<string, string>();

		public string Application
		{
			get { return this.application; }
		}

		/// <summary>
		/// The meta fields of the <c>metaFields</c> setting, each under its name.
		/// </summary>
		public IDictionary<string, string> MetaKeys
		{
			get { return this.metaKeys; }
		}

		public abstract string ContentItemKey { get; }

		public abstract string ContentProviderKey { get; }

		public abstract ITemplate ShareContentDialogLayoutTemplate { get; }

		public abstract ITemplate SelectContentDialogLayoutTemplate { get; }

		public abstract long StreamingChunkSize { get; set; }

		public abstract bool StreamingIsEnabled { get; set; }

		public abstract string DefaultStreamingProvider { get; }

		public override void Initialize(string name, NameValueCollection config)
		{
			base.Initialize(name, config);
			this.application = config["applicationName"];
			foreach (string field in (config["metaFields"] ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				this.metaKeys[field.Trim()] = field.Trim();
			DataConnection.Initialize(false, typeof(Content).Assembly);
			this.odbProvider = new OdbDataProvider(name);
		}

		/// <summary>
		/// The provider's variables, kept in memory; all are global in this stand-in.
		/// </summary>
		public string GetVariable(string name, bool global)
		{
			string value;
			this.variables.TryGetValue(name, out value);
			return value;
		}

		public void SetVariable(string name, string value, bool global)
		{
			this.variables[name] = value;
		}

		public IContent CreateContent()
		{
			Content content = new Content();
			content.Application = this.application;
			content.DateCreated = DateTime.Now;
			return content;
		}

		public IContent CreateComment(IContent post)
		{
			Comment comment = new Comment();
			comment.Application = this.application;
			comment.DateCreated = DateTime.Now;
			comment.ParentID = post.ID;
			comment.GroupID = post.ParentID;
			return comment;
		}

		public void SaveContent(IContent content)
		{
			IOdbClass item = (IOdbClass)content;
			Transaction transaction = item.CurrentTransaction ?? new Transaction();
			if (item.CurrentState == OdbObjectStates.NotManaged)
				transaction.Create(item, this.odbProvider);
			else
				transaction.Join(item);
			transaction.Commit();
		}

		public IContent GetContent(Guid id)
		{
			Content content = new Content();
			content.ID = id;
			content = (Content)OdbClass.LoadByPrimaryKey(content, this.odbProvider, ObDataCache.Current);
			if (content != null && ((IOdbClass)content).CurrentTransaction == null)
				new Transaction().Join(content);
			return content;
		}

		/// <summary>
		/// The content of the given parents, in the status given when one is, and matching the filter "Key:Value" when there is one.
		/// This stand-in keeps one culture, so <paramref name="culture"/> is not read.
		/// </summary>
		public IList GetContent(int from, int max, string sortExpression, string filter, ContentStatus? status, Guid[] parentIds, string culture)
		{
			ContentQuery query = new ContentQuery();
			if (status != null)
				query.AndCondition("Status", QueryCondition.EqualTo, status.Value);
			if (parentIds != null && parentIds.Length > 0)
			{
				query.AndCondition("ParentID", QueryCondition.EqualTo, parentIds[0]);
				for (int i = 1; i < parentIds.Length; i++)
					query.OrCondition("ParentID", QueryCondition.EqualTo, parentIds[i]);
			}
			return this.Load(query, sortExpression, filter, from, max);
		}

		public int ContentCount(ContentStatus status, Guid[] parentIds, string filter)
		{
			return this.GetContent(0, 0, null, filter, status, parentIds, null).Count;
		}

		public IList GetComments(string sortExpression, int from, int max, string filter)
		{
			return this.Load(new Query<Comment>(), sortExpression, filter, from, max);
		}

		private IList Load<T>(Query<T> query, string sortExpression, string filter, int from, int max) where T : Content, new()
		{
			query.Provider = this.odbProvider;
			query.OrderBy = sortExpression;
			query.AndCondition("Application", QueryCondition.EqualTo, this.application);
			if (!string.IsNullOrEmpty(filter))
			{
				string[] pair = filter.Split(new char[] { ':' }, 2);
				query.AndCondition(pair[0], QueryCondition.EqualTo, pair[1]);
			}
			query.LoadAll();
			return new List<IContent>(query.Skip(from).Take(max > 0 ? max : int.MaxValue));
		}

		public virtual string GetUrlPart(string key, IContent item)
		{
			return Convert.ToString(item.GetMetaData(key.Trim('{', '}')));
		}

		public string GetExportedTableName(string name)
		{
			return this.ContentProviderKey + "_" + name;
		}

		/// <summary>
		/// The host's own tables are not exported by this stand-in.
		/// </summary>
		public virtual void Export(DataSet dataSet)
		{
		}

		/// <summary>
		/// The host's own tables are not imported by this stand-in.
		/// </summary>
		public virtual void Import(DataSet dataSet)
		{
		}
	}
}

// Stand-in for the host's document management (DRAVEVIO.Robotics.RobotStudio.Documents): document
// providers (folders, or a web address returning an XML list) browsed for documents.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudio.Documents
{
	public class Document
	{
		public DocumentProvider Provider { get; set; }
		public string Title { get; set; }
		public string Author { get; set; }
		public string Comments { get; set; }
		public string DocumentType { get; set; }
		public string FileName { get; set; }
		public long FileSize { get; set; }
		public DateTime LastWrite { get; set; }
		public string Url { get; set; }
		public Uri PreviewUrl { get; set; }
		public Image Preview { get; set; }
	}

	public class DocumentEventArgs : EventArgs
	{
		public DocumentEventArgs(Document document, object tag) { Document = document; Tag = tag; }
		public Document Document { get; private set; }
		public object Tag { get; private set; }
	}

	public class ResultEventArgs : EventArgs
	{
		public ResultEventArgs(object tag) { Tag = tag; }
		public object Tag { get; private set; }
	}

	public abstract class DocumentProvider
	{
		protected DocumentProvider(string id, string url, string displayName)
		{
			Id = id;
			Url = url;
			DisplayName = displayName;
			Persistent = true;
		}

		public string Id { get; private set; }
		public string Url { get; private set; }
		public string DisplayName { get; private set; }
		public bool Persistent { get; set; }

		internal abstract IEnumerable<Document> Browse(string path);
	}

	/// <summary>Documents are the files of a folder.</summary>
	public class FileSystemDocumentProvider : DocumentProvider
	{
		public FileSystemDocumentProvider(string id, string url, string displayName) : base(id, url, displayName) { }

		/// <summary>Packages found here may be installed.</summary>
		public bool IsPackageInstallSource { get; set; }

		internal override IEnumerable<Document> Browse(string path)
		{
			var dir = Path.Combine(Url, path);
			if (!Directory.Exists(dir))
				return Enumerable.Empty<Document>();
			return new DirectoryInfo(dir).GetFiles().Select(f => new Document
			{
				Provider = this,
				Title = Path.GetFileNameWithoutExtension(f.Name),
				FileName = f.Name,
				FileSize = f.Length,
				LastWrite = f.LastWriteTime,
				Url = Path.Combine(path, f.Name),
			}).ToList();
		}
	}

	/// <summary>Documents listed by a web service as &lt;Documents&gt;&lt;Document title= url= .../&gt;.</summary>
	public class RobotAppsDocumentProvider : DocumentProvider
	{
		public RobotAppsDocumentProvider(string id, string url, string displayName, string filter) : base(id, url, displayName) { }

		internal override IEnumerable<Document> Browse(string path)
		{
			// Waited for off the UI thread's context, which the download would otherwise wait for.
			var doc = System.Threading.Tasks.Task.Run(() => WebHelper.DownloadXmlDocument(Url + path)).Result;
			return doc.Root.Elements("Document").Select(e => new Document
			{
				Provider = this,
				Title = (string)e.Attribute("title"),
				Author = (string)e.Attribute("author"),
				DocumentType = (string)e.Attribute("type"),
				FileName = (string)e.Attribute("fileName") ?? "",
				FileSize = (long?)e.Attribute("size") ?? 0,
				LastWrite = (DateTime?)e.Attribute("date") ?? DateTime.MinValue,
				Url = (string)e.Attribute("url"),
				Comments = (string)e.Element("Description"),
			}).ToList();
		}
	}

	public class BrowseSpec
	{
		public BrowseSpec(DocumentProvider provider, string path, object tag) { Provider = provider; Path = path; Tag = tag; }
		public DocumentProvider Provider { get; private set; }
		public string Path { get; private set; }
		public object Tag { get; private set; }
	}

	public static class DocumentManager
	{
		public static readonly List<DocumentProvider> Providers = new List<DocumentProvider>();

		public static event EventHandler<DocumentEventArgs> DocumentResult;
		public static event EventHandler<ResultEventArgs> BrowseComplete;

		/// <summary>Reads providers from an XML file: &lt;DocumentProviders&gt;&lt;FileSystem id= url= displayName= packageInstallSource=/&gt;.</summary>
		public static IEnumerable<DocumentProvider> LoadProviders(string path)
		{
			return XElement.Load(path).Elements("FileSystem").Select(e => new FileSystemDocumentProvider((string)e.Attribute("id"), (string)e.Attribute("url"), (string)e.Attribute("displayName"))
			{
				IsPackageInstallSource = (bool?)e.Attribute("packageInstallSource") ?? false,
			}).ToList();
		}

		/// <summary>Lists a provider's documents: one DocumentResult each, then BrowseComplete.</summary>
		public static void BeginBrowse(BrowseSpec spec)
		{
			try
			{
				foreach (var document in spec.Provider.Browse(spec.Path))
					DocumentResult?.Invoke(spec.Provider, new DocumentEventArgs(document, spec.Tag));
			}
			finally
			{
				BrowseComplete?.Invoke(spec.Provider, new ResultEventArgs(spec.Tag));
			}
		}
	}

	/// <summary>Placeholders such as "%Id%" in document paths, mapped to folders.</summary>
	public static class PimDocumentManager
	{
		static readonly Dictionary<string, string> _mappings = new Dictionary<string, string>();

		public static void AddPathMapping(string placeholder, string path) { _mappings[placeholder] = path; }
	}
}

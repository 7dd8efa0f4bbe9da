// Stand-in for the host's project document information (DRAVEVIO.Robotics.RobotStudio): author,
// title, revision, comments and preview of a station file, and the control that shows them.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public class DocumentInfo
	{
		public string Author { get; set; }
		public string Title { get; set; }
		public string Revision { get; set; }
		public string Comments { get; set; }
		public Image Preview { get; set; }

		/// <summary>Reads the DocumentInfo element of a station file; null when the file has none.</summary>
		public static Task<DocumentInfo> FromFileAsync(string path)
		{
			return Task.Run(() =>
			{
				try
				{
					var e = XElement.Load(path).Element("DocumentInfo");
					if (e == null)
						return null;
					return new DocumentInfo
					{
						Author = (string)e.Attribute("Author"),
						Title = (string)e.Attribute("Title"),
						Revision = (string)e.Attribute("Revision"),
						Comments = (string)e.Attribute("Comments"),
					};
				}
				catch (System.Xml.XmlException)
				{
					return null;
				}
			});
		}
	}

	/// <summary>Shows (and unless read-only, edits) a project's document information and file details.</summary>
	public class ProjectInfoControl : UserControl
	{
		readonly TextBox _author = new TextBox();
		readonly TextBox _title = new TextBox();
		readonly TextBox _revision = new TextBox();
		readonly TextBox _comments = new TextBox { Multiline = true, Height = 60 };
		readonly PictureBox _preview = new PictureBox { Size = new Size(200, 150), SizeMode = PictureBoxSizeMode.Zoom };
		readonly Label _file = new Label { AutoSize = true };

		public ProjectInfoControl(bool readOnly)
		{
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			foreach (var row in new[] { Tuple.Create("Author", (Control)_author), Tuple.Create("Title", (Control)_title), Tuple.Create("Revision", (Control)_revision), Tuple.Create("Comments", (Control)_comments) })
			{
				table.Controls.Add(new Label { Text = row.Item1, AutoSize = true });
				row.Item2.Dock = DockStyle.Fill;
				((TextBox)row.Item2).ReadOnly = readOnly;
				row.Item2.TextChanged += (s, e) => { if (!_updating) InfoChanged?.Invoke(this, EventArgs.Empty); };
				table.Controls.Add(row.Item2);
			}
			table.Controls.Add(_preview);
			table.Controls.Add(_file);
			Controls.Add(table);
		}

		public event EventHandler InfoChanged;

		public string Author { get { return _author.Text; } }
		public string Title { get { return _title.Text; } }
		public string Revision { get { return _revision.Text; } }
		public string Comments { get { return _comments.Text; } }
		public Image Preview { get { return _preview.Image; } set { _preview.Image = value; } }

		bool _updating;

		/// <summary>Shows the information; only the user's edits raise InfoChanged.</summary>
		public void Update(DocumentInfo info, FileInfo file)
		{
			_updating = true;
			_author.Text = info.Author;
			_title.Text = info.Title;
			_revision.Text = info.Revision;
			_comments.Text = info.Comments;
			_preview.Image = info.Preview;
			_file.Text = file == null ? "" : file.FullName + "\n" + file.Length + " bytes, " + file.LastWriteTime;
			_updating = false;
		}

		public void Clear()
		{
			Update(new DocumentInfo(), null);
		}
	}
}

// Stand-in for the host's station model (DRAVEVIO.Robotics.RobotStudio.Stations): a station is a
// project with controllers, objects and documents; no geometry and no 3D view.
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public enum ProjectDocumentType { Embedded, Reference }

	public class ProjectDocument
	{
		public ProjectDocumentType Type { get; set; }
		public bool UIVisible { get; set; }
		public string Url { get; set; }
	}
}

namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
	public class Irc5Controller
	{
		public string Name { get; set; }
		public string SystemPath { get; set; }
	}

	public class GraphicComponentLibrary
	{
		public FileInfo FileInfo { get; set; }
	}

	public class GraphicComponent
	{
		public string Name { get; set; }
		public GraphicComponentLibrary Library { get; set; }
	}

	public class Part : GraphicComponent
	{
		/// <summary>The geometry file the part is linked to; empty when not linked.</summary>
		public string Source { get; set; }
	}

	public class Station : Project
	{
		public Station(string name) : base(name)
		{
			Irc5Controllers = new List<Irc5Controller>();
			Objects = new List<object>();
			Documents = new List<ProjectDocument>();
		}

		public List<Irc5Controller> Irc5Controllers { get; private set; }
		public List<ProjectDocument> Documents { get; private set; }
		internal List<object> Objects { get; private set; }

		public IEnumerable<object> GetAllObjects() { return Objects; }
	}
}

namespace DRAVEVIO.Robotics.RobotStudio.Stations.Forms
{
	/// <summary>The 3D view is not rebuilt: no graphic control is ever active.</summary>
	public class GraphicControl
	{
		public static GraphicControl ActiveGraphicControl { get { return null; } }
		public object RootObject { get; private set; }
		public Image ScreenShot(int width, int height) { return new Bitmap(width, height); }
	}
}

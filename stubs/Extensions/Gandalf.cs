// Stand-in for the host's robot-software product helpers (RobotStudio.Services.Systems.Gandalf):
// reads a product manifest (.rmf), an XML file naming the product's id and version.
using System.Xml.Linq;

namespace RobotStudio.Services.Systems.Gandalf
{
	public static class RmfHelper
	{
		public static void GetRmfInfo(string path, out string guid, out string version)
		{
			var root = XElement.Load(path);
			guid = (string)root.Attribute("id");
			version = (string)root.Attribute("version");
		}
	}
}

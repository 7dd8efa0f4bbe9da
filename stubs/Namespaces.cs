// Host namespaces that the program imports but takes no type from: each holds one marker class so
// that its using line compiles.
namespace DRAVEVIO.Robotics.Controllers { internal static class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.RobotStudio.RapidModel { internal static class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.RobotStudio.Services { internal static class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.RobotStudio.UI.Controls { internal static class NamespaceMarker { } }
namespace ValleTia.UI.Internal { internal static class NamespaceMarker { } }
namespace RobotStudio.API { internal static class NamespaceMarker { } }
namespace RobotStudio.API.Exceptions { internal static class NamespaceMarker { } }
namespace RobotStudio.API.Internal.Online { internal static class NamespaceMarker { } }
namespace RobotStudio.API.Persistence { internal static class NamespaceMarker { } }
namespace RobotStudio.Administration.Forms { internal static class NamespaceMarker { } }
namespace RobotStudio.Services.Graphics { internal static class NamespaceMarker { } }
namespace RobotStudio.Services.RobApi.Packages { internal static class NamespaceMarker { } }
namespace RobotStudio.Services.Systems { internal static class NamespaceMarker { } }
namespace RobotStudio.Controls { internal static class NamespaceMarker { } }
namespace RobotStudio.StationManagement { internal static class NamespaceMarker { } }
namespace ValleTia.EnvironmentAPI.Environment { internal static class NamespaceMarker { } }

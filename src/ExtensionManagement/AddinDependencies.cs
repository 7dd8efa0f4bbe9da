/*
 * Bit flags for add-in dependencies; None is zero and Station and Online can combine.
 */
using System;

namespace RobotStudio.ExtensionManagement
{
	[Flags]
	internal enum AddinDependencies
	{

		None = 0,
		Station = 1,
		Online = 2
	}
}

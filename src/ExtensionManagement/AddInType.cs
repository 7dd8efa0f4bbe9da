/*
 * Classifies an add-in as Internal, PowerPac or General.
 */
namespace RobotStudio.ExtensionManagement
{
	internal enum AddInType
	{
		Internal,
		PowerPac,
		General
	}
}

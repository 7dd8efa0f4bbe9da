/*
 * Visual styles for backstage command list entries, including two arrow states.
 */
namespace RobotStudio.Backstage
{
	internal enum BackstageCommandListStyle
	{

		Default,

		Separator,

		ArrowTracked,

		ArrowSelected
	}
}

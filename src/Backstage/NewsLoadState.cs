/*
 * Loading status of news content: in progress, loaded, or failed.
 */
namespace RobotStudio.Backstage
{

	internal enum NewsLoadState
	{

		Loading,

		Loaded,

		Error
	}
}

using Xunit;

namespace RobotStudio.Tests
{
	public class BuildTests
	{
		[Fact]
		public void CommandDefinitionsAreEmbedded()
		{
			Assert.NotNull(typeof(Program).Assembly.GetManifestResourceStream("RobotStudio.Commands.xml"));
		}
	}
}

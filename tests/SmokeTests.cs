using Xunit;

namespace Racer.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void MainMenuOpens()
        {
            GameRun run = new GameRun(GameRun.ToMainMenu);
            Assert.Contains("text \"Single Player\"", run.LastFrame);
        }
    }
}

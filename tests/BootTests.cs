using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    [Fact]
    public void BootsToTheMainMenu()
    {
        var game = new Play();
        game.Run("frames 60");
        Assert.Contains("state menuIdle opening", game.Lines);
    }
}

using Xunit;

public class EngineLoopTests
{
    [Fact]
    public void Placeholder() { Assert.True(true); }
}

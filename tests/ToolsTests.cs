using Xunit;

public class ToolsTests
{
    [Fact]
    public void SplitTextWithLinesDropsEmptyLinesOfBothBreaks()
    {
        Assert.Equal(new[] { "a", "b", "c" }, Tools.SplitTextWithLines("a\r\n\r\nb\nc\n"));
        Assert.Empty(Tools.SplitTextWithLines(""));
    }

    [Fact]
    public void FormartSecondsPadsAndLetsHoursPass99()
    {
        Assert.Equal("00:00:00", Tools.FormartSeconds(-1));
        Assert.Equal("00:00:00", Tools.FormartSeconds(0));
        Assert.Equal("01:02:05", Tools.FormartSeconds(3725));
        Assert.Equal("100:00:00", Tools.FormartSeconds(360000));
    }

    [Fact]
    public void FormartPercentSecondsKeepsTheHundredths()
    {
        Assert.Equal("00:00:00.00", Tools.FormartPercentSeconds(-5));
        Assert.Equal("00:00:00.00", Tools.FormartPercentSeconds(0));
        Assert.Equal("00:00:00.07", Tools.FormartPercentSeconds(7));
        Assert.Equal("01:02:05.50", Tools.FormartPercentSeconds(372550));
        Assert.Equal("100:00:00.99", Tools.FormartPercentSeconds(36000099));
    }
}

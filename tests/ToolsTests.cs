/*
 * Pins the Tools text and time helpers: line splitting, and formatting of whole seconds and of
 * hundredths, with negatives shown as zero.
 */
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
    public void FormatSecondsPadsAndLetsHoursPass99()
    {
        Assert.Equal("00:00:00", Tools.FormatSeconds(-1));
        Assert.Equal("00:00:00", Tools.FormatSeconds(0));
        Assert.Equal("01:02:05", Tools.FormatSeconds(3725));
        // 360000 seconds is 100 hours, so the hour field widens instead of wrapping.
        Assert.Equal("100:00:00", Tools.FormatSeconds(360000));
    }

    [Fact]
    public void FormatPercentSecondsKeepsTheHundredths()
    {
        Assert.Equal("00:00:00.00", Tools.FormatPercentSeconds(-5));
        Assert.Equal("00:00:00.00", Tools.FormatPercentSeconds(0));
        Assert.Equal("00:00:00.07", Tools.FormatPercentSeconds(7));
        // 372550 hundredths are 3725.5 seconds: one hour, two minutes, five seconds and 50
        // hundredths.
        Assert.Equal("01:02:05.50", Tools.FormatPercentSeconds(372550));
        Assert.Equal("100:00:00.99", Tools.FormatPercentSeconds(36000099));
    }
}

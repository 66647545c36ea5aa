/*
 * Renders CopyButton against the test's Clipboard and switches the clipboard from taking text, to
 * refusing it, to being unavailable, checking the outcome the button shows each time.
 */
using Bunit;
using Xunit;

namespace Misadex.Web.Components.Tests;

public sealed class StandInClipboardTests : Testing.ComponentTest
{
    [Fact]
    public void TakesWhatIsCopiedAndRecordsWhatItRefuses()
    {
        var copy = Render<CopyButton>(button => button.Add(p => p.Value, "first"));
        copy.Find("button").Click();
        Assert.Equal("copied", copy.Find("output").TextContent);

        Clipboard.Refuses();
        copy.Render(button => button.Add(p => p.Value, "second"));
        copy.Find("button").Click();
        Assert.Equal("refused", copy.Find("output").TextContent);

        Clipboard.IsUnavailable();
        copy.Render(button => button.Add(p => p.Value, "third"));
        copy.Find("button").Click();
        Assert.Equal("unavailable", copy.Find("output").TextContent);

        // Given keeps every value offered, refused or not, while Holds keeps only the one that was
        // taken.
        Assert.Equal(["first", "second", "third"], Clipboard.Given);
        Assert.Equal("first", Clipboard.Holds);
    }

    [Fact]
    public void AnswersTheCallsOfAJavaScriptModule()
    {
        // The clipboard answers the calls of a module set up under the same path the button is
        // given.
        Clipboard.Answer(JSInterop.SetupModule("./clipboard.js"));
        var copy = Render<CopyButton>(button => button.Add(p => p.Value, "Ada").Add(p => p.Module, "./clipboard.js"));

        copy.Find("button").Click();

        Assert.Equal("copied", copy.Find("output").TextContent);
        Assert.Equal("Ada", Clipboard.Holds);
    }
}

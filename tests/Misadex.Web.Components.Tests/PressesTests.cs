/*
 * Drives a Question component rendered in the application shell through the Presses helpers:
 * acting on an element, pressing a button, then answering the question that opens. It checks what
 * the component recorded and whether an element matching Presses.Question is still shown.
 */
using Bunit;
using Bunit.Extensions.WaitForHelpers;
using Misadex.Web.Components.Testing;
using Xunit;

namespace Misadex.Web.Components.Tests;

public sealed class PressesTests : ComponentTest
{
    [Fact]
    public void PressesActsAndAnswersTheQuestion()
    {
        var shell = RenderInShell<Question>();
        var question = shell.FindComponent<Question>();

        shell.Act(() => shell.Find(".reason"), reason => reason.Change("No longer a customer"));
        shell.Press(() => shell.Find(".delete"));
        shell.Answer("Keep");

        Assert.Equal("No longer a customer", question.Instance.Reason);
        Assert.Equal("Keep", question.Instance.Answered);
        Assert.Empty(shell.FindAll(Presses.Question));
    }

    [Fact]
    public void ClosingNoOpenQuestionDoesNothing()
    {
        var shell = RenderInShell<Question>();

        shell.QuestionClosed();

        Assert.Empty(shell.FindAll(Presses.Question));
        Assert.Null(shell.FindComponent<Question>().Instance.Answered);
    }

    [Fact]
    public void AnAnswerNoButtonGivesIsRefusedOrFails()
    {
        var shell = RenderInShell<Question>();
        shell.Press(() => shell.Find(".delete"));

        // A blank answer is refused at once; an answer no button gives fails only when the 100 ms
        // wait runs out, and neither closes the question.
        Assert.Throws<ArgumentException>(() => shell.Answer(" "));
        Assert.Throws<WaitForFailedException>(() => shell.Answer("Maybe", timeout: TimeSpan.FromMilliseconds(100)));

        Assert.Single(shell.FindAll(Presses.Question));
        Assert.Null(shell.FindComponent<Question>().Instance.Answered);
    }
}

using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Testing;

/// <summary>
/// Dispatching an event — a press, a close, an answer — against the markup as it is at the
/// moment: a re-render can replace the handler ids of what was found earlier, so a dispatch that
/// meets a handler id the render replaced renders again and tries once more, for at most three
/// tries. That is the bunit troubleshooting note («Event was not found when trying to dispatch
/// the event») handled where every test needs it. https://bunit.dev/docs/troubleshooting
/// </summary>
public static class Presses
{
    /// <summary>
    /// The selector of an open question's dialog, the element <see cref="Answer{TComponent}"/>
    /// presses a button in and <see cref="QuestionClosed{TComponent}"/> closes.
    /// </summary>
    public const string Question = "dialog.misadex-dialogue";

    /// <summary>How many times a press is tried before the dispatch's exception is let to fail the test.</summary>
    private const int Attempts = 3;

    /// <summary>
    /// Presses the element «<paramref name="element"/>» names, once it is in the markup: the
    /// press a test makes the way a visitor's click would.
    /// </summary>
    /// <param name="where">The rendered component the markup is rendered from.</param>
    /// <param name="element">
    /// A lambda looking the element up in «<paramref name="where"/>» — «() =>
    /// component.Find("#save-button")» — so a press made after a re-render finds the element as
    /// rendered then, not an instance the render replaced.
    /// </param>
    /// <param name="timeout">
    /// How long to keep checking for it; the context's default, five seconds in a ComponentTest,
    /// when null. The test fails if the element is not found within it.
    /// </param>
    public static void Press<TComponent>(this IRenderedComponent<TComponent> where, Func<IElement> element, TimeSpan? timeout = default)
        where TComponent : IComponent
    {
        // Both arguments are checked here, before any waiting, so a null fails at once instead of
        // surfacing later as a timeout.
        ArgumentNullException.ThrowIfNull(where);
        ArgumentNullException.ThrowIfNull(element);

        where.Act(element, found => found.Click(), timeout);
    }

    /// <summary>
    /// Performs «<paramref name="act"/>» on the element «<paramref name="element"/>» names, once
    /// it is in the markup, trying again after a re-render where the handler id it met was
    /// replaced, as <see cref="Press"/> does:
    /// <code>
    /// component.Act(() => component.Find("#checks"), checks => checks.Change("2030-06-01"));
    /// </code>
    /// «<paramref name="element"/>» is a lambda looking the element up afresh each try, so an
    /// act made after a re-render acts on the element as rendered then, not on an instance the
    /// render replaced.
    /// </summary>
    /// <param name="act">What to do with the element once found.</param>
    /// <inheritdoc cref="Press{TComponent}(IRenderedComponent{TComponent}, Func{IElement}, TimeSpan?)"/>
    public static void Act<TComponent>(
        this IRenderedComponent<TComponent> where,
        Func<IElement> element,
        Action<IElement> act,
        TimeSpan? timeout = default)
        where TComponent : IComponent
    {
        // Every argument is checked before the wait, so a null is reported as itself rather than
        // as an element that never turned up.
        ArgumentNullException.ThrowIfNull(where);
        ArgumentNullException.ThrowIfNull(element);
        ArgumentNullException.ThrowIfNull(act);

        where.WaitForAssertion(() => element(), timeout);
        // The element is looked up again inside the dispatch, not reused from the wait. A render
        // that happens between the two would otherwise leave act holding a replaced instance.
        Dispatch(where, () => act(element()));
    }

    /// <summary>
    /// Presses «<paramref name="answer"/>» on the question «<paramref name="question"/>» and
    /// then closes it, the way a visitor answering the question would.
    /// </summary>
    /// <param name="answer">
    /// The answer to give — its button's text, trimmed. A question with one button — an error or
    /// an alert — answers with that button's text too.
    /// </param>
    /// <param name="question">The selector of the question's dialog; every open question, by default.</param>
    /// <param name="timeout">
    /// How long to keep checking for the button; the context's default, five seconds in a
    /// ComponentTest, when null. The test fails if no such button is found within it.
    /// </param>
    public static void Answer<TComponent>(
        this IRenderedComponent<TComponent> where, string answer, string question = Question, TimeSpan? timeout = default)
        where TComponent : IComponent
    {
        // Answer text is compared after trimming, so an empty or blank answer could never match a
        // button. It is rejected here instead.
        ArgumentNullException.ThrowIfNull(where);
        ArgumentException.ThrowIfNullOrWhiteSpace(answer);
        ArgumentException.ThrowIfNullOrWhiteSpace(question);

        where.Press(() =>
            where.FindAll(question + " button").FirstOrDefault(button => button.TextContent.Trim() == answer)
            ?? throw new ElementNotFoundException(question + " button «" + answer + "»"), timeout);
        where.QuestionClosed(question);
    }

    /// <summary>
    /// Dispatches «<paramref name="question"/>»'s close — its «onclose» — to the first such
    /// dialog in the markup, and does nothing if none is open.
    /// </summary>
    /// <inheritdoc cref="Answer{TComponent}"/>
    public static void QuestionClosed<TComponent>(this IRenderedComponent<TComponent> where, string question = Question)
        where TComponent : IComponent
    {
        ArgumentNullException.ThrowIfNull(where);
        ArgumentException.ThrowIfNullOrWhiteSpace(question);

        // The lookup sits inside the dispatch, so each retry searches the markup produced by the
        // render that preceded it.
        Dispatch(where, () =>
        {
            var open = where.FindAll(question);
            // When no dialog is open this does nothing. That lets Answer call it after a press
            // whose handler already closed the dialog.
            if (open.Count > 0)
            {
                // Only the first matching dialog is closed, even if several are open.
                open[0].TriggerEvent("onclose", EventArgs.Empty);
            }
        });
    }

    /// <summary>
    /// Performs «<paramref name="act"/>» within «InvokeAsync», rendering again and trying once
    /// more when it met a handler id a render had replaced, for at most
    /// <see cref="Attempts"/> tries.
    /// </summary>
    private static void Dispatch<TComponent>(IRenderedComponent<TComponent> where, Action act)
        where TComponent : IComponent
    {
        // The loop has no bound of its own. It ends by returning on success, or by letting the
        // exception escape once attempt reaches Attempts, so at most three tries are made.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                where.InvokeAsync(act).GetAwaiter().GetResult();
                // The filter is false on the last attempt, and on any other exception, so those
                // propagate unchanged and fail the test.
                return;
            }
            catch (Exception exception) when (MetAReplacedHandler(exception) && attempt < Attempts)
            {
                where.Render();
            }
        }
    }

    /// <summary>
    /// Whether «exception» is an «UnknownEventHandlerIdException», itself or somewhere in an
    /// «AggregateException»: what dispatching against a replaced handler id throws.
    /// </summary>
    private static bool MetAReplacedHandler(Exception exception) => exception switch
    {
        Bunit.Rendering.UnknownEventHandlerIdException => true,
        AggregateException aggregate => aggregate.InnerExceptions.Any(MetAReplacedHandler),
        _ => false,
    };
}

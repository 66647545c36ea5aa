using Bunit;

namespace Misadex.Web.Components.Testing;

/// <summary>
/// What a test's «navigator.clipboard» holds on: a stand-in for the Clipboard API no browser
/// under bUnit has, answering every «copyText» call. What is written through is recorded in
/// <see cref="Given"/>, what the clipboard holds last in <see cref="Holds"/>; a test about a
/// copy's outcome chooses the answer with <see cref="Takes"/>, <see cref="Refuses"/> and
/// <see cref="IsUnavailable"/>, and installs the stand-in on a JavaScript module's own interop
/// with <see cref="Answer"/>.
/// </summary>
public sealed class StandInClipboard
{
    /// <summary>
    /// Refused and unavailable writes are kept here too, so a test can check that a copy was
    /// attempted regardless of the answer given.
    /// </summary>
    private readonly List<string> given = [];
    /// <summary>
    /// The answer starts as taken, which is the state Takes restores.
    /// </summary>
    private string answer = "copied";

    /// <summary>Installs the stand-in on «<paramref name="javaScript"/>», answering every «copyText» call.</summary>
    /// <param name="javaScript">The test context's JavaScript interop.</param>
    internal StandInClipboard(BunitJSInterop javaScript)
    {
        ArgumentNullException.ThrowIfNull(javaScript);
        // Calls are matched by identifier alone. Every "copyText" invocation on this interop is
        // answered, whatever arguments it carries.
        javaScript.AddInvocationHandler<string>(new CopyText(this));
    }

    /// <summary>Everything written through, in order: an attempt the stand-in refused is recorded here, though not in <see cref="Holds"/>.</summary>
    public IReadOnlyList<string> Given => given;

    /// <summary>What the clipboard holds now — «null» until something is written through to one that takes.</summary>
    public string? Holds { get; private set; }

    /// <summary>Answers every request to write as taken, which is how the stand-in starts.</summary>
    public void Takes() => answer = "copied";

    /// <summary>Answers every request to write as refused.</summary>
    public void Refuses() => answer = "refused";

    /// <summary>Answers every request to write that there is no clipboard to write to.</summary>
    public void IsUnavailable() => answer = "unavailable";

    /// <summary>Installs the stand-in on a JavaScript module's own interop as well, answering its «copyText» calls.</summary>
    /// <param name="module">The JavaScript module interop the component calls «copyText» through.</param>
    public void Answer(BunitJSModuleInterop module)
    {
        ArgumentNullException.ThrowIfNull(module);
        module.AddInvocationHandler<string>(new CopyText(this));
    }

    private string Copy(string value)
    {
        given.Add(value);
        // Holds changes only on a taken write. A refused write leaves the earlier value in place.
        if (answer == "copied")
        {
            Holds = value; // what the browser's clipboard took
        }
        return answer;
    }

    /// <summary>
    /// Answers a «copyText» call with the stand-in's answer, recording the value to copy, the
    /// call's second argument.
    /// </summary>
    private sealed class CopyText(StandInClipboard clipboard) : JSRuntimeInvocationHandlerBase<string>(
        invocation => invocation.Identifier == "copyText", isCatchAllHandler: false)
    {
        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation)
        {
            // The base call is made so that bUnit records the invocation.
            base.HandleAsync(invocation);
            // The value to copy is the second argument. A call with fewer arguments, or with a
            // value that is not a string, is recorded as an empty string.
            var value = invocation.Arguments.Count > 1 ? invocation.Arguments[1] as string : null;
            // Recorded whatever the stand-in answers — a refusal is what «Refuses» means — and
            // what the clipboard holds only where the browser would have taken it.
            return Task.FromResult(clipboard.Copy(value ?? string.Empty));
        }
    }
}

/*
 * Provides a bUnit test context for components, with its services registered in the constructor
 * before any render. xUnit calls InitializeAsync before each test to mark rendering as interactive
 * on the server, and DisposeAsync afterwards. The colour mode a test chooses is held in one shared
 * instance. The interface language helpers set the current cultures.
 */
using System.Globalization;
using Bunit;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Misadex.Web.Components.Testing;

/// <summary>A component test's context: logging, localisation, the chosen colour mode and the system time provider are registered, JavaScript interop is loose, and clipboard writes go to a stand-in clipboard.</summary>
public abstract class ComponentTest : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// Registered as the singleton instance, so ColourModeChosenIs changes what components resolve
    /// even after registration.
    /// </summary>
    private readonly StatedColourMode colourMode = new();

    static ComponentTest()
    {
        // Set once, in the static constructor, before any test context is built.
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
    }

    protected ComponentTest()
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton<IChosenColourMode>(colourMode);
        Services.AddSingleton(TimeProvider.System);
        // Loose mode answers JavaScript calls no test has planned with default results instead of
        // failing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Clipboard = new(JSInterop);
    }

    protected StandInClipboard Clipboard { get; }

    protected void ColourModeChosenIs(ColourModePreference preference) => colourMode.Preference = preference;

    protected static void InterfaceLanguageIs(InterfaceLanguage language)
    {
        ArgumentNullException.ThrowIfNull(language);
        // Uses the language's own culture for number and date formatting as well.
        InterfaceLanguageIs(language, language.Culture);
    }

    protected static void InterfaceLanguageIs(InterfaceLanguage language, string formatCulture)
    {
        ArgumentNullException.ThrowIfNull(language);
        ArgumentException.ThrowIfNullOrWhiteSpace(formatCulture);
        InterfaceLanguageIs(language, CultureInfo.GetCultureInfo(formatCulture));
    }

    protected static void InterfaceLanguageIs(InterfaceLanguage language, CultureInfo formatCulture)
    {
        ArgumentNullException.ThrowIfNull(language);
        ArgumentNullException.ThrowIfNull(formatCulture);
        // Formats follow formatCulture, and text follows the language, so the two can differ, such
        // as English text with German dates.
        CultureInfo.CurrentCulture = CultureInfo.ReadOnly(formatCulture);
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(language.Culture);
    }

    /// <summary>Renders <typeparamref name="TComponent"/> as the child content of the application shell.</summary>
    protected IRenderedComponent<ApplicationShell> RenderInShell<TComponent>(Action<ComponentParameterCollectionBuilder<TComponent>>? parameters = null)
        where TComponent : IComponent => Render<ApplicationShell>(shell => shell
        .Add(p => p.ApplicationName, "Application")
        .Add(p => p.ApplicationControls, _ => { })
        .AddChildContent(parameters));

    Task IAsyncLifetime.InitializeAsync()
    {
        // Components that read RendererInfo see an interactive server render.
        Renderer.SetRendererInfo(new RendererInfo("Server", isInteractive: true));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Forwards xUnit's teardown to the context's own disposal.
    /// </summary>
    async Task IAsyncLifetime.DisposeAsync() => await DisposeAsync();

    private sealed class StatedColourMode : IChosenColourMode
    {
        public ColourModePreference Preference { get; set; }
    }
}

namespace Misadex.Web.Components.Localization;

/// <summary>A language the interface is offered in: the culture its text is looked up under, and its name as its own speakers write it.</summary>
/// <param name="Culture">The culture's name, as «CultureInfo.GetCultureInfo» takes it.</param>
/// <param name="NativeName">The language's name in the language itself.</param>
public sealed record InterfaceLanguage(string Culture, string NativeName)
{
    /// <summary>The neutral language: the components' default resources are written in it.</summary>
    public static InterfaceLanguage English { get; } = new("en-GB", "English");

    /// <summary>German.</summary>
    public static InterfaceLanguage German { get; } = new("de-DE", "Deutsch");

    /// <summary>Every language the interface is offered in, the neutral one first.</summary>
    public static IReadOnlyList<InterfaceLanguage> Supported { get; } = [English, German];
}

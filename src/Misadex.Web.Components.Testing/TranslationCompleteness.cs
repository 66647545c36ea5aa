using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Misadex.Web.Components.Localization;

namespace Misadex.Web.Components.Testing;

/// <summary>The one test every component's resource family gets: that every supported language has every entry the others have, and that none of them is empty.</summary>
/// <remarks>
/// Resource keys name English exactly as it is written in the view (Design Manual §21.1), so a
/// missing translation looks fine in English and is found here.
/// </remarks>
public static class TranslationCompleteness
{
    /// <summary>Asserts every supported language of «family» holds exactly the entries the neutral language holds: the check that catches a sentence translated in one language and forgotten in another before a visitor reads it (Design Manual §21.1).</summary>
    /// <param name="family">The resource family's base name, as a «ResourceManager» takes it.</param>
    /// <param name="assembly">The assembly the family ships in.</param>
    /// <param name="languages">The supported interface languages, «InterfaceLanguage.Supported».</param>
    /// <param name="neutral">The neutral language, whose entries are the family's default resources.</param>
    public static void EverySupportedLanguageSaysEverythingTheOthersSay(
        string family, Assembly assembly, IReadOnlyList<InterfaceLanguage> languages, InterfaceLanguage neutral)
    {
        ArgumentNullException.ThrowIfNull(languages);
        // The neutral language's entries are the reference set, and every other language is
        // compared against them.
        var reference = EntriesIn(family, assembly, neutral, neutral);
        foreach (var language in languages)
        {
            var translated = EntriesIn(family, assembly, language, neutral);
            // Keys are ordered so the message lists the same keys in the same order from run to
            // run.
            var missing = reference.Keys.Except(translated.Keys).Order().ToArray();
            var extras = translated.Keys.Except(reference.Keys).Order().ToArray();

            // Missing keys are asserted before extra ones, so a language that has both problems
            // reports its missing keys first.
            Xunit.Assert.True(missing.Length == 0, $"{family} has no {language.NativeName} text for: {string.Join(", ", missing)}");
            Xunit.Assert.True(extras.Length == 0,
                $"{family} has {language.NativeName} text nobody else has: {string.Join(", ", extras)}. " +
                $"Add it to every language, or remove it.");
        }
    }

    /// <summary>Asserts no entry in «family» is blank for a supported language (Design Manual §21.1).</summary>
    /// <param name="family">The resource family's base name, as a «ResourceManager» takes it.</param>
    /// <param name="assembly">The assembly the family ships in.</param>
    /// <param name="languages">The supported interface languages, «InterfaceLanguage.Supported».</param>
    /// <param name="neutral">The neutral language, whose entries are the family's default resources.</param>
    public static void NoEntryIsLeftBlankInAnyLanguage(
        string family, Assembly assembly, IReadOnlyList<InterfaceLanguage> languages, InterfaceLanguage neutral)
    {
        // Each language is read on its own, without parents, so a blank is found in the file that
        // actually holds it, not hidden by a fallback value.
        ArgumentNullException.ThrowIfNull(languages);
        foreach (var language in languages)
        {
            // An entry that is not a string has a null Value here, so it counts as blank too.
            var blank = EntriesIn(family, assembly, language, neutral)
                .Where(entry => string.IsNullOrWhiteSpace(entry.Value))
                .Select(entry => entry.Key)
                .Order()
                .ToArray();

            Xunit.Assert.True(blank.Length == 0, $"{family} has empty {language.NativeName} text for: {string.Join(", ", blank)}");
        }
    }

    /// <summary>Every entry of «family» in «language», read from the compiled resources the way they are read at run time: the default resources for the neutral language, its satellite assembly for any other.</summary>
    private static IReadOnlyDictionary<string, string?> EntriesIn(string family, Assembly assembly, InterfaceLanguage language, InterfaceLanguage neutral)
    {
        // Resources are looked up under the two-letter language only. For example, a culture
        // "de-CH" is read as "de", so a regional file would not be found.
        var culture = ResourceCultureOf(language, neutral);
        // tryParents false keeps a missing translation from silently falling back to the neutral
        // entries, which would make every key appear present.
        using var set = new ResourceManager(family, assembly).GetResourceSet(culture, createIfNotExists: true, tryParents: false);
        Xunit.Assert.True(set is not null,
            $"{family} has no compiled resources for {language.NativeName}. Either the resource file is missing, or its satellite assembly did not ship.");
        // Non-string values are kept as null instead of throwing, so the blank check can report
        // them by key.
        return set.Cast<DictionaryEntry>().ToDictionary(entry => (string)entry.Key, entry => entry.Value as string);
    }

    /// <summary>The culture the entries of «language» were compiled under: the invariant culture for the neutral language, otherwise the two-letter language of its culture.</summary>
    private static CultureInfo ResourceCultureOf(InterfaceLanguage language, InterfaceLanguage neutral) =>
        language == neutral ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(CultureInfo.GetCultureInfo(language.Culture).TwoLetterISOLanguageName);
}

/*
 * Checks the components' resource texts in every supported language, with English as the neutral
 * one. On EditablePanel's own resources both checks pass. On the test assembly's Lacking and
 * Overfull resources they fail, with messages naming the language and the entry.
 */
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Localization;
using Misadex.Web.Components.Testing;
using Xunit;

namespace Misadex.Web.Components.Tests;

public sealed class TranslationCompletenessTests
{
    [Fact]
    public void TheEditablePanelSaysEverythingInEveryLanguage()
    {
        // The resources are looked up by the panel type's full name.
        var family = typeof(EditablePanel).FullName!;

        TranslationCompleteness.EverySupportedLanguageSaysEverythingTheOthersSay(
            family, typeof(EditablePanel).Assembly, InterfaceLanguage.Supported, InterfaceLanguage.English);
        TranslationCompleteness.NoEntryIsLeftBlankInAnyLanguage(
            family, typeof(EditablePanel).Assembly, InterfaceLanguage.Supported, InterfaceLanguage.English);
    }

    [Theory]
    [InlineData("Lacking", "has no Deutsch text for: Save")]
    [InlineData("Overfull", "has Deutsch text nobody else has: Delete.")]
    public void AGermanEntryMissingOrOverFails(string family, string message)
    {
        // Lacking's German resources lack Save, and Overfull's hold a Delete entry that no other
        // language has.
        var failure = Assert.ThrowsAny<Xunit.Sdk.XunitException>(() => TranslationCompleteness.EverySupportedLanguageSaysEverythingTheOthersSay(
            "Misadex.Web.Components.Tests.Translations." + family, typeof(TranslationCompletenessTests).Assembly,
            InterfaceLanguage.Supported, InterfaceLanguage.English));

        Assert.Contains(message, failure.Message);
    }

    [Fact]
    public void ABlankGermanEntryFails()
    {
        var failure = Assert.ThrowsAny<Xunit.Sdk.XunitException>(() => TranslationCompleteness.NoEntryIsLeftBlankInAnyLanguage(
            "Misadex.Web.Components.Tests.Translations.Overfull", typeof(TranslationCompletenessTests).Assembly,
            InterfaceLanguage.Supported, InterfaceLanguage.English));

        // Overfull's German resources also hold a blank Edit entry, besides the extra Delete one.
        Assert.EndsWith("has empty Deutsch text for: Edit", failure.Message);
    }
}

namespace Misadex.Web.Components.Testing;

/// <summary>The assertion a data entry form's tests share: that editing keeps the place every field was shown in.</summary>
public static class ShownAndEdited
{
    /// <summary>
    /// Asserts the places a record's fields are shown in read-only and the places they are edited
    /// in (<see cref="FieldPlaces.Places"/>) hold the same fields in the same order, other than
    /// rows of their own the edit puts first or last. A place is compared on what it is, what it
    /// is called, whether it runs across the row and what sits inside it, not on whether an edit
    /// is there.
    /// </summary>
    /// <param name="shown">The places the record is shown in, read before pressing Edit.</param>
    /// <param name="edited">The places it is shown in while editing, read once the form is showing its edits.</param>
    public static void FieldsKeepTheirPlaces(FieldPlaces shown, FieldPlaces edited)
    {
        // A check comes before anything is compared, so arguments swapped or read at the wrong
        // moment are reported as that, not as a layout difference.
        ArgumentNullException.ThrowIfNull(shown);
        ArgumentNullException.ThrowIfNull(edited);
        // Editing has to switch at least one more field into edit than the shown read did. If it
        // did not, the two reads most likely show the same state, and comparing them would prove
        // nothing.
        Xunit.Assert.True(
            edited.EditedFields > 0 && shown.EditedFields < edited.EditedFields,
            $"The places to compare were not read shown and then edited: shown had {shown.EditedFields} fields edited, " +
            $"edited had {edited.EditedFields}. Read the shown places before pressing Edit, and the edited ones after.");

        // The panel's note is answered first, because a note that comes or goes moves every
        // field beneath it.
        var problem = shown.FromPanel && edited.FromPanel && !string.Equals(shown.PanelNote, edited.PanelNote, StringComparison.Ordinal)
            ? $"the panel's note is {Quoted(shown.PanelNote)} while shown and {Quoted(edited.PanelNote)} while edited, " +
                "and a note that comes or goes moves every field beneath it."
            : Problem(shown.Places, edited.Places);

        Xunit.Assert.True(
            problem is null,
            $"Edit moves fields: {problem}{Environment.NewLine}" +
            $"A record shown and edited holds the same fields in the same order. A field with no value is an en dash, not left out; a value that cannot be edited stays shown while the rest is edited; a field that is only edited takes a row of its own (FieldWidth.Full), first or last in the area (Design Manual §6, Fields).{Environment.NewLine}" +
            $"Shown:{Environment.NewLine}{shown}{Environment.NewLine}" +
            $"Edited:{Environment.NewLine}{edited}");
    }

    /// <summary>How a panel's note — a string, or none at all — is spelled out in a failure message.</summary>
    private static string Quoted(string? note) => note is null ? "none" : "\"" + note + "\"";

    /// <summary>
    /// What «shown» and «edited» disagree on, as a sentence to report, or null where «edited»
    /// holds «shown»'s places in the same order with nothing but rows of their own before or
    /// after them.
    /// </summary>
    private static string? Problem(IReadOnlyList<FieldPlace> shown, IReadOnlyList<FieldPlace> edited)
    {
        // Every offset at which shown could sit inside edited is tried. For example, with 3 shown
        // and 5 edited places, offsets 0 to 2 are tried. Whatever lies outside the window must all
        // be rows.
        for (var offset = 0; offset + shown.Count <= edited.Count; offset++)
        {
            // This is the edited places before the window and after it, which are the only places
            // an edit may add.
            var outside = edited.Take(offset).Concat(edited.Skip(offset + shown.Count));
            if (outside.All(p => p.Row) && shown.Zip(edited.Skip(offset)).All(pair => Matches(pair.First, pair.Second)))
            {
                return null; // the edited areas added are rows of their own
            }
        }
        // Only when no offset fits is the failure explained, by a separate walk that produces the
        // wording.
        return FirstDifference(shown, edited);
    }

    /// <summary>What «shown» and «edited» disagree on, in the words a failure is reported in.</summary>
    private static string FirstDifference(IReadOnlyList<FieldPlace> shown, IReadOnlyList<FieldPlace> edited)
    {
        var start = 0;
        // Leading rows are skipped up to the first one that is shown's first place, the same kind
        // under the same name. That way a row which is really a shown field, or a section that
        // differs inside, is not skipped as if it were an added one.
        while (start < edited.Count && edited[start].Row && (shown.Count == 0
            || !(shown[0].Kind == edited[start].Kind && string.Equals(shown[0].Name, edited[start].Name, StringComparison.Ordinal))))
        {
            start++; // a row of its own, first or last is the one thing an edit may put first
        }
        for (var place = 0; place < shown.Count; place++)
        {
            // Edited ran out before shown did, so this shown place is missing while editing.
            if (start + place >= edited.Count)
            {
                return $"{shown[place]} is shown, and not there while edited.";
            }

            var matching = edited[start + place];
            if (Matches(shown[place], matching))
            {
                continue;
            }
            // Same name and same kind means it is the same place. The difference is then either
            // its row flag or something inside it, found by recursing.
            if (string.Equals(shown[place].Name, matching.Name, StringComparison.Ordinal) && shown[place].Kind == matching.Kind)
            {
                return shown[place].Row == matching.Row
                    ? $"inside {shown[place]}: {FirstDifference(shown[place].Inner, matching.Inner)}"
                    : $"{shown[place]} is {matching} while edited.";
            }
            // If shown's place turns up later in edited, something was inserted ahead of it. If it
            // never turns up, it was replaced.
            return edited.Skip(start + place).Any(candidate => Matches(shown[place], candidate))
                ? $"{matching} is put in before {shown[place]} while edited, and only a row of its own, first or last, may be."
                : $"{shown[place]} is shown, and {matching} stands in its place while edited.";
        }
        // Once every shown place has matched, anything left over that is not a row must be the
        // extra.
        return edited.Skip(start + shown.Count).FirstOrDefault(place => !place.Row) is { } added
            ? $"{added} is put in at the end while edited, in the columns; only a row of its own may be."
            : "the edited area adds what the shown one does not hold, other than rows of their own first or last.";
    }

    /// <summary>Whether two places stand for the same in a layout: the same what, the same what it is called, the same row, and the same things placed the same way inside.</summary>
    private static bool Matches(FieldPlace shown, FieldPlace edited) =>
        shown.Kind == edited.Kind &&
        string.Equals(shown.Name, edited.Name, StringComparison.Ordinal) &&
        shown.Row == edited.Row &&
        Problem(shown.Inner, edited.Inner) is null;
}

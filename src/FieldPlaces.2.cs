namespace Misadex.Web.Components.Testing;

/// <summary>
/// What one place in an area's data entry form is, as the places are compared: a «Field.cs» page,
/// a «FieldGroup.cs», a «FormSection.cs», an «Area.cs», or something else, with the field's name
/// or the place's title where it has them, whether the place runs across the row, and the places
/// inside it, in the order they read. Design Manual §6, Fields.
/// </summary>
/// <remarks>
/// Places are compared on what they are, what they are called, whether they run across the row,
/// and what sits inside them, so a record shown read-only can be compared with the same record
/// shown for editing.
/// </remarks>
public sealed record FieldPlace(FieldPlaceKind Kind, string Name, bool Row, IReadOnlyList<FieldPlace> Inner)
{
    /// <inheritdoc/>
    public override string ToString()
    {
        // Other places carry no heading of their own, so they are shown as what they are laid out
        // as, which is a row.
        var heading = Kind switch
        {
            FieldPlaceKind.Field => Row ? "a field across the row" : "a field in the columns",
            FieldPlaceKind.Group => "a group",
            FieldPlaceKind.Section => "a section",
            FieldPlaceKind.Area => "an area",
            _ => "across the row",
        };
        // An empty or null Name gives the heading alone, for example "a group". Otherwise the name
        // leads, as in "Surname (a field in the columns)".
        return string.IsNullOrEmpty(Name) ? heading : Name + " (" + heading + ")";
    }

    /// <summary>
    /// Each level is indented two spaces more than its parent, so depth 2 gives four spaces. An
    /// empty list prints "(nothing)" at that depth, so an empty form still shows up in a failure
    /// message.
    /// </summary>
    internal static string Describe(IReadOnlyList<FieldPlace> places, int depth) =>
        places.Count == 0 ? new string(' ', depth * 2) + "(nothing)" : string.Join(
            Environment.NewLine,
            places.Select(place => new string(' ', depth * 2) + place
                + (place.Inner.Count > 0 ? Environment.NewLine + FieldPlace.Describe(place.Inner, depth + 1) : string.Empty)));
}

/// <summary>What kind a <see cref="FieldPlace"/> is.</summary>
public enum FieldPlaceKind
{
    /// <summary>A «Field.cs» page.</summary>
    Field,

    /// <summary>A «FieldGroup.cs».</summary>
    Group,

    /// <summary>A «FormSection.cs».</summary>
    Section,

    /// <summary>An «Area.cs».</summary>
    Area,

    /// <summary>Something else an area lays out.</summary>
    Other,
}

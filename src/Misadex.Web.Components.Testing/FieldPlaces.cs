using AngleSharp.Dom;
using Bunit;
using Misadex.Web.Components.Controls;

namespace Misadex.Web.Components.Testing;

/// <summary>What the rendered fields declare of themselves: which fields each sits after, and whether each is full width — what <c>FieldArea</c> places from nothing but where the markup put the fields.</summary>
public sealed class FieldPlaces
{
    private FieldPlaces(IReadOnlyList<FieldPlace> places, int shown, int edited, bool fromPanel, string? panelNote)
    {
        Places = places;
        ShownFields = shown;
        EditedFields = edited;
        FromPanel = fromPanel;
        PanelNote = panelNote;
    }

    /// <summary>Whether these places were read from an <see cref="EditablePanel"/>.</summary>
    public bool FromPanel { get; }

    /// <summary>An <see cref="EditablePanel"/>'s note, from its header. Absent on a field area read by itself.</summary>
    public string? PanelNote { get; }

    /// <summary>What the area holds, in the order the markup lays it out, each section and group with its own.</summary>
    public IReadOnlyList<FieldPlace> Places { get; }

    /// <summary>How many elements in the area are marked <c>field--shown</c>.</summary>
    public int ShownFields { get; }

    /// <summary>How many elements in the area are marked <c>field--edited</c>.</summary>
    public int EditedFields { get; }

    /// <summary>the places an element's markup gives its fields — the <paramref name="element"/> being the view's <c>.field-area</c>, or an <see cref="EditablePanel"/>'s <c>.panel</c>.</summary>
    public static FieldPlaces Of(IElement element)
    {
        ArgumentNullException.ThrowIfNull(element);

        // A panel is read through the field area that sits directly in its body; an area nested
        // deeper does not count.
        if (element.ClassList.Contains("panel"))
        {
            IElement? body = Child(element, "panel__body");
            IElement? area = body?.Children.FirstOrDefault((child) => child.ClassList.Contains("field-area"));
            if (area is null)
                throw new ArgumentException("The panel holds no field area of its own in its body.", nameof(element));
            IElement? heading = Child(element, "panel__header");
            IElement? note = heading?.Children.FirstOrDefault((child) => child.ClassList.Contains("panel__note"));
            // The note is null when the header or the note is absent.
            return Read(area, fromPanel: true, note?.TextContent.Trim());
        }
        if (!element.ClassList.Contains("field-area"))
            throw new ArgumentException($"The element is a <{element.LocalName} class=\"{element.ClassName}\">, neither a field area nor a panel.", nameof(element));
        return Read(element, fromPanel: false, panelNote: null);
    }

    /// <summary>the places of what <paramref name="rendered"/> shows — its own field area, or its panel's.</summary>
    public static FieldPlaces Of<TComponent>(IRenderedComponent<TComponent> rendered) where TComponent : Microsoft.AspNetCore.Components.IComponent
    {
        ArgumentNullException.ThrowIfNull(rendered);
        // Find takes the first match in the markup and throws when there is none.
        return typeof(TComponent) == typeof(EditablePanel)
            ? Of(rendered.Find(".panel"))
            : Of(rendered.Find(".field-area"));
    }

    private static IElement? Child(IElement parent, string className) => parent.Children.FirstOrDefault((child) => child.ClassList.Contains(className));

    /// <summary>
    /// The counts include marked elements at every depth, including those inside nested areas,
    /// sections and groups.
    /// </summary>
    private static FieldPlaces Read(IElement area, bool fromPanel, string? panelNote) => new(Read(area),
        area.QuerySelectorAll(".field--shown").Length, area.QuerySelectorAll(".field--edited").Length, fromPanel, panelNote);

    /// <summary>the panel's note, when read from a panel, then the places described.</summary>
    public override string ToString() => (FromPanel ? $"  The panel's note: {PanelNote ?? "(none)"}{Environment.NewLine}" : string.Empty)
        + FieldPlace.Describe(Places, 1);

    private static List<FieldPlace> Read(IElement holder)
    {
        List<FieldPlace> places = [];
        // Only direct children are read, in markup order; deeper content is reached through
        // sections, groups and nested areas.
        foreach (IElement child in holder.Children)
            places.Add(ReadOne(child));
        return places;
    }

    private static FieldPlace ReadOne(IElement element)
    {
        ITokenList classes = element.ClassList;
        // A nested area always spans the full width.
        if (classes.Contains("field-area"))
            return new(FieldPlaceKind.Area, null, true, Read(element));
        if (classes.Contains("form-section"))
        {
            string? title = element.QuerySelector(".form-section__title")?.TextContent.Trim();
            // A section's direct field areas are merged into one list, and its title and other
            // children are not places.
            List<FieldPlace> places = [.. element.Children.Where((child) => child.ClassList.Contains("field-area")).SelectMany(Read)];
            return new(FieldPlaceKind.Section, title, true, places);
        }
        if (classes.Contains("field"))
        {
            // A field group's own label sits in its container — any inner field's label is nearer it than this.
            string? label = OwnLabel(element);
            if (classes.Contains("field-group"))
                return new(FieldPlaceKind.Group, label, true, [.. element.Children.Where((child) => child.ClassList.Contains("field-area")).SelectMany(Read)]);
            // Only a field marked field--full spans the full width.
            return new(FieldPlaceKind.Field, label, classes.Contains("field--full"), Array.Empty<FieldPlace>());
        }
        // Unknown markup is kept as Other, titled by its tag, so it shows in the description
        // rather than vanishing.
        return new(FieldPlaceKind.Other, element.LocalName, true, Array.Empty<FieldPlace>());
    }

    /// <summary>
    /// This takes the first label whose nearest enclosing field is this one, so the labels of a
    /// group's inner fields are passed over.
    /// </summary>
    private static string? OwnLabel(IElement field) => field.QuerySelectorAll(".field__label")
        .FirstOrDefault((label) => label.ParentElement?.Closest(".field") == field)?.TextContent.Trim();
}

/// <summary>
/// What one place in an area's data entry form is, as the places are compared: a <c>Field</c>,
/// a <c>FieldGroup</c>, a <c>FormSection</c>, a <c>FieldArea</c>, or something else, with the field's name
/// or the place's title where it has them, whether the place runs across the row, and the places
/// inside it, in the order they read. Design Manual §6, Fields.
/// </summary>
/// <remarks>
/// Places are compared on what they are, what they are called, whether they run across the row,
/// and what sits inside them, so a record shown read-only can be compared with the same record
/// shown for editing.
/// </remarks>
public sealed record FieldPlace(FieldPlaceKind Kind, string? Name, bool Row, IReadOnlyList<FieldPlace> Inner)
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
    /// <summary>A <c>Field</c>.</summary>
    Field,

    /// <summary>A <c>FieldGroup</c>.</summary>
    Group,

    /// <summary>A <c>FormSection</c>.</summary>
    Section,

    /// <summary>A <c>FieldArea</c>.</summary>
    Area,

    /// <summary>Something else an area lays out.</summary>
    Other,
}

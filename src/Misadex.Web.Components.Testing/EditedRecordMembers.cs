using System.Reflection;
using System.Runtime.CompilerServices;
using Misadex.Web.Components.Fields;
using Xunit;

namespace Misadex.Web.Components.Testing;

/// <summary>Test support for <see cref="EditedRecord{TInput}"/>.</summary>
/// <remarks>
/// <see cref="EveryBindableMemberIsListed{TInput}"/> reads the bindable members the type declares from the type itself, so a member added later need not be remembered.
/// </remarks>
public static class EditedRecordMembers
{
    /// <summary>The public instance members a field can bind.</summary>
    private const BindingFlags Public = BindingFlags.Instance | BindingFlags.Public;

    /// <summary>Requires that every path a field can change — a property, a field, or a section's own — is either compared or named by <c>Ignore</c>, that nothing compared is a member of a type whose members could themselves be changed, and that what was read and what is edited share no section or line.</summary>
    /// <param name="withSetters">Whether every compared member, and every compared member of a line, must also have a setter.</param>
    public static void EveryBindableMemberIsListed<TInput>(EditedRecord<TInput> edited, bool withSetters = false)
        where TInput : class
    {
        ArgumentNullException.ThrowIfNull(edited);

        IReadOnlyList<LinesListed> lines = edited.ListedLines;
        if (withSetters)
        {
            // Line members are reported as the list path, then "[].", then the member, as in
            // "Lines[].Amount".
            string[] names = [.. edited.WithoutSetter, .. lines.SelectMany(list =>
                list.WithoutSetter.Select((name) => list.Path + "[]." + name))];
            Assert.True(names.Length is 0,
                $"{typeof(TInput).Name} compares members a record read again cannot set: {string.Join(", ", names)}. List each with Member(nameof(...), input => input.X, (input, value) => input.X = value).");
        }

        // Lists outside any line count as listed, so the type's list members are not reported as
        // missing.
        IEnumerable<string> lists = lines
            .Where((list) => !list.Path.Contains('[', StringComparison.Ordinal)).Select((list) => list.Path);
        List<string> sections = [];
        // Derived members are left out of what is compared, so their types are not checked for
        // settable members.
        IReadOnlyList<string> compared = [.. edited.Members.Except(edited.DerivedMembers)];
        Listed(typeof(TInput), typeof(TInput).Name, compared,
            [.. compared, .. edited.Ignored, .. lists],
            sections, lists);

        // A section is shared only when both sides hold the same non-null object at its path.
        string[] overlap = [.. sections.Concat(lists)
            .Where((path) => SectionAt(edited.Read, path) is { } read && ReferenceEquals(read, SectionAt(edited.Current, path))),
            .. lines.Where((list) => !list.Path.Contains('[', StringComparison.Ordinal))
                .SelectMany((list) => SharedLines(edited.Read, edited.Current, list, lines))];
        Assert.True(overlap.Length is 0,
            $"{typeof(TInput).Name} is listed by path or has lines, but what was read and what is edited share {string.Join(", ", overlap)}. Copy the input deeply, so that a field bound into a section or a line does not change what was read with it.");

        foreach (LinesListed list in lines)
        {
            string label = $"{typeof(TInput).Name}.{list.Path}[]";
            // A line's own sections are not checked for sharing here, so they go into a list that
            // is then dropped.
            Listed(list.LineType, label, list.Members, [.. list.Members, .. list.Ignored, .. list.Lists], [], list.Lists);
        }
    }

    /// <summary>The paths at which what was read and what is edited share a line of <paramref name="list"/>, or a section or list within a line, compared position by position, and the same for the lines nested within those.</summary>
    private static IEnumerable<string> SharedLines(object? read, object? current, LinesListed list, IReadOnlyList<LinesListed> all)
    {
        // Within a line, read and current are the line objects, so only the path after the last
        // "[]." is looked up: "Lines[].Parts" reads "Parts", and "Address.Lines" is read whole.
        if (SectionAt(read, list.Path.Split("[].")[^1]) is not System.Collections.IList before
            || SectionAt(current, list.Path.Split("[].")[^1]) is not System.Collections.IList now)
            yield break;
        // Only positions both sides hold are compared: with 3 read and 5 edited lines, that is
        // positions 0 to 2.
        for (int at = 0; at < Math.Min(before.Count, now.Count); at++)
        {
            object readLine = before[at]!, editedLine = now[at]!;
            // A shared line is reported once, and its inner members are not examined.
            if (ReferenceEquals(readLine, editedLine))
                yield return list.Path + "[]";
            else
            {
                List<string> sections = [];
                // Bindable is lazy. ToArray runs it only so that it fills sections with the line
                // type's sections; without it the list stays empty.
                _ = Bindable(list.LineType, string.Empty, list.Members.Concat(list.Ignored).ToHashSet(StringComparer.Ordinal), sections).ToArray();
                foreach (string name in sections.Concat(list.Lists))
                    if (SectionAt(readLine, name) is { } r && ReferenceEquals(r, SectionAt(editedLine, name)))
                        yield return list.Path + $"[].{name}";
                // This takes only lists exactly one level below this one, such as "Lines[].Parts"
                // under "Lines". Deeper lists are reached by the recursion.
                foreach (LinesListed nested in all.Where((each) => each.Path.StartsWith(list.Path + "[].", StringComparison.Ordinal)
                    && !each.Path[(list.Path.Length + 3)..].Contains(
                        "[].", StringComparison.Ordinal)))
                    foreach (string path in SharedLines(readLine, editedLine, nested, all))
                        yield return path;
            }
        }
    }

    /// <summary>Requires that every member a field can change is listed, that every listed name other than a list the type has is one a field can change, and that nothing compared has members of its own that can be set.</summary>
    private static void Listed(Type type, string label, IReadOnlyList<string> compared, IEnumerable<string> listedNames,
        List<string> sections, IEnumerable<string> lists)
    {
        HashSet<string> listed = new(listedNames, StringComparer.Ordinal);
        // Bindable adds each section it descends into to sections while this set is built, which
        // is before the caller reads sections.
        HashSet<string> bindable = new(Bindable(type, string.Empty, listed, sections), StringComparer.Ordinal);
        string[] missing = [.. bindable.Except(listed).Order(StringComparer.Ordinal)];
        // A listed name that is a list the type has is not bindable itself, but it is not extra
        // either.
        string[] extra = [.. listed.Except(bindable).Except(lists.Where((list) => MemberType(type, list) is not null)).Order(StringComparer.Ordinal)];
        Assert.True(missing.Length is 0, $"{label} has members a field can change that are neither compared nor ignored: {string.Join(", ", missing)}. List each with Member, or name it with Ignore.");
        Assert.True(extra.Length is 0, $"{label} has no member a field can change by the names {string.Join(", ", extra)}.");

        // A name the type has no member by is the failure above, not a member whose own members can be set.
        string[] shared = [.. compared.Where((name) => MemberType(type, name) is { } member && HasSettableMembers(member))];
        Assert.True(shared.Length is 0,
            $"{label} compares members whose own members can be set: {string.Join(", ", shared)}. A field bound into one of those changes what was read with it, so nothing is said to have changed. Make the member's type immutable and replace it whole, or move its members onto the input.");
    }

    /// <summary>the type the input declares at a dotted path of property or field names.</summary>
    private static Type? MemberType(Type input, string path)
    {
        Type? type = input;
        // A property wins over a field of the same name, and a name that is not found makes every
        // later step null.
        foreach (string member in path.Split('.'))
            type = type?.GetProperty(member, Public)?.PropertyType
                ?? type?.GetField(member, Public)?.FieldType;
        return type;
    }

    /// <summary>the member of <paramref name="input"/> a dotted path of property or field names names, read down the chain — null where one holds no member of the name.</summary>
    private static object? SectionAt(object? input, string path)
    {
        foreach (string member in path.Split('.'))
        {
            if (input is null)
                return null;
            Type type = input.GetType();
            input = type.GetProperty(member, Public)?.GetValue(input)
                ?? type.GetField(member, Public)?.GetValue(input);
        }
        return input;
    }

    /// <summary>Whether a type is a class, other than a string or a collection, with a member a field can set.</summary>
    private static bool HasSettableMembers(Type type) => type is { IsValueType: false }
        && type != typeof(string)
        && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type)
        && Members(type).Any((member) => member.Settable);

    /// <summary>The paths of the settable members <paramref name="input"/> declares, each after <paramref name="prefix"/>; a member not listed itself but with listed members of its own is added to <paramref name="sections"/> and its members read in turn.</summary>
    private static IEnumerable<string> Bindable(Type input, string prefix, IReadOnlySet<string> listed, List<string> sections)
    {
        foreach ((string name, Type type, bool settable) in Members(input))
        {
            string path = prefix + name;
            // This descends only into a member that is not listed whole, whose type has settable
            // members, and that has some listed name below it. Listing "Address.Street" makes
            // Address a section.
            if (!listed.Contains(path) && HasSettableMembers(type) && listed.Any(
                (each) => each.StartsWith(path + ".", StringComparison.Ordinal)))
            {
                sections.Add(path);
                foreach (string nested in Bindable(type, path + ".", listed, sections))
                    yield return nested;
            }
            else if (settable)
                yield return path;
        }
    }

    /// <summary>the public, readable, non-indexed properties, and the public fields, of a type — each with whether a field can change it.</summary>
    private static IEnumerable<(string Name, Type Type, bool Settable)> Members(Type input)
    {
        foreach (PropertyInfo property in input.GetProperties(Public))
            if (property.GetIndexParameters().Length is 0 && property.GetMethod is { IsPublic: true })
                yield return (property.Name, property.PropertyType,
                    property.SetMethod is { IsPublic: true } set && !IsInit(set));
        foreach (FieldInfo field in input.GetFields(Public))
            yield return (field.Name, field.FieldType, !field.IsInitOnly);
    }

    /// <summary>Whether a setter is <c>init</c>-only, marked with <see cref="IsExternalInit"/> among its return parameter's required custom modifiers.</summary>
    private static bool IsInit(MethodInfo setter) => setter.ReturnParameter
        .GetRequiredCustomModifiers().Contains(typeof(IsExternalInit));
}

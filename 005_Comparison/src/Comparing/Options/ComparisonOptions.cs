/*
 * Holds the user's comparison settings and turns them into preparers for Comparison<T>.Prepare.
 * GetPropertyComparers builds a list of property names to skip from the fixed names plus the
 * enabled Ignore flags. It then returns comparers for bool, int and Enum properties, followed by
 * one for strings. The string comparer runs the enabled text processors on both values, then
 * cancels out paired schema names before testing equality.
 */
using System.Text.RegularExpressions;
using Comparing.ComparableDatabaseObjects.Interfaces;
using DatabaseObjects;

namespace Comparison.Comparers;

public class ComparisonOptions
{
    private const string Owner = "Owner";
    private const string ColumnPosition = "Position";
    private const string Tablespace = "Tablespace";
    private const string Name = "Name";
    private const string Default = "Default";
    private const string Statistics = "Statistics";
    private const string Version = "Version";

    /// <summary>
    /// Always skipped. GetPropertyComparers copies this list with ToList, so the names the flags
    /// add never change it between calls.
    /// </summary>
    private List<string> FieldNamesToIgnore { get; } = new()
    {
        "Oid", "SchemaName", "RawQuery"
    };

    /// <summary>
    /// Names are ignored by default: with this true, Name joins the skipped properties, so pairs
    /// are judged on everything else.
    /// </summary>
    public bool IgnoreName { get; set; } = true;
    public bool IgnorePrivileges { get; set; } = true;

    public Dictionary<string, NameFilter> NameFilters { get; set; } = new();
    public List<SchemaPair> PairedSchemas { get; set; } = new();

    public ObjectTypeFilterOptions ObjectsToInclude { get; set; }

    public bool IgnoreStringWhitespace { get; set; } = false;
    public bool IgnoreCodeComments { get; set; } = false;
    public bool IgnoreCase { get; set; } = false;
    public bool IgnoreOwner { get; set; } = false;
    public bool IgnoreColumnOrder { get; set; } = false;
    public bool IgnoreTablespace { get; set; } = false;
    public bool IgnoreDefaults { get; set; } = false;
    public bool IgnoreStatistics { get; set; } = false;
    public bool IgnoreExtensionVersion { get; set; } = false;
    public bool IgnoreViewColumns { get; set; } = false;

    /// <summary>
    /// MemberwiseClone copies references, so the copy shares NameFilters, PairedSchemas,
    /// ObjectsToInclude and the ignore list with this instance; only the bool flags are
    /// independent.
    /// </summary>
    public ComparisonOptions ShallowCopy()
    {
        return (ComparisonOptions)this.MemberwiseClone();
    }

    public List<IComparisonPreparer<T>> GetPropertyComparers<T>() where T: INameable
    {
        var fieldsToIgnore = FieldNamesToIgnore.ToList();

        if (IgnoreOwner)
            fieldsToIgnore.Add(Owner);
        if (IgnoreColumnOrder)
            fieldsToIgnore.Add(ColumnPosition);
        if (IgnoreTablespace)
            fieldsToIgnore.Add(Tablespace);
        if (IgnoreName)
            fieldsToIgnore.Add(Name);
        if (IgnoreDefaults)
            fieldsToIgnore.Add(Default);
        if (IgnoreStatistics)
            fieldsToIgnore.Add(Statistics);
        if (IgnoreExtensionVersion)
            fieldsToIgnore.Add(Version);
        
        bool IgnoreFunc(string p) => fieldsToIgnore.Contains(p);
        var returnList = DefaultComparers<T>(IgnoreFunc);

        // Order matters here. Comments go before whitespace because a line comment runs up to the
        // line break, and with the breaks stripped first it would swallow everything after it.
        // Lowering case comes last.
        var stringProcessors = new List<Func<string, string>>();
        if (IgnoreCodeComments)
            stringProcessors.Add(RemoveComments);
        if (IgnoreStringWhitespace)
            stringProcessors.Add(TrimAllWithInplaceCharArray);
        if (IgnoreCase)
            stringProcessors.Add(s => s.ToLower());
        returnList.Add(new PropertiesComparer<T, string>(IgnoreFunc, (x, y) => CompareStrings(x, y, stringProcessors.ToArray())));
        return returnList;
    }

    private List<IComparisonPreparer<T>> DefaultComparers<T>(Func<string, bool> ignoreFunc) where T: INameable
    {
        return new List<IComparisonPreparer<T>>
        {
            new PropertiesComparer<T, bool>(ignoreFunc),
            new PropertiesComparer<T, int>(ignoreFunc),
            new PropertiesComparer<T, Enum>(ignoreFunc)
        };
    }

    private static string RemoveComments(string definition)
    {
        definition = definition ?? string.Empty;
        return Regex.Replace(definition, @"(--[^\r\n]*)|(/\*[\w\W]*?(?=\*/)\*/)", "");
    }

    /// <summary>
    /// Inputs are cast with as, so a missing value on just one side yields OnlyInX or OnlyInY
    /// rather than Different.
    /// </summary>
    private DiffStatus CompareStrings(object xString, object yString, params Func<string, string>[] processors)
    {
        var xText = xString as string;
        var yText = yString as string;

        if (xText == null && yText == null) return DiffStatus.Identical;
        if (xText == null) return DiffStatus.OnlyInY;
        if (yText == null) return DiffStatus.OnlyInX;

        foreach (var processor in processors)
        {
            xText = processor(xText);
            yText = processor(yText);
        }

        // Each SchemaPair is checked in order against the already processed text. An exact match
        // in either direction is Identical at once. Otherwise, if each side contains its half of
        // the pair, every occurrence is removed. Example with X public and Y app: public.t against
        // app.t becomes .t against .t, so the result is Identical.
        foreach (var pair in PairedSchemas)
        {
            if (xText == pair.XSchema && yText == pair.YSchema)
                return DiffStatus.Identical;
            if (xText == pair.YSchema && yText == pair.XSchema)
                return DiffStatus.Identical;
            
            if (xText.Contains(pair.XSchema) && yText.Contains(pair.YSchema))
            {
                xText = xText.Replace(pair.XSchema, string.Empty);
                yText = yText.Replace(pair.YSchema, string.Empty);
            }
            else if (xText.Contains(pair.YSchema) && yText.Contains(pair.XSchema))
            {
                xText = xText.Replace(pair.YSchema, string.Empty);
                yText = yText.Replace(pair.XSchema, string.Empty);
            }
        }

        if (xText != yText)
            return DiffStatus.Different;

        return DiffStatus.Identical;
    }

    
    
    /// <summary>
    /// True for a fixed set of space, tab, line-break and other separator characters listed below.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool IsWhitespace(char ch) {
        switch(ch) {
            case '\u1680':
            case '\u2000':
            case '\u2001':
            case '\u2002':
            case '\u2003':
            case '\u2004':
            case '\u2005':
            case '\u2006':
            case '\u2007':
            case '\u2008':
            case '\u2009':
            case '\u200A':
            case '\u2028':
            case '\u2029':
            case '\u202F':
            case '\u205F':
            case '\u3000':
            case '\u00A0':
            case '\u0085':
            case '\u000C':
            case '\u000B':
            case '\x0009':
            case '\x000A':
            case '\x000D':
            case '\x0020':
                return true;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// Removes every whitespace character, not only those at the ends, by compacting the kept
    /// characters to the front of a copied array; dstIdx ends as the kept count. Example: a, space,
    /// b, tab, c gives abc with dstIdx 3.
    /// </summary>
    private static string TrimAllWithInplaceCharArray(string str) {
        var len = str.Length;
        var src = str.ToCharArray();
        int dstIdx = 0;

        for (int i=0; i<len; i++) {
            var ch = src[i];
            if (!IsWhitespace(ch)) {
                src[dstIdx++] = ch;
            }
        }
        return new String(src, 0, dstIdx);
    }
}

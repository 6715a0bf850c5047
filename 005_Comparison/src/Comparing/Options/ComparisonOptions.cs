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

    private List<string> FieldNamesToIgnore { get; } = new()
    {
        "Oid", "SchemaName", "RawQuery"
    };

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

    private DiffStatus CompareStrings(object xString, object yString, params Func<string, string>[] processors)
    {
        var xs1 = xString as string;
        var ys1 = yString as string;

        if (xs1 == null && ys1 == null) return DiffStatus.Identical;
        if (xs1 == null) return DiffStatus.OnlyInY;
        if (ys1 == null) return DiffStatus.OnlyInX;

        foreach (var processor in processors)
        {
            xs1 = processor(xs1);
            ys1 = processor(ys1);
        }

        foreach (var pair in PairedSchemas)
        {
            if (xs1 == pair.XSchema && ys1 == pair.YSchema)
                return DiffStatus.Identical;
            if (xs1 == pair.YSchema && ys1 == pair.XSchema)
                return DiffStatus.Identical;
            
            if (xs1.Contains(pair.XSchema) && ys1.Contains(pair.YSchema))
            {
                xs1 = xs1.Replace(pair.XSchema, string.Empty);
                ys1 = ys1.Replace(pair.YSchema, string.Empty);
            }
            else if (xs1.Contains(pair.YSchema) && ys1.Contains(pair.XSchema))
            {
                xs1 = xs1.Replace(pair.YSchema, string.Empty);
                ys1 = ys1.Replace(pair.XSchema, string.Empty);
            }
        }

        if (xs1 != ys1)
            return DiffStatus.Different;

        return DiffStatus.Identical;
    }

    
    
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

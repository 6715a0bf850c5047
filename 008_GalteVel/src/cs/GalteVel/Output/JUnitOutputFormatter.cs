/*
 * Writes the comparison as JUnit-style XML, so a CI system can show each schema difference as a
 * failed test. A root testsuites element carries the totals, and each object type with
 * non-identical differences becomes a testsuite. WriteTestCase emits one failing testcase per
 * difference, with a message and a text body of property values and DDL. When nothing differs, a
 * single passing testcase is written instead, so the report still contains one test.
 */
using System.Text;
using System.Xml;
namespace GalteVel.Output;

public class JUnitOutputFormatter : IOutputFormatter
{
    public void WriteResult(ComparisonResultSummary result, TextWriter writer)
    {
        var settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "  ",
            Encoding = Encoding.UTF8,
            OmitXmlDeclaration = false
        };

        // Disposing the XmlWriter at the end of this block flushes the buffered XML into the
        // TextWriter.
        using (var xml = XmlWriter.Create(writer, settings))
        {
            xml.WriteStartDocument();
            xml.WriteStartElement("testsuites");
            xml.WriteAttributeString("name", "PostgresCompare Schema Comparison");
            // The tests attribute counts every entry in Differences, identical ones included,
            // while failures sums only added, modified and removed from Stats. For example, 10
            // entries with 2 added and 1 removed give tests=10 and failures=3.
            xml.WriteAttributeString("tests", result.Differences.Count.ToString());
            xml.WriteAttributeString("failures", (result.Stats.Added + result.Stats.Modified + result.Stats.Removed).ToString());
            // Invariant culture keeps a dot as the decimal separator whatever the machine locale,
            // so 2.5 seconds is written as 2.500.
            xml.WriteAttributeString("time", result.Duration.TotalSeconds.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));

            // Group by object type
            var grouped = result.Differences
                .Where(d => d.DiffType != DiffType.Identical)
                .GroupBy(d => d.ObjectType)
                .OrderBy(g => g.Key);

            foreach (var group in grouped)
            {
                xml.WriteStartElement("testsuite");
                xml.WriteAttributeString("name", group.Key + "s");
                // Identical diffs were filtered out, so every case in a suite fails and tests
                // equals failures.
                xml.WriteAttributeString("tests", group.Count().ToString());
                xml.WriteAttributeString("failures", group.Count().ToString());
                // The package is schema. plus the lowercased type key, so Table gives
                // schema.table.
                xml.WriteAttributeString("package", "schema." + group.Key.ToLowerInvariant());

                foreach (var diff in group)
                {
                    WriteTestCase(xml, diff);
                }

                xml.WriteEndElement(); // testsuite
            }

            // If no differences, add a passing test
            if (!result.Differences.Any(d => d.DiffType != DiffType.Identical))
            {
                xml.WriteStartElement("testsuite");
                xml.WriteAttributeString("name", "Schema");
                xml.WriteAttributeString("tests", "1");
                xml.WriteAttributeString("failures", "0");
                xml.WriteStartElement("testcase");
                xml.WriteAttributeString("name", "Schemas are identical");
                xml.WriteAttributeString("classname", "schema.comparison");
                xml.WriteAttributeString("time", result.Duration.TotalSeconds.ToString("F3", System.Globalization.CultureInfo.InvariantCulture));
                xml.WriteEndElement(); // testcase
                xml.WriteEndElement(); // testsuite
            }

            xml.WriteEndElement(); // testsuites
            xml.WriteEndDocument();
        }
    }

    /// <summary>
    /// Only non-identical diffs reach this method, so every testcase gets a failure child. Its
    /// classname matches the suite's package value.
    /// </summary>
    private static void WriteTestCase(XmlWriter xml, ObjectDiff diff)
    {
        var name = string.IsNullOrEmpty(diff.Schema)
            ? diff.ObjectName
            : $"{diff.Schema}.{diff.ObjectName}";

        xml.WriteStartElement("testcase");
        xml.WriteAttributeString("name", name);
        xml.WriteAttributeString("classname", "schema." + diff.ObjectType.ToLowerInvariant());

        xml.WriteStartElement("failure");
        
        // Added means the object exists only in the source and Removed means only in the target.
        // The type value gives each failure a category.
        var (message, type) = diff.DiffType switch
        {
            DiffType.Added => ($"Object '{name}' exists in source but not in target", "ObjectAdded"),
            DiffType.Removed => ($"Object '{name}' exists in target but not in source", "ObjectRemoved"),
            DiffType.Modified => ($"Object '{name}' differs between source and target", "ObjectModified"),
            _ => ("Unknown difference", "Unknown")
        };

        xml.WriteAttributeString("message", message);
        xml.WriteAttributeString("type", type);

        // The body holds the message and a blank line, then each property's source and target
        // values with (null) for missing ones. Source and target DDL follow when present.
        var content = new StringBuilder();
        content.AppendLine(message);
        content.AppendLine();

        if (diff.PropertyDiffs != null && diff.PropertyDiffs.Count > 0)
        {
            content.AppendLine("Property differences:");
            foreach (var prop in diff.PropertyDiffs)
            {
                content.AppendLine($"  {prop.PropertyName}:");
                content.AppendLine($"    Source: {prop.SourceValue ?? "(null)"}");
                content.AppendLine($"    Target: {prop.TargetValue ?? "(null)"}");
            }
        }

        if (!string.IsNullOrEmpty(diff.SourceDefinition))
        {
            content.AppendLine();
            content.AppendLine("Source DDL:");
            content.AppendLine(diff.SourceDefinition);
        }

        if (!string.IsNullOrEmpty(diff.TargetDefinition))
        {
            content.AppendLine();
            content.AppendLine("Target DDL:");
            content.AppendLine(diff.TargetDefinition);
        }

        // WriteString escapes characters such as < and & in the DDL, so the body stays well-formed
        // XML.
        xml.WriteString(content.ToString());
        xml.WriteEndElement(); // failure

        xml.WriteEndElement(); // testcase
    }
}

/*
 * Holds a plain tag name and value pair without the shared naming fields.
 */
namespace DatabaseObjects;

public class MetaTag
{
    public string TagName { get; set; }
    public string TagValue { get; set; }
}

/*
 * Pairs each of three database options (template, connection limit and allowed connections) with a
 * flag that tells whether it differs.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface IDatabaseOptionsDifference : INameable
    {
        bool IsTemplateDifferent { get; }
        bool IsTemplateValue { get; }
        bool IsConnectionLimitDifferent { get; }
        int ConnectionLimit { get; }
        bool IsAllowConnectionsDifferent { get; }
        bool AllowConnectionsValue { get; }
    }
}

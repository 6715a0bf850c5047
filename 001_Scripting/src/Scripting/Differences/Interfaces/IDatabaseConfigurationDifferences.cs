/*
 * Describes one configuration parameter of a named object: its name, its value and whether it
 * differs.
 */
using DatabaseObjects;

namespace Scripting.Differences.Interfaces
{
    public interface IDatabaseConfigurationParameterDifference : INameable
    {
        bool ParameterIsDifferent { get; }
        string ParameterName { get; }
        object ParameterValue { get; }
    }
}

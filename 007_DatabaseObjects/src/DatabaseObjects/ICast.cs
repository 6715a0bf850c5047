/*
 * Describes a cast between a source and a target type name, with a function name, a context and a
 * method.
 */
namespace DatabaseObjects {
    public interface ICast : INameable {
        string SourceType { get; set; }
        string TargetType { get; set; }
        string WithFunction { get; set; }
        CastContext CastContextType { get; set; }
        CastMethod CastMethodType { get; set; }
    }
}

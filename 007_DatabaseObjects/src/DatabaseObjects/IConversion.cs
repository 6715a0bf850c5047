/*
 * Describes an encoding conversion between two encoding names through a named function, with an
 * owner and a default flag.
 */
namespace DatabaseObjects {
    public interface IConversion : INameable {
        string Owner { get; set; }
        string FromEncoding { get; set; }
        string ToEncoding { get; set; }
        string FromFunction { get; set; }
        bool Default { get; set; }
    }
}

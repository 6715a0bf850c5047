/*
 * Describes an enumerated type by a list of label name records and an owner.
 */
namespace DatabaseObjects {
    public interface IEnum : INameable {
        List<IEnumLabel> Labels { get; set; }
        string Owner { get; set; }
    }
}

/*
 * Describes a policy on a named table: the command it covers, its using and check expressions, a
 * permissive flag and the roles it applies to.
 */
namespace DatabaseObjects {
    public interface IPolicy : INameable {
        CommandType ForCommand { get; set; }
        string Using { get; set; }
        string Check { get; set; }
        ITableName Table { get; set; }
        bool Permissive { get; set; }
        List<IRoleName> ToRoles { get; set; }
    }
}

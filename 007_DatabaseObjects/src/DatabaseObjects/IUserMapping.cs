/*
 * Maps a user name to a server name, with options kept as text.
 */
namespace DatabaseObjects {
    public interface IUserMapping : INameable {
        string UserName { get; set; }
        string ServerName { get; set; }
        string Options { get; set; }
    }
}

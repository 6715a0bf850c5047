/*
 * Declares a reader taking a connection and server version, reporting objects and progress through
 * callbacks.
 */
using System.Data.Common;

namespace CatalogBuilders;

public interface IObjectReader
{
	string Description { get; }

	void Read(
		DbConnection connection,
		Version serverVersion,
		Action<object> objectCreated,
		Action<string> progressReporter,
		Func<bool>? shouldCancel = null);
}

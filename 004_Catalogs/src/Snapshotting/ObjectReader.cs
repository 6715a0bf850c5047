/*
 * Runs one version-specific catalog query and maps each result row onto a new instance of T by
 * matching column names to property names. Each object built is handed to a callback. Columns are
 * resolved to ordinals once per query, and values are converted per row, with special handling for
 * database nulls and Oid values.
 */
using System.Data.Common;
using System.Reflection;
using Catalogs;
using Snapshotting;

namespace CatalogBuilders;

public class ObjectReader<T>(Queries queries, string objectDescription) : IObjectReader
{
	private Queries Queries { get; } = queries;
	public string Description { get; } = objectDescription;

	public void Read(
		DbConnection connection,
		Version serverVersion,
		Action<object> objectCreated,
		Action<string> progressReporter,
		Func<bool>? shouldCancel = null)
	{
		var objectType = typeof(T);

		var query = Queries.GetQueryForType(objectType, serverVersion);
		// A no-op query returns before any progress message is sent.
		if (query.NoOp) return;

		shouldCancel ??= () => false;
		progressReporter($"Reading {Description}.");

		using (var command = connection.CreateCommand())
		{
			try
			{
				if (shouldCancel()) return;
				command.CommandText = query.QueryText;
				using var dataReader = command.ExecuteReader();

				// Build a column-name -> ordinal map once.
				var columnOrdinalByName = new Dictionary<string, int>(dataReader.FieldCount);
				for (var i = 0; i < dataReader.FieldCount; i++)
					columnOrdinalByName[dataReader.GetName(i).ToLowerInvariant()] = i;

				// Resolve properties to column ordinals once.
				var properties = new List<(PropertyInfo Property, int Ordinal)>();
				foreach (var property in objectType.GetProperties())
				{
					if (property.GetCustomAttributes(false).Any(a => a is NotASystemFieldAttribute))
						continue;
					// Properties without a matching column keep the default value set by the
					// parameterless constructor.
					if (columnOrdinalByName.TryGetValue(property.Name.ToLowerInvariant(), out var ordinal))
						properties.Add((property, ordinal));
				}

				while (dataReader.Read())
				{
					if (shouldCancel()) return;

					var newObject = Activator.CreateInstance(objectType);

					foreach (var (propertyInfo, index) in properties)
					{
						var value = dataReader[index];
						if (value is DBNull)
						{
							propertyInfo.SetValue(newObject, null);
						}
						else if (propertyInfo.PropertyType == typeof(Oid))
						{
							// The cast needs the provider to return a boxed uint. Any other
							// numeric type fails the unbox and goes to the handler below.
							propertyInfo.SetValue(newObject, new Oid { Value = (uint)value });
						}
						else if (propertyInfo.PropertyType == typeof(Oid[]))
						{
							var array = (uint[])value;
							propertyInfo.SetValue(newObject, array.Select(o => new Oid { Value = o }).ToArray());
						}
						else
						{
							// Other values go through Convert.ChangeType, so the column value must
							// be convertible to the property's type.
							propertyInfo.SetValue(newObject, Convert.ChangeType(value, propertyInfo.PropertyType));
						}
					}

					objectCreated(newObject);
				}
			}
			catch (Exception e)
			{
				// Errors in executing the query or mapping rows are passed to the query's own
				// exception handler.
				query.HandleException(e);
			}
		}
		
		// This message is skipped when cancellation caused an early return, but it is still sent
		// after an exception that the handler absorbed.
		progressReporter($"Finished reading {Description}.");
	}
}

/*
 * Conversion carries an encoding conversion's name, schema, encodings, function and default flag.
 * CreateFromDump builds one from separate values and leaves Oid at 0, with Owner and Comment null.
 * Create copies the same fields, plus the oid and owner, from a catalog conversion row.
 */
using Catalogs;
using DatabaseObjects;

namespace DatabaseObjects.Postgres
{
   internal class Conversion
       : IConversion
   {
      public string Name {get;set;}
      public string SchemaName {get;set;}
      public uint Oid {get;set;} = 0;
      public string Comment {get;set;}

      public string Owner {get;set;}
      public string FromEncoding {get;set;}
      public string ToEncoding {get;set;}
      public string FromFunction {get;set;}
      public bool Default {get;set;}
   }

   public static class ConversionFactory
   {
      public static IConversion CreateFromDump(string name, string schemaName, string fromEncoding, string toEncoding, string fromFunction, bool isDefault)
      {
         return new Conversion()
         {
            Name = name,
            SchemaName = schemaName,
            FromEncoding = fromEncoding,
            ToEncoding = toEncoding,
            FromFunction = fromFunction,
            Default = isDefault
         };
      }

      public static IConversion Create(Catalogs.PgConversion pgConversion)
      {
         return new Conversion()
         {
            Name = pgConversion.ConName,
            Oid = pgConversion.Oid.Value,
            SchemaName = pgConversion.SchemaName,
            Owner = pgConversion.Owner,
            FromEncoding = pgConversion.ConForEncoding,
            ToEncoding = pgConversion.ConToEncoding,
            FromFunction = pgConversion.ConProc,
            Default = pgConversion.ConDefault
         };
      }
   }
}

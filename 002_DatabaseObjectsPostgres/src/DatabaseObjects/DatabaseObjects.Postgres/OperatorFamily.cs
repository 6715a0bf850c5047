/*
 * Model of an operator family, adding its owner and access method name.
 */
namespace DatabaseObjects.Postgres
{
    public class OperatorFamily : DatabaseObjectName, IOperatorFamily
    {
        public string Owner { get; set; }
        public string AccessMethod { get; set; }
    }
}

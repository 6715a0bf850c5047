/*
 * Lists the column storage strategies; Plain is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum StorageType
    {
        Plain,External,Extended,Main
    }
}

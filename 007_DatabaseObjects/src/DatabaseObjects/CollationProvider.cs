namespace DatabaseObjects {
    /// <summary>
    /// Lists the collation providers; DATABASE is the zero value and so the default.
    /// </summary>
    public enum CollationProvider {
        DATABASE,LIBC,ICU
    }
}

namespace DatabaseObjects {
    /// <summary>
    /// Lists the contexts in which a cast applies; Explicit is the zero value and so the default.
    /// </summary>
    public enum CastContext{
        Explicit,
        Assignment,
        Implicit,
    }
}

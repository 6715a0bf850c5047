namespace DatabaseObjects {
    /// <summary>
    /// Lists the ways a cast can be carried out; an unset value reads as Function.
    /// </summary>
    public enum CastMethod{
        Function,
        InOut,
        BinaryCoercible,
    }
}

namespace DatabaseObjects {
    /// <summary>
    /// Lists the modes of a function argument, each stored as a character code, so casting the char
    /// 'o' gives OUT and IN has the value 105; zero matches no member.
    /// </summary>
    public enum ArgMode {
        IN = 'i',
        OUT = 'o',
        INOUT = 'b',
        VARIADIC = 'v',
        TABLE = 't',
    }
}

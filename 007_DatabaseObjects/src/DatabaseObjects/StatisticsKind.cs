/*
 * Lists the extended statistics kinds; NDISTINCT is the zero value and so the default.
 */
namespace DatabaseObjects {
    public enum StatisticsKind {
        NDISTINCT,DEPENDENCIES,ALL
    }
}

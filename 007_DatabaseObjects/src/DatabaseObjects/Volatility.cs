/*
 * Lists the function volatility classes; Volatile is the zero value and so the default.
 */
namespace DatabaseObjects;
public enum Volatility {
    Volatile, Immutable, Stable 
}

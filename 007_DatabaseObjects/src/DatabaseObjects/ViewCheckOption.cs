/*
 * Lists the view check options; None is zero, so an unset value means no check.
 */
namespace DatabaseObjects;
public enum ViewCheckOption
{
    None, Cascaded, Local
}

/*
 * Enum with two themes, Generic and Vedgetables, valued 0 and 1.
 */
namespace PelveTix.PIM.Core.Data.Generators;

public enum NameTheme
{
    Generic,
    Vedgetables
}

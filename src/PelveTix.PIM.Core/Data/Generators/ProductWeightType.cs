/*
 * Enum of three weight classes, Light, Medium and Heavy, valued 0 to 2.
 */
namespace PelveTix.PIM.Core.Data.Generators;

public enum ProductWeightType
{
    Light,
    Medium,
    Heavy
}

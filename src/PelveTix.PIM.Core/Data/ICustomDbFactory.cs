/*
 * Declares a factory contract whose one method returns an IPIMStorage.
 */
namespace PelveTix.PIM.Core.Data
{
    public interface ICustomDbFactory
    {
        IPIMStorage Create();
    }
}

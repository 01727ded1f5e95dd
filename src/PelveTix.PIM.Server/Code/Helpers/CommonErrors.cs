/*
 * Keeps one shared message string for an id that is already taken.
 */
namespace PelveTix.PIM.Server.Code.Helpers
{
    public static class CommonErrors
    {
        public const string IdNotUnique = "Id is already in use";
    }
}

/*
 * Holds user-facing validation text, such as the message shown when an entity was changed
 * elsewhere.
 */
namespace PelveTix.PIM.Server.Code.Helpers
{
    public class ValidationMessages
    {
        public ValidationMessages()
        {
        }

        public static string EntityModifiedError = "This entity was modified elsewhere. Copy your edits and reload to get the latest version. Reloading will remove unsaved changes.";
    }
}

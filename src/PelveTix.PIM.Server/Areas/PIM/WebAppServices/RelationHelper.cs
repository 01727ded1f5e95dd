/*
 * Builds a parenthesized label from an entity name, appending the friendly id and name with a
 * comma only when each is non-empty.
 */
using System;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices
{
    public class RelationHelper
    {
        public static string CreateRelationName(string entityName, string friendlyId, string name)
        {
            string remaining = String.Empty;
            if (!String.IsNullOrEmpty(friendlyId))
            {
                remaining += ", " + friendlyId;
            }
            if (!String.IsNullOrEmpty(name))
            {
                remaining += ", " + name;
            }

            // For example, ("Order", "", "Bob") gives "(Order, Bob)".
            return "(" + entityName + remaining + ")";

        }
    }
}

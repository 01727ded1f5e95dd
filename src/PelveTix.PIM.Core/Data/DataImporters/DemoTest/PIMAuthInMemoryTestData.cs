/*
 * Supplies the users for in-memory sign-in: three admins, two bound to fixed test tenant ids and
 * one bound to the demo tenant id that SharedAuthTestDataHelper returns. GetUsers builds all three
 * through CreateAdmin, which gives each of them the same password constant and only the PIM admin
 * role.
 */
using PelveTix.PIM.Core.Definitions;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models.Auth.InMemory;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    /// <summary>
    /// The users that sign in when auth runs in memory: a PIM admin for each test tenant and for
    /// the demo tenant.
    /// </summary>
    public class PIMAuthInMemoryTestData : IAuthInMemoryTestData
    {
        /// <summary>
        /// Shared by every user that CreateAdmin builds, so one value signs in all three.
        /// </summary>
        public const string TestPassword = "pim-test";

        public List<AuthInMemoryUser> GetUsers()
        {
            return new List<AuthInMemoryUser>
            {
                CreateAdmin("vg.admin", "Vera", "Grower", "VGTEST_PelveTix_Tenant_VegetableGrower"),
                CreateAdmin("fg.admin", "Flora", "Grower", "FGTEST_PelveTix_Tenant_FlowerGrower"),
                CreateAdmin("demo.admin", "Demo", "Admin", SharedAuthTestDataHelper.GetTenant_Demo().TenantId)
            };
        }

        /// <summary>
        /// UserId is the user name itself and the email is built from it, so user names must be
        /// unique and must work as the local part of an address.
        /// </summary>
        private static AuthInMemoryUser CreateAdmin(string userName, string firstName, string lastName, string tenantId)
        {
            // The Roles entry is a collection initializer: it calls Add on the collection that
            // AuthInMemoryUser already holds instead of assigning a new one.
            return new AuthInMemoryUser
            {
                UserId = userName,
                UserName = userName,
                FirstName = firstName,
                LastName = lastName,
                Email = $"{userName}@example.com",
                TenantId = tenantId,
                Password = TestPassword,
                Roles = { PIMCoreAppConfigDefinition.AdminRole }
            };
        }
    }
}

/*
 * Reads users stored with a raw insert through Users, by ID and by name, and checks that an
 * updated quota reaches both the cached reads and the row. The user type stored in the row decides
 * whether GetUser returns a PersonUser or a CompanyUser.
 */
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class UsersTests
    {
        [Fact]
        public void GetUserReadsAStoredPersonOrCompany()
        {
            Database.StoreUser(1001, "alice");
            Database.StoreUser(1002, "acme", UserTypes.Company);

            PersonUser alice = Users.GetUser(1001, true) as PersonUser;
            Assert.NotNull(alice);
            Assert.Equal("alice", alice.UserName);
            // The value 1000 comes from the DatabaseQuota column that StoreUser inserts.
            Assert.Equal(1000, alice.DatabaseQuota);
            Assert.IsType<CompanyUser>(Users.GetUser(1002, true));
            // An ID with no row gives null.
            Assert.Null(Users.GetUser(1003, true));
        }

        [Fact]
        public void UpdateDatabaseQuotaUsedIsStored()
        {
            User user = Users.GetUser(Database.StoreUser(1004, "bob"), true);
            Users.GetUser("bob", true);
            user.DatabaseQuotaUsed = 250;
            Users.UpdateDatabaseQuotaUsed(user);

            Assert.Equal(250, Users.GetUser("bob", true).DatabaseQuotaUsed);

            // Reads the column directly to confirm that the value was written to the database, not
            // only to the cached user.
            Assert.Equal(250, System.Convert.ToInt32(Database.Scalar("select DatabaseQuotaUsed from spb_Users where UserID = 1004")));
        }
    }
}

/*
 * Checks the fixture's admin login. The stored community password reads back as 123456 when
 * fetched alone but is null in the list, a wrong password gives null, and a password containing &,
 * + and = still logs in.
 */
using Logical;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class LoginTests
    {
        private readonly ProgramFixture fx;

        public LoginTests(ProgramFixture fx) => this.fx = fx;

        [Fact]
        public void LoginKeepsCommunityWithDecryptedPassword()
        {
            Assert.Equal("1001", fx.XqInfo.xqId);
            Assert.Equal("123456", CommunityLogical.GetCommunity(fx.XqId).XqPwd);
            var list = CommunityLogical.GetCommunityList();
            Assert.Single(list);
            Assert.Null(list[0].XqPwd);
            Assert.Null(LoginLogical.LoginApi("admin", "wrong"));
            Assert.NotNull(LoginLogical.LoginApi("operator", "p&ss+w=rd"));
        }
    }
}

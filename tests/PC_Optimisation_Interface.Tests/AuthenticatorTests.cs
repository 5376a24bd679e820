using PC_Optimisation_Interface.Authentication;
using System.Threading.Tasks;
using Xunit;

namespace PC_Optimisation_Interface.Tests
{
    public class AuthenticatorTests
    {
        [Fact]
        public async Task TryLogin_WithoutALoginFunctionThatAcceptsThePassword_ReturnsNull()
        {
            UserAccount? account = await Authenticator.TryLogin("any password");

            Assert.Null(account);
        }
    }
}

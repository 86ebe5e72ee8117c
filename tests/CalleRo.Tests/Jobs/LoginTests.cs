using CalleRo.PCL.Pages;
using CalleRo.Tests.Suporte;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class LoginTests
    {
        [Fact]
        public void J01_SignInOpensTheHomeOfTheUsersModule()
        {
            AppTeste.Logar("rlapa", "rlapa123");

            Assert.IsType<InicioPage>(AppTeste.Topo());
        }
    }
}

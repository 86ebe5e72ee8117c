using System;
using System.Collections;
using System.Linq;
using System.Threading;
using CalleRo.Domain.Entidades.Auth;
using CalleRo.Domain.Entidades.Not_Mapped;
using CalleRo.PCL;
using CalleRo.PCL.Pages;
using CalleRo.Tests.Suporte;
using Xamarin.Forms;
using Xunit;

namespace CalleRo.Tests.Jobs
{
    public class AzureLoginTests
    {
        /// <summary>Login form on an empty device, the Azure list open and filled from the server.</summary>
        static ListView AbrirListaAzure(string email)
        {
            Environment.SetEnvironmentVariable("CALLERO_AZURE_EMAIL", email);
            AppTeste.DispositivoNovo();
            AppTeste.Iniciar();
            return TocarAzure();
        }

        /// <summary>Taps the Azure button of the login page on top and waits for the organisations from the server.</summary>
        internal static ListView TocarAzure()
        {
            AppTeste.Tela.Tocar("BtnLoginAzure");
            var lista = (ListView)AppTeste.Tela.Achar("LVItemSelected");
            // Polls up to 100 times at 50 ms, about five seconds in all. The count is read on the
            // UI loop because the list fills only after the server answers. A null source, or one
            // that is not an IList, counts as empty.
            for (var i = 0; i < 100 && AppTeste.Plataforma.Laco.Invocar(() => (lista.ItemsSource as IList)?.Count ?? 0) == 0; i++)
                Thread.Sleep(50);
            return lista;
        }

        [Fact]
        public void J02_PickingTheOrganisationSignsTheAzureUserIn()
        {
            var email = $"azure-{Guid.NewGuid():N}@demo.example";
            AbrirListaAzure(email);

            AppTeste.Tela.TocarLinha("LVItemSelected", 0);
            AppTeste.Aguardar();

            AppTeste.Ate<InicioPage>();
            Assert.IsType<InicioPage>(AppTeste.Topo());
            Assert.Equal(email, App.UsuarioLogado.UserName);
        }

        [Theory]
        [InlineData("chave-errada", "DEMO")]
        [InlineData("chave-demo", "OUTRO")]
        public void J02_KeyTheServerRefusesEndsInTheAzureError(string chave, string cliente)
        {
            var lista = AbrirListaAzure($"azure-{Guid.NewGuid():N}@demo.example");
            // The first organisation is altered on the UI loop before its row is tapped, so the
            // tap uses the changed key and client. Each InlineData pair changes only one of the
            // two.
            AppTeste.Plataforma.Laco.Invocar(() =>
            {
                var organizacao = (OAuthSettingsClient)((ListaGenerica)((IList)lista.ItemsSource)[0]).Data;
                organizacao.Chave = chave;
                organizacao.Cliente = cliente;
            });

            AppTeste.Tela.TocarLinha("LVItemSelected", 0);

            Assert.Equal("Erro ao tentar logar com Azure", AppTeste.Dialogo().Alerta.Message);
            AppTeste.Tela.Ok();
            AppTeste.Ate<LoginPage>();
            Assert.IsType<LoginPage>(AppTeste.Topo());
        }
    }
}

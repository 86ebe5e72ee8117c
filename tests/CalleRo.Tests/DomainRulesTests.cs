/*
 * Checks that a grid row's status icon follows its sync status: new or updated, sent and processed
 * each give their own image file name.
 */
using CalleRo.Domain.Entidades;
using CalleRo.Domain.Enums;
using Xunit;

namespace CalleRo.Tests
{
    public class DomainRulesTests
    {
        [Theory]
        [InlineData(StatusRegistro.NovoOuAtualizado, "novoregistro.png")]
        [InlineData(StatusRegistro.Enviado, "send.png")]
        [InlineData(StatusRegistro.Processado, "processed.png")]
        public void GridRowIconFollowsSyncStatus(StatusRegistro status, string icon)
        {
            Assert.Equal(icon, new LinhaGrid { StatusRegistro = (int)status }.IconeStatus);
        }
    }
}

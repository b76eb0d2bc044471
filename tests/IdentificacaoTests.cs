/*
 * Checks that the plugin, called through the host's IPluginSolucao interface, reports version 2
 * and its production and homologation URLs.
 */
using nfsecomum;
using plugins;
using Xunit;

public class IdentificacaoTests
{
    [Fact]
    public void VersaoERetornaURLsPelaInterfaceDoHospedeiro()
    {
        IPluginSolucao plugin = new plugin_futurize_202();
        // Initialized because ref arguments must be definitely assigned before the calls.
        string versao = "", producao = "", homologacao = "";

        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);

        Assert.Equal("2", versao);
        Assert.Equal("https://bicasmg.nfse-futurize.com.br/webservice/prod", producao);
        Assert.Equal("https://bicasmg.nfse-futurize.com.br/webservice/homo", homologacao);
    }
}

// Exemplo que faz a parte do programa hospedeiro: cria o plugin e o usa como IPluginSolucao, lê de um arquivo XML o
// pedido do hospedeiro (nfsetipos) para a operação escolhida, chama o plugin e imprime a resposta.
// Roda na pasta de saída, onde estão integrador_nfse.xml e amostras/.
using System;
using System.IO;
using System.Xml.Serialization;
using nfsecomum;
using plugins;

public class Exemplo
{
    private const string USO = "Uso: mono exemplo.exe <operacao> <pedido.xml> <url do servico>\n"
        + "  operacoes: ConsultarLoteRps, ConsultarNfseRps, ConsultarNfse";

    private static T Le<T>(string arquivo)
    {
        using (FileStream stream = File.OpenRead(arquivo))
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    public static int Main(string[] args)
    {
        IPluginSolucao plugin = new plugin_futurize_202();
        string versao = "", producao = "", homologacao = "", resposta = "";

        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);
        Console.WriteLine("Versao: " + versao);
        Console.WriteLine("URL de producao: " + producao);
        Console.WriteLine("URL de homologacao: " + homologacao);

        string operacao = args.Length == 3 ? args[0] : "";
        if (operacao == "ConsultarLoteRps")
            plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
        else if (operacao == "ConsultarNfseRps")
            plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
        else if (operacao == "ConsultarNfse")
            plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
        else
        {
            Console.WriteLine(USO);
            return 1;
        }

        Console.WriteLine("Resposta:");
        Console.WriteLine(resposta);
        return 0;
    }
}

// Exemplo que faz a parte do programa hospedeiro: cria o plugin e o usa como IPluginSolucao, lê de um arquivo XML o
// pedido do hospedeiro (nfsetipos) para a operação escolhida, chama o plugin e imprime a resposta; nas conversões,
// imprime o XML do provedor serializado como o plugin serializa seus pedidos.
// Roda na pasta de saída, onde estão integrador_nfse.xml e amostras/.
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using nfsecomum;
using plugins;

public class Exemplo
{
    private const string USO = "Uso: mono exemplo.exe <operacao> <pedido.xml> <url do servico>\n"
        + "  operacoes: ConsultarLoteRps, ConsultarNfseRps, ConsultarNfse\n"
        + "ou: mono exemplo.exe EnviarLoteRps|CancelarNfse <pedido.xml>\n"
        + "ou: mono exemplo.exe NumeroNfse <cnpj> <numero da NFS-e>";

    private static T Le<T>(string arquivo)
    {
        using (FileStream stream = File.OpenRead(arquivo))
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    private static string Serializa(object objeto)
    {
        MemoryStream stream = new MemoryStream();
        new XmlSerializer(objeto.GetType()).Serialize(stream, objeto);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    public static int Main(string[] args)
    {
        plugin_futurize_202 futurize = new plugin_futurize_202();
        IPluginSolucao plugin = futurize;
        string versao = "", producao = "", homologacao = "", resposta = "";

        plugin.Versao(ref versao);
        plugin.RetornaURLs(ref producao, ref homologacao);
        Console.WriteLine("Versao: " + versao);
        Console.WriteLine("URL de producao: " + producao);
        Console.WriteLine("URL de homologacao: " + homologacao);

        string operacao = args.Length > 0 ? args[0] : "";
        if (operacao == "ConsultarLoteRps" && args.Length == 3)
            plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], null, ref resposta);
        else if (operacao == "ConsultarNfseRps" && args.Length == 3)
            plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], null, ref resposta);
        else if (operacao == "ConsultarNfse" && args.Length == 3)
            plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), args[2], null, ref resposta);
        else if (operacao == "EnviarLoteRps" && args.Length == 2)
            resposta = Serializa(futurize.ConverteEnviarLoteRpsEnvio(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1])));
        else if (operacao == "CancelarNfse" && args.Length == 2)
            resposta = Serializa(futurize.ConverteCancelarNfseEnvio(Le<nfsetipos.BeltaroCancelarNfseEnvio>(args[1])));
        else if (operacao == "NumeroNfse" && args.Length == 3)
            resposta = plugin_futurize_202.VerificaNumeroNfseParam(args[1], args[2]);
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

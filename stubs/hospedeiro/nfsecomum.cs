// Substituto (stand-in) da biblioteca nfsecomum do programa hospedeiro: a interface pela qual ele chama o plugin.
using System.Security.Cryptography.X509Certificates;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void Versao(ref string versao);

        void RetornaURLs(ref string producao, ref string homologacao);

        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);

        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);

        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }
}

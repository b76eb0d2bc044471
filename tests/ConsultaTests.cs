/*
 * Runs plugin_futurize_202 through IPluginSolucao, as the host does, against ServicoNfse.
 * ServicoFixture starts that service on a free loopback port with notas.xml. xUnit creates one
 * fixture for the class, shares it across all its tests and disposes it afterwards, which stops
 * the listener. The lot test for CNPJ_CONTROLE first writes files under controle/, named
 * cnpj.protocol, listing RPS as number|series|type. notas.xml and controle/ are relative paths, so
 * they resolve against the working directory of the test run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using nfsecomum;
using nfsetipos;
using plugins;
using servico;
using Xunit;

/// <summary>O substituto do web service, com as notas de exemplo, numa porta livre do loopback.</summary>
public class ServicoFixture : IDisposable
{
    /// <summary>
    /// The URL ends in a slash, which HttpListener requires of a prefix.
    /// </summary>
    public readonly string Url;

    private readonly ServicoNfse servico;

    public ServicoFixture()
    {
        servico = Inicia("notas.xml", out Url);
    }

    public static ServicoNfse Inicia(string arquivoNotas, out string url)
    {
        // Port 0 lets the system pick a free port. The TcpListener is stopped before ServicoNfse
        // binds it, so only the number is kept.
        TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)livre.LocalEndpoint).Port + "/";
        livre.Stop();
        ServicoNfse servico = new ServicoNfse(url, arquivoNotas);
        // As a background thread, Atende cannot keep the test process alive. Para closes the
        // listener, GetContext then throws, and Atende returns.
        new Thread(servico.Atende) { IsBackground = true }.Start();
        return servico;
    }

    public void Dispose()
    {
        servico.Para();
    }
}

public class ConsultaTests : IClassFixture<ServicoFixture>
{
    private const string CNPJ_WEBSERVICE = "11222333000181";

    private const string CNPJ_CONTROLE = "22333444000155";

    private readonly IPluginSolucao plugin = new plugin_futurize_202();

    private readonly string url;

    public ConsultaTests(ServicoFixture servico)
    {
        url = servico.Url;
    }

    private static tcIdentificacaoPrestador Prestador(string cnpj)
    {
        // Sets Cnpj explicitly, because the enum default would send the number as <Cpf>.
        return new tcIdentificacaoPrestador { CpfCnpj = new tcCpfCnpj { Item = cnpj, ItemElementName = ItemChoiceType.Cnpj } };
    }

    /// <summary>
    /// Only the RPS number varies. Series A1 and type 1 stay fixed, so the service's key is
    /// number|A1|1.
    /// </summary>
    private static BeltaroConsultarNfseRpsEnvio PedidoRps(string numero)
    {
        return new BeltaroConsultarNfseRpsEnvio { ConsultarNfseRpsEnvio = new ConsultarNfseRpsEnvio {
            Prestador = Prestador(CNPJ_WEBSERVICE), IdentificacaoRps = new tcIdentificacaoRps { Numero = numero, Serie = "A1", Tipo = 1 } } };
    }

    private string ConsultaLote(string cnpj, string protocolo)
    {
        string resposta = "";
        plugin.BeltaroConsultarLoteRps(new BeltaroConsultarLoteRpsEnvio { ConsultarLoteRpsEnvio = new ConsultarLoteRpsEnvio {
            Prestador = Prestador(cnpj), Protocolo = protocolo } }, url, null, ref resposta);
        return resposta;
    }

    [Fact]
    public void PorRpsDevolveACompNfseDaNotaDoRps()
    {
        string resposta = "";
        plugin.BeltaroConsultarNfseRps(PedidoRps("202600000000002"), url, null, ref resposta);

        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><CompNfse><Nfse><InfNfse>"
            + "<Numero>202600000000102</Numero><CodigoVerificacao>E5F6G7H8</CodigoVerificacao><DataEmissao>2026-03-11T10:00:00</DataEmissao>", resposta);
        Assert.Contains("<IdentificacaoRps><Numero>202600000000002</Numero>", resposta);
    }

    [Fact]
    public void PorRpsInexistenteDevolveAsMensagensDoServico()
    {
        string resposta = "";
        plugin.BeltaroConsultarNfseRps(PedidoRps("202600000000003"), url, null, ref resposta);

        // The service sends E4 without Correcao, yet an empty Correcao is expected. The answer the
        // host gets is therefore rebuilt by the plugin, not copied from the service, and unlike a
        // found note it has no XML declaration.
        Assert.Equal("<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E4</Codigo>"
            + "<Mensagem>RPS não encontrado</Mensagem><Correcao></Correcao></MensagemRetorno>"
            + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>", resposta);
    }

    [Fact]
    public void PorRpsComRespostaIlegivelDevolveE99()
    {
        string notas = Path.GetTempFileName();
        // This note has only a number, the RPS and the prestador. The service matches it by RPS
        // and CNPJ and returns it, and the test expects the plugin to turn that answer into E99.
        File.WriteAllText(notas, "<notas xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><lote protocolo=\"1\"><CompNfse><Nfse><InfNfse><Numero>1</Numero>"
            + "<DeclaracaoPrestacaoServico><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>202600000000002</Numero><Serie>A1</Serie>"
            + "<Tipo>1</Tipo></IdentificacaoRps></Rps><Prestador><CpfCnpj><Cnpj>" + CNPJ_WEBSERVICE + "</Cnpj></CpfCnpj></Prestador>"
            + "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse></lote></notas>");
        string urlIncompleta;
        // Uses a separate service so that the shared fixture keeps serving the full notas.xml to
        // the other tests.
        ServicoNfse incompleto = ServicoFixture.Inicia(notas, out urlIncompleta);
        string resposta = "";
        try
        {
            plugin.BeltaroConsultarNfseRps(PedidoRps("202600000000002"), urlIncompleta, null, ref resposta);
        }
        finally
        {
            // The finally block stops the extra listener and deletes the temp file even when the
            // plugin call throws.
            incompleto.Para();
            File.Delete(notas);
        }

        Assert.StartsWith("<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno><Codigo>E99</Codigo>", resposta);
    }

    [Fact]
    public void LotePeloWebServiceDevolveARespostaDoServico()
    {
        string resposta = ConsultaLote(CNPJ_WEBSERVICE, "100200300");

        Assert.Contains("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>", resposta);
        Assert.Contains("<Numero>202600000000101</Numero>", resposta);
        Assert.Contains("<Numero>202600000000102</Numero>", resposta);
        // The service escapes the answer inside outputXML. The host is expected to receive real
        // markup, with no escaped "<" left.
        Assert.DoesNotContain("&lt;", resposta);
        // No lot of this prestador in the service has this protocol, so the service answers
        // Situacao 1 with E86.
        Assert.Contains("<Codigo>E86</Codigo>", ConsultaLote(CNPJ_WEBSERVICE, "500600700"));
    }

    [Fact]
    public void LotePeloArquivoDeControleConsultaORpsDoArquivo()
    {
        Directory.CreateDirectory("controle");
        // Each line lists an RPS as number|series|type, the same key that ServicoNfse.Rps builds.
        File.WriteAllText("controle/" + CNPJ_CONTROLE + ".500600700", "202600000000003|A1|1\n");
        File.WriteAllText("controle/" + CNPJ_CONTROLE + ".500600701", "202600000000004|A1|1\n");

        // Protocol 500600700 points the plugin to the file that lists RPS 202600000000003, and the
        // answer expected is a lot with Situacao 4 holding NFS-e 202600000000201.
        string resposta = ConsultaLote(CNPJ_CONTROLE, "500600700");
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
            + "<Situacao>4</Situacao><ListaNfse><CompNfse><Nfse><InfNfse><Numero>202600000000201</Numero>", resposta);
        Assert.EndsWith("</CompNfse></ListaNfse></ConsultarLoteRpsResposta>", resposta);

        // RPS 202600000000004 yields Situacao 3 with E4, unlike the service's own lot miss, which
        // answers Situacao 1 with E86.
        Assert.StartsWith("<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>"
            + "<MensagemRetorno><Codigo>E4</Codigo>", ConsultaLote(CNPJ_CONTROLE, "500600701"));
    }

    [Fact]
    public void FaixaDevolveAsNotasDoPrestadorNaFaixa()
    {
        string resposta = "";
        plugin.BeltaroConsultarNfse(new BeltaroConsultarNfseEnvio { ConsultarNfseFaixaEnvio = new ConsultarNfseFaixaEnvio {
            Prestador = Prestador(CNPJ_WEBSERVICE), Pagina = "1",
            Faixa = new ConsultarNfseFaixaEnvioFaixa { NumeroNfseInicial = "202600000000102", NumeroNfseFinal = "202600000000201" } } }, url, null, ref resposta);

        Assert.Contains("<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaNfse>", resposta);
        Assert.Contains("<Numero>202600000000102</Numero>", resposta);
        // 202600000000101 lies below NumeroNfseInicial.
        Assert.DoesNotContain("<Numero>202600000000101</Numero>", resposta);
        Assert.DoesNotContain("<Numero>202600000000201</Numero>", resposta);
    }

    [Fact]
    public void NumeroDoRpsSemQuinzeDigitosGanhaOAnoCorrente()
    {
        // The concrete type is needed because ConverteConsultarNfseRpsEnvio is not on
        // IPluginSolucao.
        plugin_futurize_202 plugin = new plugin_futurize_202();

        // A number shorter than 15 digits gets the current year in front and zero padding up to 15
        // digits. "42" gives the year followed by "00000000042" (4 + 11 = 15). A full 15-digit
        // number is kept as it is.
        Assert.Equal(DateTime.Now.Year + "00000000042", plugin.ConverteConsultarNfseRpsEnvio(PedidoRps("42")).IdentificacaoRps.Numero);
        Assert.Equal("123456789012345", plugin.ConverteConsultarNfseRpsEnvio(PedidoRps("123456789012345")).IdentificacaoRps.Numero);
    }
}

/*
 * Exercises plugin_futurize_202 by building request objects from the nfsetipos types, converting
 * them to the provider's types, and checking both the converted fields and the XML that
 * XmlSerializer writes for them. The helpers Cnpj, Rps and Serializa build the shared fixtures and
 * flatten the output into one string, so assertions can match exact runs of adjacent tags. The
 * last test checks the static NFS-e number rule directly, with no conversion.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using plugins;
using Xunit;
using Provedor = nfse_futurize_202;

public class ConversaoTests
{
    private readonly plugin_futurize_202 plugin = new plugin_futurize_202();

    /// <summary>
    /// Sets the choice discriminator to Cnpj so the serializer writes the value inside a Cnpj
    /// element, as the expected XML shows under CpfCnpj.
    /// </summary>
    private static nfsetipos.tcCpfCnpj Cnpj(string cnpj)
    {
        return new nfsetipos.tcCpfCnpj { Item = cnpj, ItemElementName = nfsetipos.ItemChoiceType.Cnpj };
    }

    /// <summary>O XML ABRASF do objeto, sem a indentação.</summary>
    private static string Serializa(object objeto)
    {
        MemoryStream stream = new MemoryStream();
        new XmlSerializer(objeto.GetType()).Serialize(stream, objeto);
        // Rewinds after writing; otherwise Load would start at the end of the stream and find no
        // root element.
        stream.Position = 0;
        XmlDocument xml = new XmlDocument();
        xml.Load(stream);
        // The root's OuterXml leaves out the XML declaration, and because whitespace is not
        // preserved on load, no indentation appears between tags.
        return xml.DocumentElement.OuterXml;
    }

    /// <summary>
    /// Builds one RPS with fixed values (service total 100, ISS 2 with ValorIssSpecified set,
    /// service municipality 3107109, issuer and taker CNPJs) and varies only the number, ISS
    /// exigibility, service country, taker UF, taker municipality and taker country.
    /// </summary>
    private static nfsetipos.tcDeclaracaoPrestacaoServico Rps(string numero, sbyte exigibilidade, string paisServico, string uf, int municipioTomador, int paisTomador)
    {
        return new nfsetipos.tcDeclaracaoPrestacaoServico { InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico {
            Rps = new nfsetipos.tcInfRps { Id = "rps" + numero, IdentificacaoRps = new nfsetipos.tcIdentificacaoRps { Numero = numero, Serie = "A1", Tipo = 1 }, Status = 1 },
            Servico = new nfsetipos.tcDadosServico { Valores = new nfsetipos.tcValoresDeclaracaoServico { ValorServicos = 100m, ValorIss = 2m, ValorIssSpecified = true },
                CodigoMunicipio = 3107109, CodigoPais = paisServico, ExigibilidadeISS = exigibilidade },
            Prestador = new nfsetipos.tcIdentificacaoPrestador { CpfCnpj = Cnpj("11222333000181") },
            Tomador = new nfsetipos.tcDadosTomador { IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador { CpfCnpj = Cnpj("33444555000166") },
                Endereco = new nfsetipos.tcEndereco { Uf = uf, CodigoMunicipio = municipioTomador, CodigoMunicipioSpecified = true, CodigoPais = paisTomador } } } };
    }

    [Fact]
    public void LoteRpsSegueAsRegrasDeIncidenciaEPais()
    {
        // The six complements are listed in the same order as the six RPS. The assertions expect
        // only the fourth complement's 2496 to appear as a service country, while the 9999 entries
        // on the first and fifth do not.
        nfsetipos.BeltaroEnviarLoteRpsEnvio lote = new nfsetipos.BeltaroEnviarLoteRpsEnvio {
            EnviarLoteRpsEnvio = new nfsetipos.EnviarLoteRpsEnvio { LoteRps = new nfsetipos.tcLoteRps {
                Id = "lote7", versao = "2.02", NumeroLote = "7", CpfCnpj = Cnpj("11222333000181"), QuantidadeRps = 6, ListaRps = new[] {
                    Rps("1", 1, null, "MG", 3106200, 0),
                    Rps("2", 6, null, "MG", 3106200, 0),
                    Rps("3", 7, null, "MG", 3106200, 0),
                    Rps("4", 4, null, "SP", 3550308, 2496),
                    Rps("5", 2, null, "ex", 9999999, 2496),
                    Rps("6", 4, "1058", "MG", 3106200, 0) } } },
            ComplementoServicos = new[] {
                new nfsetipos.tcComplementoServico { Servico = new nfsetipos.tcDadosServico { CodigoPais = "9999" } },
                new nfsetipos.tcComplementoServico { Servico = new nfsetipos.tcDadosServico() },
                new nfsetipos.tcComplementoServico { Servico = new nfsetipos.tcDadosServico() },
                new nfsetipos.tcComplementoServico { Servico = new nfsetipos.tcDadosServico { CodigoPais = "2496" } },
                new nfsetipos.tcComplementoServico { Servico = new nfsetipos.tcDadosServico { CodigoPais = "9999" } },
                new nfsetipos.tcComplementoServico { Servico = new nfsetipos.tcDadosServico() } } };

        Provedor.EnviarLoteRpsEnvio envio = plugin.ConverteEnviarLoteRpsEnvio(lote);

        Provedor.tcDeclaracaoPrestacaoServico[] lista = envio.LoteRps.ListaRps;
        Assert.Equal(6, lista.Length);
        // Expected per RPS: exigibility 1, 6 and 7 take the service municipality as incidence
        // while 4 and 2 do not; the sixth RPS keeps its own service country 1058; a taker country
        // of 0 is expected as 1058, and 2496 stays 2496.
        bool[] incidencia = { true, true, true, false, false, false };
        string[] paisServico = { null, null, null, "2496", null, "1058" };
        string[] paisTomador = { "1058", "1058", "1058", "2496", "2496", "1058" };
        for (int i = 0; i < lista.Length; i++)
        {
            Provedor.tcInfDeclaracaoPrestacaoServico inf = lista[i].InfDeclaracaoPrestacaoServico;
            Assert.Equal((i + 1).ToString(), inf.Rps.IdentificacaoRps.Numero);
            Assert.Equal(incidencia[i], inf.Servico.MunicipioIncidenciaSpecified);
            // When incidence is not flagged, the municipality is expected to stay at its default
            // of 0.
            Assert.Equal(incidencia[i] ? 3107109 : 0, inf.Servico.MunicipioIncidencia);
            Assert.Equal(paisServico[i], inf.Servico.CodigoPais);
            Assert.Equal(paisTomador[i], inf.Tomador.Endereco.CodigoPais);
        }

        string xml = Serializa(envio);
        // Checks the ABRASF namespace, the Id and versao attributes, and the element order of the
        // lot header and first RPS as one contiguous string.
        Assert.Contains("xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><LoteRps Id=\"lote7\" versao=\"2.02\"><NumeroLote>7</NumeroLote>"
            + "<CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><QuantidadeRps>6</QuantidadeRps><ListaRps><Rps><InfDeclaracaoPrestacaoServico>"
            + "<Rps Id=\"rps1\"><IdentificacaoRps><Numero>1</Numero><Serie>A1</Serie><Tipo>1</Tipo></IdentificacaoRps>", xml);
        // The decimals 100m and 2m serialize as 100 and 2, and ValorIss appears, in line with the
        // ValorIssSpecified flag set in the fixture.
        Assert.Contains("<Valores><ValorServicos>100</ValorServicos><ValorIss>2</ValorIss></Valores>", xml);
    }

    [Fact]
    public void CancelamentoLevaANotaEOCodigo()
    {
        nfsetipos.BeltaroCancelarNfseEnvio pedido = new nfsetipos.BeltaroCancelarNfseEnvio { CancelarNfseEnvio = new nfsetipos.CancelarNfseEnvio {
            Pedido = new nfsetipos.tcPedidoCancelamento { InfPedidoCancelamento = new nfsetipos.tcInfPedidoCancelamento { Id = "c101", CodigoCancelamento = 2,
                IdentificacaoNfse = new nfsetipos.tcIdentificacaoNfse { Numero = "202600000000101", CpfCnpj = Cnpj("11222333000181"),
                    InscricaoMunicipal = "12345", CodigoMunicipio = 3107109 } } } } };

        string xml = Serializa(plugin.ConverteCancelarNfseEnvio(pedido));

        // The expected string ends at the closing CancelarNfseEnvio tag, so nothing may follow the
        // request, and CodigoCancelamento must come after IdentificacaoNfse.
        Assert.Contains("xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Pedido><InfPedidoCancelamento Id=\"c101\"><IdentificacaoNfse><Numero>202600000000101</Numero>"
            + "<CpfCnpj><Cnpj>11222333000181</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3107109</CodigoMunicipio>"
            + "</IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido></CancelarNfseEnvio>", xml);
    }

    [Fact]
    public void NumeroDaNfseConformeAConfiguracaoDaEmpresa()
    {
        // By issuer CNPJ: for the first, the number passes unchanged. For the second,
        // 202600000000101 becomes 101, 00042 becomes 42, and the non-numeric 12A is returned as
        // is. For the third, 0007 becomes 7.
        Assert.Equal("202600000000201", plugin_futurize_202.VerificaNumeroNfseParam("22333444000155", "202600000000201"));
        Assert.Equal("101", plugin_futurize_202.VerificaNumeroNfseParam("11222333000181", "202600000000101"));
        Assert.Equal("42", plugin_futurize_202.VerificaNumeroNfseParam("11222333000181", "00042"));
        Assert.Equal("12A", plugin_futurize_202.VerificaNumeroNfseParam("11222333000181", "12A"));
        Assert.Equal("7", plugin_futurize_202.VerificaNumeroNfseParam("99888777000166", "0007"));
    }
}

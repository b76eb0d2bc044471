// Classes do provedor no padrão ABRASF 2.02 (esquema nfse.xsd, namespace http://www.abrasf.org.br/nfse.xsd) que o
// plugin_futurize_202 preenche, serializa e lê: nomes e ordem dos elementos do esquema, só os que o plugin usa.
using System;
using System.Xml.Serialization;

namespace nfse_futurize_202
{
    /// <summary>
    /// ItemChoiceType: tcCpfCnpj.ItemElementName uses this selector to choose the element for the
    /// number. Cpf writes &lt;Cpf&gt; and Cnpj writes &lt;Cnpj&gt;. When reading, XmlSerializer
    /// sets it from the element it finds. The member names must stay equal to the XmlElement names
    /// in tcCpfCnpj, because the serializer pairs them by name.
    /// </summary>
    public enum ItemChoiceType { Cpf, Cnpj }

    /// <summary>
    /// EnviarLoteRpsResposta.ItemsElementName uses these element names, one per entry of Items. As
    /// with ItemChoiceType, each member name must match an XmlElement name on Items.
    /// </summary>
    public enum ItemsChoiceType3 { NumeroLote, DataRecebimento, Protocolo, ListaMensagemRetorno }

    /// <summary>
    /// Holds a CPF or a CNPJ as one element, chosen by ItemElementName. The first enum member is
    /// the default, so a filler that sets only Item gets &lt;Cpf&gt;, even for a 14-digit CNPJ.
    /// </summary>
    public class tcCpfCnpj
    {
        /// <summary>
        /// The digits are written unchanged under the chosen name. For example, Item
        /// "11222333000181" with ItemElementName Cnpj gives
        /// &lt;Cnpj&gt;11222333000181&lt;/Cnpj&gt;.
        /// </summary>
        [XmlElement("Cpf", typeof(string)), XmlElement("Cnpj", typeof(string)), XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// XmlIgnore keeps the selector itself out of the XML. XmlChoiceIdentifier still reads it
        /// when writing and sets it when reading.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    public class tcEndereco
    {
        /// <summary>
        /// Declaration order is the element order XmlSerializer writes, so moving a field here
        /// moves its element in the XML sent to the provider.
        /// </summary>
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        /// <summary>
        /// XmlSerializer writes CodigoMunicipio only when this is true, and it sets this to true
        /// when the element is read. Leaving it false with a code filled in drops the code from the
        /// XML. Without this flag, an unset code would go out as
        /// &lt;CodigoMunicipio&gt;0&lt;/CodigoMunicipio&gt;.
        /// </summary>
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        public string CodigoPais;
        public string Cep;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        /// <summary>
        /// A value-type field without a Specified flag, so it is always written; 0 goes out as
        /// &lt;Tipo&gt;0&lt;/Tipo&gt;.
        /// </summary>
        public sbyte Tipo;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    /// <summary>
    /// ValorServicos has no flag and is always written, even as 0. Each of the other eleven amounts
    /// is written only when its own Specified flag is true. An amount set to a value but left with
    /// a false flag vanishes from the XML.
    /// </summary>
    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        /// <summary>
        /// Decimals are written in invariant format with no rounding. For example, 2.5m gives
        /// &lt;Aliquota&gt;2.5&lt;/Aliquota&gt; and 0.025m gives 0.025.
        /// </summary>
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    /// <summary>
    /// ValorLiquidoNfse is always written. BaseCalculo, Aliquota and ValorIss appear only with
    /// their flags.
    /// </summary>
    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        [XmlIgnore]
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal ValorLiquidoNfse;
    }

    /// <summary>
    /// IssRetido, ExigibilidadeISS and CodigoMunicipio have no flag, so they are always written,
    /// zero included. ResponsavelRetencao, CodigoCnae and MunicipioIncidencia appear only with
    /// their flags. String fields left null are omitted.
    /// </summary>
    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public sbyte IssRetido;
        public sbyte ResponsavelRetencao;
        [XmlIgnore]
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public sbyte ExigibilidadeISS;
        public int MunicipioIncidencia;
        [XmlIgnore]
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    /// <summary>
    /// Id is an attribute of the InfRps element, not a child element, so its place among the fields
    /// does not change element order.
    /// </summary>
    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// DataType date writes only yyyy-MM-dd. Any time of day in DataEmissao is dropped on
        /// writing, and it reads back as midnight.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime DataEmissao;
        public sbyte Status;
        /// <summary>
        /// Left null, this writes no RpsSubstituido element.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
        [XmlAttribute]
        public string Id;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        /// <summary>
        /// Like DataEmissao in tcInfRps, only the date part is written.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        /// <summary>
        /// A null object member is omitted, so Intermediario and ConstrucaoCivil leave no element
        /// while they stay null.
        /// </summary>
        public object Intermediario;
        public object ConstrucaoCivil;
        /// <summary>
        /// Written only with its flag. OptanteSimplesNacional and IncentivoFiscal below have no
        /// flag and are always written.
        /// </summary>
        public sbyte RegimeEspecialTributacao;
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivoFiscal;
        [XmlAttribute]
        public string Id;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcLoteRps
    {
        public string NumeroLote;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Nothing here ties QuantidadeRps to ListaRps.Length. The number written is whatever the
        /// filler assigned.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Written as one &lt;ListaRps&gt; wrapper with one &lt;Rps&gt; child per array entry. A
        /// null array leaves ListaRps out.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcDeclaracaoPrestacaoServico[] ListaRps;
        [XmlAttribute]
        public string Id;
        /// <summary>
        /// The attribute name comes from the member name as is, so it goes out lower case as
        /// versao.
        /// </summary>
        [XmlAttribute]
        public string versao;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// Always written, so an unset code appears as 0.
        /// </summary>
        public int CodigoMunicipio;
    }

    public class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public sbyte CodigoCancelamento;
        /// <summary>
        /// CodigoCancelamento is written only when this is true. When false, the pedido carries no
        /// cancellation code.
        /// </summary>
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
        [XmlAttribute]
        public string Id;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    /// <summary>
    /// This lot variant carries the RPS identification in place of Correcao.
    /// </summary>
    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    public class tcInfNfse
    {
        public string Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// With no DataType, this is written and read as a full date-time, unlike the date-only
        /// fields of the declaration.
        /// </summary>
        public DateTime DataEmissao;
        public string NfseSubstituida;
        public string OutrasInformacoes;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        [XmlIgnore]
        public bool ValorCreditoSpecified;
        /// <summary>
        /// In the provider's layout, the address sits inside a PrestadorServico element, as its
        /// Endereco child.
        /// </summary>
        public tcDadosPrestador PrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
        [XmlAttribute]
        public string Id;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ListaMensagemRetorno
    {
        /// <summary>
        /// XmlElement on an array writes each entry as a MensagemRetorno directly under the root,
        /// with no extra wrapper element.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ListaMensagemRetornoLote
    {
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class EnviarLoteRpsResposta
    {
        /// <summary>
        /// Entry i of Items is written under the name at index i of ItemsElementName, so both
        /// arrays need the same length and order. For example, Items {"12", "98765"} with
        /// {NumeroLote, Protocolo} gives
        /// &lt;NumeroLote&gt;12&lt;/NumeroLote&gt;&lt;Protocolo&gt;98765&lt;/Protocolo&gt;.
        /// DataRecebimento entries are DateTime and ListaMensagemRetorno entries are
        /// ListaMensagemRetorno objects.
        /// </summary>
        [XmlElement("NumeroLote", typeof(string)), XmlElement("DataRecebimento", typeof(DateTime)), XmlElement("Protocolo", typeof(string))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno)), XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        [XmlElement("ItemsElementName"), XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class GerarNfseEnvio
    {
        public tcDeclaracaoPrestacaoServico Rps;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        /// <summary>
        /// The NFS-e numbers are kept as strings, so leading zeros and digits go out exactly as
        /// given.
        /// </summary>
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        public string Pagina;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd", IsNullable = false)]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }
}

 /*
  * Connects the host's generic NFS-e request types (nfsetipos) to one provider's 2.02 web service.
  * Each public Beltaro operation follows the same path: a Converte method maps the host request
  * onto the provider's serializable types, XmlSerializer turns the result into XML, and Transmite
  * wraps that XML in a SOAP envelope and posts it. The raw reply is then unescaped and, for the
  * by-RPS query, rebuilt into the response shape the host expects. When the configurator flag
  * "gerarNFSe" is "sim", a lot query is answered through a by-RPS query driven by a local control
  * file. Static helpers normalise NFS-e numbers using a per-CNPJ flag read from
  * integrador_nfse.xml.
  */
 using System;
using System.Text;

using nfsecomum;
using Funcoes;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using nfse_futurize_202;
using System.Xml;
using System.Web.Services.Protocols;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;

namespace plugins
{
    /// <summary>
    /// 
    ///  DOCUMENTAÇÃO ABRASF  http://www.nfse.gov.br/site/legislacao/documentacao-das-versoes-anteriores.html
    /// 
    /// </summary>

    public class plugin_futurize_202 : IPluginSolucao
    {

        /// <summary>
        /// Version string the host reads through Versao. It is kept apart from VERSAO, which only
        /// decorates log lines.
        /// </summary>
        private const String VERSAONOVA = "2";

        /// <summary>
        /// Appended to the first log line of each operation so a log shows which plugin build
        /// handled a request.
        /// </summary>
        private const String VERSAO = "v2 20/05/2024";

        /// <summary>
        /// Fixed message header placed inside the nfseCabecMsg CDATA section of every envelope. The
        /// header states 2.02 as both the attribute and the data version, whatever operation is
        /// being sent.
        /// </summary>
        private const String CABECALHO = "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.02\"><versaoDados>2.02</versaoDados></cabecalho>";

        /// <summary>
        /// Instance state written only by ConverteEnviarLoteRpsResposta, which stores the last
        /// Protocolo item it converts. Its value therefore depends on which response was converted
        /// last on this instance.
        /// </summary>
        private string protocolo;

        /// <summary>
        /// Hands back VERSAONOVA through the ref argument and ignores whatever value the caller
        /// passed in.
        /// </summary>
        public void Versao(ref string versao)
        {
            versao = VERSAONOVA;
        }

        /// <summary>
        /// Overwrites both ref arguments with fixed endpoints, production first and test second.
        /// Nothing here reads configuration, so changing an endpoint means changing these literals.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            //
            // Retorna as URLs de Produção e Homologação , respectivamente .
            //

            producao = "https://bicasmg.nfse-futurize.com.br/webservice/prod";
            homologacao = "https://bicasmg.nfse-futurize.com.br/webservice/homo";
        }

        #region funcoes específicas TINUS
        /// <summary>
        /// Has the signature of a RemoteCertificateValidationCallback. It logs the server
        /// certificate's name and accepts the certificate only when the TLS layer reported no
        /// policy errors at all.
        /// </summary>
        private static bool ValidaCertificado(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());

            return sslPolicyErrors == SslPolicyErrors.None;
        }

        #endregion


        /// <summary>
        /// Cada provedor DEVERÁ POSSUIR SEU METODO.
        /// 
        /// Este metodo recebe a finalização de importação : ConsultarLoteRpsEnvio para após ser tratada 
        /// ser enviada ao provedor com sua precificação própria.
        /// </summary>
        /// <param name="envio"></param>
        /// <param name="url"></param>
        /// <param name="certificado"></param>
        /// <param name="resposta"></param>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            // Marks the start of a lot query in the log, with the build label.
            Log.WriteLine("plugin_futurize_202 BeltaroConsultarLoteRps " + VERSAO);

            // The flag is looked up by the provider's CNPJ or CPF, then trimmed and compared
            // case-insensitively, so " Sim " selects this branch. Any other value, including
            // empty, sends a real ConsultarLoteRps request in the else branch.
            if (FunGenericas.BuscaComplementosConfigurador(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "gerarNFSe").Trim().ToLower().Equals("sim"))
            {
                // The control folder is relative to the process working directory. Creating the
                // folder does not create the file, so a missing control file still makes the
                // StreamReader constructor throw, and that exception leaves this method.
                if (!Directory.Exists("controle")) Directory.CreateDirectory("controle");
                // Control file name is the provider document, a dot, then the protocol, for
                // example "11222333000144.987" for protocol 987.
                string sNomArq = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item + "." + envio.ConsultarLoteRpsEnvio.Protocolo;
                var file = new System.IO.StreamReader("controle\\" + sNomArq);
                #region busca informações do arquivo de controle
                // Only the first line is read. It must hold pipe-separated fields in the order
                // number, series, type, for example "15|A|1". An empty file yields null here, and
                // the Split below then throws.
                string sLinha = file.ReadLine();
                file.Close();
                string[] sValores = sLinha.Split('|');
                #endregion
                // Builds a by-RPS query that reuses the lot query's environment, credentials and
                // provider, so the provider's reply is fetched with the same identity as the
                // original call.
                nfsetipos.BeltaroConsultarNfseRpsEnvio envioConsultar = new nfsetipos.BeltaroConsultarNfseRpsEnvio();
                envioConsultar.ConsultarNfseRpsEnvio = new nfsetipos.ConsultarNfseRpsEnvio();
                envioConsultar.ConsultarNfseRpsEnvio.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                envioConsultar.Ambiente = envio.Ambiente;
                envioConsultar.Credenciais = envio.Credenciais;
                envioConsultar.ConsultarNfseRpsEnvio.Prestador = envio.ConsultarLoteRpsEnvio.Prestador;
                // With the line "15|A|1" the query gets Numero "15", Serie "A" and Tipo 1. Number
                // and series are trimmed before use.
                envioConsultar.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = sValores[0].Trim();
                envioConsultar.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie = sValores[1].Trim();
                // sbyte.Parse accepts surrounding spaces but throws on text outside -128..127 or
                // on non-numeric text. A line with fewer than three fields throws
                // IndexOutOfRangeException one step earlier.
                envioConsultar.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo = sbyte.Parse(sValores[2]);
                // resposta is filled by the by-RPS method and then reshaped below. That method
                // already returns either a CompNfse wrapper or a ListaMensagemRetorno wrapper.
                this.BeltaroConsultarNfseRps(envioConsultar, url, certificado, ref resposta);
                // Renames the root element, both opening and closing tags, so the caller receives
                // a document shaped like a lot-query answer.
                string sRetorno = resposta.Replace("ConsultarNfseRpsResposta", "ConsultarLoteRpsResposta");
                // Any error list marks the lot with Situacao 3, placed just before the list.
                if (sRetorno.Contains("ListaMensagemRetorno"))
                {
                    sRetorno = sRetorno.Replace("<ListaMensagemRetorno>", "<Situacao>3</Situacao><ListaMensagemRetorno>");
                }
                else
                {
                    // Without errors the lot gets Situacao 4, and the CompNfse is wrapped in
                    // ListaNfse. Replace acts on every occurrence, and the by-RPS path emits one
                    // CompNfse, so exactly one ListaNfse is opened.
                    sRetorno = sRetorno.Replace("<CompNfse>", "<Situacao>4</Situacao><ListaNfse><CompNfse>");
                    // Closes the ListaNfse opened above. This depends on the root having already
                    // been renamed to ConsultarLoteRpsResposta.
                    sRetorno = sRetorno.Replace("</ConsultarLoteRpsResposta>", "</ListaNfse></ConsultarLoteRpsResposta>");
                }
                resposta = sRetorno;
            }
            else
            {
                // Normal path: a real lot query that sends only the provider identity and the
                // protocol.
                var consultarLoteRpsEnvio = ConverteConsultarLoteRpsEnvio(envio);
                // 512000 is only the initial capacity. A MemoryStream grows when the serialized
                // document is larger.
                System.IO.Stream stream = new MemoryStream(512000);
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ConsultarLoteRpsEnvio));
                xmlSerializer.Serialize(stream, consultarLoteRpsEnvio);
                // The stream must be rewound after Serialize, otherwise the Read below starts at
                // the end and copies nothing.
                stream.Seek(0, SeekOrigin.Begin);
                // The whole serialized buffer is copied out and decoded as UTF-8 to get the
                // payload string for the envelope.
                byte[] xmlData = new byte[stream.Length];
                stream.Read(xmlData, 0, (int)stream.Length);
                string xml = System.Text.Encoding.UTF8.GetString(xmlData);

                Log.WriteLine("ENVIO convertido\r\n" + xml);

                FunGenericas.CriaXmlDocument(xml);


                // The operation name selects both the SOAPAction header and the Request element in
                // Transmite. Exceptions from the HTTP call are not caught here.
                string sRetorno = this.Transmite(url, certificado, "ConsultarLoteRps", xml);
                // The provider returns its payload escaped inside the SOAP body. Only &lt; and
                // &gt; are turned back, and other entities such as &amp; stay as sent.
                sRetorno = sRetorno.Replace("&lt;", "<");
                sRetorno = sRetorno.Replace("&gt;", ">");

                Log.WriteLine("RESPOSTA\r\n" + sRetorno);
                resposta = sRetorno;
            }

        }

        /// <summary>
        /// Queries one NFS-e by its RPS identity and always leaves resposta as a
        /// ConsultarNfseRpsResposta document. That document is either a rebuilt CompNfse, a list of
        /// provider messages, or an E99 message when processing the reply fails. Failures inside
        /// Transmite are outside the try block and propagate to the caller. BeltaroConsultarLoteRps
        /// also calls this method on the control-file path.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_futurize_202 BeltaroConsultarNfseRps " + VERSAO);

            // The converter turns any RPS number that is not 15 characters long into the
            // year-prefixed 15-character form before it is sent.
            var consultarNfseRpsEnvio = ConverteConsultarNfseRpsEnvio(envio);
            System.IO.Stream stream = new MemoryStream(512000);
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ConsultarNfseRpsEnvio));
            xmlSerializer.Serialize(stream, consultarNfseRpsEnvio);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] xmlData = new byte[stream.Length];
            stream.Read(xmlData, 0, (int)stream.Length);
            string xml = System.Text.Encoding.UTF8.GetString(xmlData);

            Log.WriteLine("ENVIO convertido\r\n" + xml);

            FunGenericas.CriaXmlDocument(xml);

            // The envelope element becomes ConsultarNfsePorRpsRequest.
            string sRetorno = this.Transmite(url, certificado, "ConsultarNfsePorRps", xml);

            Log.WriteLine("RESPOSTA\r\n" + sRetorno);

            // Unescapes only when escaped brackets are present. A reply that already holds literal
            // XML passes through unchanged.
            if (sRetorno.Contains("&lt;") || sRetorno.Contains("&gt;"))
            {
                sRetorno = sRetorno.Replace("&lt;", "<").Replace("&gt;", ">");
            }

            try
            {
                // Cuts away the SOAP wrapper before the response element. If the element is
                // absent, IndexOf returns -1 and Substring throws, which the catch below turns
                // into an E99 message.
                int nIndex = sRetorno.IndexOf("<ConsultarNfseRpsResposta");
                sRetorno = sRetorno.Substring(nIndex);
                // 27 is the length of "</ConsultarNfseRpsResposta>", so the cut keeps the closing
                // tag and drops the envelope that follows it. If the tag is missing, LastIndexOf
                // gives -1 and only the first 26 characters remain. LoadXml then fails and the
                // reply becomes E99.
                int ultimo = sRetorno.LastIndexOf("</ConsultarNfseRpsResposta>") + 27;
                sRetorno = sRetorno.Substring(0, ultimo);


                Log.WriteLine("RESPOSTA TRATADA\r\n" + sRetorno);

                XmlDocument docResult = new XmlDocument();
                docResult.LoadXml(sRetorno);

                // The wildcard namespace matches Numero in any namespace and at any depth. The
                // presence of even one such element is taken as proof that a note was returned.
                XmlNodeList numeroList = docResult.GetElementsByTagName("Numero", "*");

                if (numeroList != null && numeroList.Count > 0)
                {
                    // Rebuilds a minimal CompNfse from the trimmed reply. Any element
                    // MontaCompNfse needs that is missing raises an exception, which the catch
                    // turns into E99.
                    string gerarCompNfse = MontaCompNfse(sRetorno, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item);
                    // The success answer carries an XML declaration and the default namespace,
                    // unlike the error answers built below.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" + gerarCompNfse + "</ConsultarNfseRpsResposta>";
                }
                else
                {
                    // Each MensagemRetorno is read by child position: first child as Codigo,
                    // second as Mensagem, optional third as Correcao. Each value is escaped before
                    // it goes into the XML. If the first two children are missing, accessing them
                    // throws and the catch answers E99. If there are no messages, the result is an
                    // empty ListaMensagemRetorno.
                    XmlNodeList mensagemErro = docResult.GetElementsByTagName("MensagemRetorno", "*");
                    string erro = "";
                    foreach (XmlNode item in mensagemErro)
                    {
                        erro = erro + "<MensagemRetorno><Codigo>" + System.Security.SecurityElement.Escape(item.ChildNodes.Item(0).InnerText)
                        + "</Codigo><Mensagem>" + System.Security.SecurityElement.Escape(item.ChildNodes.Item(1).InnerText) + "</Mensagem><Correcao>"
                        + (item.ChildNodes.Item(2) != null ? System.Security.SecurityElement.Escape(item.ChildNodes.Item(2).InnerText) : "") + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">"
                    + "<ListaMensagemRetorno>" + erro + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
                }
            }
            catch (Exception e)
            {
                // Any exception from trimming, parsing or rebuilding is reported to the caller as
                // message E99. The escaped exception text goes into Correcao, so the host always
                // receives well-formed XML on this path.
                Log.WriteLine("Nota com erro 2: catch");
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>"
                + "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin</Mensagem><Correcao>"
                + System.Security.SecurityElement.Escape(e.ToString()) + "</Correcao></MensagemRetorno>"
                + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";
            }

        }

        /// <summary>
        /// Queries NFS-e by number range and page. The reply is only unescaped and passed on, with
        /// no reshaping and no exception handling.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_futurize_202 BeltaroConsultarNfse " + VERSAO);

            var consultarNfseEnvio = ConverteConsultarNfseEnvio(envio);
            System.IO.Stream stream = new MemoryStream(512000);
            // The serializer is bound to the range-query type, which matches what
            // ConverteConsultarNfseEnvio returns.
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(ConsultarNfseFaixaEnvio));
            xmlSerializer.Serialize(stream, consultarNfseEnvio);
            stream.Seek(0, SeekOrigin.Begin);
            byte[] xmlData = new byte[stream.Length];
            stream.Read(xmlData, 0, (int)stream.Length);
            string xml = System.Text.Encoding.UTF8.GetString(xmlData);

            Log.WriteLine("ENVIO convertido\r\n" + xml);

            FunGenericas.CriaXmlDocument(xml);

            // The envelope element becomes ConsultarNfsePorFaixaRequest.
            string sRetorno = this.Transmite(url, certificado, "ConsultarNfsePorFaixa", xml);
            sRetorno = sRetorno.Replace("&lt;", "<");
            sRetorno = sRetorno.Replace("&gt;", ">");

            Log.WriteLine("RESPOSTA\r\n" + sRetorno);
            resposta = sRetorno;
        }

        /// <summary>
        /// Posts one synchronous SOAP 1.1 request and returns the response body as text. Network
        /// failures and HTTP error statuses surface as exceptions from GetRequestStream or
        /// GetResponse, because nothing here catches them.
        /// </summary>
        private String Transmite(string url, X509Certificate2 certificado, string operacao, string xml)
        {
            // ServicePointManager settings are process-wide, so these two lines also affect every
            // other request the host makes. Disabling Expect100Continue sends the body at once
            // instead of waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);

            // The client certificate is attached only when the URL starts with https, compared in
            // lower case. Plain http requests go out without one.
            if (url.ToLower().StartsWith("https"))
            {
                httpRequest.ClientCertificates.Add(certificado);
            }

            httpRequest.Method = "POST";
            httpRequest.ContentType = "text/xml;charset=UTF-8";

            // SOAPAction is the service namespace followed by the operation name, for example the
            // namespace plus "ConsultarLoteRps".
            String soapAction = "http://nfse.abrasf.org.br/" + operacao;

            httpRequest.Headers.Add("SOAPAction", soapAction);

            // Header and payload each sit inside their own CDATA section, so the inner XML travels
            // as text and is not parsed as part of the envelope. The payload must not contain
            // "]]>", because that sequence ends the section.
            string sSoap =
                 "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:nfse=\"http://nfse.abrasf.org.br\"><soapenv:Header/><soapenv:Body><nfse:"
                + operacao + "Request><nfseCabecMsg><![CDATA[" + CABECALHO + "]]></nfseCabecMsg><nfseDadosMsg><![CDATA["
                + xml + "]]></nfseDadosMsg></nfse:" + operacao + "Request></soapenv:Body></soapenv:Envelope>";

            Log.WriteLine("Soap:\r\n " + sSoap);

            // ContentLength must be the encoded byte count, not the string length. Accented
            // characters take more than one byte in UTF-8, so the two can differ.
            UTF8Encoding encoding = new UTF8Encoding();

            Byte[] bytes = encoding.GetBytes(sSoap);

            httpRequest.ContentLength = bytes.Length;

            // The body is written and its stream closed before GetResponse. The request is only
            // completed once that stream is closed.
            Stream stream = httpRequest.GetRequestStream();

            stream.Write(bytes, 0, bytes.Length);

            stream.Close();

            WebResponse webResponse = httpRequest.GetResponse();

            // StreamReader detects a byte order mark and otherwise reads the body as UTF-8.
            StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());

            string sRetorno = streamReader.ReadToEnd();

            streamReader.Close();

            return sRetorno;
        }

        /// <summary>
        /// Tratar lote processado da prefeitura
        /// </summary>
        /// <param name="respPrefeitura">Resposta do lote processado</param>
        /// <param name="cnpj">Cnpj da prefeitura</param>
        /// <returns>string com as informações do comp nfse</returns>
        private string MontaCompNfse(string respPrefeitura, string cnpj)
        {
            // Rebuilds a CompNfse from the first matching elements in the reply, in document
            // order. Numero, DataEmissao and CodigoVerificacao are matched in any namespace, but
            // IdentificacaoRps is matched by exact qualified name. If a list is empty, its indexer
            // yields null and the InnerText access throws.
            XmlDocument docCompNfse = FunGenericas.CriaXmlDocument(respPrefeitura);
            XmlNodeList numeroList = docCompNfse.GetElementsByTagName("Numero", "*");
            XmlNodeList numeroRps = docCompNfse.GetElementsByTagName("IdentificacaoRps");
            XmlNodeList dhProcessamentoList = docCompNfse.GetElementsByTagName("DataEmissao", "*");
            XmlNodeList verificacaoList = docCompNfse.GetElementsByTagName("CodigoVerificacao", "*");

            // Takes whichever Numero comes first in the document, which this code treats as the
            // NFS-e number.
            string sNum = numeroList[0].InnerText;
            // The RPS number is the first child of the first IdentificacaoRps, so it relies on
            // Numero being that element's first child.
            string sNumRps = numeroRps[0].ChildNodes[0].InnerText;


            // Series "NFe", Tipo 1, Status 0, OptanteSimplesNacional 2 and IncentivoFiscal 2 are
            // written as constants rather than read from the reply. The single DataEmissao value
            // fills the note date, the RPS date and Competencia.
            string sCompNfse = "<CompNfse><Nfse><InfNfse><Numero>" + sNum + "</Numero><CodigoVerificacao>" + verificacaoList[0].InnerText + "</CodigoVerificacao>"
                + "<DataEmissao>" + dhProcessamentoList[0].InnerText + "</DataEmissao><DeclaracaoPrestacaoServico>"
                + "<InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + sNumRps + "</Numero><Serie>NFe"
                + "</Serie><Tipo>1</Tipo></IdentificacaoRps><DataEmissao>" + dhProcessamentoList[0].InnerText
                + "</DataEmissao> <Status>0</Status></Rps><Competencia>" + dhProcessamentoList[0].InnerText
                + "</Competencia><OptanteSimplesNacional>2</OptanteSimplesNacional><IncentivoFiscal>2</IncentivoFiscal>"
                + "</InfDeclaracaoPrestacaoServico></DeclaracaoPrestacaoServico></InfNfse></Nfse></CompNfse>";

            return sCompNfse;
        }

        /// <summary>
        /// Builds a cancellation confirmation entirely from the request and the clock, without
        /// reading respPrefeitura. The number goes through retornaNumeroNfse and then
        /// VerificaNumeroNfseParam. For example, "123400000000567" becomes "567" after the first
        /// step, and the second step keeps "567" whether or not the flag is set.
        /// </summary>
        private string MontaRetCancelamento(string respPrefeitura, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            string sNumeroNfse = retornaNumeroNfse(envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            string sCNPJ = envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            // The T is copied literally, giving local time with no offset, for example
            // 2024-01-31T14:05:09.
            string sDataHora = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            string sNumero = VerificaNumeroNfseParam(sCNPJ, sNumeroNfse);

            // The confirmation always states CodigoCancelamento 2 and the version attribute 2.04,
            // whatever the request carried.
            string retCancelamento = "<RetCancelamento><NfseCancelamento versao=\"2.04\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" + sNumero
                + "</Numero><CpfCnpj><Cnpj>" + sCNPJ + "</Cnpj></CpfCnpj><InscricaoMunicipal>"
                + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal
                + "</InscricaoMunicipal><CodigoMunicipio>" + envio.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio.ToString()
                + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido>"
                + "<DataHora>" + sDataHora + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento>";

            return retCancelamento;
        }

        /// <summary>
        /// Turns a provider reply into a sequence of MensagemRetorno elements, with no wrapping
        /// list. Resultado elements are used when present, otherwise MensagemRetorno elements, read
        /// by child position. LoadXml throws on text that is not XML.
        /// </summary>
        private string montaMensagemRetorno(string resposta, string cnpj)
        {
            XmlDocument listaMensagem = new XmlDocument();
            listaMensagem.LoadXml(resposta);
            XmlNodeList mensagemRetorno = listaMensagem.GetElementsByTagName("Resultado", "*");
            if (mensagemRetorno == null || mensagemRetorno.Count == 0)
                mensagemRetorno = listaMensagem.GetElementsByTagName("MensagemRetorno", "*");
            string erro = "";
            foreach (XmlNode item in mensagemRetorno)
            {
                string codigo = item.ChildNodes.Item(0) != null ? item.ChildNodes.Item(0).InnerText : "";
                string mensagem = item.ChildNodes.Item(1) != null ? item.ChildNodes.Item(1).InnerText : "";
                string correcao = item.ChildNodes.Item(2) != null ? item.ChildNodes.Item(2).InnerText : "";

                // Missing or empty Correcao gets a generic instruction. Because this runs first,
                // the Mensagem fallback below is never empty either.
                if (correcao.Equals(""))
                    correcao = "Verificar mensagem de erro e realizar a correção";

                // An empty Mensagem takes the Correcao text, which is the generic instruction if
                // Correcao was also empty.
                if (mensagem.Equals(""))
                    mensagem = correcao;

                // Codes L158 and E179 are routed to their own branch.
                if (codigo.Equals("L158") || codigo.Equals("E179"))
                {
                    erro = erro + "<MensagemRetorno><Codigo>" + codigo
                        + "</Codigo><Mensagem>" + mensagem + "</Mensagem><Correcao>"
                        + correcao + "</Correcao></MensagemRetorno>";
                }
                else
                {
                    erro = erro + "<MensagemRetorno><Codigo>" + codigo
                       + "</Codigo><Mensagem>" + mensagem + "</Mensagem><Correcao>"
                       + correcao + "</Correcao></MensagemRetorno>";
                }
            }

            // When no message nodes exist, the reply is reported as code 99, "note not found",
            // rather than as an empty result.
            if (erro.Equals(""))
            {
                erro = "<MensagemRetorno><Codigo>99</Codigo><Mensagem>nota não encontrado na base de dados da prefeitura</Mensagem>"
                     + "<Correcao>Realize nova consulta!</Correcao></MensagemRetorno>";
            }
            return erro;
        }
        /// <summary>
        /// The per-CNPJ flag decides the number format. With the flag set to "s", the number is
        /// returned exactly as given. Otherwise it is normalised, for example "000042" becomes
        /// "42".
        /// </summary>
        public static string VerificaNumeroNfseParam(string psCnpj, string psNumeroNfse)
        {
            if (CarregaParamNumeroNotaPrefeitura(psCnpj))
            {
                return psNumeroNfse;
            }
            else
            {
                return retornaNumeroNfse(psNumeroNfse);
            }
        }

        /// <summary>
        /// Reads integrador_nfse.xml from the working directory on every call, and Load throws if
        /// the file is missing or malformed. FirstChild.NextSibling expects the document to open
        /// with an XML declaration followed by the root element. Each child of the root is a record
        /// whose first field is the CNPJ. The remaining sibling fields are scanned, and the last
        /// numeroNotaPrefeitura in a matching record wins.
        /// </summary>
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load("integrador_nfse.xml");

            var listagem = xmlDocument.FirstChild.NextSibling;
            string numeroNotaPrefeitura = "";

            foreach (XmlNode item in listagem)
            {
                XmlNode campo = item.FirstChild;

                if (campo.InnerText.Equals(cnpj))
                {
                    campo = campo.NextSibling;

                    while (campo != null)
                    {
                        if (campo.LocalName.Equals("numeroNotaPrefeitura"))
                        {
                            numeroNotaPrefeitura = campo.InnerText;
                        }

                        campo = campo.NextSibling;
                    }
                }
            }

            // Only a lowercase "s" counts as set. "S", "sim" and an absent field all return false.
            return numeroNotaPrefeitura.Equals("s");
        }

        /// <summary>
        /// Normalises an NFS-e number. Input longer than 11 characters after trimming loses its
        /// first four characters, and what remains is parsed to drop leading zeros, so
        /// "123400000000567" becomes "567" and "00042" becomes "42". Non-numeric text, or a value
        /// too large for long, makes the parse throw, and the input is returned unchanged. Null
        /// throws at Trim and also comes back as null, while an empty string is returned as is.
        /// </summary>
        public static string retornaNumeroNfse(string numeroNfse)
        {
            try
            {
                if (numeroNfse.Trim().Length > 11)
                {
                    numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();
                }
                else
                {
                    if (numeroNfse != null && numeroNfse != "")
                    {
                        numeroNfse = long.Parse(numeroNfse).ToString();
                    }
                }
                return numeroNfse;
            }
            catch
            {
                return numeroNfse;
            }
        }

        /// <summary>
        /// Maps a host lot onto the provider lot, one declaration per RPS. The array is sized by
        /// QuantidadeRps, not by the length of the source list, so a count larger than ListaRps
        /// throws IndexOutOfRangeException. Each nested object is created before its fields are
        /// copied. Substitute RPS and intermediary data are always dropped.
        /// </summary>
        public EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            EnviarLoteRpsEnvio enviarLoteRpsEnvio = new EnviarLoteRpsEnvio();
            enviarLoteRpsEnvio.LoteRps = new tcLoteRps();

            tcLoteRps tcLoteRps = enviarLoteRpsEnvio.LoteRps;

            nfsetipos.tcLoteRps tcLoteRpsEnvio = orig.EnviarLoteRpsEnvio.LoteRps;

            tcLoteRps.Id = tcLoteRpsEnvio.Id;
            tcLoteRps.versao = tcLoteRpsEnvio.versao;
            tcLoteRps.NumeroLote = tcLoteRpsEnvio.NumeroLote;

            tcLoteRps.CpfCnpj = new tcCpfCnpj();
            // The choice enum is cast by underlying value, so the host and provider enums must
            // list CPF and CNPJ in the same order.
            tcLoteRps.CpfCnpj.ItemElementName = (ItemChoiceType)tcLoteRpsEnvio.CpfCnpj.ItemElementName;
            tcLoteRps.CpfCnpj.Item = tcLoteRpsEnvio.CpfCnpj.Item;

            tcLoteRps.InscricaoMunicipal = tcLoteRpsEnvio.InscricaoMunicipal;

            tcLoteRps.QuantidadeRps = tcLoteRpsEnvio.QuantidadeRps;

            tcLoteRps.ListaRps = new tcDeclaracaoPrestacaoServico[tcLoteRps.QuantidadeRps];

            for (int nCont = 0; nCont < tcLoteRps.QuantidadeRps; nCont++)
            {
                tcLoteRps.ListaRps[nCont] = new tcDeclaracaoPrestacaoServico();
                tcLoteRps.ListaRps[nCont].InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();

                tcInfDeclaracaoPrestacaoServico destInfDeclaracaoPrestacaoServico = tcLoteRps.ListaRps[nCont].InfDeclaracaoPrestacaoServico;
                nfsetipos.tcInfDeclaracaoPrestacaoServico origInfDeclaracaoPrestacaoServico = tcLoteRpsEnvio.ListaRps[nCont].InfDeclaracaoPrestacaoServico;

                destInfDeclaracaoPrestacaoServico.Rps = new tcInfRps();

                tcInfRps destInfRps = destInfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfRps origInfRps = origInfDeclaracaoPrestacaoServico.Rps;

                destInfDeclaracaoPrestacaoServico.Competencia = origInfDeclaracaoPrestacaoServico.Competencia;

                destInfDeclaracaoPrestacaoServico.Servico = new tcDadosServico();

                tcDadosServico destServico = destInfDeclaracaoPrestacaoServico.Servico;
                nfsetipos.tcDadosServico origServico = origInfDeclaracaoPrestacaoServico.Servico;

                destInfRps.Id = origInfRps.Id;
                destInfRps.IdentificacaoRps = new tcIdentificacaoRps();
                destInfRps.IdentificacaoRps.Numero = origInfRps.IdentificacaoRps.Numero;
                destInfRps.IdentificacaoRps.Serie = origInfRps.IdentificacaoRps.Serie;
                destInfRps.IdentificacaoRps.Tipo = origInfRps.IdentificacaoRps.Tipo;
                destInfRps.DataEmissao = origInfRps.DataEmissao;
                destInfRps.Status = origInfRps.Status;
                // Substitute RPS data is never sent, even when the source carries it.
                destInfRps.RpsSubstituido = null;

                destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified;
                destInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao = origInfDeclaracaoPrestacaoServico.RegimeEspecialTributacao;
                destInfDeclaracaoPrestacaoServico.OptanteSimplesNacional = origInfDeclaracaoPrestacaoServico.OptanteSimplesNacional;
                destInfDeclaracaoPrestacaoServico.IncentivoFiscal = origInfDeclaracaoPrestacaoServico.IncentivoFiscal;

                destServico.Valores = new tcValoresDeclaracaoServico();

                tcValoresDeclaracaoServico destValoresDeclaracaoServico = destServico.Valores;
                nfsetipos.tcValoresDeclaracaoServico origValoresDeclaracaoServico = origServico.Valores;

                destValoresDeclaracaoServico.ValorServicos = origValoresDeclaracaoServico.ValorServicos;
                destValoresDeclaracaoServico.ValorDeducoes = origValoresDeclaracaoServico.ValorDeducoes;
                destValoresDeclaracaoServico.ValorDeducoesSpecified = origValoresDeclaracaoServico.ValorDeducoesSpecified;
                destValoresDeclaracaoServico.ValorPis = origValoresDeclaracaoServico.ValorPis;
                destValoresDeclaracaoServico.ValorPisSpecified = origValoresDeclaracaoServico.ValorPisSpecified;
                destValoresDeclaracaoServico.ValorCofins = origValoresDeclaracaoServico.ValorCofins;
                destValoresDeclaracaoServico.ValorCofinsSpecified = origValoresDeclaracaoServico.ValorCofinsSpecified;
                destValoresDeclaracaoServico.ValorInss = origValoresDeclaracaoServico.ValorInss;
                destValoresDeclaracaoServico.ValorInssSpecified = origValoresDeclaracaoServico.ValorInssSpecified;
                destValoresDeclaracaoServico.ValorIr = origValoresDeclaracaoServico.ValorIr;
                destValoresDeclaracaoServico.ValorIrSpecified = origValoresDeclaracaoServico.ValorIrSpecified;
                destValoresDeclaracaoServico.ValorCsll = origValoresDeclaracaoServico.ValorCsll;
                destValoresDeclaracaoServico.ValorCsllSpecified = origValoresDeclaracaoServico.ValorCsllSpecified;
                destValoresDeclaracaoServico.OutrasRetencoes = origValoresDeclaracaoServico.OutrasRetencoes;
                destValoresDeclaracaoServico.OutrasRetencoesSpecified = origValoresDeclaracaoServico.OutrasRetencoesSpecified;
                destValoresDeclaracaoServico.ValorIss = origValoresDeclaracaoServico.ValorIss;
                destValoresDeclaracaoServico.ValorIssSpecified = origValoresDeclaracaoServico.ValorIssSpecified;
                destValoresDeclaracaoServico.Aliquota = origValoresDeclaracaoServico.Aliquota;
                destValoresDeclaracaoServico.AliquotaSpecified = origValoresDeclaracaoServico.AliquotaSpecified;
                destValoresDeclaracaoServico.DescontoIncondicionado = origValoresDeclaracaoServico.DescontoIncondicionado;
                destValoresDeclaracaoServico.DescontoIncondicionadoSpecified = origValoresDeclaracaoServico.DescontoIncondicionadoSpecified;
                destValoresDeclaracaoServico.DescontoCondicionado = origValoresDeclaracaoServico.DescontoCondicionado;
                destValoresDeclaracaoServico.DescontoCondicionadoSpecified = origValoresDeclaracaoServico.DescontoCondicionadoSpecified;

                destServico.IssRetido = origServico.IssRetido;
                destServico.ResponsavelRetencao = origServico.ResponsavelRetencao;
                destServico.ItemListaServico = origServico.ItemListaServico;
                destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
                destServico.CodigoCnae = origServico.CodigoCnae;
                destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
                destServico.Discriminacao = origServico.Discriminacao;
                destServico.CodigoMunicipio = origServico.CodigoMunicipio;
                destServico.CodigoPais = origServico.CodigoPais;
                destServico.ExigibilidadeISS = origServico.ExigibilidadeISS;
                // MunicipioIncidencia is sent only for ExigibilidadeISS 1, 6 or 7, and it is taken
                // from the service municipality code. Any other value leaves it unspecified.
                destServico.MunicipioIncidenciaSpecified = false;

                if (origServico.ExigibilidadeISS == 1 || origServico.ExigibilidadeISS == 6 || origServico.ExigibilidadeISS == 7)
                {
                    destServico.MunicipioIncidenciaSpecified = true;
                    destServico.MunicipioIncidencia = origServico.CodigoMunicipio;
                }

                destServico.NumeroProcesso = origServico.NumeroProcesso;

                destInfDeclaracaoPrestacaoServico.Prestador = new tcIdentificacaoPrestador();
                destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new tcCpfCnpj();
                destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName;
                destInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = origInfDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item;
                destInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = origInfDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal;

                // tomador

                tcDadosTomador destInfTomador = destInfDeclaracaoPrestacaoServico.Tomador = new tcDadosTomador();
                nfsetipos.tcDadosTomador origInfTomador = origInfDeclaracaoPrestacaoServico.Tomador;

                if (origInfTomador.IdentificacaoTomador != null)
                {
                    destInfTomador.IdentificacaoTomador = new tcIdentificacaoTomador();

                    if (origInfTomador.IdentificacaoTomador.CpfCnpj != null)
                    {
                        destInfTomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                        destInfTomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (ItemChoiceType)origInfTomador.IdentificacaoTomador.CpfCnpj.ItemElementName;
                        destInfTomador.IdentificacaoTomador.CpfCnpj.Item = origInfTomador.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    destInfTomador.IdentificacaoTomador.InscricaoMunicipal = origInfTomador.IdentificacaoTomador.InscricaoMunicipal;
                }
                destInfTomador.RazaoSocial = origInfTomador.RazaoSocial;

                // For ExigibilidadeISS 4, the service country comes from the RPS's entry in
                // ComplementoServicos at the same index. This runs before the address block, so
                // the country check there sees the replaced value.
                if (origServico.ExigibilidadeISS == 4)
                {
                    if (orig.ComplementoServicos[nCont].Servico.CodigoPais != null)
                        destServico.CodigoPais = orig.ComplementoServicos[nCont].Servico.CodigoPais;
                }


                if (origInfTomador.Endereco != null)
                {
                    destInfTomador.Endereco = new tcEndereco();
                    destInfTomador.Endereco.Endereco = origInfTomador.Endereco.Endereco;
                    destInfTomador.Endereco.Numero = origInfTomador.Endereco.Numero;
                    destInfTomador.Endereco.Complemento = origInfTomador.Endereco.Complemento;
                    destInfTomador.Endereco.Bairro = origInfTomador.Endereco.Bairro;
                    destInfTomador.Endereco.CodigoMunicipioSpecified = origInfTomador.Endereco.CodigoMunicipioSpecified;
                    destInfTomador.Endereco.CodigoMunicipio = origInfTomador.Endereco.CodigoMunicipio;
                    destInfTomador.Endereco.Uf = origInfTomador.Endereco.Uf;

                    // Uf "EX", in any case, combined with municipality 9999999 keeps the client's
                    // own country code. Every other address gets 1058. A null Uf throws here.
                    if (origInfTomador.Endereco.Uf.Equals("EX", StringComparison.OrdinalIgnoreCase) && origInfTomador.Endereco.CodigoMunicipio.ToString().Equals("9999999"))
                        destInfTomador.Endereco.CodigoPais = origInfTomador.Endereco.CodigoPais.ToString();
                    else
                        destInfTomador.Endereco.CodigoPais = "1058";

                    // A service country other than 1058, after trimming, replaces the client's
                    // country with the client's source country code, overriding the choice just
                    // made.
                    if ((destServico.CodigoPais != null) && (destServico.CodigoPais.Trim() != "1058"))
                        destInfTomador.Endereco.CodigoPais = origInfTomador.Endereco.CodigoPais.ToString();

                    destInfTomador.Endereco.Cep = origInfTomador.Endereco.Cep;
                }

                if (origInfTomador.Contato != null)
                {
                    destInfTomador.Contato = new tcContato();
                    destInfTomador.Contato.Telefone = origInfTomador.Contato.Telefone;
                    destInfTomador.Contato.Email = origInfTomador.Contato.Email;
                }

                destInfDeclaracaoPrestacaoServico.Intermediario = null;
            }

            return enviarLoteRpsEnvio;
        }

        /// <summary>
        /// Converts a provider lot-submission reply into the host type. Items and ItemsElementName
        /// are parallel arrays sized from Items, so ItemsElementName must be at least as long.
        /// Kinds other than the four handled leave a null item and a default element name in that
        /// slot. As a side effect, the Protocolo value is stored in the protocolo field.
        /// </summary>
        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_futurize_202.EnviarLoteRpsResposta orig)
        {
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();

            dest.Items
                = new object[orig.Items.Length];

            dest.ItemsElementName
                = new nfsetipos.ItemsChoiceType3[orig.Items.Length];

            for (int i = 0; i < orig.Items.Length; i++)
            {
                if (orig.ItemsElementName[i] == ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }

                else if (orig.ItemsElementName[i] == ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }

                else if (orig.ItemsElementName[i] == ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                    // When several Protocolo items exist, the last one read stays in the field.
                    protocolo = (String)orig.Items[i];
                }

                else if (orig.ItemsElementName[i] == ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new nfsetipos.ListaMensagemRetorno();
                    // The destination list is created empty first and then filled in place by the
                    // helper. An empty source list stays without messages.
                    ConverteListaMensagemRetorno((nfse_futurize_202.ListaMensagemRetorno)orig.Items[i], (nfsetipos.ListaMensagemRetorno)dest.Items[i]);
                }
            }

            return dest;
        }

        /// <summary>
        /// Builds a single-note request from the first RPS of the host lot. Any further RPS in the
        /// lot are ignored, and an empty ListaRps throws. Unlike the lot mapping, it copies
        /// ResponsavelRetencaoSpecified, and it has no country override driven by the service
        /// country.
        /// </summary>
        private GerarNfseEnvio ConverteGerarNfseEnvio(nfsetipos.BeltaroEnviarLoteRpsEnvio orig)
        {
            GerarNfseEnvio gerarNfseEnvio = new GerarNfseEnvio();

            gerarNfseEnvio.Rps = new tcDeclaracaoPrestacaoServico();
            gerarNfseEnvio.Rps.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();

            tcInfDeclaracaoPrestacaoServico infDeclaracaoPrestacaoServico = gerarNfseEnvio.Rps.InfDeclaracaoPrestacaoServico;
            nfsetipos.tcInfDeclaracaoPrestacaoServico infDeclaracaoPrestacaoServiceV1 = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;

            infDeclaracaoPrestacaoServico.Rps = new tcInfRps();

            tcInfRps infRps = infDeclaracaoPrestacaoServico.Rps;
            nfsetipos.tcInfRps infRpsV1 = infDeclaracaoPrestacaoServiceV1.Rps;

            infDeclaracaoPrestacaoServico.Competencia = infDeclaracaoPrestacaoServiceV1.Competencia;

            infDeclaracaoPrestacaoServico.Servico = new tcDadosServico();

            tcDadosServico servico = infDeclaracaoPrestacaoServico.Servico;
            nfsetipos.tcDadosServico servicoV1 = infDeclaracaoPrestacaoServiceV1.Servico;


            infRps.Id = infRpsV1.Id;
            infRps.IdentificacaoRps = new tcIdentificacaoRps();

            // Round-trips the number through int to strip leading zeros and spaces, so " 000123"
            // becomes "123". Non-numeric text throws FormatException, and values above
            // int.MaxValue throw OverflowException.
            int iNum = Convert.ToInt32(infRpsV1.IdentificacaoRps.Numero.Trim());
            infRps.IdentificacaoRps.Numero = iNum.ToString();
            infRps.IdentificacaoRps.Serie = infRpsV1.IdentificacaoRps.Serie;
            infRps.IdentificacaoRps.Tipo = infRpsV1.IdentificacaoRps.Tipo;

            infRps.DataEmissao = infRpsV1.DataEmissao;
            infRps.Status = infRpsV1.Status;
            infRps.RpsSubstituido = null;

            // The RPS Id is also used as the declaration Id.
            infDeclaracaoPrestacaoServico.Id = infRpsV1.Id;

            infDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = infDeclaracaoPrestacaoServiceV1.RegimeEspecialTributacaoSpecified;
            infDeclaracaoPrestacaoServico.RegimeEspecialTributacao = infDeclaracaoPrestacaoServiceV1.RegimeEspecialTributacao;
            infDeclaracaoPrestacaoServico.OptanteSimplesNacional = infDeclaracaoPrestacaoServiceV1.OptanteSimplesNacional;
            infDeclaracaoPrestacaoServico.IncentivoFiscal = infDeclaracaoPrestacaoServiceV1.IncentivoFiscal;

            servico.Valores = new tcValoresDeclaracaoServico();

            tcValoresDeclaracaoServico valoresDeclaracaoServico = servico.Valores;
            nfsetipos.tcValoresDeclaracaoServico valoresDeclaracaoServicoV1 = servicoV1.Valores;

            valoresDeclaracaoServico.ValorServicos = valoresDeclaracaoServicoV1.ValorServicos;
            valoresDeclaracaoServico.ValorDeducoesSpecified = valoresDeclaracaoServicoV1.ValorDeducoesSpecified;
            valoresDeclaracaoServico.ValorDeducoes = valoresDeclaracaoServicoV1.ValorDeducoes;
            valoresDeclaracaoServico.ValorPisSpecified = valoresDeclaracaoServicoV1.ValorPisSpecified;
            valoresDeclaracaoServico.ValorPis = valoresDeclaracaoServicoV1.ValorPis;
            valoresDeclaracaoServico.ValorCofinsSpecified = valoresDeclaracaoServicoV1.ValorCofinsSpecified;
            valoresDeclaracaoServico.ValorCofins = valoresDeclaracaoServicoV1.ValorCofins;
            valoresDeclaracaoServico.ValorInssSpecified = valoresDeclaracaoServicoV1.ValorInssSpecified;
            valoresDeclaracaoServico.ValorInss = valoresDeclaracaoServicoV1.ValorInss;
            valoresDeclaracaoServico.ValorIrSpecified = valoresDeclaracaoServicoV1.ValorIrSpecified;
            valoresDeclaracaoServico.ValorIr = valoresDeclaracaoServicoV1.ValorIr;
            valoresDeclaracaoServico.ValorCsllSpecified = valoresDeclaracaoServicoV1.ValorCsllSpecified;
            valoresDeclaracaoServico.ValorCsll = valoresDeclaracaoServicoV1.ValorCsll;
            valoresDeclaracaoServico.OutrasRetencoesSpecified = valoresDeclaracaoServicoV1.OutrasRetencoesSpecified;
            valoresDeclaracaoServico.OutrasRetencoes = valoresDeclaracaoServicoV1.OutrasRetencoes;
            valoresDeclaracaoServico.ValorIss = valoresDeclaracaoServicoV1.ValorIss;
            valoresDeclaracaoServico.ValorIssSpecified = valoresDeclaracaoServicoV1.ValorIssSpecified;
            valoresDeclaracaoServico.Aliquota = valoresDeclaracaoServicoV1.Aliquota;
            valoresDeclaracaoServico.AliquotaSpecified = valoresDeclaracaoServicoV1.AliquotaSpecified;
            valoresDeclaracaoServico.DescontoIncondicionadoSpecified = valoresDeclaracaoServicoV1.DescontoIncondicionadoSpecified;
            valoresDeclaracaoServico.DescontoIncondicionado = valoresDeclaracaoServicoV1.DescontoIncondicionado;
            valoresDeclaracaoServico.DescontoCondicionadoSpecified = valoresDeclaracaoServicoV1.DescontoCondicionadoSpecified;
            valoresDeclaracaoServico.DescontoCondicionado = valoresDeclaracaoServicoV1.DescontoCondicionado;

            servico.IssRetido = servicoV1.IssRetido;
            servico.ResponsavelRetencao = servicoV1.ResponsavelRetencao;
            servico.ResponsavelRetencaoSpecified = servicoV1.ResponsavelRetencaoSpecified;
            servico.ItemListaServico = servicoV1.ItemListaServico;
            servico.CodigoCnaeSpecified = servicoV1.CodigoCnaeSpecified;
            servico.CodigoCnae = servicoV1.CodigoCnae;
            servico.CodigoTributacaoMunicipio = servicoV1.CodigoTributacaoMunicipio;
            servico.Discriminacao = servicoV1.Discriminacao;
            servico.CodigoMunicipio = servicoV1.CodigoMunicipio;
            servico.CodigoPais = servicoV1.CodigoPais;
            servico.ExigibilidadeISS = servicoV1.ExigibilidadeISS;


            servico.MunicipioIncidenciaSpecified = false;

            if (servicoV1.ExigibilidadeISS == 1 || servicoV1.ExigibilidadeISS == 6 || servicoV1.ExigibilidadeISS == 7)
            {
                servico.MunicipioIncidenciaSpecified = true;
                servico.MunicipioIncidencia = servicoV1.CodigoMunicipio;
            }

            servico.NumeroProcesso = servicoV1.NumeroProcesso;

            infDeclaracaoPrestacaoServico.Prestador = new tcIdentificacaoPrestador();
            infDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new tcCpfCnpj();
            infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)infDeclaracaoPrestacaoServiceV1.Prestador.CpfCnpj.ItemElementName;
            // The document number and municipal registration come from the lot header, not from
            // the RPS's own Prestador. Only the CPF or CNPJ choice is taken from the RPS.
            infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
            infDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal;

            infDeclaracaoPrestacaoServico.Tomador = new tcDadosTomador();

            tcDadosTomador tomador = infDeclaracaoPrestacaoServico.Tomador;
            nfsetipos.tcDadosTomador tomadorV1 = infDeclaracaoPrestacaoServiceV1.Tomador;

            if (tomadorV1.IdentificacaoTomador != null)
            {
                tomador.IdentificacaoTomador = new tcIdentificacaoTomador();

                if (tomadorV1.IdentificacaoTomador.CpfCnpj != null)
                {
                    tomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                    tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (ItemChoiceType)tomadorV1.IdentificacaoTomador.CpfCnpj.ItemElementName;
                    tomador.IdentificacaoTomador.CpfCnpj.Item = tomadorV1.IdentificacaoTomador.CpfCnpj.Item;
                }
                tomador.IdentificacaoTomador.InscricaoMunicipal = tomadorV1.IdentificacaoTomador.InscricaoMunicipal;
            }
            tomador.RazaoSocial = tomadorV1.RazaoSocial;

            if (servicoV1.ExigibilidadeISS == 4)
            {
                // Always reads complement entry 0, which matches using only ListaRps[0] above.
                if (orig.ComplementoServicos[0].Servico.CodigoPais != null)
                    servico.CodigoPais = orig.ComplementoServicos[0].Servico.CodigoPais;
            }

            if (tomadorV1.Endereco != null)
            {
                tomador.Endereco = new tcEndereco();
                tomador.Endereco.Endereco = tomadorV1.Endereco.Endereco;
                tomador.Endereco.Numero = tomadorV1.Endereco.Numero;
                tomador.Endereco.Complemento = tomadorV1.Endereco.Complemento;
                tomador.Endereco.Bairro = tomadorV1.Endereco.Bairro;
                tomador.Endereco.CodigoMunicipioSpecified = tomadorV1.Endereco.CodigoMunicipioSpecified;
                tomador.Endereco.CodigoMunicipio = tomadorV1.Endereco.CodigoMunicipio;
                tomador.Endereco.Uf = tomadorV1.Endereco.Uf;

                // Same rule as in the lot mapping: "EX" with 9999999 keeps the client's country
                // code, and any other address is sent with 1058.
                if (tomadorV1.Endereco.Uf.Equals("EX", StringComparison.OrdinalIgnoreCase) && tomadorV1.Endereco.CodigoMunicipio.ToString().Equals("9999999"))
                {
                    tomador.Endereco.CodigoPais = tomadorV1.Endereco.CodigoPais.ToString();
                }

                else
                {
                    tomador.Endereco.CodigoPais = "1058";
                }

                tomador.Endereco.Cep = tomadorV1.Endereco.Cep;
            }

            if (tomadorV1.Contato != null)
            {
                tomador.Contato = new tcContato();
                tomador.Contato.Telefone = tomadorV1.Contato.Telefone;
                tomador.Contato.Email = tomadorV1.Contato.Email;
            }

            infDeclaracaoPrestacaoServico.Intermediario = null;
            return gerarNfseEnvio;
        }

        /// <summary>
        /// Copies only the provider identity and the protocol, which is all a lot query sends.
        /// </summary>
        public ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio orig)
        {
            ConsultarLoteRpsEnvio dest = new ConsultarLoteRpsEnvio();

            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }

        /// <summary>
        /// Copies provider identity and RPS identity, normalising the number to the year-prefixed
        /// form the by-RPS query sends.
        /// </summary>
        public ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.BeltaroConsultarNfseRpsEnvio orig)
        {
            ConsultarNfseRpsEnvio dest = new ConsultarNfseRpsEnvio();

            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero;

            // A number that is not exactly 15 characters is padded to 11 with zeros and prefixed
            // with the current four-digit year, so "123" becomes the year followed by
            // "00000000123". A number longer than 11 characters is not truncated, so a
            // 12-character number gives 16. A null number throws at Length.
            if (!dest.IdentificacaoRps.Numero.Length.Equals(15))
            {
                dest.IdentificacaoRps.Numero = dest.IdentificacaoRps.Numero.PadLeft(11, '0');
                dest.IdentificacaoRps.Numero = DateTime.Now.Year.ToString() + dest.IdentificacaoRps.Numero;
            }
            dest.IdentificacaoRps.Serie = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            return dest;
        }

        /// <summary>
        /// Copies provider identity, the NFS-e number range and the page number into the
        /// range-query type. It is used by BeltaroConsultarNfse.
        /// </summary>
        public ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(nfsetipos.BeltaroConsultarNfseEnvio orig)
        {
            ConsultarNfseFaixaEnvio dest = new ConsultarNfseFaixaEnvio();

            dest.Prestador = new tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new tcCpfCnpj();
            dest.Prestador.CpfCnpj.ItemElementName = (ItemChoiceType)orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName;
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;

            dest.Faixa = new ConsultarNfseFaixaEnvioFaixa();
            dest.Faixa.NumeroNfseInicial = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;
            dest.Faixa.NumeroNfseFinal = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseFinal;

            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        /// <summary>
        /// Copies the cancellation request field by field.
        /// </summary>
        public nfse_futurize_202.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.BeltaroCancelarNfseEnvio orig)
        {
            CancelarNfseEnvio dest = new CancelarNfseEnvio();

            dest.Pedido = new tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = (ItemChoiceType)orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;

            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            // Forcing Specified to true makes XmlSerializer always emit CodigoCancelamento, even
            // when its value is the type's default.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;

            return dest;
        }

        /// <summary>
        /// Copies code, message and correction for each message. A null or empty source returns
        /// without touching dest, so a fresh destination keeps a null MensagemRetorno.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_futurize_202.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Like ConverteListaMensagemRetorno, but also copies each message's RPS identity. Every
        /// source message therefore needs a non-null IdentificacaoRps, and Correcao is not copied.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(nfse_futurize_202.ListaMensagemRetornoLote orig, nfsetipos.ListaMensagemRetornoLote dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Maps a provider NFS-e onto the host type. Substitute-note data, other information,
        /// intermediary and construction data are set to null, and the RPS status is always
        /// reported as 1. Optional blocks are copied only when present. When the declaration is
        /// missing, the method returns early and leaves the destination declaration unset.
        /// </summary>
        private void ConverteNfse(nfse_futurize_202.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;

            nfseDest.OutrasInformacoes = null;


            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }

            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;

            if (nfseOrig.PrestadorServico != null)
            {
                // Only the address part of PrestadorServico is carried over, into
                // EnderecoPrestadorServico. A PrestadorServico without Endereco throws here.
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                // The country code is text on the provider side and an int on the host side.
                // int.Parse throws on null or non-numeric text.
                nfseDest.EnderecoPrestadorServico.CodigoPais = int.Parse(nfseOrig.PrestadorServico.Endereco.CodigoPais);
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }

            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }

            if (nfseOrig.DeclaracaoPrestacaoServico == null) return;

            //Inicio_declaração_prestadora_serviço
            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();

            nfsetipos.tcInfDeclaracaoPrestacaoServico infDeclaracaoPrestacaoServico = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            tcInfDeclaracaoPrestacaoServico infDeclaracaoPrestacaoServicoOrigin = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            infDeclaracaoPrestacaoServico.Rps = new nfsetipos.tcInfRps();
            infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
            infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero = infDeclaracaoPrestacaoServicoOrigin.Rps.IdentificacaoRps.Numero;
            infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Serie = infDeclaracaoPrestacaoServicoOrigin.Rps.IdentificacaoRps.Serie;
            infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo = infDeclaracaoPrestacaoServicoOrigin.Rps.IdentificacaoRps.Tipo;
            infDeclaracaoPrestacaoServico.Rps.DataEmissao = infDeclaracaoPrestacaoServicoOrigin.Rps.DataEmissao;
            // The host copy always reports RPS status 1, whatever status the provider returned.
            infDeclaracaoPrestacaoServico.Rps.Status = 1;
            infDeclaracaoPrestacaoServico.Rps.RpsSubstituido = null;
            infDeclaracaoPrestacaoServico.Competencia = infDeclaracaoPrestacaoServicoOrigin.Competencia;

            if (infDeclaracaoPrestacaoServicoOrigin.Servico != null)
            {
                infDeclaracaoPrestacaoServico.Servico = new nfsetipos.tcDadosServico();

                tcDadosServico serviceOrigin = infDeclaracaoPrestacaoServicoOrigin.Servico;
                nfsetipos.tcDadosServico serviceDestin = infDeclaracaoPrestacaoServico.Servico;

                if (serviceOrigin.Valores != null)
                {
                    infDeclaracaoPrestacaoServico.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();

                    tcValoresDeclaracaoServico serviceValoresOrigin = serviceOrigin.Valores;
                    // Read after the assignment above, so this refers to the newly created host
                    // Valores object that the following lines fill.
                    nfsetipos.tcValoresDeclaracaoServico serviceValoresDestin = serviceDestin.Valores;

                    serviceValoresDestin.ValorServicos = serviceValoresOrigin.ValorServicos;
                    serviceValoresDestin.ValorDeducoesSpecified = serviceValoresOrigin.ValorDeducoesSpecified;
                    serviceValoresDestin.ValorDeducoes = serviceValoresOrigin.ValorDeducoes;
                    serviceValoresDestin.ValorPisSpecified = serviceValoresOrigin.ValorPisSpecified;
                    serviceValoresDestin.ValorPis = serviceValoresOrigin.ValorPis;
                    serviceValoresDestin.ValorCofinsSpecified = serviceValoresOrigin.ValorCofinsSpecified;
                    serviceValoresDestin.ValorCofins = serviceValoresOrigin.ValorCofins;
                    serviceValoresDestin.ValorInssSpecified = serviceValoresOrigin.ValorInssSpecified;
                    serviceValoresDestin.ValorInss = serviceValoresOrigin.ValorInss;
                    serviceValoresDestin.ValorIrSpecified = serviceValoresOrigin.ValorIrSpecified;
                    serviceValoresDestin.ValorIr = serviceValoresOrigin.ValorIr;
                    serviceValoresDestin.ValorCsllSpecified = serviceValoresOrigin.ValorCsllSpecified;
                    serviceValoresDestin.ValorCsll = serviceValoresOrigin.ValorCsll;
                    serviceValoresDestin.OutrasRetencoesSpecified = serviceValoresOrigin.OutrasRetencoesSpecified;
                    serviceValoresDestin.OutrasRetencoes = serviceValoresOrigin.OutrasRetencoes;
                    serviceValoresDestin.ValorIssSpecified = serviceValoresOrigin.ValorIssSpecified;
                    serviceValoresDestin.ValorIss = serviceValoresOrigin.ValorIss;
                    serviceValoresDestin.AliquotaSpecified = serviceValoresOrigin.AliquotaSpecified;
                    serviceValoresDestin.Aliquota = serviceValoresOrigin.Aliquota;
                    serviceValoresDestin.DescontoIncondicionadoSpecified = serviceValoresOrigin.DescontoIncondicionadoSpecified;
                    serviceValoresDestin.DescontoIncondicionado = serviceValoresOrigin.DescontoIncondicionado;
                    serviceValoresDestin.DescontoCondicionadoSpecified = serviceValoresOrigin.DescontoCondicionadoSpecified;
                    serviceValoresDestin.DescontoCondicionado = serviceValoresOrigin.DescontoCondicionado;
                }

                serviceDestin.IssRetido = serviceOrigin.IssRetido;
                serviceDestin.ResponsavelRetencaoSpecified = serviceOrigin.ResponsavelRetencaoSpecified;
                serviceDestin.ResponsavelRetencao = serviceOrigin.ResponsavelRetencao;
                serviceDestin.ItemListaServico = serviceOrigin.ItemListaServico;
                serviceDestin.CodigoCnaeSpecified = serviceOrigin.CodigoCnaeSpecified;
                serviceDestin.CodigoCnae = serviceOrigin.CodigoCnae;
                serviceDestin.CodigoTributacaoMunicipio = serviceOrigin.CodigoTributacaoMunicipio;
                serviceDestin.Discriminacao = serviceOrigin.Discriminacao;
                serviceDestin.CodigoMunicipio = serviceOrigin.CodigoMunicipio;
                serviceDestin.CodigoPais = serviceOrigin.CodigoPais;
                serviceDestin.ExigibilidadeISS = serviceOrigin.ExigibilidadeISS;
                // MunicipioIncidencia and its Specified flag are copied as they are, without the
                // ExigibilidadeISS rule used when sending.
                serviceDestin.MunicipioIncidenciaSpecified = serviceOrigin.MunicipioIncidenciaSpecified;
                serviceDestin.MunicipioIncidencia = serviceOrigin.MunicipioIncidencia;
                serviceDestin.NumeroProcesso = serviceOrigin.NumeroProcesso;
            }

            if (infDeclaracaoPrestacaoServicoOrigin.Prestador != null)
            {
                infDeclaracaoPrestacaoServico.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                infDeclaracaoPrestacaoServico.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.ItemElementName = (nfsetipos.ItemChoiceType)infDeclaracaoPrestacaoServicoOrigin.Prestador.CpfCnpj.ItemElementName;
                infDeclaracaoPrestacaoServico.Prestador.CpfCnpj.Item = infDeclaracaoPrestacaoServicoOrigin.Prestador.CpfCnpj.Item;
                infDeclaracaoPrestacaoServico.Prestador.InscricaoMunicipal = infDeclaracaoPrestacaoServicoOrigin.Prestador.InscricaoMunicipal;
            }

            // When Tomador is present, IdentificacaoTomador and its CpfCnpj are expected to be
            // present too, because they are read without null checks.
            if (infDeclaracaoPrestacaoServicoOrigin.Tomador != null)
            {
                infDeclaracaoPrestacaoServico.Tomador = new nfsetipos.tcDadosTomador();
                infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (nfsetipos.ItemChoiceType)infDeclaracaoPrestacaoServicoOrigin.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName;
                infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj.Item = infDeclaracaoPrestacaoServicoOrigin.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                infDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.InscricaoMunicipal = infDeclaracaoPrestacaoServicoOrigin.Tomador.IdentificacaoTomador.InscricaoMunicipal;

                infDeclaracaoPrestacaoServico.Tomador.RazaoSocial = infDeclaracaoPrestacaoServicoOrigin.Tomador.RazaoSocial;

                if (infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco != null)
                {
                    infDeclaracaoPrestacaoServico.Tomador.Endereco = new nfsetipos.tcEndereco();
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.Endereco = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.Endereco;
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.Numero = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.Numero;
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.Complemento = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.Complemento;
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.Bairro = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.Bairro;
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipioSpecified = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.CodigoMunicipioSpecified;
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoMunicipio = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.CodigoMunicipio;
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.Uf = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.Uf;
                    // The client's country code is also parsed from text, so int.Parse throws on
                    // null or non-numeric values.
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.CodigoPais = int.Parse(infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.CodigoPais);
                    infDeclaracaoPrestacaoServico.Tomador.Endereco.Cep = infDeclaracaoPrestacaoServicoOrigin.Tomador.Endereco.Cep;
                }

                if (infDeclaracaoPrestacaoServicoOrigin.Tomador.Contato != null)
                {
                    infDeclaracaoPrestacaoServico.Tomador.Contato = new nfsetipos.tcContato();
                    infDeclaracaoPrestacaoServico.Tomador.Contato.Email = infDeclaracaoPrestacaoServicoOrigin.Tomador.Contato.Email;
                    infDeclaracaoPrestacaoServico.Tomador.Contato.Telefone = infDeclaracaoPrestacaoServicoOrigin.Tomador.Contato.Telefone;
                }
            }

            infDeclaracaoPrestacaoServico.Intermediario = null;
            infDeclaracaoPrestacaoServico.ConstrucaoCivil = null;
            infDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified = infDeclaracaoPrestacaoServicoOrigin.RegimeEspecialTributacaoSpecified;
            infDeclaracaoPrestacaoServico.RegimeEspecialTributacao = infDeclaracaoPrestacaoServicoOrigin.RegimeEspecialTributacao;
            infDeclaracaoPrestacaoServico.OptanteSimplesNacional = infDeclaracaoPrestacaoServicoOrigin.OptanteSimplesNacional;
            infDeclaracaoPrestacaoServico.IncentivoFiscal = infDeclaracaoPrestacaoServicoOrigin.IncentivoFiscal;
        }
    }
}

// Substituto (stand-in) do web service NFS-e do provedor (ABRASF 2.02, SOAP 1.1), que não está aqui: atende em
// HttpListener no prefixo dado (loopback) e responde às consultas a partir de um arquivo de notas: lotes com seu
// protocolo, contendo CompNfse ABRASF 2.02.
// Uso: mono servico.exe http://127.0.0.1:8090/ notas.xml
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace servico
{
    public class ServicoNfse
    {
        private const string NS = "http://www.abrasf.org.br/nfse.xsd";

        private readonly HttpListener listener = new HttpListener();

        private readonly XmlDocument notas = new XmlDocument();

        public ServicoNfse(string prefixo, string arquivoNotas)
        {
            notas.Load(arquivoNotas);
            listener.Prefixes.Add(prefixo);
            listener.Start();
        }

        public static void Main(string[] args)
        {
            ServicoNfse servico = new ServicoNfse(args[0], args[1]);
            Console.WriteLine("Servico NFS-e em " + args[0] + " com as notas de " + args[1]);
            servico.Atende();
        }

        /// <summary>Atende os pedidos SOAP, um a um, até o serviço ser parado.</summary>
        public void Atende()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string envelope;
                using (StreamReader leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                {
                    envelope = leitor.ReadToEnd();
                }
                try
                {
                    envelope = Responde(envelope);
                }
                catch (Exception e)
                {
                    contexto.Response.StatusCode = 500;
                    envelope = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><soapenv:Fault>"
                        + "<faultcode>soapenv:Client</faultcode><faultstring>" + Escapa(e.Message) + "</faultstring></soapenv:Fault></soapenv:Body></soapenv:Envelope>";
                }
                byte[] bytes = Encoding.UTF8.GetBytes(envelope);
                contexto.Response.ContentType = "text/xml;charset=UTF-8";
                contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                contexto.Response.Close();
            }
        }

        public void Para()
        {
            listener.Close();
        }

        /// <summary>
        /// Lê a operação (elemento do corpo SOAP, "&lt;operacao&gt;Request") e o pedido ABRASF de nfseDadosMsg, e
        /// devolve o envelope SOAP com a resposta ABRASF como texto.
        /// </summary>
        private string Responde(string envelopePedido)
        {
            XmlDocument soap = new XmlDocument();
            soap.LoadXml(envelopePedido);
            XmlElement requisicao = (XmlElement)soap.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
            string operacao = requisicao.LocalName.Replace("Request", "");
            XmlDocument pedido = new XmlDocument();
            pedido.LoadXml(requisicao["nfseDadosMsg"].InnerText);

            return "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body><nfse:" + operacao
                + "Response xmlns:nfse=\"http://nfse.abrasf.org.br\"><outputXML>" + Escapa(Consulta(operacao, pedido.DocumentElement))
                + "</outputXML></nfse:" + operacao + "Response></soapenv:Body></soapenv:Envelope>";
        }

        /// <summary>As notas do prestador do pedido que a operação pede, na resposta ABRASF 2.02 da operação.</summary>
        private string Consulta(string operacao, XmlElement pedido)
        {
            string cnpj = Texto(pedido, "Prestador", "CpfCnpj");
            string rps = Rps(pedido);
            string inicial = Texto(pedido, "Faixa", "NumeroNfseInicial");
            string final = Texto(pedido, "Faixa", "NumeroNfseFinal");
            string lista = "";

            foreach (XmlElement compNfse in notas.GetElementsByTagName("CompNfse", NS))
            {
                bool encontrada;
                if (operacao == "ConsultarNfsePorRps")
                {
                    encontrada = Rps(compNfse) == rps;
                }
                else if (operacao == "ConsultarLoteRps")
                {
                    encontrada = ((XmlElement)compNfse.ParentNode).GetAttribute("protocolo") == pedido["Protocolo", NS].InnerText.Trim();
                }
                else if (operacao == "ConsultarNfsePorFaixa")
                {
                    long numero = long.Parse(Texto(compNfse, "InfNfse", "Numero"));
                    encontrada = numero >= long.Parse(inicial) && numero <= long.Parse(final == "" ? inicial : final);
                }
                else
                {
                    // Only the three consultations are answered. Any other operation that an
                    // ABRASF 2.02 service offers, such as RecepcionarLoteRps or CancelarNfse,
                    // throws here and reaches the client as a SOAP Client fault with status 500.
                    throw new ArgumentException("Operação não atendida pelo serviço: " + operacao);
                }

                if (encontrada && Texto(compNfse, "Prestador", "CpfCnpj") == cnpj)
                    lista += compNfse.OuterXml;
            }

            if (operacao == "ConsultarNfsePorRps")
                return "<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">"
                    + (lista != "" ? lista : Erro("E4", "RPS não encontrado", null))
                    + "</ConsultarNfseRpsResposta>";
            if (operacao == "ConsultarLoteRps")
                return "<ConsultarLoteRpsResposta xmlns=\"" + NS + "\">"
                    + (lista != "" ? "<Situacao>4</Situacao><ListaNfse>" + lista + "</ListaNfse>"
                        : "<Situacao>1</Situacao>" + Erro("E86", "Lote não encontrado", "Confira o protocolo e o prestador"))
                    + "</ConsultarLoteRpsResposta>";
            return "<ConsultarNfseFaixaResposta xmlns=\"" + NS + "\">"
                + (lista != "" ? "<ListaNfse>" + lista + "</ListaNfse>" : Erro("E180", "Nenhuma NFS-e na faixa", "Confira a faixa de números e o prestador"))
                + "</ConsultarNfseFaixaResposta>";
        }

        /// <summary>A lista com uma mensagem de retorno; a Correcao, opcional no esquema, só vai quando há.</summary>
        private static string Erro(string codigo, string mensagem, string correcao)
        {
            return "<ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" + mensagem
                + "</Mensagem>" + (correcao == null ? "" : "<Correcao>" + correcao + "</Correcao>") + "</MensagemRetorno></ListaMensagemRetorno>";
        }

        /// <summary>Número, série e tipo da IdentificacaoRps dentro de no.</summary>
        private static string Rps(XmlElement no)
        {
            return Texto(no, "IdentificacaoRps", "Numero") + "|" + Texto(no, "IdentificacaoRps", "Serie") + "|" + Texto(no, "IdentificacaoRps", "Tipo");
        }

        /// <summary>Texto do filho do primeiro elemento com esse nome dentro de no ("" quando não há).</summary>
        private static string Texto(XmlElement no, string elemento, string filho)
        {
            XmlElement pai = (XmlElement)no.GetElementsByTagName(elemento, NS)[0];
            return pai == null || pai[filho, NS] == null ? "" : pai[filho, NS].InnerText.Trim();
        }

        private static string Escapa(string texto)
        {
            return texto.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }
    }
}

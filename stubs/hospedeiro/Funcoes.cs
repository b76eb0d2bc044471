// Substituto (stand-in) da biblioteca Funcoes do programa hospedeiro: configurações da empresa, XmlDocument e log.
using System;
using System.IO;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        /// <summary>
        /// Valor da chave para a empresa do cnpj no arquivo de configurações integrador_nfse.xml da pasta de trabalho
        /// (cada empresa é um elemento cujo primeiro filho é o cnpj); "" quando não há.
        /// </summary>
        public static string BuscaComplementosConfigurador(string cnpj, string chave)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load("integrador_nfse.xml");

            foreach (XmlNode empresa in xmlDocument.DocumentElement.ChildNodes)
            {
                if (empresa.FirstChild != null && empresa.FirstChild.InnerText.Trim().Equals(cnpj))
                {
                    XmlNode valor = empresa[chave];
                    return valor == null ? "" : valor.InnerText;
                }
            }

            return "";
        }

        public static XmlDocument CriaXmlDocument(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);
            return xmlDocument;
        }
    }

    public static class Log
    {
        private static readonly object trava = new object();

        /// <summary>Acrescenta a linha ao arquivo integrador_nfse.log da pasta de trabalho.</summary>
        public static void WriteLine(string texto)
        {
            lock (trava)
            {
                File.AppendAllText("integrador_nfse.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + texto + Environment.NewLine);
            }
        }
    }
}

/*
 * Compiles an XSLT stylesheet and applies it to XDocument instances, replacing the caller's
 * document with the result; LoadTemplate must run before Transform.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Cybevex.Model;

namespace Infiniti.XmlHandling
{
    public class XmlTransform : IXmlTransform
    {
        XslCompiledTransform m_XslTemplate;

        void IXmlTransform.LoadTemplate(Stream xsltStream)
        {
            m_XslTemplate = new XslCompiledTransform();
            using (XmlReader reader = XmlReader.Create(xsltStream))
            {
                m_XslTemplate.Load(reader);
            }
        }

        void IXmlTransform.Transform(ref XDocument xmlDom)
        {
            if (m_XslTemplate == null)
                throw new Exception("Template not loaded");

            XDocument output = new XDocument();
            // The writer must be disposed before output holds the full result, so the swap comes
            // after this block; the input document itself is left unchanged.
            using (XmlWriter writer = output.CreateWriter())
            {
                m_XslTemplate.Transform(xmlDom.CreateReader(), writer);
            }

            xmlDom = output;
        }
    }
}

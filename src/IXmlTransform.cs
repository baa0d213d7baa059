using System.IO;
using System.Xml.Linq;

namespace Cybevex.Model
{
    /// <summary>
    /// Applies an XSLT template to a document. LoadTemplate must come before Transform, which
    /// replaces the caller's reference with the result.
    /// </summary>
    public interface IXmlTransform
    {
        void LoadTemplate(Stream xsltStream);

        void Transform(ref XDocument xmlDom);
    }
}

using System.IO;
using System.Text;

namespace talnelor
{
    /// <summary>
    /// A StringWriter that reports UTF-8, so an XmlWriter over it declares encoding="utf-8".
    /// </summary>
    public class UTF8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}

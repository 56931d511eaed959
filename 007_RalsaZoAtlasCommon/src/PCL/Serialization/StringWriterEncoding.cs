/*
 * A StringWriter that reports a chosen encoding, so an XML writer names that encoding in its
 * declaration instead of UTF-16.
 */
using System.IO;
using System.Text;

namespace RalsaZo.Atlas.Common.PCL.Serialization
{
    public class StringWriterEncoding : StringWriter
    {
        public StringWriterEncoding(StringBuilder sb, Encoding encoding) : base(sb)
        {
            Encoding = encoding;
        }

        public override Encoding Encoding { get; }
    }
}

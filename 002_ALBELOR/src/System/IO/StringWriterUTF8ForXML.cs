using System.Text;

namespace System.IO
{
    /// <summary>
    /// 本类将 UTF8 转为 string，作为默认写入 XML 文本的方式
    /// </summary>
    public class StringWriterUTF8ForXML : StringWriter
    {
        public StringWriterUTF8ForXML() : base()
        {

        }

        public StringWriterUTF8ForXML(StringBuilder builder) : base(builder)
        {

        }

        /// <summary>
        /// Reports UTF-8 so XmlWriter declares utf-8 instead of StringWriter's default UTF-16.
        /// </summary>
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }
}

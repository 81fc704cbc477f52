/*
 * Reads one attribute from the node an XPath selects in XML text.
 */
using System.Xml;

namespace Torvoza.Core
{
    public static class CommonService
    {
        /// <summary>
        /// 取配置文件中节点的属性值，没有时返回空字符串
        /// </summary>
        public static string GetConfigValue(string xmlText, string xpath, string attribute)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlText);
            XmlElement node = doc.SelectSingleNode(xpath) as XmlElement;
            // A missing node, a node that is not an element, or a missing attribute each give an
            // empty string; malformed XML makes LoadXml throw.
            return node == null ? string.Empty : node.GetAttribute(attribute);
        }
    }
}

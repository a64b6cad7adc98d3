/*
 * Converts an HTML string to plain text by parsing it with HtmlAgilityPack and walking the node
 * tree recursively. ConvertTo dispatches on node type and ConvertContentTo recurses into children.
 * OutputKnownElement adds list markers, line breaks after block-level tags and tabs after table
 * cells. Comments and ignored tags such as script and style produce no output. Both tag sets
 * belong to the instance and are filled once in the constructor.
 */
using System.Collections.Generic;
using HtmlAgilityPack;
using System.IO;

namespace CommonUtilities
{
    public class HtmlToText
    {
        public HtmlToText()
        {
            _lineBreaks = new HashSet<string>(new[] {"div", "p", "br", "address", "blockquote", "dl", "fieldset", "form", "h1", "h2", "h3", "h4", "h5", "h6", "table", "tr", "th", "ul", "li", "ol", "pre"});
            _ignores = new HashSet<string>(new[] {"script", "noscript", "style", "object", "head"});
        }


        private HashSet<string> _lineBreaks;
        private HashSet<string> _ignores;

        public string ConvertHtml(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            TextWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        private void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (HtmlNode subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }

        public void ConvertTo(HtmlNode node, TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    // don't output comments
                    break;

                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = node.ParentNode.Name;
                    if (_ignores.Contains(parentName))
                        break;

                    // get text
                    string html = ((HtmlTextNode) node).Text;
                    // Text that HtmlAgilityPack reports as an overlapped closing element is
                    // skipped rather than written as text.
                    if (HtmlNode.IsOverlappedClosingElement(html))
                    {
                        break;
                    }

                    // Whitespace-only text is dropped entirely, so "<b>a</b> <i>b</i>" becomes
                    // "ab". HTML entities are decoded only here.
                    if (html.Trim().Length > 0)
                        outText.Write(HtmlEntity.DeEntitize(html));
                    break;
                case HtmlNodeType.Element:
                    OutputKnownElement(node, outText);
                    break;
            }
        }

        private void OutputKnownElement(HtmlNode node, TextWriter outText)
        {
            // An ignored element returns before its children are visited, so its whole subtree is
            // skipped.
            if (_ignores.Contains(node.Name))
            {
                return;
            }

            if (node.Name == "li")
            {
                // add a tab to indicate the new line
                outText.Write("\t- ");
            }

            if (node.HasChildNodes)
            {
                ConvertContentTo(node, outText);
            }

            // Block tags add a break after their content. For example, "<ul><li>x</li></ul>" gives
            // "\t- x\r\n\r\n", with one break from li and one from ul. A td gets a tab instead,
            // and the enclosing tr ends the row.
            if (_lineBreaks.Contains(node.Name))
            {
                outText.Write("\r\n");
            }
            else if (node.Name == "td")
            {
                outText.Write("\t");
            }
        }
    }
}

// Stand-in for MarkdownDeep's Markdown converter, handed on to Markdig: Transform gives HTML when
// SummaryLength is 0, and otherwise a plain-text summary on one line, cut to SummaryLength characters
// when it is positive (a negative SummaryLength gives the whole text as the summary).
using System.Text.RegularExpressions;

namespace MarkdownDeep
{
    public class Markdown
    {
        public int SummaryLength { get; set; }

        public string Transform(string text)
        {
            text = text ?? string.Empty;
            if (SummaryLength == 0)
                return Markdig.Markdown.ToHtml(text);

            string summary = Regex.Replace(Markdig.Markdown.ToPlainText(text), @"\s+", " ").Trim();
            if (SummaryLength > 0 && summary.Length > SummaryLength)
                summary = summary.Substring(0, SummaryLength);
            return summary;
        }
    }
}

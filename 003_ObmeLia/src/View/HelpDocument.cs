/*
 * Turns the embedded HTML user guide into RTF pages in one pass of a regex tokenizer. Text runs
 * are decoded, whitespace-collapsed, escaped and appended to whichever builder `target` points at:
 * the panel introduction or the open sub-panel's own builder. Each opening tag pushes an Element
 * recording the RTF that closes it, and each closing tag pops elements until its match, writing
 * their close strings. Reaching a panel's closing tag, or the start of the next panel, calls
 * SavePage, which orders the sub-panels by their buttons and wraps each body in RtfHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ObmeLia.View
{
    /// <summary>
    /// The user guide (Resources/help/index.html — one page per panel) as read-only RTF.
    /// A panel with sub-panels gets one section per sub-panel, titled by its button caption
    /// and ordered like the buttons; the panel's introduction goes on top of the first section.
    /// </summary>
    internal sealed class HelpDocument
    {
        /// <summary>
        /// One panel's guide: Title comes from the navigation link text, or the panel name when
        /// none matches; a panel without sub-panels gets exactly one section whose key is null.
        /// </summary>
        internal sealed class Page
        {
            public string Title { get; set; }

            /// <summary>(banner button title, RTF body); null for a single page.</summary>
            public List<KeyValuePair<string, string>> Sections { get; } = new List<KeyValuePair<string, string>>();
        }

        // The panels that hold no guides.
        private static readonly HashSet<string> SkippedPanels = new HashSet<string> { "changelog", "ueber" };

        /// <summary>
        /// Anything inside these tags is dropped, including nested formatting, because the skip
        /// test looks at every element on the stack.
        /// </summary>
        private static readonly HashSet<string> SkippedTags = new HashSet<string>
        {
            "script", "style", "head", "nav", "button", "figure", "svg", "title"
        };

        /// <summary>
        /// Tags without a closing tag; they are never pushed, so a later closing tag does not pop
        /// past them, and only br produces output.
        /// </summary>
        private static readonly HashSet<string> VoidTags = new HashSet<string>
        {
            "img", "br", "meta", "link", "hr", "input"
        };

        public List<Page> Pages { get; } = new List<Page>();

        /// <summary>
        /// Font 0 is for text and font 1 for code; colours 1 to 3 (red, blue, green) are picked by
        /// \cf1 to \cf3; \fs20 is 10 pt because RTF sizes are in half-points. Each section body is
        /// appended after this and closed with "}".
        /// </summary>
        private const string RtfHeader = "{\\rtf1\\ansi\\deff0"
            + "{\\fonttbl{\\f0 Arial;}{\\f1 Courier New;}}"
            + "{\\colortbl ;\\red192\\green0\\blue0;\\red0\\green0\\blue160;\\red0\\green128\\blue0;}"
            + "\\fs20 ";

        private const string Rule = "-------------------------------------------------------------------------------------------------------";

        /// <summary>
        /// Reads the whole embedded resource as UTF-8 text before parsing.
        /// </summary>
        internal static HelpDocument FromResource()
        {
            using (System.IO.Stream stream = typeof(HelpDocument).Assembly.GetManifestResourceStream("ObmeLia.help.index.html"))
            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                return Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// Stack entry for an open tag: Skip hides its contents, Sub marks a sub-panel div whose
        /// pop sends output back to the intro, and Close is the RTF written on pop (empty writes
        /// nothing).
        /// </summary>
        private sealed class Element
        {
            public string Tag;
            public string Classes;
            public bool Skip;
            public string Sub;
            public string Close = "";
        }

        internal static HelpDocument Parse(string html)
        {
            // Page titles from the navigation links.
            Dictionary<string, string> titles =
                Regex.Matches(html, "<a href=\"#[^\"]*\" data-target=\"([^\"]+)\">([^<]*)</a>")
                     .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

            HelpDocument document = new HelpDocument();
            Stack<Element> stack = new Stack<Element>();
            string panel = null, buttonSub = null;
            // While `target` is null, Write discards everything.
            StringBuilder intro = null, buttonRtf = null, target = null;
            List<string> subOrder = new List<string>(), buttonOrder = new List<string>();
            Dictionary<string, StringBuilder> subs = new Dictionary<string, StringBuilder>();
            Dictionary<string, string> subTitles = new Dictionary<string, string>();
            // True right after a paragraph or line break starts, so the next text loses its
            // leading spaces.
            bool lineStart = true;
            // Colour for label captions, set by the most recent callout div.
            string footnoteColor = "\\cf2";

            void SavePage()
            {
                // Without an open panel this does nothing, so the call at a section's end followed
                // by the call at the next section's start adds only one page.
                if (panel == null) return;

                Page page = new Page { Title = titles.TryGetValue(panel, out string t) ? t : panel };
                if (subOrder.Count == 0)
                    page.Sections.Add(new KeyValuePair<string, string>(null, RtfHeader + intro + "}"));
                else
                {
                    // OrderBy is stable: keys with a button follow button order, and keys without
                    // one keep document order at the end; e.g. subOrder [b, a, c] with buttons [a,
                    // b] gives [a, b, c].
                    subOrder = subOrder.OrderBy(key => buttonOrder.IndexOf(key) < 0 ? int.MaxValue : buttonOrder.IndexOf(key)).ToList();
                    for (int i = 0; i < subOrder.Count; i++)
                    {
                        string key = subOrder[i];
                        // The panel's introduction on top of the first section.
                        string body = (i == 0 ? intro.ToString() : "") + subs[key];
                        // The section title is the button caption, or null when no button named
                        // this key.
                        page.Sections.Add(new KeyValuePair<string, string>(subTitles.TryGetValue(key, out string st) ? st : null, RtfHeader + body + "}"));
                    }
                }
                document.Pages.Add(page);
                panel = null;
            }

            void Write(string rtf, bool startsLine = false)
            {
                if (target == null) return;
                target.Append(rtf);
                // Records whether the appended RTF leaves the output at the start of a line.
                lineStart = startsLine;
            }

            // Group 1 is the closing slash, group 2 the tag name, group 3 the attributes, group 4
            // a text run; comments come first in the alternation so their contents are never
            // tokenized, and Singleline lets them span lines.
            foreach (Match token in Regex.Matches(html, @"<!--.*?-->|<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)", RegexOptions.Singleline))
            {
                if (token.Value.StartsWith("<!--")) continue;

                // Evaluated before this token's own element is pushed, so it reflects only the
                // enclosing elements.
                bool skipping = stack.Any(e => e.Skip);
                if (token.Groups[4].Success)
                {
                    // E.g. "Open&nbsp;the\n    file" becomes "Open the file", since \s also
                    // matches the decoded non-breaking space.
                    string text = Regex.Replace(WebUtility.HtmlDecode(token.Value), @"\s+", " ");
                    // Inside a sub-panel button the text is its caption.
                    if (buttonRtf != null) buttonRtf.Append(text);
                    // The caption is collected above even though the button itself is skipped.
                    if (skipping || target == null) continue;
                    if (lineStart) text = text.TrimStart();
                    if (text.Length > 0) Write(Escape(text));
                    continue;
                }

                string tag = token.Groups[2].Value.ToLowerInvariant(), attributes = token.Groups[3].Value;
                if (token.Groups[1].Value == "/")
                {
                    // The caption is stored and the button's position recorded for ordering the
                    // sections in SavePage.
                    if (tag == "button" && buttonSub != null)
                    {
                        subTitles[buttonSub] = buttonRtf.ToString().Trim();
                        buttonOrder.Add(buttonSub);
                        buttonSub = null; buttonRtf = null;
                    }
                    // Pops until the matching tag, also closing any inner elements left open; if
                    // nothing matches, the stack is emptied.
                    while (stack.Count > 0)
                    {
                        Element e = stack.Pop();
                        // Close is written only if neither the element nor any remaining ancestor
                        // is skipped.
                        if (!e.Skip && !stack.Any(x => x.Skip) && e.Close.Length > 0)
                            Write(e.Close, e.Close.EndsWith("\\par "));
                        if (e.Sub != null) target = intro;
                        if (e.Tag == tag) break;
                    }
                    // For a skipped panel this does nothing, because `panel` was never set.
                    if (tag == "section") SavePage();
                    continue;
                }
                if (VoidTags.Contains(tag))
                {
                    if (tag == "br" && !skipping) Write("\\line ", true);
                    continue;
                }

                string classes = Attribute(attributes, "class") ?? "";
                Element element = new Element { Tag = tag, Classes = classes };

                if (tag == "section" && classes.Contains("panel"))
                {
                    SavePage();
                    // E.g. id="panel-import" yields the panel name "import".
                    string name = (Attribute(attributes, "id") ?? "").Replace("panel-", "");
                    if (SkippedPanels.Contains(name))
                        element.Skip = true;
                    else
                    {
                        panel = name;
                        intro = new StringBuilder();
                        subOrder = new List<string>();
                        buttonOrder = new List<string>();
                        subs = new Dictionary<string, StringBuilder>();
                        subTitles = new Dictionary<string, string>();
                        target = intro;
                    }
                }
                else if (tag == "button" && Attribute(attributes, "data-sub") != null)
                {
                    // The button's content is skipped from the body, but its text still reaches
                    // buttonRtf as the caption.
                    buttonSub = Attribute(attributes, "data-sub");
                    buttonRtf = new StringBuilder();
                    element.Skip = true;
                }
                else if (SkippedTags.Contains(tag) || Attribute(attributes, "id") == "download-version" || classes.Contains("download-banner"))
                    element.Skip = true;
                else if (tag == "div" && classes.Split(' ').Contains("subpanel") && panel != null)
                {
                    string key = Attribute(attributes, "data-sub");
                    // A sub-panel keyed "only" gets no section of its own; its text stays in the
                    // current target.
                    if (key != "only")
                    {
                        element.Sub = key;
                        subOrder.Add(key);
                        subs[key] = new StringBuilder();
                        target = subs[key];
                    }
                }
                else if (!skipping)
                {
                    // Each case opens a paragraph or group and sets the matching Close; tags not
                    // listed are pushed with an empty Close and add nothing.
                    switch (tag)
                    {
                        case "h1":
                            Write("\\pard\\sa120{\\fs28\\b ", true);
                            element.Close = "}\\par ";
                            break;
                        case "h2":
                        case "h3":
                        case "legend":
                            // Sub-headings underlined with a rule.
                            Write("\\pard\\sb200\\sa0{\\fs24\\b ", true);
                            element.Close = "}\\par\\pard\\sa120 " + Rule + "\\par ";
                            break;
                        case "p":
                            Write("\\pard\\qj\\sa120 ", true);
                            element.Close = "\\par ";
                            break;
                        case "dt":
                            Write("\\pard\\qj\\sa120{\\b ", true);
                            // The term ends with a colon but no \par, so the dd text continues on
                            // the same paragraph and dd's \par ends it.
                            element.Close = ":} ";
                            break;
                        case "dd":
                            element.Close = "\\par ";
                            break;
                        case "li":
                            // 360 twips of left indent with the first line pulled back 200 twips,
                            // so the bullet hangs left of the wrapped text.
                            Write("\\pard\\li360\\fi-200\\sa60 \\bullet  ", true);
                            element.Close = "\\par ";
                            break;
                        case "div":
                            if (!classes.Contains("callout")) break;
                            // warn selects red, tip green, anything else blue; the colour stays in
                            // effect for labels until the next callout.
                            footnoteColor = classes.Contains("warn") ? "\\cf1" : (classes.Contains("tip") ? "\\cf3" : "\\cf2");
                            Write("\\pard\\qj\\li280\\ri280\\sa120 ", true);
                            element.Close = "\\par ";
                            break;
                        case "strong":
                        case "b":
                            Write(classes.Contains("label") ? "{\\b" + footnoteColor + " " : "{\\b ");
                            element.Close = classes.Contains("label") ? ":} " : "}";
                            break;
                        case "em":
                        case "i":
                            Write("{\\i ");
                            element.Close = "}";
                            break;
                        case "code":
                            Write("{\\f1 ");
                            element.Close = "}";
                            break;
                        case "span":
                            // A menu path bold, a bullet in front of a caption chip.
                            if (classes.Contains("menu-path"))
                            {
                                Write("{\\b ");
                                element.Close = "}";
                            }
                            else if (classes.Contains("chip"))
                            {
                                Write("\\bullet  ");
                                element.Close = "   ";
                            }

                            break;
                    }
                }
                // Every non-void opening tag is pushed, including skipped and unformatted ones, so
                // closing tags can find their match.
                stack.Push(element);
            }
            // Saves a panel whose section was never closed.
            SavePage();
            return document;
        }

        /// <summary>
        /// Finds only double-quoted values, returns the first match or null when absent, and leaves
        /// the value HTML-encoded.
        /// </summary>
        private static string Attribute(string attributes, string name)
        {
            Match m = Regex.Match(attributes, @"\b" + Regex.Escape(name) + @"=""([^""]*)""");
            return m.Success ? m.Groups[1].Value : null;
        }

        private static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char ch in text)
            {
                switch (ch)
                {
                    // RTF control characters get a backslash so they print literally.
                    case '\\':
                    case '{':
                    case '}':
                        sb.Append('\\').Append(ch);
                        break;
                    default:
                        if (ch > 127)
                            sb.Append("\\u").Append((int)(short)ch).Append('?');
                        else
                            sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}

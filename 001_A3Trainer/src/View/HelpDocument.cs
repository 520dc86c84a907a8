/*
 * Parse scans the HTML with one regular expression into comments, tags and text runs, keeping a
 * stack of open elements whose Skip flag silences everything inside them. Each panel section
 * becomes a Page. Text goes to the builder in target, which is either the panel's intro or the
 * current subpanel's builder, and each element stores in Close the RTF that ends it. Flush turns
 * the collected builders into sections when a panel ends or the next one starts, and once more at
 * the end of input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
/**
 * Turns the help page embedded in the executable into rich text the panel can show:
 * callouts and emphasis survive the conversion, pictures and the page's own
 * navigation do not.
 */
namespace A3_Trainer.View {
sealed class HelpDocument {
internal static HelpDocument FromResource() {
    using (Stream stream = typeof(HelpDocument).Assembly.GetManifestResourceStream("A3_Trainer.help.index.html"))
    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8)) return Parse(reader.ReadToEnd());
}
internal sealed class Page {
public string Title { get; set; }
public List<KeyValuePair<string, string>> Sections { get; } = new List<KeyValuePair<string, string>>();
}
/// <summary>
/// Font 0 is Arial for body text and font 1 is Courier New for code; color entries 1, 2 and 3 are
/// the red, blue and green used for callout labels.
/// </summary>
const string RtfHeader = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}{\\f1 Courier New;}}{\\colortbl ;\\red192\\green0\\blue0;\\red0\\green0\\blue160;\\red0\\green128\\blue0;}\\fs20 ";
const string Rule = "-------------------------------------------------------------------------------------------------------";
static readonly HashSet<string> SkippedPanels = new HashSet<string> { "changelog", "ueber" };
static readonly HashSet<string> SkippedTags = new HashSet<string> { "script", "style", "head", "nav", "button", "figure", "svg", "title" };
static readonly HashSet<string> VoidTags = new HashSet<string> { "img", "br", "meta", "link", "hr", "input" };
/// <summary>
/// An open tag on the stack: Close is the RTF written when it is popped, and Sub names the subpanel
/// whose builder it opened.
/// </summary>
sealed class Element {
public string Tag, Classes;
public bool Skip;
public string Close = "", Sub;
}
internal static HelpDocument Parse(string html) {
    HelpDocument document = new HelpDocument();
    // Maps each navigation link's data-target to its decoded text, which becomes the page title; a
    // panel without such a link keeps its name as title.
    Dictionary<string, string> titles = Regex.Matches(html, "<a href=\"#[^\"]*\" data-target=\"([^\"]+)\">([^<]*)</a>").Cast<Match>()
        .ToDictionary(link => link.Groups[1].Value, link => WebUtility.HtmlDecode(link.Groups[2].Value));
    Stack<Element> stack = new Stack<Element>();
    string panel = null;
    StringBuilder intro = null;
    List<string> subOrder = new List<string>(), buttonOrder = new List<string>();
    Dictionary<string, StringBuilder> subs = new Dictionary<string, StringBuilder>();
    Dictionary<string, string> subTitles = new Dictionary<string, string>();
    StringBuilder target = null;
    // True right after a paragraph or line break was opened, so that the next text run is
    // left-trimmed.
    bool lineStart = true;
    string calloutColor = "\\cf2", buttonSub = null;
    StringBuilder buttonText = null;
    void Flush() {
        if (panel == null) return;
        Page page = new Page { Title = titles.TryGetValue(panel, out string title) ? title : panel };
        // Without subpanels the page has one untitled section. Otherwise sections follow the order
        // of their tab buttons, subpanels without a button come last in document order, and the
        // intro goes only before the first section.
        if (subOrder.Count == 0) page.Sections.Add(new KeyValuePair<string, string>(null, RtfHeader + intro + "}"));
        else {
            subOrder = subOrder.OrderBy(key => buttonOrder.IndexOf(key) < 0 ? int.MaxValue : buttonOrder.IndexOf(key)).ToList();
            for (int i = 0; i < subOrder.Count; i++) {
                string key = subOrder[i];
                string text = (i == 0 ? intro.ToString() : "") + subs[key];
                page.Sections.Add(new KeyValuePair<string, string>(subTitles.TryGetValue(key, out string subTitle) ? subTitle : null, RtfHeader + text + "}"));
            }
        }
        document.Pages.Add(page);
        panel = null;
    }
    // Does nothing while target is null, so text before the first panel is dropped.
    void Append(string rtf, bool startsLine = false) { if (target != null) { target.Append(rtf); lineStart = startsLine; } }
    foreach (Match token in Regex.Matches(html, "<!--.*?-->|<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)", RegexOptions.Singleline)) {
        if (token.Value.StartsWith("<!--")) continue;
        bool skipped = stack.Any(open => open.Skip);
        if (token.Groups[4].Success) {
            // Whitespace runs collapse to one space. Button text is collected even though the
            // button is skipped, because it becomes a subsection title.
            string text = Regex.Replace(WebUtility.HtmlDecode(token.Value), @"\s+", " ");
            if (buttonText != null) buttonText.Append(text);
            if (!skipped && target != null) {
                if (lineStart) text = text.TrimStart();
                if (text.Length > 0) Append(Escape(text));
            }
        } else {
            string tag = token.Groups[2].Value.ToLowerInvariant(), attributes = token.Groups[3].Value;
            if (token.Groups[1].Value == "/") {
                // Closing a tab button records its trimmed text as its subsection's title and its
                // position in buttonOrder.
                if (tag == "button" && buttonSub != null) { subTitles[buttonSub] = buttonText.ToString().Trim(); buttonOrder.Add(buttonSub); buttonSub = null; buttonText = null; }
                // Pops until the matching tag, which also closes elements left open inside it. A
                // popped element writes its Close only if neither it nor any open element is
                // skipped, and leaving a subpanel sends output back to intro.
                while (stack.Count > 0) {
                    Element closed = stack.Pop();
                    if (!closed.Skip && !stack.Any(open => open.Skip) && closed.Close.Length > 0) Append(closed.Close, closed.Close.EndsWith("\\par "));
                    if (closed.Sub != null) target = intro;
                    if (closed.Tag == tag) break;
                }
                // Flush returns at once when panel is null, so closing a skipped panel adds no
                // page.
                if (tag == "section") Flush();
            } else if (VoidTags.Contains(tag)) { if (tag == "br" && !skipped) Append("\\line ", true); }
            else {
                string classes = Attribute(attributes, "class") ?? "";
                Element element = new Element { Tag = tag, Classes = classes };
                if (tag == "section" && classes.Contains("panel")) {
                    Flush();
                    // The page name is the id without "panel-". Panels listed in SkippedPanels are
                    // marked Skip, which drops their whole content.
                    string name = (Attribute(attributes, "id") ?? "").Replace("panel-", "");
                    if (!SkippedPanels.Contains(name)) { panel = name; intro = new StringBuilder(); subOrder = new List<string>(); buttonOrder = new List<string>(); subs = new Dictionary<string, StringBuilder>(); subTitles = new Dictionary<string, string>(); target = intro; }
                    else element.Skip = true;
                } else if (tag == "button" && Attribute(attributes, "data-sub") != null) { buttonSub = Attribute(attributes, "data-sub"); buttonText = new StringBuilder(); element.Skip = true; }
                else if (SkippedTags.Contains(tag) || Attribute(attributes, "id") == "download-version" || classes.Contains("download-banner")) element.Skip = true;
                else if (tag == "div" && classes.Split(' ').Contains("subpanel") && panel != null) {
                    string sub = Attribute(attributes, "data-sub");
                    // A subpanel with data-sub "only" gets no section of its own; its content
                    // stays in the current target.
                    if (sub != "only") { element.Sub = sub; subOrder.Add(sub); subs[sub] = new StringBuilder(); target = subs[sub]; }
                } else if (!skipped) switch (tag) {
                    // Block tags pass true to Append so the following text is left-trimmed; inline
                    // tags pass false.
                    case "h1": Append("\\pard\\sa120{\\fs28\\b ", true); element.Close = "}\\par "; break;
                    case "h2": case "h3": case "legend": Append("\\pard\\sb200\\sa0{\\fs24\\b ", true); element.Close = "}\\par" + "\\pard\\sa120 " + Rule + "\\par "; break;
                    case "p": Append("\\pard\\qj\\sa120 ", true); element.Close = "\\par "; break;
                    case "dt": Append("\\pard\\qj\\sa120{\\b ", true); element.Close = ":} "; break;
                    case "dd": element.Close = "\\par "; break;
                    case "li": Append("\\pard\\li360\\fi-200\\sa60 \\bullet  ", true); element.Close = "\\par "; break;
                    case "div":
                        if (!classes.Contains("callout")) break;
                        // warn gives red, tip green and anything else blue; the value stays until
                        // the next callout and colors later label elements.
                        calloutColor = classes.Contains("warn") ? "\\cf1" : classes.Contains("tip") ? "\\cf3" : "\\cf2";
                        Append("\\pard\\qj\\li280\\ri280\\sa120 ", true); element.Close = "\\par "; break;
                    case "strong": case "b": Append(classes.Contains("label") ? "{\\b" + calloutColor + " " : "{\\b ", false); element.Close = classes.Contains("label") ? ":} " : "}"; break;
                    case "em": case "i": Append("{\\i ", false); element.Close = "}"; break;
                    case "code": Append("{\\f1 ", false); element.Close = "}"; break;
                    case "span":
                        if (classes.Contains("menu-path")) { Append("{\\b ", false); element.Close = "}"; }
                        else if (classes.Contains("chip")) { Append("\\bullet  ", false); element.Close = "   "; }
                        break;
                }
                // Every non-void opening tag is pushed, even inside skipped content, so closing
                // tags still pair up.
                stack.Push(element);
            }
        }
    }
    Flush();
    return document;
}
/// <summary>
/// Finds only double-quoted attributes and returns null when the attribute is absent.
/// </summary>
static string Attribute(string attributes, string name) { Match match = Regex.Match(attributes, @"\b" + Regex.Escape(name) + @"=""([^""]*)"""); return match.Success ? match.Groups[1].Value : null; }
static string Escape(string text) {
    StringBuilder result = new StringBuilder(text.Length);
    foreach (char character in text) {
        if (character == '\\' || character == '{' || character == '}') result.Append('\\').Append(character);
        else if (character > 127) result.Append("\\u").Append((short)character).Append('?');
        else result.Append(character);
    }
    return result.ToString();
}
public List<Page> Pages { get; } = new List<Page>();
}}

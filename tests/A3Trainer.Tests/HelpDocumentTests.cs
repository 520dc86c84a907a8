/*
 * Checks that HelpDocument.Parse turns each panel section into a page and orders its subpanels by
 * their buttons.
 */
extern alias A3Trainer;
using System.Linq;
using A3Trainer::A3_Trainer.View;
using Xunit;

public class HelpDocumentTests
{
    [Fact]
    public void PanelsBecomePagesAndSubpanelsFollowTheirButtons()
    {
        const string html = "<nav><a href=\"#a\" data-target=\"start\">Erste &amp; Schritte</a></nav>"
            + "<section class=\"panel\" id=\"panel-start\"><p>Einleitung</p>"
            + "<button data-sub=\"zwei\">Zwei</button><button data-sub=\"eins\">Eins</button>"
            + "<div class=\"subpanel\" data-sub=\"ohne\"><p>C</p></div>"
            + "<div class=\"subpanel\" data-sub=\"eins\"><p>A</p></div>"
            + "<div class=\"subpanel\" data-sub=\"zwei\"><p>B</p></div></section>"
            + "<section class=\"panel\" id=\"panel-changelog\"><p>x</p></section>"
            + "<section class=\"panel\" id=\"panel-ende\"><p>Schluss</p></section>";
        HelpDocument document = HelpDocument.Parse(html);
        // The nav link's text, entity-decoded, titles the start panel; the changelog panel is left
        // out, and the unlinked end panel takes its id's suffix.
        Assert.Equal(new[] { "Erste & Schritte", "ende" }, document.Pages.Select(p => p.Title).ToArray());
        // Subpanels follow button order, and the one without a button comes last with a null key.
        Assert.Equal(new[] { "Zwei", "Eins", null }, document.Pages[0].Sections.Select(s => s.Key).ToArray());
        Assert.Contains("Einleitung", document.Pages[0].Sections[0].Value);
        Assert.Contains("Schluss", document.Pages[1].Sections.Single().Value);
    }
}

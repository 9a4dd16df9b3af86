/*
 * Checks the first start on fresh storage: the example files written to the card, the editor with
 * its ads, and the tips dialog. It then starts again on the same folders and finally on a card
 * where the example folder cannot be made.
 */
using System.IO;
using Xunit;

namespace WebShell.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void FirstStartOpensTheExampleInTheEditorWithAdsAndTheTips()
        {
            string storage, data;
            using (var phone = new PhoneSession())
            {
                storage = phone.Storage;
                data = phone.Data;
                var screen = phone.Until("activity: CodeActivity \"index.html\"");
                Assert.Contains("MyWebView webview", screen);
                Assert.Contains("EditorInputEditText txtEditorInput", screen);
                Assert.Contains("AdView adView", screen);
                // The tips dialog's button starts disabled under its read-me label and later turns
                // into OK, which is waited for for up to 15 s.
                Assert.Contains("Button \"Read important text above\" disabled", screen);

                Assert.Contains("<div id='hello'>Hello world</div>", File.ReadAllText(Path.Combine(phone.Example, "index.html")));
                Assert.Contains(".roundedButton", File.ReadAllText(Path.Combine(phone.Example, "styles.css")));
                Assert.Contains("function setText(val)", File.ReadAllText(Path.Combine(phone.Example, "textSetter.js")));

                // Not bought: ads are requested and Remove ads is offered.
                Assert.Contains("ad: banner request", phone.Log);
                Assert.Contains("error: 'Read important text above' is disabled", phone.Send("tap Read important text above"));
                phone.Until("Button \"OK\"", 15000);
                phone.Ok("tap OK");
                Assert.DoesNotContain("dialog:", phone.Ok("show"));
                Assert.DoesNotContain("error", phone.Send("menu menuRemoveAds"));
            }
            // A second start on the same folders shows no tips dialog, even after half a second.
            using (var again = new PhoneSession(storage, data))
            {
                again.Until("activity: CodeActivity \"index.html\"");
                again.Ok("wait 500");
                Assert.DoesNotContain("dialog:", again.Ok("show"));
            }

            // Storage the example cannot be written to: the editor opens with the built-in example.
            var card = Path.Combine(Path.GetTempPath(), "webshell-tests", System.Guid.NewGuid().ToString("N"), "sdcard");
            Directory.CreateDirectory(card);
            // A plain file named WebShell at the card root keeps the app from making its folder
            // there. The example cannot be written, so the editor must show the built-in one,
            // whose text contains setText.
            File.WriteAllText(Path.Combine(card, "WebShell"), "");
            using (var unwritable = new PhoneSession(card))
            {
                unwritable.Until("activity: CodeActivity");
                unwritable.UntilOk("click .view-lines ::-p-text(setText)");
            }
        }
    }
}

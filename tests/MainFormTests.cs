using Microsoft.Web.WebView2.WinForms;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ObemDesktop
{
    public class MainFormTests
    {
        // Shows the form as Program starts it and runs its messages until the page has opened.
        private static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            Pump(() => !Loading(form).Visible);
            return form;
        }

        private static void Pump(Func<bool> done)
        {
            // The 5000 ms cap ends the wait without failing, so the assertion after each Pump
            // reports a page that never came.
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 5000) Application.DoEvents();
        }

        private static Panel Loading(Form form)
        {
            // Single throws unless the form holds exactly one Panel, so another panel on MainForm
            // breaks these helpers.
            return form.Controls.OfType<Panel>().Single();
        }

        private static WebView2 Browser(Form form)
        {
            return form.Controls.OfType<WebView2>().Single();
        }

        private static string Note(Form form)
        {
            return Loading(form).Controls.OfType<Label>().Last().Text;
        }

        [Fact]
        public void PageOpensAndLoadingPanelHides()
        {
            using (var form = Open()) Assert.False(Loading(form).Visible);
        }

        [Fact]
        public void FailedNavigationBringsLoadingPanelBack()
        {
            using (var form = Open())
            {
                Browser(form).Source = new Uri("https://app.obem.local/missing.html");
                Pump(() => Loading(form).Visible);
                Assert.True(Loading(form).Visible);
                Assert.StartsWith("Не удалось открыть рабочее место. Код: ", Note(form));
            }
        }

        [Fact]
        public void MissingIndexShowsStartupErrorAbovePage()
        {
            var index = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dist", "index.html");
            // Moving the index aside makes startup fail; the finally puts it back so later tests
            // still find it.
            File.Move(index, index + ".away");
            try
            {
                using (var form = new MainForm())
                {
                    form.Show();
                    Pump(() => Note(form).StartsWith("Не удалось запустить"));
                    Assert.StartsWith("Не удалось запустить приложение.", Note(form));
                    Assert.Contains("Не найдены файлы приложения.", Note(form));
                    // A lower child index is nearer the top of the z-order, so the error shows
                    // over the page.
                    Assert.True(form.Controls.GetChildIndex(Loading(form)) < form.Controls.GetChildIndex(Browser(form)));
                }
            }
            finally
            {
                File.Move(index + ".away", index);
            }
        }

        [Fact]
        public void NonWebLinkIsHandledAndStartsNothing()
        {
            using (var form = Open())
            {
                // Mono refuses to start any URL, so starting this one would throw here.
                Assert.True(Browser(form).CoreWebView2.OpenWindow("mailto:office@obem.local").Handled);
            }
        }

        [Fact]
        public void BridgeAnswersVersionUntilFormCloses()
        {
            var form = Open();
            var core = Browser(form).CoreWebView2;
            core.PostMessageFromPage("version");
            core.PostMessageFromPage("other");
            // Close disposes a form shown without a dialog, so only the first version request gets
            // a reply.
            form.Close();
            core.PostMessageFromPage("version");
            Assert.Equal(new[] { Application.ProductVersion }, core.MessagesToPage);
        }
    }
}

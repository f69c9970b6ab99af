/*
 * Hosts a web application inside a WebView2 control, serving pages from the "dist" folder next to
 * the executable through a virtual https host. A full-size loading panel covers the browser until
 * the first navigation succeeds, and the same panel shows startup errors. Initialization runs once
 * the form is shown, because the CoreWebView2 object exists only after EnsureCoreWebView2Async
 * completes. A NativeBridge is attached to that object and disposed when the form closes.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ObemDesktop
{
    internal sealed class MainForm : Form
    {
        private readonly WebView2 browser = new WebView2();
        private readonly Panel loading = new Panel();
        private readonly Label loadingTitle = new Label();
        private readonly Label loadingNote = new Label();
        private NativeBridge bridge;

        public MainForm()
        {
            Text = "Объём — строительные измерения";
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(980, 680);
            Size = new Size(1440, 900);
            BackColor = Color.FromArgb(23, 33, 43);

            browser.Dock = DockStyle.Fill;
            // Creation properties take effect only if set before the core is created, so this
            // happens in the constructor, ahead of EnsureCoreWebView2Async.
            browser.CreationProperties = new CoreWebView2CreationProperties
            {
                UserDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Obem", "UserData"),
            };

            loading.Dock = DockStyle.Fill;
            loading.BackColor = Color.FromArgb(23, 33, 43);

            loadingTitle.AutoSize = true;
            loadingTitle.ForeColor = Color.White;
            loadingTitle.Font = new Font("Segoe UI", 22F, FontStyle.Bold);
            loadingTitle.Text = "ОБЪЁМ";

            loadingNote.AutoSize = true;
            loadingNote.ForeColor = Color.FromArgb(196, 208, 216);
            loadingNote.Font = new Font("Segoe UI", 12F, FontStyle.Regular);
            loadingNote.Text = "Открываем рабочее место…";

            loading.Controls.Add(loadingTitle);
            loading.Controls.Add(loadingNote);
            // The panel is added first, which puts it in front of the browser even though both
            // fill the form.
            Controls.Add(loading);
            Controls.Add(browser);

            loading.Resize += delegate { CenterLoading(); };
            // Exceptions cannot escape this async handler because InitializeAsync catches
            // everything and reports it on the loading panel.
            Shown += async delegate { await InitializeAsync(); };
        }

        private void CenterLoading()
        {
            loadingTitle.Left = Math.Max(24, (loading.ClientSize.Width - loadingTitle.Width) / 2);
            // The offset of 90 reserves room for the title and note together, and every position
            // keeps a margin of at least 24 pixels. For example, a 900-pixel-high panel puts the
            // title top at (900 - 90) / 2 = 405.
            loadingTitle.Top = Math.Max(24, (loading.ClientSize.Height - 90) / 2);
            loadingNote.Left = Math.Max(24, (loading.ClientSize.Width - loadingNote.Width) / 2);
            loadingNote.Top = loadingTitle.Bottom + 12;
        }

        private async System.Threading.Tasks.Task InitializeAsync()
        {
            try
            {
                CenterLoading();
                await browser.EnsureCoreWebView2Async();
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dist");
                var index = Path.Combine(folder, "index.html");
                // A missing index page throws here, so the catch block reports it instead of the
                // browser showing a blank navigation error.
                if (!File.Exists(index)) throw new FileNotFoundException("Не найдены файлы приложения.", index);

                browser.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "app.obem.local",
                    folder,
                    CoreWebView2HostResourceAccessKind.Allow);
                browser.CoreWebView2.Settings.AreDevToolsEnabled = false;
                browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                browser.CoreWebView2.Settings.IsStatusBarEnabled = false;

                bridge = new NativeBridge(browser.CoreWebView2);
                bridge.Attach();
                browser.CoreWebView2.NewWindowRequested += OpenExternalLink;
                // The handler is attached before Source is set, so it sees the first navigation. A
                // failed navigation brings the panel back with the WebErrorStatus code.
                browser.NavigationCompleted += delegate(object sender, CoreWebView2NavigationCompletedEventArgs args)
                {
                    if (args.IsSuccess)
                    {
                        loading.Visible = false;
                        browser.Focus();
                    }
                    else
                    {
                        ShowStartupError("Не удалось открыть рабочее место. Код: " + args.WebErrorStatus);
                    }
                };
                browser.Source = new Uri("https://app.obem.local/index.html");
            }
            catch (Exception error)
            {
                ShowStartupError(
                    "Не удалось запустить приложение.\n\n" +
                    "Перезагрузите компьютер и попробуйте ещё раз. Если ошибка повторится, передайте этот текст: " + error.Message);
            }
        }

        private void OpenExternalLink(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Marking the request handled stops WebView2 from opening its own window. Only
            // absolute http and https links are passed to the default browser; all others are
            // dropped.
            e.Handled = true;
            Uri uri;
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        private void ShowStartupError(string message)
        {
            loading.Visible = true;
            loadingNote.Text = message;
            // A height of 0 leaves the height unbounded, so the auto-sized label wraps long
            // messages. The width is at least 360, for example 1320 on a 1440-pixel panel.
            loadingNote.MaximumSize = new Size(Math.Max(360, loading.ClientSize.Width - 120), 0);
            loadingNote.TextAlign = ContentAlignment.MiddleCenter;
            CenterLoading();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The bridge stays null if startup failed before it was created.
            if (bridge != null) bridge.Dispose();
            base.OnFormClosed(e);
        }
    }
}

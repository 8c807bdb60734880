// Stand-in for CefSharp (the Chromium renderer), which is not served and is not rebuilt here.
// A plain control that shows a local page as WinForms controls and runs its scripts (Pagina.cs, shared
// with the Awesomium stand-in), raises FrameLoadEnd from another thread after the page is shown, as CEF
// does, records each script it is asked to run in ScriptsExecutats and runs it on the page, where the
// objects given to RegisterJsObject are reached by their names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Pagines;

namespace CefSharp
{
    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class CefSettings
    {
        public Dictionary<string, string> CefCommandLineArgs = new Dictionary<string, string>();
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings, bool performDependencyCheck, bool shutdownOnProcessExit)
        {
            IsInitialized = true;
            return true;
        }
    }

    public class BrowserSettings
    {
        public bool FileAccessFromFileUrlsAllowed, UniversalAccessFromFileUrlsAllowed, TextAreaResizeDisabled, ApplicationCacheDisabled;
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public BrowserSettings BrowserSettings = new BrowserSettings();
        public List<string> ScriptsExecutats = new List<string>();

        private readonly Pagina pagina;

        public ChromiumWebBrowser(string address)
        {
            pagina = new Pagina(File.ReadAllText(address), Console.Error.WriteLine, (s, e) => OnKeyDown(e), (s, e) => OnKeyUp(e));
            Controls.Add(pagina.Panell);
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            pagina.Motor.SetValue(name, objectToBind);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            new Thread(() =>
            {
                Thread.Sleep(1000);
                EventHandler<FrameLoadEndEventArgs> handler = FrameLoadEnd;
                if (handler != null) handler(this, new FrameLoadEndEventArgs());
            }) { IsBackground = true }.Start();
        }

        public void ExecuteScriptAsync(string script)
        {
            lock (ScriptsExecutats) ScriptsExecutats.Add(script);
            pagina.Executar(script);
        }
    }
}

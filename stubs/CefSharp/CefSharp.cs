// Stand-in for CefSharp (the Chromium renderer), which is not served and is not rebuilt here.
// A plain control that loads a local page, raises FrameLoadEnd from another thread after the page
// is shown, as CEF does, records each script it is asked to run in ScriptsExecutats, and keeps the
// bound objects: a script that calls a function of the page runs the objecteNatiu-style calls
// written in that function's body (name.method()), the only script it carries out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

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

        private readonly string pagina;
        private readonly Dictionary<string, object> objectes = new Dictionary<string, object>();

        public ChromiumWebBrowser(string address)
        {
            pagina = File.ReadAllText(address);
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            objectes[name] = objectToBind;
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
            Match funcio = Regex.Match(script, @"^\s*(\w+)\s*\(");
            if (!funcio.Success) return;
            Match cos = Regex.Match(pagina, @"function\s+" + funcio.Groups[1].Value + @"\s*\([^)]*\)\s*\{(?<cos>[^}]*)\}");
            foreach (Match crida in Regex.Matches(cos.Groups["cos"].Value, @"(\w+)\.(\w+)\(\)"))
            {
                object objecte;
                if (objectes.TryGetValue(crida.Groups[1].Value, out objecte))
                {
                    objecte.GetType().GetMethod(crida.Groups[2].Value).Invoke(objecte, null);
                }
            }
        }
    }
}

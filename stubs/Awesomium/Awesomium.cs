// Stand-in for Awesomium (a Chromium-based renderer), which is not served and is not rebuilt here.
// A plain control: it shows the local page named by Source as WinForms controls and runs its scripts
// (Pagina.cs, shared with the CefSharp stand-in), raises DocumentReady and then the page's window.onload,
// records every script it is asked to run in ScriptsExecutats, and keeps the global objects and the
// methods bound on them: the page, or JSObject.Invoke, calls a bound handler.
// A script error goes to ConsoleMessage afterwards, through the control's messages, as the renderer's console
// tells it: not inside the call that ran the script, and not at all before the control has a window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using Pagines;

namespace Awesomium.Core
{
    public enum WebViewType { Offscreen, Window }

    public class WebPreferences
    {
        public static WebPreferences Default = new WebPreferences();

        public bool Plugins, SmoothScrolling, AppCache, CanScriptsAccessClipboard, FileAccessFromFileURL, UniversalAccessFromFileURL, WebSecurity;
    }

    public class WebSession
    {
        // The stand-in keeps no cache.
        public void ClearCache()
        {
        }
    }

    public static class WebCore
    {
        public static WebSession CreateWebSession(WebPreferences preferences)
        {
            return new WebSession();
        }
    }

    public class UrlEventArgs : EventArgs
    {
    }

    public delegate void UrlEventHandler(object sender, UrlEventArgs e);

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; internal set; }
    }

    public delegate void ConsoleMessageEventHandler(object sender, ConsoleMessageEventArgs e);

    public class JSValue
    {
        private readonly object valor;

        public JSValue(object valor)
        {
            this.valor = valor;
        }

        public static implicit operator JSValue(string valor)
        {
            return new JSValue(valor);
        }

        public static explicit operator string(JSValue valor)
        {
            return valor == null ? null : Convert.ToString(valor.valor);
        }

        public override string ToString()
        {
            return Convert.ToString(valor);
        }
    }

    public class JavascriptMethodEventArgs : EventArgs
    {
        public string MethodName { get; internal set; }
        public JSValue[] Arguments { get; internal set; }
        public JSValue Result { get; set; }
    }

    public delegate void JavascriptMethodEventHandler(object sender, JavascriptMethodEventArgs e);

    public class JSObject
    {
        private readonly Dictionary<string, JavascriptMethodEventHandler> metodes = new Dictionary<string, JavascriptMethodEventHandler>();
        private readonly Engine motor;
        private readonly JsObject objecteJs;

        internal JSObject(Engine motor, string nom)
        {
            this.motor = motor;
            objecteJs = new JsObject(motor);
            motor.SetValue(nom, objecteJs);
        }

        public void Bind(string methodName, bool hasReturnValue, JavascriptMethodEventHandler handler)
        {
            metodes[methodName] = handler;
            objecteJs.Set(methodName, new ClrFunction(motor, methodName, (thisObj, arguments) =>
            {
                JSValue resultat = Invoke(methodName, arguments.Select(a => new JSValue(a.ToObject())).ToArray());
                return resultat == null ? JsValue.Undefined : new JsString((string)resultat);
            }));
        }

        /// <summary>Calls the handler bound to methodName as the page does, and gives back its result.</summary>
        public JSValue Invoke(string methodName, params JSValue[] args)
        {
            JavascriptMethodEventArgs e = new JavascriptMethodEventArgs { MethodName = methodName, Arguments = args };
            metodes[methodName](this, e);
            return e.Result;
        }
    }
}

namespace Awesomium.Windows.Forms
{
    using Awesomium.Core;

    public class WebSessionProvider : Component
    {
        public WebPreferences Preferences { get; set; }
        public List<WebControl> Views { get; private set; }

        public WebSessionProvider(IContainer container)
        {
            Views = new List<WebControl>();
            container.Add(this);
        }
    }

    public class WebControl : Control
    {
        public event UrlEventHandler DocumentReady;
        public event ConsoleMessageEventHandler ConsoleMessage;

        public WebViewType ViewType { get; set; }
        public List<string> ScriptsExecutats = new List<string>();

        private Uri source;
        private Pagina pagina;
        private readonly Dictionary<string, JSObject> objectesGlobals = new Dictionary<string, JSObject>();

        public WebControl(IContainer container)
        {
            container.Add(this);
            pagina = new Pagina("", Error, null, null);
        }

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                if (IsHandleCreated) BeginInvoke(new Action(Carregar));
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BeginInvoke(new Action(Carregar));
        }

        private void Carregar()
        {
            if (source == null || !source.IsFile) return;
            objectesGlobals.Clear();
            Controls.Clear();
            pagina = new Pagina(File.ReadAllText(source.LocalPath), Error, (s, e) => OnKeyDown(e), (s, e) => OnKeyUp(e));
            Controls.Add(pagina.Panell);
            UrlEventHandler handler = DocumentReady;
            if (handler != null) handler(this, new UrlEventArgs());
            pagina.Executar("if (typeof window.onload == 'function') window.onload();");
        }

        private void Error(string missatge)
        {
            ConsoleMessageEventHandler handler = ConsoleMessage;
            if (handler != null && IsHandleCreated) BeginInvoke(handler, this, new ConsoleMessageEventArgs { Message = missatge });
        }

        public JSObject CreateGlobalJavascriptObject(string name)
        {
            if (!objectesGlobals.ContainsKey(name)) objectesGlobals[name] = new JSObject(pagina.Motor, name);
            return objectesGlobals[name];
        }

        public void ExecuteJavascript(string script)
        {
            ExecuteJavascriptWithResult(script);
        }

        public JSValue ExecuteJavascriptWithResult(string script)
        {
            lock (ScriptsExecutats) ScriptsExecutats.Add(script);
            return new JSValue(pagina.Executar(script));
        }
    }
}

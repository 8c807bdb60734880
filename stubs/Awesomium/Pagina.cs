// Part of the renderer stand-ins (Awesomium and CefSharp, which link this one file): a local page shown as
// plain WinForms controls in a FlowLayoutPanel, in document order, one for each element of the body that has
// an onclick or an id: a Button (its click runs the onclick), a CheckBox or a TextBox for an input (with its
// placeholder as a Label before it), a ProgressBar for a progress, a Label for any other element.
// The page's inline scripts run in Jint (a JavaScript interpreter) with window, atob and
// document.getElementById, which answers the control (value, checked, textContent, innerHTML).
// One script runs at a time, whatever thread it comes from; keys pressed in the controls go on to the renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;

namespace Pagines
{
    internal class Pagina
    {
        public readonly Engine Motor = new Engine();
        public readonly FlowLayoutPanel Panell = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };

        private readonly Dictionary<string, ElementPagina> elements = new Dictionary<string, ElementPagina>();
        private readonly Action<string> error;

        public Pagina(string html, Action<string> error, KeyEventHandler teclaPremuda, KeyEventHandler teclaAlliberada)
        {
            this.error = error;
            string cos = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline).Groups[1].Value;
            foreach (Match etiqueta in Regex.Matches(cos, @"<(\w+)([^>]*)>"))
            {
                string nom = etiqueta.Groups[1].Value.ToLower(), atributs = etiqueta.Groups[2].Value, id = Atribut(atributs, "id"), onclick = Atribut(atributs, "onclick");
                if (id == null && onclick == null) continue;
                string resta = cos.Substring(etiqueta.Index + etiqueta.Length);
                string text = WebUtility.HtmlDecode(Regex.Replace(Regex.Match(resta, @"^(.*?)</" + nom + ">", RegexOptions.Singleline).Groups[1].Value, "<[^>]*>", "")).Trim();
                Control control;
                if (onclick != null || nom == "button")
                {
                    control = new Button { Text = text, AutoSize = true };
                    control.Click += (s, e) => Executar(onclick);
                }
                else if (nom == "input" && Atribut(atributs, "type") == "checkbox")
                {
                    control = new CheckBox { Text = WebUtility.HtmlDecode(Regex.Match(resta, "^[^<]*").Value).Trim(), AutoSize = true };
                }
                else if (nom == "input")
                {
                    string placeholder = Atribut(atributs, "placeholder");
                    if (placeholder != null) Panell.Controls.Add(new Label { Text = placeholder, AutoSize = true });
                    control = new TextBox { Width = 250 };
                }
                else if (nom == "progress")
                {
                    control = new ProgressBar { Maximum = int.Parse(Atribut(atributs, "max") ?? "100") };
                }
                else
                {
                    control = new Label { Text = text, AutoSize = true, MaximumSize = new System.Drawing.Size(360, 0) };
                    if (nom == "div")
                    {
                        if (Panell.Controls.Count > 0) Panell.SetFlowBreak(Panell.Controls[Panell.Controls.Count - 1], true);
                        Panell.SetFlowBreak(control, true);
                    }
                }
                control.KeyDown += teclaPremuda;
                control.KeyUp += teclaAlliberada;
                Panell.Controls.Add(control);
                if (id != null) elements[id] = new ElementPagina(control);
            }

            JsObject document = new JsObject(Motor);
            document.Set("getElementById", new ClrFunction(Motor, "getElementById", (thisObj, arguments) =>
            {
                ElementPagina element;
                return elements.TryGetValue(arguments[0].ToString(), out element) ? JsValue.FromObject(Motor, element) : JsValue.Null;
            }));
            Motor.SetValue("document", document);
            Motor.SetValue("atob", new Func<string, string>(base64 => new string(Convert.FromBase64String(base64).Select(b => (char)b).ToArray())));
            Motor.Execute("var window = this;");
            foreach (Match script in Regex.Matches(html, @"<script[^>]*>(.*?)</script>", RegexOptions.Singleline))
            {
                Executar(script.Groups[1].Value);
            }
        }

        private static string Atribut(string atributs, string nom)
        {
            Match atribut = Regex.Match(atributs, @"\b" + nom + @"\s*=\s*""([^""]*)""");
            return atribut.Success ? WebUtility.HtmlDecode(atribut.Groups[1].Value) : null;
        }

        public object Executar(string script)
        {
            string missatge;
            lock (Motor)
            {
                try
                {
                    return Motor.Evaluate(script).ToObject();
                }
                catch (Exception e)
                {
                    missatge = e.Message;
                }
            }
            // The error is told once the engine is free: the renderer's console may run a script from another thread.
            error(missatge);
            return null;
        }
    }

    /// <summary>What document.getElementById answers: the control of an element, set on the control's thread.</summary>
    internal class ElementPagina
    {
        private readonly Control control;
        private int valorBarra;

        public ElementPagina(Control control)
        {
            this.control = control;
        }

        private void ALaUI(Action accio)
        {
            if (control.InvokeRequired) control.BeginInvoke(accio);
            else accio();
        }

        public object value
        {
            get { return control is ProgressBar ? (object)((ProgressBar)control).Value : control.Text; }
            set
            {
                ProgressBar barra = control as ProgressBar;
                if (barra == null) ALaUI(() => control.Text = Convert.ToString(value));
                else
                {
                    // A progress is set far more often than it changes: only a change goes to the control's thread.
                    int nou = Math.Max(0, Math.Min(barra.Maximum, Convert.ToInt32(value)));
                    if (nou == valorBarra) return;
                    valorBarra = nou;
                    ALaUI(() => barra.Value = nou);
                }
            }
        }

        public bool @checked
        {
            get { return ((CheckBox)control).Checked; }
            set { ALaUI(() => ((CheckBox)control).Checked = value); }
        }

        public string textContent
        {
            set { ALaUI(() => control.Text = value); }
        }

        public string innerHTML
        {
            set { textContent = value; }
        }
    }
}

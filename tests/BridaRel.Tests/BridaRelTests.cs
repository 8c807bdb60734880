/*
 * Runs the program end to end against one shared fixture. The Manager constructor clears earlier
 * state and starts ApiServidor.exe on port 8972 with one account. It then starts a UI thread with
 * its own message loop, where it creates a Jalrotor, logs it in and sets a seller. The tests drive
 * the windows this opens: they call navegar or the explorer's objecteNatiu methods on the UI
 * thread, and answer Mono's dialogs and message boxes through their private fields. They then poll
 * with Esperar until the page's recorded scripts, or the files in the server's data folder, show
 * the result. All tests share the one UI thread, server and Sync process, so test parallelization
 * is disabled for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Awesomium.Core;
using Comu;
using BridaRel.Finestres;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaRel.Tests
{
    /// <summary>
    /// The Manager's part, as the example host does it: Jalrotor on a UI thread, started from the
    /// folder that holds BridaRel Sync.exe and web/, against the API stand-in. The Sync is its own process.
    /// </summary>
    public class Manager : IDisposable
    {
        /// <summary>
        /// Five folders up from the test binary, then bin/Manager. It is passed to inicialitzar as
        /// the Manager's folder, and an update is extracted into it in
        /// UnaVersioMesNovaDescarregaIExtreuLActualitzacio.
        /// </summary>
        public readonly string rutaManager = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "bin", "Manager"));
        public readonly string dades = Path.Combine(Path.GetTempPath(), "BridaRelTests_dades");
        public readonly string local = Path.Combine(Path.GetTempPath(), "BridaRelTests_local");
        /// <summary>
        /// The MD5 hash of the user name. The user's server files live under dades/&lt;usuari&gt;
        /// (see Servidor), and the downloaded copies live under the temp folder
        /// Constants.nomCarpetaTempJalrotor/&lt;usuari&gt;.
        /// </summary>
        public readonly string usuari = Funcions.calcularHashMD5("usuari2");
        public readonly Process servidor;
        public readonly Jalrotor jalrotor;
        public readonly bool validat;
        private readonly Control ui;
        private readonly Thread fil;

        public Manager()
        {
            // Above the pool's minimum, new threads are added only slowly. Raising the minimum
            // lets work queued by the program start at once.
            ThreadPool.SetMinThreads(32, 32);
            // Stops any Sync left from an earlier run before anything starts. Otherwise
            // inicialitzar could join that one rather than start its own, and ProcessosSync would
            // count it.
            AturarSync();
            // Deletes the server data, the local files and the user's temp folder, so that files
            // from an earlier run cannot satisfy the Esperar polls below.
            foreach (string carpeta in new[] { dades, local, Path.Combine(Path.GetTempPath(), Constants.nomCarpetaTempJalrotor, usuari) }) if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
            Directory.CreateDirectory(dades);
            File.WriteAllText(Path.Combine(dades, "usuaris.txt"), "usuari2 secret2\n");
            // The arguments are the port and the data folder; the port must match the URL set just
            // below.
            servidor = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApiServidor.exe"), "8972 " + dades) { UseShellExecute = false });
            Environment.SetEnvironmentVariable("URL_APIV3", "http://127.0.0.1:8972/");
            // The environment variable reaches processes started after this point, such as the
            // Sync. Constants.urlApiv3 changes the value this process uses.
            Constants.urlApiv3 = "http://127.0.0.1:8972/";
            // Local is called with empty content only to get the escaner folder created. The file
            // is then overwritten with a blank 200×300 JPEG. ESCANER_CARPETA points the scanner at
            // that folder, so the escanejar call in the tests has exactly this one page to scan.
            string escaner = Local("escaner/1.jpg", "");
            new Bitmap(200, 300).Save(escaner, System.Drawing.Imaging.ImageFormat.Jpeg);
            Environment.SetEnvironmentVariable("ESCANER_CARPETA", Path.GetDirectoryName(escaner));
            // As the README starts it: under Mono the Sync's web calls on its UI thread need pool threads
            // that its notifications' timers may hold.
            Environment.SetEnvironmentVariable("MONO_THREADS_PER_CPU", "16");

            // The control is created on the new thread, so calls marshalled through it run there.
            // The constructor waits on preparat until the control exists before using it.
            // Application.Run with no form keeps the thread's message loop going for the windows
            // the program opens.
            ManualResetEvent preparat = new ManualResetEvent(false);
            Control control = null;
            fil = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                preparat.Set();
                Application.Run();
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment for the clipboard and the common dialogs
            // that the tests use.
            fil.SetApartmentState(ApartmentState.STA);
            fil.Start();
            preparat.WaitOne();
            ui = control;

            Jalrotor j = null;
            bool v = false;
            // The Jalrotor is made and called on the UI thread because it opens windows there. Its
            // results go through the locals j and v because a lambda cannot assign the readonly
            // fields.
            ALaUI(() =>
            {
                j = new Jalrotor();
                j.inicialitzar("usuari2", "secret2", "ca", rutaManager);
                v = j.validarUsuariContrasenya("usuari2", "secret2");
                j.canviarVenedor(7, "Venedor", "venedor@example.com");
            });
            jalrotor = j;
            validat = v;
            // inicialitzar sends the Sync its command 0 two seconds after starting it.
            Thread.Sleep(3000);
        }

        public void Dispose()
        {
            // Ends the UI thread first, then the server, then any Sync processes.
            Fil.Acabar(ui, fil);
            servidor.Kill();
            AturarSync();
        }

        public static void AturarSync()
        {
            // pkill -f matches the whole command line, which is how a Sync run by mono can be
            // found. WaitForExit waits for pkill itself, not for the Sync to have ended.
            Process.Start(new ProcessStartInfo("pkill", "-f \"BridaRel Sync.exe\"") { UseShellExecute = false }).WaitForExit();
        }

        public static int ProcessosSync()
        {
            return Process.GetProcesses().Count(p => File.Exists("/proc/" + p.Id + "/cmdline") && File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains("BridaRel Sync.exe"));
        }

        public void ALaUI(Action accio)
        {
            Fil.AlFil(ui, accio);
        }

        /// <summary>Starts on the UI thread what opens a modal window, without waiting for it.</summary>
        public IAsyncResult Iniciar(Action accio)
        {
            // BeginInvoke returns at once. This keeps the test thread free to answer the modal
            // window that accio opens. The returned IAsyncResult completes when accio returns.
            return ui.BeginInvoke(accio);
        }

        public string Servidor(string ruta)
        {
            // The path of the server's copy of the user's file at ruta, inside dades/<usuari>.
            return Path.Combine(dades, usuari, ruta);
        }

        public string Local(string nom, string contingut)
        {
            // Creates any missing folders. Empty content still creates the file. Returns the full
            // path.
            string ruta = Path.Combine(local, nom);
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllText(ruta, contingut);
            return ruta;
        }

        /// <summary>
        /// Polls every 100 ms until valor gives neither null nor false, then returns that value;
        /// when the time limit passes, the Assert fails the test. For a bool, only true ends the
        /// wait. For a reference, any non-null value ends it. For an int, even 0 ends it at once,
        /// since 0 does not equal false. For example, Esperar(() =&gt; ProcessosSync() == 1)
        /// returns true once one Sync runs.
        /// </summary>
        public static T Esperar<T>(Func<T> valor, int segons = 30)
        {
            DateTime limit = DateTime.Now.AddSeconds(segons);
            T resultat;
            while ((resultat = valor()) == null || resultat.Equals(false))
            {
                Assert.True(DateTime.Now < limit, "Timed out");
                Thread.Sleep(100);
            }
            return resultat;
        }

        public static T Finestra<T>(Func<T, bool> condicio = null) where T : Form
        {
            // Returns the first visible open form of type T that passes condicio, waiting for one
            // to appear.
            return Esperar(() => Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (condicio == null || condicio(f))));
        }

        /// <summary>Navigates as the Manager does and waits for the explorer whose page has started.</summary>
        public Explorador Explorador(string ruta)
        {
            // After navegar, waits for the explorer window for that route. It then waits until the
            // page has run iniciarAplicacio, which is taken here as the sign that the page has
            // started.
            ALaUI(() => jalrotor.navegar(ruta, 2, "JalroTor " + ruta));
            Explorador explorador = Finestra<Explorador>(e => e.rutaInicial == ruta);
            Esperar(() => Scripts(explorador.wcExplorador).Any(s => s.StartsWith("iniciarAplicacio(")));
            return explorador;
        }

        public static List<string> Scripts(Awesomium.Windows.Forms.WebControl control)
        {
            // Copies the list under its lock, so the caller can search the copy while the control
            // goes on recording scripts.
            lock (control.ScriptsExecutats) return control.ScriptsExecutats.ToList();
        }

        /// <summary>Calls a method that the explorer bound on objecteNatiu, as the page does.</summary>
        public string Cridar(Explorador explorador, string metode, params string[] arguments)
        {
            string resultat = null;
            // resultat is read right after ALaUI returns, so this relies on the call having run by
            // then. Methods that open a modal window go through IniciarCrida instead.
            ALaUI(() => resultat = (string)Invocar(explorador, metode, arguments));
            return resultat;
        }

        public void IniciarCrida(Explorador explorador, string metode, params string[] arguments)
        {
            Iniciar(() => Invocar(explorador, metode, arguments));
        }

        private static JSValue Invocar(Explorador explorador, string metode, string[] arguments)
        {
            // Looks up the global objecteNatiu that the explorer bound and calls metode on it,
            // passing each string argument as a JSValue.
            return explorador.wcExplorador.CreateGlobalJavascriptObject("objecteNatiu").Invoke(metode, arguments.Select(a => (JSValue)a).ToArray());
        }

        /// <summary>Answers Mono's open, save or folder dialog with a path, as a user does. A file dialog first goes to the
        /// path's folder: it opens on the folder in the user's Mono settings, which may be gone (then Mono shows Desktop).</summary>
        public static void Triar(string ruta)
        {
            // Waits for a visible form of Mono's DialogForm type, whose owner field holds the
            // dialog object. A folder dialog gets its private selectedPath set and its OK button
            // clicked. A file dialog is first moved to the path's folder, then given the full path
            // as the file name, then its open or save button is clicked.
            Form dialeg = Esperar(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible));
            Fil.AlFil(dialeg, () =>
            {
                object propietari = Camp(dialeg, "owner");
                if (propietari is FolderBrowserDialog)
                {
                    typeof(FolderBrowserDialog).GetField("selectedPath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(propietari, ruta);
                    ((Button)Camp(propietari, "okButton")).PerformClick();
                }
                else
                {
                    object vista = Camp(propietari, "mwfFileView");
                    vista.GetType().GetMethod("ChangeDirectory", new[] { typeof(object), typeof(string) }).Invoke(vista, new object[] { null, Path.GetDirectoryName(ruta) });
                    ((ComboBox)Camp(propietari, "fileNameComboBox")).Text = ruta;
                    ((Button)Camp(propietari, "openSaveButton")).PerformClick();
                }
            });
        }

        public static object Camp(object objecte, string nom)
        {
            // Walks up through the base types because GetField does not find private fields
            // declared in a base class. Returns null when no type in the chain has a field of that
            // name.
            for (Type tipus = objecte.GetType(); tipus != null; tipus = tipus.BaseType)
            {
                FieldInfo camp = tipus.GetField(nom, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (camp != null) return camp.GetValue(objecte);
            }
            return null;
        }

        public static void TancarMissatge(string text)
        {
            // Fails the test unless the visible message box's text contains text. It then closes
            // the box with the box's first button.
            Form missatge = Esperar(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible));
            Assert.Contains(text, (string)Camp(missatge, "msgbox_text"));
            Fil.AlFil(missatge, () => missatge.Controls.OfType<Button>().First().PerformClick());
        }

        public static void Clicar(Form finestra, string boto)
        {
            // Finds the control by name in all nested children. If no control has that name, the
            // [0] throws.
            Fil.AlFil(finestra, () => ((Button)finestra.Controls.Find(boto, true)[0]).PerformClick());
        }
    }

    /// <summary>
    /// xUnit creates the one Manager for all tests in this class and disposes it after the last
    /// one. Tests can run in any order, so each test restores anything shared that it changes.
    /// </summary>
    public class BridaRelTests : IClassFixture<Manager>
    {
        private readonly Manager manager;

        public BridaRelTests(Manager manager)
        {
            this.manager = manager;
        }

        [Fact]
        public void ValidarAccepteUnUsuariConegutIRebutjaLaContrasenyaErronia()
        {
            Assert.True(manager.validat);
            Assert.Equal(manager.usuari, manager.jalrotor.usuariJalrotor);
            Jalrotor altre = new Jalrotor();
            Assert.False(altre.validarUsuariContrasenya("usuari2", "dolenta"));
            // A new Guid makes a name that is not an account and that has no earlier registry
            // entry under its hash.
            string ningu = "ningu" + Guid.NewGuid().ToString("N");
            Assert.False(altre.validarUsuariContrasenya(ningu, "secret2"));
            // A password the server refused is not kept.
            Assert.Null(Application.UserAppDataRegistry.GetValue(Funcions.calcularHashMD5(ningu)));
        }

        [Fact]
        public void InicialitzarArrencaLaSyncIDespresSUneixALaQueJaCorre()
        {
            // The constructor's inicialitzar has started one Sync. A second inicialitzar, checked
            // three seconds later, must still leave exactly one, and the user must still log in.
            Manager.Esperar(() => Manager.ProcessosSync() == 1);
            Assert.True(Directory.Exists(Path.Combine(Path.GetTempPath(), Constants.nomCarpetaTempJalrotor, manager.usuari)));
            manager.ALaUI(() => manager.jalrotor.inicialitzar("usuari2", "secret2", "ca", manager.rutaManager));
            Thread.Sleep(3000);
            Assert.Equal(1, Manager.ProcessosSync());
            Assert.True(manager.jalrotor.validarUsuariContrasenya("usuari2", "secret2"));
        }

        [Fact]
        public void NavegarObreLExploradorALaRutaAmbElVenedor()
        {
            Explorador explorador = manager.Explorador("/docs");
            string inici = Manager.Scripts(explorador.wcExplorador).First(s => s.StartsWith("iniciarAplicacio("));
            Assert.StartsWith("iniciarAplicacio('" + manager.usuari + "',", inici);
            // The start script carries the route, the number 2 passed to navegar, the seller's
            // name and email, the seller id 7 set in the constructor, and the language ca.
            Assert.Contains("'/docs', 2, 'Venedor', 'venedor@example.com', 7,'ca'", inici);
            string ruta = null;
            manager.ALaUI(() => ruta = (string)explorador.wcExplorador.ExecuteJavascriptWithResult("obtenirRutaActual()"));
            Assert.Equal("/docs", ruta);
            Assert.Equal("JalroTor /docs", manager.Cridar(explorador, "obtenirNomFinestra"));
            // app.nativa.cancelar gives its Catalan text because inicialitzar was given "ca".
            Assert.Equal("Cancel·lar", manager.Cridar(explorador, "obtenirTraduccio", "app.nativa.cancelar"));

            // A seller's name with an apostrophe reaches the page's script whole.
            manager.ALaUI(() => manager.jalrotor.canviarVenedor(7, "Venedor d'Olot", "venedor@example.com"));
            // The finally puts back the seller from the constructor, so that later tests whose
            // start scripts expect 'Venedor' still pass whatever the order.
            try
            {
                explorador = manager.Explorador("/docs/olot");
                manager.ALaUI(() => ruta = (string)explorador.wcExplorador.ExecuteJavascriptWithResult("obtenirRutaActual()"));
                Assert.Equal("/docs/olot", ruta);
            }
            finally
            {
                manager.ALaUI(() => manager.jalrotor.canviarVenedor(7, "Venedor", "venedor@example.com"));
            }
        }

        [Fact]
        public void ObrirUnFitxerElDescarregaIGuardarLoElTornaAPujar()
        {
            // Writes the file straight into the user's server folder, where Servidor points.
            Directory.CreateDirectory(manager.Servidor("docs"));
            File.WriteAllText(manager.Servidor("docs/obert.txt"), "v1");
            Explorador explorador = manager.Explorador("/docs");

            // The user goes to another folder while the file downloads: the file is still the one in /docs.
            manager.Iniciar(() =>
            {
                explorador.wcExplorador.CreateGlobalJavascriptObject("objecteNatiu").Invoke("obrirFitxer", "{\"nom\":\"obert.txt\",\"ext\":\"txt\",\"ruta\":\"/docs\"}", "/docs");
                explorador.wcExplorador.ExecuteJavascript("document.getElementById('rutaActual').value = '/altra'");
            });

            // The downloaded copy keeps the server route below the user's temp folder.
            string temporal = Path.Combine(Path.GetTempPath(), Constants.nomCarpetaTempJalrotor, manager.usuari, "docs", "obert.txt");
            Manager.Esperar(() => Manager.Scripts(explorador.wcExplorador).Any(s => s.StartsWith("acabarObrirFitxer(")));
            Assert.Equal("v1", File.ReadAllText(temporal));
            // Mono has no program to open a document with, so the explorer says it could not open it.
            Manager.TancarMissatge("Access denied");
            Thread.Sleep(2000);
            File.AppendAllText(temporal, "v2");
            // The local edit is uploaded back, so the server's file becomes v1 followed by v2.
            Manager.Esperar(() => File.ReadAllText(manager.Servidor("docs/obert.txt")) == "v1v2");
        }

        [Fact]
        public void UnMissatgeDeLaSyncOUnScriptAUnExploradorQueEncaraNoHaCarregatLaPaginaNoAcabaElProces()
        {
            // navegar to another folder makes the new explorer before its window; the Sync's answer may arrive between.
            FieldInfo camp = typeof(Jalrotor).GetField("explorador", BindingFlags.Instance | BindingFlags.NonPublic);
            Explorador explorador = null;
            // The explorer is created on the UI thread but not shown. It is put into Jalrotor's
            // private explorador so that the Sync message below reaches it, and the finally puts
            // back the one that was there before.
            manager.ALaUI(() => explorador = new Explorador(manager.jalrotor, "/sensefinestra", 2));
            object anterior = camp.GetValue(manager.jalrotor);
            camp.SetValue(manager.jalrotor, explorador);
            try
            {
                // The message is the Base64 of the route. It is called on the test thread. The
                // test passes as long as this call and the scripts that follow do not end the
                // process.
                manager.jalrotor.pipeClient_MessageReceived(Funcions.Base64Encode("/sensefinestra"));
                // A script that fails before the page has loaded, before or after the window exists: the console tells it once the page has loaded.
                manager.ALaUI(() =>
                {
                    explorador.wcExplorador.ExecuteJavascript("obtenirRutaActual()");
                    explorador.Show();
                    explorador.wcExplorador.ExecuteJavascript("obtenirRutaActual()");
                });
                Manager.Esperar(() => Manager.Scripts(explorador.wcExplorador).Any(s => s.StartsWith("escriureConsola('obtenirRutaActual")));
            }
            finally
            {
                camp.SetValue(manager.jalrotor, anterior);
                // Disposed on the UI thread, where the explorer was created.
                manager.ALaUI(explorador.Dispose);
            }
        }

        [Fact]
        public void DescarregarDesaUnFitxerIUnaCarpetaComAZip()
        {
            Directory.CreateDirectory(manager.Servidor("baixades/Carpeta"));
            File.WriteAllText(manager.Servidor("baixades/b.txt"), "baixat");
            File.WriteAllText(manager.Servidor("baixades/Carpeta/c.txt"), "c");
            Explorador explorador = manager.Explorador("/baixades");
            string fitxer = Path.Combine(manager.local, "b.txt"), zip = Path.Combine(manager.local, "Carpeta.zip");

            // IniciarCrida is used because the download opens a modal save dialog, which Triar
            // then answers from the test thread.
            manager.IniciarCrida(explorador, "descarregarFitxer", "{\"nom\":\"b.txt\",\"ext\":\"txt\",\"ruta\":\"/baixades\"}", "/baixades");
            Manager.Triar(fitxer);
            // The first argument of acabarDescarregarFitxer is the Base64 of the saved file's
            // name.
            Manager.Esperar(() => Manager.Scripts(explorador.wcExplorador).Any(s => s.StartsWith("acabarDescarregarFitxer('" + Funcions.Base64Encode("b.txt"))));
            Assert.Equal("baixat", File.ReadAllText(fitxer));

            // es_carpeta 1 downloads the folder as a zip. The check below expects its file c.txt
            // at the zip's root, not under a Carpeta/ entry.
            manager.IniciarCrida(explorador, "descarregarFitxer", "{\"nom\":\"Carpeta\",\"ruta\":\"/baixades\",\"es_carpeta\":1}", "/baixades");
            Manager.Triar(zip);
            Manager.Esperar(() => Manager.Scripts(explorador.wcExplorador).Any(s => s.StartsWith("acabarDescarregarFitxer('" + Funcions.Base64Encode("Carpeta.zip"))));
            using (ZipArchive arxiu = ZipFile.OpenRead(zip))
            {
                Assert.Equal(new[] { "c.txt" }, arxiu.Entries.Select(e => e.FullName));
            }
        }

        [Fact]
        public void PujarFitxersPujarCarpetaIEscanejarArribenAlServidorIRefresquenLaLlista()
        {
            Explorador explorador = manager.Explorador("/pujades");

            string fitxer = manager.Local("pujar/p.txt", "pujat");
            manager.IniciarCrida(explorador, "pujarFitxers", "/pujades");
            Manager.Triar(fitxer);
            Manager.Esperar(() => File.Exists(manager.Servidor("pujades/p.txt")));
            // Waits for this exact script, the list refresh that follows the upload.
            Manager.Esperar(() => Manager.Scripts(explorador.wcExplorador).Contains("actualitzarLlista()"));

            manager.Local("Carpeta/sub/s.txt", "s");
            manager.IniciarCrida(explorador, "pujarCarpeta", "/pujades");
            Manager.Triar(Path.Combine(manager.local, "Carpeta"));
            Manager.Esperar(() => File.Exists(manager.Servidor("pujades/Carpeta/sub/s.txt")));

            // Scanning reads the one blank JPEG that the constructor put in ESCANER_CARPETA. The
            // test then waits for any PDF to appear in the server folder.
            manager.Cridar(explorador, "escanejar", "/pujades");
            Manager.Esperar(() => Directory.GetFiles(manager.Servidor("pujades"), "*.pdf").Any());
        }

        [Fact]
        public void ArrossegarFitxersALExploradorElsPuja()
        {
            Explorador explorador = manager.Explorador("/arrossegats");
            string fitxer = manager.Local("arrossegar/d.txt", "arrossegat");
            // The private drop handler is called directly with a FileDrop DataObject, so no real
            // drag or window focus is needed.
            DataObject dades = new DataObject(DataFormats.FileDrop, new[] { fitxer });
            manager.ALaUI(() => typeof(Explorador).GetMethod("Explorador_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(explorador, new object[] { explorador, new DragEventArgs(dades, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) }));
            // Checks the content as well as the file, since the file may exist before it is fully
            // written.
            Manager.Esperar(() => File.Exists(manager.Servidor("arrossegats/d.txt")) && File.ReadAllText(manager.Servidor("arrossegats/d.txt")) == "arrossegat");
        }

        [Fact]
        public void PortapapersEnllasIDreceresDeTeclat()
        {
            Explorador explorador = manager.Explorador("/docs");
            // Clearing first keeps entries from earlier tests out of the list. The list is read
            // back as paths, each followed by ';'.
            manager.Cridar(explorador, "esborrarPortapapers");
            manager.Cridar(explorador, "afegirElementPortapapers", "/docs/a.txt");
            manager.Cridar(explorador, "afegirElementPortapapers", "/docs/b.txt");
            manager.Cridar(explorador, "setAccioPortapapers", "copiar");
            Assert.Equal("/docs/a.txt;/docs/b.txt;", manager.Cridar(explorador, "obtenirElementsPortapapers"));
            Assert.Equal("copiar", manager.Cridar(explorador, "getAccioPortapapers"));
            manager.Cridar(explorador, "esborrarPortapapers");
            Assert.Equal("", manager.Cridar(explorador, "obtenirElementsPortapapers"));
            Assert.Equal("", manager.Cridar(explorador, "getAccioPortapapers"));

            manager.Cridar(explorador, "copiarEnllasPortapapers", "http://127.0.0.1/enllas");
            string enllas = null;
            // The clipboard is read on the UI thread, which is STA.
            manager.ALaUI(() => enllas = Clipboard.GetText());
            Assert.Equal("http://127.0.0.1/enllas", enllas);

            // A shared link that is not a web address runs nothing.
            string programa = manager.Local("programa.sh", "#!/bin/sh\ntouch " + manager.Local("executat", "") + ".nou\n");
            Process.Start("chmod", "+x " + programa).WaitForExit();
            manager.Cridar(explorador, "obrirEnllasCompartitExplorador", programa);
            Thread.Sleep(1000);
            Assert.False(File.Exists(Path.Combine(manager.local, "executat.nou")));

            MethodInfo teclaPremuda = typeof(Explorador).GetMethod("Explorador_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            manager.ALaUI(() =>
            {
                // The handler is invoked directly for F5, then Ctrl, then C. The asserts check
                // only that both scripts ran, not which key led to which.
                teclaPremuda.Invoke(explorador, new object[] { explorador, new KeyEventArgs(Keys.F5) });
                teclaPremuda.Invoke(explorador, new object[] { explorador, new KeyEventArgs(Keys.ControlKey) });
                teclaPremuda.Invoke(explorador, new object[] { explorador, new KeyEventArgs(Keys.C) });
            });
            // Read right after ALaUI returns, without Esperar, so both scripts must already have
            // been recorded by then.
            List<string> scripts = Manager.Scripts(explorador.wcExplorador);
            Assert.Contains("cridaRefresc();", scripts);
            Assert.Contains("guardarFuncioCopiar();", scripts);
        }

        [Fact]
        public void SobreMostraLaVersio()
        {
            Explorador explorador = manager.Explorador("/docs");
            manager.Cridar(explorador, "veureSobre");
            Sobre sobre = Manager.Finestra<Sobre>();
            Assert.Contains(sobre.Controls.OfType<Label>(), l => l.Text.EndsWith(": " + manager.jalrotor.versioJalrotor));
            Assert.Contains(sobre.Controls.OfType<PictureBox>(), p => p.Image != null);
            // Closed on the window's own thread.
            Fil.AlFil(sobre, sobre.Close);
        }

        [Fact]
        public void ElsAccessosRapidsObrenLExploradorComAccesRapid()
        {
            manager.ALaUI(() => manager.jalrotor.navegar("/usuario/3", 2, "Accessos"));
            AccessosRapids accessos = Manager.Finestra<AccessosRapids>();
            Awesomium.Windows.Forms.WebControl pagina = (Awesomium.Windows.Forms.WebControl)Manager.Camp(accessos, "wcAccessosRapids");
            // The route /usuario/3 opens the quick-access window. Its page is taken as started
            // once its start script ends with 3 and the language.
            Manager.Esperar(() => Manager.Scripts(pagina).Any(s => s.StartsWith("iniciarAplicacio(") && s.Contains(", 3,'ca')")));

            // navegar called from the quick-access page opens an explorer marked esAccesRapid.
            manager.ALaUI(() => pagina.CreateGlobalJavascriptObject("objecteNatiu").Invoke("navegar", "/rapid", "2", "Rapid"));
            Explorador explorador = Manager.Finestra<Explorador>(e => e.rutaInicial == "/rapid");
            Assert.True(explorador.esAccesRapid);
            Fil.AlFil(accessos, accessos.Close);
        }

        [Fact]
        public void LesPlantillesObrenLExploradorDeLEntitatTriada()
        {
            manager.ALaUI(() => manager.jalrotor.navegar("/plantillas", 2, "Plantilles"));
            SeleccionarEntitatPlantilla seleccio = Manager.Finestra<SeleccionarEntitatPlantilla>();
            // The button named clientes opens the explorer at /plantillas/clientes and leaves the
            // selection window hidden.
            Manager.Clicar(seleccio, "clientes");
            Manager.Finestra<Explorador>(e => e.rutaInicial == "/plantillas/clientes");
            Assert.False(seleccio.Visible);
        }

        [Fact]
        public void LaConfiguracioEsDesaAlServidorIEsTornaALlegir()
        {
            manager.ALaUI(() => manager.jalrotor.navegar("/config", 2, "Configuracio"));
            ConfiguracioJalrotor configuracio = Manager.Finestra<ConfiguracioJalrotor>();
            // wcConfiguracio can still be null right after the window is shown, so the wait checks
            // for null before it looks for inicialitzar('ca').
            Manager.Esperar(() => configuracio.wcConfiguracio != null && configuracio.wcConfiguracio.ScriptsExecutats.Contains("inicialitzar('ca')"));

            // Called directly on the test thread. The save shows up as config_<usuari>.json in the
            // data folder.
            configuracio.guardarConfiguracioEfac("1", "http://empresa", "http://portal");
            string desada = Path.Combine(manager.dades, "config_" + manager.usuari + ".json");
            Manager.Esperar(() => File.Exists(desada));
            Assert.Contains("\"urlPortal\":\"http://portal\"", File.ReadAllText(desada));
            Manager.Esperar(() => configuracio.wcConfiguracio.ScriptsExecutats.Contains("configuracioGuardada('1')"));
            Fil.AlFil(configuracio, configuracio.Close);
        }

        [Fact]
        public void UnaVersioMesNovaDescarregaIExtreuLActualitzacio()
        {
            string zip = Path.Combine(manager.dades, "versio.zip"), extreta = Path.Combine(manager.rutaManager, Constants.nomCarpetaActualitzada);
            // Builds versio.zip with one entry, nou.txt, holding "nou". The extracted copy of that
            // entry is checked later.
            using (ZipArchive arxiu = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (StreamWriter escriptor = new StreamWriter(arxiu.CreateEntry("nou.txt").Open())) escriptor.Write("nou");
            File.WriteAllText(Path.Combine(manager.dades, "versio.txt"), "9.9.9.9");
            // The test starts without this file in rutaManager, and the finally removes it again,
            // so each run begins from the same state.
            File.Delete(Path.Combine(manager.rutaManager, Constants.nomFitxerActualitzacions));
            try
            {
                // 0.10.0.1 is older than the library's 1.0.0.0: no update is offered.
                File.WriteAllText(Path.Combine(manager.dades, "versio.txt"), "0.10.0.1");
                manager.ALaUI(() => manager.jalrotor.navegar("/antiga", 2, "Antiga"));
                // Checked as soon as navegar returns: an older version opens no update window.
                Assert.Empty(Application.OpenForms.OfType<FinestraActualitzar>());
                Manager.Finestra<Explorador>(e => e.rutaInicial == "/antiga");
                File.WriteAllText(Path.Combine(manager.dades, "versio.txt"), "9.9.9.9");

                // Iniciar is used because navegar shows the update window modally. navegacio
                // completes only when navegar returns.
                IAsyncResult navegacio = manager.Iniciar(() => manager.jalrotor.navegar("/actualitzada", 2, "Actualitzada"));
                FinestraActualitzar finestra = Manager.Finestra<FinestraActualitzar>();
                Manager.Clicar(finestra, "btActualitzar");
                Manager.Esperar(() => finestra.Controls.Find("lblEstatDescarrega", true)[0].Text == Traduccions.obtenirTraduccio("app.nativa.actualitzacionsDescarregades"));
                Assert.Equal("nou", File.ReadAllText(Path.Combine(extreta, "nou.txt")));
                Manager.Clicar(finestra, "btCancelar");
                Manager.Finestra<Explorador>(e => e.rutaInicial == "/actualitzada");
                // navegar goes on after the window closes; the next navigation must not run inside it.
                Assert.True(navegacio.AsyncWaitHandle.WaitOne(30000));
            }
            finally
            {
                File.Delete(Path.Combine(manager.dades, "versio.txt"));
                File.Delete(Path.Combine(manager.rutaManager, Constants.nomFitxerActualitzacions));
                // The extracted folder sits in rutaManager, which every test shares, so it is
                // removed here.
                if (Directory.Exists(extreta)) Directory.Delete(extreta, true);
            }
        }
    }
}

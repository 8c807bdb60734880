/*
 * One Sync fixture is shared by every SyncTests test. It clears two temp folders, starts
 * ApiServidor.exe on port 8971 over the data folder and points Constants.urlApiv3 at it. It also
 * runs Principal's message loop on its own STA thread. Tests send '|'-joined commands over a named
 * pipe, with paths Base64-encoded. Base64 replies are decoded into a queue that Rebut reads.
 * Helpers wait by polling and click dialog buttons on the form's own thread through Fil.AlFil.
 * OrdreEscrit keeps declaration order, and each SyncTests instance resets the quota file and
 * drains old replies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Comu;
using ZalbeTix.Finestres;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalbeTix.Tests
{
    /// <summary>
    /// The Sync as 002 runs it: Principal with its message loop, driven through its named pipe,
    /// against the API stand-in.
    /// </summary>
    public class Sync : IDisposable
    {
        public readonly Process servidor;
        /// <summary>
        /// The server's root folder. Each user's files sit under the MD5 of the user name (see
        /// Servidor).
        /// </summary>
        public readonly string dades = Path.Combine(Path.GetTempPath(), "ZalbeTixTests_dades");
        public readonly string local = Path.Combine(Path.GetTempPath(), "ZalbeTixTests_local");
        /// <summary>
        /// Serves both as the user's folder under dades and as the default md5 field in
        /// EnviarComanda. The configuration test also looks for it in clausJalroTor.
        /// </summary>
        public readonly string usuari = Funcions.calcularHashMD5("usuari1");
        public readonly PipeClient.Client pipe = new PipeClient.Client();
        /// <summary>
        /// Filled from the pipe's MessageReceived handler. Rebut blocks on it for up to 30 s, and
        /// each SyncTests constructor empties it.
        /// </summary>
        public readonly BlockingCollection<string> rebuts = new BlockingCollection<string>();
        /// <summary>
        /// Created on fil, so BeginInvoke on it runs on the UI thread. Fil.Acabar posts ExitThread
        /// through it.
        /// </summary>
        private readonly Control ui;
        private readonly Thread fil;

        public Sync()
        {
            // The Sync shares this process with the test runner, whose threads also come from the pool.
            ThreadPool.SetMinThreads(32, 32);
            // Deletes leftovers from earlier runs. Only local is recreated here; dades goes to the
            // server as an argument.
            foreach (string carpeta in new[] { dades, local }) if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
            Directory.CreateDirectory(local);
            // The arguments are the port and the data folder. The port must match the one in
            // urlApiv3 on the next line.
            servidor = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApiServidor.exe"), "8971 " + dades) { UseShellExecute = false });
            Constants.urlApiv3 = "http://127.0.0.1:8971/";

            Control control = null;
            fil = new Thread(() =>
            {
                // The control and its handle are made on fil before Application.Run, so they
                // belong to the thread that runs the loop.
                control = new Control();
                control.CreateControl();
                Application.Run(new Principal());
            }) { IsBackground = true };
            // WinForms needs an STA thread, and the apartment can only be set before Start.
            fil.SetApartmentState(ApartmentState.STA);
            fil.Start();
            // Built from the MD5 of the Windows user name. Principal must listen on the same name.
            pipe.PipeName = @"\\.\pipe\op" + Funcions.calcularHashMD5(Environment.UserName);
            pipe.MessageReceived += missatge => rebuts.Add(Funcions.Base64Decode(missatge));
            // Up to 52 attempts 100 ms apart: i runs from 0, and the throw happens at i = 51. That
            // gives about 5 s for Principal to open the pipe.
            for (int i = 0; ; i++)
            {
                try { pipe.Connect(); break; }
                catch (Exception) { if (i > 50) throw; Thread.Sleep(100); }
            }
            // The pipe answers once Principal has started, after the control.
            ui = control;
            // Command 0 passes the user, password, manager folder and language. The configuration
            // test checks rutaManager and the "ca" translations.
            Enviar("0", "usuari1", "secret", AppDomain.CurrentDomain.BaseDirectory, "ca");
            Esperar(() => Constants.instanciaJalrotor != null);
        }

        public void Dispose()
        {
            // A notification closes itself from a timer 3 s after its job, through the Sync's UI thread, which must still run then.
            Thread.Sleep(5000);
            // The UI loops are ended before the server is killed.
            Fil.Acabar(ui, fil);
            servidor.Kill();
        }

        public void Enviar(params string[] camps)
        {
            // Fields are joined raw, so none may contain '|'. EnviarComanda Base64-encodes the
            // free-text fields for that reason.
            pipe.SendMessage(string.Join("|", camps));
        }

        /// <summary>Command 1, 2, 4 or 5 as 002's explorer sends it.</summary>
        public void EnviarComanda(int comanda, string rutaActual, string md5 = null, string llista = null)
        {
            // Field order: command, Base64 path, md5 (by default the hashed user), Base64
            // "Venedor" and "3". A Base64 list of ';'-separated paths is appended when one is
            // given.
            string[] camps = { comanda.ToString(), Funcions.Base64Encode(rutaActual), md5 ?? usuari, Funcions.Base64Encode("Venedor"), "3" };
            if (llista != null) camps = camps.Concat(new[] { Funcions.Base64Encode(llista) }).ToArray();
            Enviar(camps);
        }

        public string Servidor(string ruta)
        {
            // Forward slashes in ruta still combine into a usable Windows path.
            return Path.Combine(dades, usuari, ruta);
        }

        public string Local(string nom, string contingut)
        {
            string ruta = Path.Combine(local, nom);
            // Parent folders are created, so nested names such as "Carpeta/sub/y.txt" work. The
            // full path is returned for upload lists.
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllText(ruta, contingut);
            return ruta;
        }

        public static void Esperar(Func<bool> condicio, int segons = 20)
        {
            DateTime limit = DateTime.Now.AddSeconds(segons);
            // The condition is tested before the deadline, so one that turns true at the last poll
            // still passes. Polls run every 100 ms for 20 s by default.
            while (!condicio())
            {
                Assert.True(DateTime.Now < limit, "Timed out");
                Thread.Sleep(100);
            }
        }

        /// <summary>Waits for a form of type T and clicks its button named boto.</summary>
        public static void Clicar<T>(string boto) where T : Form
        {
            T finestra = null;
            // The lambda stores the first visible form of type T, so the click targets the form
            // the wait found.
            Esperar(() => (finestra = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null);
            // Find searches nested controls. [0] throws if no button has that name. The click runs
            // on the form's thread through AlFil.
            Fil.AlFil(finestra, () => ((Button)finestra.Controls.Find(boto, true)[0]).PerformClick());
        }

        /// <summary>Waits for a message box and closes it.</summary>
        public static void TancarMissatge()
        {
            Form missatge = null;
            // The message box is recognised only by its runtime type name. Its first button closes
            // it.
            Esperar(() => (missatge = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null);
            Fil.AlFil(missatge, () => missatge.Controls.OfType<Button>().First().PerformClick());
        }

        public string Rebut()
        {
            string missatge;
            // Waits up to 30 s and fails the test with this text if no reply arrives.
            Assert.True(rebuts.TryTake(out missatge, 30000), "No message back on the pipe");
            return missatge;
        }
    }

    /// <summary>Runs the tests in the order they are written: the modal windows' test goes last.</summary>
    public class OrdreEscrit : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Sorts by the metadata token of each test method. OrderBy is stable, so cases of the
            // same method keep their relative order.
            return testCases.OrderBy(t => t.TestMethod.Method.ToRuntimeMethod().MetadataToken);
        }
    }

    [TestCaseOrderer("ZalbeTix.Tests.OrdreEscrit", "ZalbeTix.Tests")]
    public class SyncTests : IClassFixture<Sync>
    {
        private readonly Sync sync;

        public SyncTests(Sync sync)
        {
            this.sync = sync;
            // Removes any quota limit a previous test set, and drops replies it left, so Rebut
            // sees only this test's answers.
            File.Delete(Path.Combine(sync.dades, "quota.txt"));
            while (sync.rebuts.TryTake(out _)) { }
        }

        [Fact]
        public void ConfigurarCarregaLesTraduccionsILaClauDeLUsuari()
        {
            // These values come from command 0 sent by the fixture's constructor.
            Assert.Equal("Cancel·lar", BridaRel.Traduccions.obtenirTraduccio("app.nativa.cancelar"));
            Assert.True(Constants.clausJalroTor.ContainsKey(sync.usuari));
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, Constants.rutaManager);
        }

        [Fact]
        public void PujarFitxersDemanaQueFerAmbElQueJaExisteixIAvisaLaCarpeta()
        {
            Directory.CreateDirectory(sync.Servidor("fitxers"));
            File.WriteAllText(sync.Servidor("fitxers/a.txt"), "servidor");
            string a = sync.Local("a.txt", "local a"), b = sync.Local("b.txt", "local b");

            sync.EnviarComanda(1, "/fitxers", llista: a + ";" + b);
            // a.txt already exists on the server. btConservar keeps the server copy, so the local
            // one lands as "a (1).txt" while b.txt uploads normally.
            Sync.Clicar<BridaRel.FitxerJaExisteix>("btConservar");

            // The reply is the target folder, sent once the whole list is done.
            Assert.Equal("/fitxers", sync.Rebut());
            Assert.Equal("servidor", File.ReadAllText(sync.Servidor("fitxers/a.txt")));
            Assert.Equal("local a", File.ReadAllText(sync.Servidor("fitxers/a (1).txt")));
            Assert.Equal("local b", File.ReadAllText(sync.Servidor("fitxers/b.txt")));
        }

        [Fact]
        public void PujarCarpetaPujaLesSubcarpetesICombinaAmbLaQueJaExisteix()
        {
            sync.Local("Carpeta/x.txt", "x");
            sync.Local("Carpeta/sub/y.txt", "y");
            sync.EnviarComanda(2, "/carpetes", llista: Path.Combine(sync.local, "Carpeta"));
            Assert.Equal("/carpetes", sync.Rebut());
            Assert.Equal("y", File.ReadAllText(sync.Servidor("carpetes/Carpeta/sub/y.txt")));

            sync.Local("Carpeta/z.txt", "z");
            sync.EnviarComanda(2, "/carpetes", llista: Path.Combine(sync.local, "Carpeta"));
            // The second upload of the same folder asks what to do. btCombinar adds z.txt into the
            // existing Carpeta instead of creating "Carpeta (1)".
            Sync.Clicar<Finestres.CarpetaJaExisteix>("btCombinar");
            Assert.Equal("/carpetes", sync.Rebut());
            Assert.Equal("z", File.ReadAllText(sync.Servidor("carpetes/Carpeta/z.txt")));
            Assert.False(Directory.Exists(sync.Servidor("carpetes/Carpeta (1)")));

            // An empty folder is passed over; the file queued before it is uploaded.
            Directory.CreateDirectory(Path.Combine(sync.local, "Buida"));
            sync.EnviarComanda(1, "/saltats", llista: sync.Local("s.txt", "s") + ";" + Path.Combine(sync.local, "Buida"));
            Assert.Equal("/saltats", sync.Rebut());
            Assert.Equal("s", File.ReadAllText(sync.Servidor("saltats/s.txt")));

            // A file the server fails to save does not stop the queue.
            Directory.CreateDirectory(sync.Servidor("fallides/F/a.txt"));
            sync.Local("F/a.txt", "a");
            sync.Local("F/sub/b.txt", "b");
            sync.EnviarComanda(2, "/fallides", llista: Path.Combine(sync.local, "F"));
            Sync.Clicar<Finestres.CarpetaJaExisteix>("btCombinar");
            Assert.Equal("/fallides", sync.Rebut());
            Assert.Equal("b", File.ReadAllText(sync.Servidor("fallides/F/sub/b.txt")));
        }

        [Fact]
        public void UnNomAmbCaractersNoValidsNoEsPujaIUnaQuotaExcedidaAturaLaCua()
        {
            string invalid = sync.Local("no!valid.txt", "no");
            sync.EnviarComanda(1, "/quota", llista: invalid);
            // No reply is expected for a name containing '!', so the test waits 2 s and checks
            // that no folder was made.
            Thread.Sleep(2000);
            Assert.False(Directory.Exists(sync.Servidor("quota")));

            File.WriteAllText(Path.Combine(sync.dades, "quota.txt"), "1");
            sync.EnviarComanda(1, "/quota", llista: sync.Local("q1.txt", "q1") + ";" + sync.Local("q2.txt", "q2"));
            // Polls the upload notifications for the 'Quota excedida' script, locking each
            // ScriptsExecutats list while reading it.
            Sync.Esperar(() => Application.OpenForms.OfType<Notificacions.NotificacioPujarFitxers>().ToList()
                .Any(n => { lock (n.wcNotificacio.ScriptsExecutats) return n.wcNotificacio.ScriptsExecutats.Any(s => s.Contains("crearNotContingut('Quota excedida'")); }));
            // Neither q1 nor q2 reached the server.
            Assert.False(Directory.Exists(sync.Servidor("quota")));

            File.Delete(Path.Combine(sync.dades, "quota.txt"));
            sync.EnviarComanda(1, "/quota", llista: sync.Local("q3.txt", "q3"));
            Assert.Equal("/quota", sync.Rebut());
            // Only q3 is on the server, so the queued q1 and q2 were not resumed.
            Assert.Equal(new[] { "q3.txt" }, Directory.GetFiles(sync.Servidor("quota")).Select(Path.GetFileName));
        }

        [Fact]
        public void EscanejarPujaLesImatgesComUnPdfDeDuesPagines()
        {
            string escaner = Path.Combine(sync.local, "escaner");
            Directory.CreateDirectory(escaner);
            new Bitmap(200, 300).Save(Path.Combine(escaner, "1.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            new Bitmap(300, 200).Save(Path.Combine(escaner, "2.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            // The variable is set in this test process, which Principal shares. One portrait and
            // one landscape image go in.
            Environment.SetEnvironmentVariable("ESCANER_CARPETA", escaner);

            sync.EnviarComanda(4, "/escanejats");

            Assert.Equal("/escanejats", sync.Rebut());
            // The PDF bytes are read as single-byte text so the page-count entry can be searched.
            string pdf = File.ReadAllText(Directory.GetFiles(sync.Servidor("escanejats"), "*.pdf").Single(), Encoding.GetEncoding(28591));
            Assert.Contains("/Type/Pages/Count 2", pdf);

            // An image that cannot be added leaves the document as it was.
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            // A missing image returns the same document instance.
            Assert.Same(document, Constants.instanciaJalrotor.posarImatgePDF(document, Path.Combine(escaner, "noHiEs.jpg")));
        }

        [Fact]
        public void UnFitxerObertIGuardatEsTornaAPujarIPreguntaSiElServidorHaCanviat()
        {
            string servidor = sync.Servidor("oberts/f.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(servidor));
            File.WriteAllText(servidor, "v1");
            string obert = Path.Combine(Path.GetTempPath(), Constants.nomCarpetaTempJalrotor, sync.usuari, "oberts", "f.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(obert));
            File.WriteAllText(obert, "v1");
            Thread.Sleep(1000);
            // Command 5 carries the lowercase MD5 of the local copy. The wait ends once Principal
            // tracks the file.
            sync.EnviarComanda(5, "/oberts/f.txt", Funcions.GetMD5HashFromFile(obert).ToLower());
            Sync.Esperar(() => Constants.instanciaJalrotor.fitxersOberts.ContainsKey("/oberts/f.txt"));

            File.AppendAllText(obert, "v2");
            // Appending to the open copy uploads it, and the reply is the parent folder.
            Assert.Equal("/oberts", sync.Rebut());
            Assert.Equal("v1v2", File.ReadAllText(servidor));

            File.WriteAllText(servidor, "remot");
            File.AppendAllText(obert, "v3");
            // The server copy changed, so saving asks first. btAmbVersions stores the server's
            // "remot" under .versions/oberts before overwriting.
            Sync.Clicar<ConfirmacioGuardarFitxer>("btAmbVersions");
            Assert.Equal("/oberts", sync.Rebut());
            Assert.Equal("v1v2v3", File.ReadAllText(servidor));
            string[] versions = Directory.GetFiles(sync.Servidor(".versions/oberts"));
            Assert.Contains("remot", versions.Select(File.ReadAllText));

            File.WriteAllText(servidor, "remot2");
            File.AppendAllText(obert, "v4");
            Sync.Clicar<ConfirmacioGuardarFitxer>("btSenseVersions");
            Assert.Equal("/oberts", sync.Rebut());
            Assert.Equal("v1v2v3v4", File.ReadAllText(servidor));
            // btSenseVersions overwrites without adding a version, so the count stays the same.
            Assert.Equal(versions.Length, Directory.GetFiles(sync.Servidor(".versions/oberts")).Length);
        }

        [Fact]
        public void SeleccionarFontIPingObrenLesSevesFinestres()
        {
            Form finestra = null;
            // Command 3 opens the "Select Source" window, which is closed by clicking its first
            // button.
            sync.Enviar("3");
            Sync.Esperar(() => (finestra = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Select Source")) != null);
            Form font = finestra;
            Fil.AlFil(font, () => font.Controls.OfType<Button>().First().PerformClick());

            // Command 6 shows a message box. The test closes it and waits until none is left open.
            sync.Enviar("6");
            Sync.TancarMissatge();
            Sync.Esperar(() => !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"));
        }
    }
}

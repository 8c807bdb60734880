/*
 * Each request goes through the same sequence. The request lines are written to BPC\IN\Info.txt,
 * then the empty IN\Ok.txt flag is written. The test checks that BL_EnlaceBalanza sees a pending
 * request, has it handle the request, and reads the lines of OUT\Info.txt. Device calls are
 * checked by searching PointOfService.log in the test binaries' folder. That log's device list and
 * weight come from PointOfService.ini, which the constructor rewrites before building the link.
 * Because every test shares these files, the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.PointOfService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorneRix.Tests
{
    // Drives BL_EnlaceBalanza as Form1's timer does: the client's IN\Info.txt + IN\Ok.txt in,
    // OUT\Info.txt + OUT\Ok.txt out, with the PointOfService stand-in's log showing the devices.
    public class EnlaceBalanzaTests : IDisposable
    {
        /// <summary>
        /// Peticion writes into BPC\IN without creating it, so BPC\IN and BPC\OUT must already
        /// exist under the startup path.
        /// </summary>
        static readonly string bpc = Path.Combine(Application.StartupPath, "BPC");
        /// <summary>
        /// Three devices separated by ';'. UnDispositivoQueFaltaSeContestaComoError2 rewrites the
        /// ini with only the scale, to get the missing-device answer.
        /// </summary>
        static readonly string dispositius = "dispositivos=Dibal Scale;Dibal PosPrinter;Dibal CashDrawer";
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own link. Whether
        /// the scale or drawer is active carries over from one request to the next within that
        /// test.
        /// </summary>
        readonly BL_EnlaceBalanza enlace;

        public EnlaceBalanzaTests()
        {
            // The ini is written and the old log deleted before the link is built, so Log() sees
            // only this test's device calls.
            Configurar(dispositius);
            File.Delete(Ruta("PointOfService.log"));
            enlace = new BL_EnlaceBalanza();
        }

        /// <summary>
        /// Sends both deactivation requests through Peticion, so a link that no longer answers also
        /// fails the test here.
        /// </summary>
        public void Dispose()
        {
            Peticion("DESACTIVARCAJON", "");
            Peticion("DESACTIVARBALANZA", "");
        }

        static string Ruta(string nom)
        {
            // The ini and log live in the AppDomain base directory, while the request folders hang
            // off Application.StartupPath.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nom);
        }

        static void Configurar(string dispositivos)
        {
            // With peso=1250, GETPESO answers "1.25" once the scale is active.
            File.WriteAllText(Ruta("PointOfService.ini"), dispositivos + "\npeso=1250\n");
        }

        static string Log()
        {
            // An absent log reads as "", so DoesNotContain holds before any device has written.
            return File.Exists(Ruta("PointOfService.log")) ? File.ReadAllText(Ruta("PointOfService.log")) : "";
        }

        string[] Peticion(params string[] lineas)
        {
            // Info.txt goes in before the Ok.txt flag, so the flag only appears once the request
            // lines are complete.
            File.WriteAllLines(Path.Combine(bpc, "IN", "Info.txt"), lineas);
            File.WriteAllText(Path.Combine(bpc, "IN", "Ok.txt"), "");
            // A request name with no second line, as in ActivarBalanzaSinArgumento, is still seen
            // as pending.
            Assert.True(enlace.GetHayPeticion());
            enlace.CustomTratarPeticionAndRespuesta();
            Assert.True(File.Exists(Path.Combine(bpc, "OUT", "Ok.txt")));
            return File.ReadAllLines(Path.Combine(bpc, "OUT", "Info.txt"));
        }

        [Fact]
        public void GetPesoDevuelveElPesoEnKilosYVaciaLasCarpetasEntrePeticiones()
        {
            // Before ACTIVARBALANZA the weight line is "-999"; after it, the ini's 1250 comes back
            // as "1.25".
            Assert.Equal("-999", Peticion("GETPESO", "")[1]);
            Peticion("ACTIVARBALANZA", "");
            string[] respuesta = Peticion("GETPESO", "");
            Assert.Equal(new[] { "GETPESO", "1.25", "", "" }, respuesta);
            // Once a request is handled, none is left pending, so the IN files were consumed.
            Assert.False(enlace.GetHayPeticion());
        }

        [Theory]
        [InlineData("MOSTRARDISPLAYPCPESOCONINFO", "1|Manzanas|1.25", "Dibal Scale: DirectIO 225 0 |Dibal Scale: DisplayText Manzanas|Dibal Scale: UnitPrice 1250")]
        [InlineData("MOSTRARDISPLAYPCUNITARIOCONINFO", "0|Pera|2.5", "Dibal Scale: DirectIO 235 0 |Dibal Scale: DisplayText Pera|Dibal Scale: UnitPrice 2500")]
        [InlineData("MOSTRARDISPLAYPCARTICULO", "", "Dibal Scale: DirectIO 225 0 ")]
        [InlineData("DISPLAYPCOCULTAR", "", "Dibal Scale: DirectIO 227 0 ")]
        [InlineData("DISPLAYPCENVIARDESCRIPCIONARTICULO", "Uvas", "Dibal Scale: DisplayText Uvas")]
        [InlineData("DISPLAYPCENVIARDESCRIPCIONANDPRECIO", "Kiwi|3.5", "Dibal Scale: DisplayText Kiwi|Dibal Scale: UnitPrice 3500")]
        [InlineData("DISPLAYPCMOSTRARMENSAJEBLOQUEANTE", "Espere", "Dibal Scale: DirectIO 228 0 Espere|Dibal Scale: DirectIO 227 1 ")]
        [InlineData("MOSTRARMENSAJEDISPLAYPCANDDISPLAYAZUL", "Hola", "Dibal Scale: DirectIO 224 0 Hola|Dibal Scale: DirectIO 226 7 30")]
        [InlineData("DISPLAYAZULMOSTRARTOTALYCAMBIO", "Total|125.5|Cambio|4.5|EUR", "Dibal Scale: DirectIO 229 0 |Dibal Scale: DirectIO 224 0   4.50|Dibal Scale: DirectIO 226 1 118")]
        [InlineData("IMPRESORAFEED", "5", "Dibal PosPrinter: DirectIO 200 5 |Dibal PosPrinter: MarkFeed ToTakeUp")]
        [InlineData("TARARBALANZA", "", "Dibal Scale: DirectIO 175 0 |Dibal Scale: DirectIO 180 0 ")]
        [InlineData("DESACTIVARBALANZA", "", "Dibal Scale: Close|Dibal PosPrinter: Close")]
        [InlineData("CERRARAPLICACION", "", "")]
        public void CadaPeticionLlegaAlDispositivoYSeContesta(string peticion, string valor, string lineas)
        {
            Peticion("ACTIVARBALANZA", "");
            // Every successful answer has four lines: the request name, then three empty lines.
            // The error tests below show that the third line carries a message and the fourth an
            // error code.
            Assert.Equal(new[] { peticion, "", "", "" }, Peticion(peticion, valor));
            // Each expected line must be followed by a newline in the log, so trailing spaces such
            // as "DirectIO 225 0 " are matched exactly. Prices reach UnitPrice multiplied by 1000,
            // e.g. 3.5 gives 3500. An empty expected string checks only the answer.
            foreach (string linea in lineas.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Assert.Contains(linea + Environment.NewLine, Log());
            }
        }

        [Fact]
        public void ActivarBalanzaSinArgumentoOcultaElDisplay()
        {
            // The log line checked here is the same one DISPLAYPCOCULTAR writes.
            Assert.Equal(new[] { "ACTIVARBALANZA", "", "", "" }, Peticion("ACTIVARBALANZA"));
            Assert.Contains("Dibal Scale: DirectIO 227 0 ", Log());
        }

        [Fact]
        public void ImprimirFicheroTextoYBitmapImprimenYAvanzanElPapel()
        {
            Peticion("ACTIVARBALANZA", "");
            string fichero = Path.Combine(bpc, "ticket.txt");
            File.WriteAllText(fichero, "Linea uno\nLinea dos\n");
            // Value fields are the file, 25 and 10. An empty third answer line means no error. The
            // text file and BPC\Doc.bmp are gone afterwards, and the 10 reappears as the DirectIO
            // 200 argument.
            Assert.Equal("", Peticion("IMPRIMIRFICHEROTEXTO", fichero + "|25|10")[2]);
            Assert.False(File.Exists(fichero));
            Assert.False(File.Exists(Path.Combine(bpc, "Doc.bmp")));
            Assert.Contains("Dibal PosPrinter: PrintBitmap Receipt ", Log());
            Assert.Contains("Dibal PosPrinter: DirectIO 200 10 ", Log());

            string bitmap = Path.Combine(bpc, "logo.bmp");
            new System.Drawing.Bitmap(40, 20).Save(bitmap);
            // The 3 in the value reappears as the DirectIO 210 argument, and the feed that follows
            // logs 20.
            Assert.Equal("", Peticion("IMPRIMIRBITMAP", bitmap + "|3")[2]);
            Assert.False(File.Exists(bitmap));
            Assert.Contains("Dibal PosPrinter: DirectIO 210 3 ", Log());
            Assert.Contains("Dibal PosPrinter: DirectIO 200 20 ", Log());
        }

        [Fact]
        public void AbrirCajonDespuesDeActivarloAbreElCajon()
        {
            // ABRIRCAJON before ACTIVARCAJON is still answered, but nothing reaches the drawer.
            Peticion("ABRIRCAJON", "");
            Assert.DoesNotContain("OpenDrawer", Log());
            Peticion("ACTIVARCAJON", "");
            Peticion("ABRIRCAJON", "");
            Assert.Contains("Dibal CashDrawer: OpenDrawer", Log());
        }

        [Fact]
        public void UnArgumentoMalFormadoSeContestaComoError1()
        {
            Peticion("ACTIVARBALANZA", "");
            // Two of the five fields gives a non-empty message and "Error1: " plus the request
            // name.
            string[] respuesta = Peticion("DISPLAYAZULMOSTRARTOTALYCAMBIO", "Total|125.5");
            Assert.NotEqual("", respuesta[2]);
            Assert.Equal("Error1: DISPLAYAZULMOSTRARTOTALYCAMBIO", respuesta[3]);
            // Non-numeric "texto" is rejected as Error1, while "1" is accepted with an empty code
            // line.
            Assert.Equal("Error1: ACTIVARDESACTIVARMOSTRARARTICULOSIPESOCERO", Peticion("ACTIVARDESACTIVARMOSTRARARTICULOSIPESOCERO", "texto")[3]);
            Assert.Equal("", Peticion("ACTIVARDESACTIVARMOSTRARARTICULOSIPESOCERO", "1")[3]);
        }

        [Fact]
        public void UnDispositivoQueFaltaSeContestaComoError2()
        {
            Configurar("dispositivos=Dibal Scale");
            string[] respuesta = Peticion("ACTIVARBALANZA", "");
            // The message and the "Error2: ACTIVARBALANZA " code (with a trailing space) report
            // the missing device. The later GETPESO still returns 1.25 rather than -999.
            Assert.Equal("No se ha encontrado el dispositivo Dibal Scale impresora", respuesta[2]);
            Assert.Equal("Error2: ACTIVARBALANZA ", respuesta[3]);
            Assert.Equal("1.25", Peticion("GETPESO", "")[1]);
        }
    
        [Fact]
        public void LosEventosDeLaBalanzaReenvianOBorranElArticulo()
        {
            // ControlBalanza is driven directly, with no file exchange, and a null sender is
            // passed to its event handler.
            ControlBalanza balanza = new ControlBalanza();
            balanza.ActivarBalanza();
            balanza.DisplayPCEnviarDescripcionArticulo("Kiwi");
            balanza.DisplayPCMostrarPrecioArticulo(3.5f);
            balanza.EnviaComportamientoArticulo(0);
            File.Delete(Ruta("PointOfService.log"));

            // Event 2 logs nothing while showing the article at zero weight is off. Once it is on,
            // the stored description and price (3.5 → 3500) are sent again.
            balanza.posScale_OnDirectIOEvent(null, new DirectIOEventArgs(2));
            Assert.Equal("", Log());
            balanza.SetMostrarArticuloSiPesoCero(true);
            balanza.posScale_OnDirectIOEvent(null, new DirectIOEventArgs(2));
            Assert.Contains("DisplayText Kiwi" + Environment.NewLine + "Dibal Scale: UnitPrice 3500", Log());

            // Event 3 logs DirectIO 235 1 and blanks the text and the price to 0.
            balanza.posScale_OnDirectIOEvent(null, new DirectIOEventArgs(3));
            Assert.Contains("DirectIO 235 1 " + Environment.NewLine + "Dibal Scale: DisplayText " + Environment.NewLine + "Dibal Scale: UnitPrice 0", Log());
            balanza.DesactivarBalanza();
        }
    }
}

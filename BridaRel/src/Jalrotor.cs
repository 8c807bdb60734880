/*
 * Keeps the session of the client (user, password, language, vendor and a small clipboard) and
 * opens its windows. inicialitzar must run first: it fills both these fields and the static
 * Constants, loads the translations, creates a per-user temporary folder and starts the pipe.
 * navegar and navegarAccesRapid split a slash path and send it to the quick-access window, the
 * template selector, configuration or an Explorador window, in most branches only after
 * comprovarActualitzacions has asked the server for its version. At most one Explorador and one
 * AccessosRapids are held at a time, and their FormClosed handlers clear the fields so the next
 * call builds a new window. Pipe messages reload the explorer list when they name the folder it is
 * showing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Ionic.Zip;
using BridaRel.Finestres;
using System.Net.NetworkInformation;


namespace BridaRel
{
    /// <summary>
    /// The fixed GUID with ClassInterfaceType.None exposes the class to COM only through IJalrotor.
    /// </summary>
    [Guid("F811887C-E020-4542-A986-C5B6DEC30223")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Jalrotor : IJalrotor
    {
        /// <summary>
        /// Holds "en" until inicialitzar stores the language it receives.
        /// </summary>
        public string idioma = "en";
        public string usuariJalrotor = "";
        public string contrasenyaJalrotor = "";

        private Explorador explorador = null;
        private AccessosRapids accessosRapids = null;
        public string rutaArrelUsuari = "";
        public string rutaManager = "";

        //Venedor amb el que hi ha connectat
        public int codiVenedor = 0;
        public string nomVenedor = "";
        public string emailVenedor = "";

        /// <summary>
        /// Dotted assembly version that comprovarActualitzacions sends to the server and compares,
        /// part by part, with the version the server returns.
        /// </summary>
        public string versioJalrotor = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();



        //Portapapers
        public System.Collections.ArrayList portapapers = new System.Collections.ArrayList();
        /// <summary>
        /// Action stored alongside the clipboard entries; it is kept and returned as given and
        /// cleared together with the list.
        /// </summary>
        public string accioPortapapers = "";

        /// <summary>
        /// Each value goes both to this instance and to the static Constants, so code that only
        /// reaches Constants sees the same session.
        /// </summary>
        public void inicialitzar(string usuari, string contrasenya, string idioma, string rutaManager)
        {
            Application.ApplicationExit += new EventHandler(this.OnApplicationExit);

            this.usuariJalrotor = usuari;
            this.contrasenyaJalrotor = contrasenya;
            this.rutaManager = rutaManager;

            this.idioma = idioma;

            //Valors estatics
            Constants.rutaManager = rutaManager;
            // Constants keeps the plain user and password, while validarUsuariContrasenya later
            // replaces the instance fields with the encoded forms.
            Constants.usuariJalrotorSenseEncriptar = usuari;
            Constants.contrasenyaJalrotorSenseEncriptar = contrasenya;
            Constants.rutaManager = rutaManager;
            Constants.idioma = idioma;
            try
            {

                //Carregar traduccions
                Traduccions.carregarTraduccions(rutaManager, idioma);

                //Crear carpeta temporal si no existeix per emmagatzemar arxius temporals nomes de l'usuari
                string tempPath = System.IO.Path.GetTempPath();
                // The folder is built from the temp path, the Constants folder name and the MD5 of
                // the user name, so each user name on the machine gets its own folder.
                string rutaFinalCarpetaTemporal = (tempPath + System.IO.Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor + System.IO.Path.DirectorySeparatorChar + Funcions.calcularHashMD5(usuariJalrotor));

                Uri uriTemp = new Uri(rutaFinalCarpetaTemporal);

                if (System.IO.Directory.Exists(rutaFinalCarpetaTemporal) == false)
                {
                    // CreateDirectory also creates the shared parent folder when it is missing.
                    System.IO.Directory.CreateDirectory(rutaFinalCarpetaTemporal);
                }

                // The static instance is set before the pipe is started, so anything reached
                // through Constants during that start already sees this object.
                Constants.instanciaJalrotor = this;
                Funcions.inicialitzacioPipe();
            }
            catch (Exception e)
            {
                // A failure is passed to capturarExcepcio and the method returns normally, leaving
                // later steps such as the pipe start undone.
                Funcions.capturarExcepcio(e);
            }
        }


        /// <summary>
        /// A message is dropped when no explorer exists or its window handle has not been created
        /// yet.
        /// </summary>
        public void pipeClient_MessageReceived(string message)
        {
            Debug.Print("HE REBUT UN MISSATGE: " + message);

            if (explorador != null && explorador.IsHandleCreated)
            {
                // Invoke runs the check on the explorer's UI thread, which is required to reach
                // its browser control.
                explorador.Invoke(new Action(() =>
                {
                    
                    //Obtenir ruta actual
                    var rutaActual = (string)explorador.wcExplorador.ExecuteJavascriptWithResult("obtenirRutaActual()");

                    //Comporvar si la ruta coincideix amb la ruta de la carpeta nova, si es així actualitzar la llista
                    if (rutaActual == Funcions.Base64Decode(message))
                    {
                        // The message carries a folder path in Base64. Only when it decodes to the
                        // path the explorer shows is the list reloaded, so a message about another
                        // folder changes nothing.
                        explorador.wcExplorador.ExecuteJavascript("actualitzarLlista()");
                    }
                }
                ));
            }
        }


        public void enviarMissatgePipe(string missatge)
        {
            // Relies on the pipe client in Constants, so it is meant to be called after
            // inicialitzar.
            Constants.pipeClient.SendMessage(missatge);
        }

        private void explorador_FormClosed(Object sender, FormClosedEventArgs e)
        {
            // Clearing the field makes the next connect call build a new window instead of reusing
            // a closed one.
            explorador = null;
        }



        /// <summary>
        /// Returns true only when the server accepts the credentials; the server's answer is then
        /// stored as the user's root path.
        /// </summary>
        public bool validarUsuariContrasenya(string usuari, string contrasenya)
        {
            try
            {


                WebClient wc = new WebClient();
                string ruta = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginAuth + "/validar";

                NameValueCollection parameters = new NameValueCollection();

                CryptoAES aesEncryptClass = new CryptoAES();

                //Encriptar usuari i contrasenya amb l'algorisme AES i despres amb la fraccio

                usuari = Funcions.calcularHashMD5(usuari);
                contrasenya = aesEncryptClass.Encrypt(contrasenya);
                // The password is AES-encrypted and then Base64-encoded, and the user name is sent
                // as its MD5 hash.
                contrasenya = Funcions.Base64Encode(contrasenya);

                parameters["u"] = usuari;
                parameters["ps"] = contrasenya;

                // Both values are sent as a POST form with the fields u and ps.
                byte[] response = wc.UploadValues(ruta, "POST", parameters);

                //Obtenim la resposta (la rutaarrel0 de l'usuari específic o bé -1 si no existeix).
                string resultat = System.Text.Encoding.UTF8.GetString(response);

                // The server answers "-1" for unknown credentials and otherwise returns the user's
                // root path.
                if (resultat != "-1")
                {
                    //Guardem la ruta de l'jalrotor de l'usuari.
                    this.rutaArrelUsuari = resultat;

                    //Guardem l'usuari i la contraserańa
                    this.usuariJalrotor = usuari;
                    // The fields take the hashed user and the encoded password, which
                    // comprovarActualitzacions later puts in its update URL. The same pair is
                    // stored in the user's registry, with the hash as the value name.
                    this.contrasenyaJalrotor = contrasenya;

                    //Per tenir la contraseńa enregistrada per quan la vulgui desencriptar, només si és vàlida.
                    Application.UserAppDataRegistry.SetValue(usuari, contrasenya);

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                // Any exception, including a network failure, is reported and treated as rejected
                // credentials.
                return false;
            }
        }

        /// <summary>
        /// Opens or reuses the single Explorador window for a path. It returns true once a window
        /// is shown or brought forward, and false when no network is available or an exception is
        /// caught.
        /// </summary>
        public bool connectarJalrotor(string rutaAnar, string nomMostrar, int permisos)
        {
            try
            {


                // This checks only that some network interface is up; it does not check whether
                // the server can be reached.
                bool disponible = NetworkInterface.GetIsNetworkAvailable();

                if (disponible)
                {
                    if (explorador == null)
                    {
                        //En aquest cas no existeix una instància d'explorador. Creem-la.
                        explorador = new Explorador(this, rutaAnar, permisos);
                        explorador.Text = nomMostrar;
                        explorador.WindowState = FormWindowState.Maximized;
                        explorador.BringToFront();
                        explorador.Show();
                        explorador.FormClosed += new FormClosedEventHandler(explorador_FormClosed);
                    }
                    else
                    {

                        // Windows are matched by their starting path: another path replaces the
                        // window, the same path only brings it forward.
                        if (explorador.rutaInicial != rutaAnar)
                        {
                            //Es diferent als d'abans. Tancar i obrir-ne un de nou
                            
                                explorador.Close();
                                // Close comes before the new assignment, so the old window's
                                // FormClosed handler clears the field before it takes the new
                                // window, not after.
                                explorador = new Explorador(this, rutaAnar, permisos);
                                explorador.Text = nomMostrar;
                                explorador.WindowState = FormWindowState.Maximized;
                                explorador.BringToFront();
                                explorador.Show();
                                explorador.FormClosed += new FormClosedEventHandler(explorador_FormClosed);
                            


                        }
                        else
                        {
                            //El mateix. Fer que surti pel davant i actualitzar
                            explorador.BringToFront();
                            // The existing window keeps its current contents; nothing is reloaded
                            // here.
                            explorador.WindowState = FormWindowState.Maximized;
                            explorador.Focus();
                        }
                    }


                    
                    
                    return true;
                }
                else
                {
                    MessageBox.Show("Error: No hi ha internet");
                }
                return false;
            }
            catch (WebException)
            {
                // A WebException gets a timeout message of its own; every other exception goes to
                // capturarExcepcio.
                MessageBox.Show("No se puede conectar con Jalrotor, se ha agotado el tiempo de espera");

                return false;
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                return false;
            }

        }

        /// <summary>
        /// Same single-window rule as connectarJalrotor, but every window it opens or reuses is
        /// marked with esAccesRapid, and WebException has no catch of its own.
        /// </summary>
        public bool connectarJalrotorAccesRapid(string rutaAnar, string nomMostrar, int permisos)
        {
            try
            {


                bool disponible = NetworkInterface.GetIsNetworkAvailable();

                if (disponible)
                {
                    if (explorador == null)
                    {
                        //En aquest cas no existeix una instància d'explorador. Creem-la.
                        explorador = new Explorador(this, rutaAnar, permisos);
                        // The flag is set before Show, so the window already has it when it is
                        // first displayed.
                        explorador.esAccesRapid = true;
                        explorador.Text = nomMostrar;
                        explorador.WindowState = FormWindowState.Maximized;
                        explorador.BringToFront();
                        explorador.Show();
                        explorador.FormClosed += new FormClosedEventHandler(explorador_FormClosed);
                    }
                    else
                    {

                        if (explorador.rutaInicial != rutaAnar)
                        {
                            //Es diferent als d'abans. Tancar i obrir-ne un de nou
                            explorador.Close();
                                explorador = new Explorador(this, rutaAnar, permisos);
                                explorador.esAccesRapid = true;
                                explorador.Text = nomMostrar;
                                explorador.WindowState = FormWindowState.Maximized;
                                explorador.Show();
                                explorador.FormClosed += new FormClosedEventHandler(explorador_FormClosed);
                            



                        }
                        else
                        {
                            // A reused window is also marked as quick access, even if it was first
                            // opened through connectarJalrotor.
                            explorador.esAccesRapid = true;
                            //El mateix. Fer que surti pel davant i actualitzar
                            explorador.BringToFront();
                            explorador.WindowState = FormWindowState.Maximized;
                            explorador.Focus();
                        }
                    }


                    return true;
                }
                else
                {
                    MessageBox.Show("Error: No hi ha internet");
                }

                return false;
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                return false;
            }
            
        }

        /// <summary>
        /// The path is expected to start with a slash, so the first element of the split is empty
        /// and element 1 is the first segment.
        /// </summary>
        public void navegar(string rutaNavegar, int permisos, string nomMostrar)
        {
            try
            {
                //Eliminar la ultima barra per si ens han obert la ruta sencera

                if (rutaNavegar[rutaNavegar.Length - 1] == '/')
                {
                    //Treure la ultima barra
                    rutaNavegar = rutaNavegar.Remove(rutaNavegar.Length - 1);
                }

                // For example, "/usuario/12/" loses its last slash, becomes "/usuario/12" and
                // splits into "", "usuario", "12". A path without any slash gives one element and
                // only shows the format message.
                string[] rutaDividida = rutaNavegar.Split('/');

                if (rutaDividida.Length >= 2)
                {
                    if (rutaDividida[1] == "usuario")
                    {
                        //Obrir accessos rapids

                        try
                        {
                            // A missing or non-numeric vendor segment throws inside this inner
                            // try, so it is reported through capturarExcepcio instead of the
                            // connection message.
                            int codVenedor = Convert.ToInt32(rutaDividida[2]);
                            if (!veureAccessosRapids(codVenedor))
                            {
                                MessageBox.Show("Error en connectar als accessos rapids");
                            }
                        }
                        catch (Exception e)
                        {
                            Funcions.capturarExcepcio(e);
                        }

                    }
                    else if (rutaNavegar == "/plantillas")
                    {
                        //Si es la opcio per seleccionar l'entitat i posterior creació de la carpeta

                        if (comprovarActualitzacions(rutaNavegar, permisos, nomMostrar))
                        {
                            // This branch matches the whole path exactly, so a path such as
                            // "/plantillas/x" falls through to the last branch. The template
                            // selector opens only when the update check lets navigation go on.
                            SeleccionarEntitatPlantilla seleccionarEntitatPlantilla = new SeleccionarEntitatPlantilla(this, rutaNavegar, permisos, nomMostrar);
                            seleccionarEntitatPlantilla.Show();
                            seleccionarEntitatPlantilla.BringToFront();
                        }

                    }
                    else if (rutaDividida[1] == "config")
                    {
                        //Se ha presionado sobre Configuración

                            ConfiguracioJalrotor configuracion = new ConfiguracioJalrotor(this);
                            // Configuration opens without the update check.
                            configuracion.Show();

                    }
                    else
                    {
                        // Every other path opens the explorer, but only when
                        // comprovarActualitzacions returns true.
                        if (comprovarActualitzacions(rutaNavegar, permisos, nomMostrar))
                        {
                            //Si no es la de seleccio d'entitat
                            if (!connectarJalrotor(rutaNavegar, nomMostrar, permisos))
                            {
                                //Si no ha pogut connectar
                                MessageBox.Show("Error en connectar");
                            }
                        }
                    }
                

                }
                else
                {
                    //Fer saltar un missatge d'error
                    MessageBox.Show("Format de ruta incorrecte");
                }
            }
            catch (Exception e)
            {

                Funcions.capturarExcepcio(e);
            }

               
        }

        /// <summary>
        /// Like navegar, but with no configuration branch, and the last branch opens the explorer
        /// through connectarJalrotorAccesRapid without the update check.
        /// </summary>
        public void navegarAccesRapid(string rutaNavegar, int permisos, string nomMostrar)
        {
            try
            {
                //Eliminar la ultima barra per si ens han obert la ruta sencera

                if (rutaNavegar[rutaNavegar.Length - 1] == '/')
                {
                    //Treure la ultima barra
                    rutaNavegar = rutaNavegar.Remove(rutaNavegar.Length - 1);
                }

                string[] rutaDividida = rutaNavegar.Split('/');

                if (rutaDividida.Length >= 2)
                {
                    if (rutaDividida[1] == "usuario")
                    {
                        //Obrir accessos rapids

                        try
                        {
                            int codVenedor = Convert.ToInt32(rutaDividida[2]);
                            if (!veureAccessosRapids(codVenedor))
                            {
                                MessageBox.Show("Error en connectar als accessos rapids");
                            }
                        }
                        catch (Exception e)
                        {
                            Funcions.capturarExcepcio(e);
                        }

                    }
                    else if (rutaNavegar == "/plantillas")
                    {
                        //Si es la opcio per seleccionar l'entitat i posterior creació de la carpeta

                        if (comprovarActualitzacions(rutaNavegar, permisos, nomMostrar))
                        {
                            SeleccionarEntitatPlantilla seleccionarEntitatPlantilla = new SeleccionarEntitatPlantilla(this, rutaNavegar, permisos, nomMostrar);
                            seleccionarEntitatPlantilla.Show();
                            seleccionarEntitatPlantilla.BringToFront();
                        }

                    }

                    else
                    {
                        //Si no es la de seleccio d'entitat
                        if (!connectarJalrotorAccesRapid(rutaNavegar, nomMostrar, permisos))
                        {
                            //Si no ha pogut connectar
                            MessageBox.Show("Error en connectar");
                        }
                    }


                }
                else
                {
                    //Fer saltar un missatge d'error
                    MessageBox.Show("Format de ruta incorrecte");
                }
            }
            catch (Exception e)
            {

                Funcions.capturarExcepcio(e);
            }


        }

    

        /// <summary>
        /// Keeps a single quick-access window. It returns true once a window is shown or brought
        /// forward, and false with no network or after an exception.
        /// </summary>
        public bool veureAccessosRapids(int codVenedor)
        {
            try
            {


                bool disponible = NetworkInterface.GetIsNetworkAvailable();

                if (disponible)
                {
                    if (accessosRapids == null)
                    {
                        //Fent-ho així aconsegueixo que només exita una instància de l'explorador.
                        accessosRapids = new AccessosRapids(this, codVenedor);
                        accessosRapids.Show();
                        accessosRapids.WindowState = FormWindowState.Maximized;
                        accessosRapids.BringToFront();
                    }
                    else
                    {
                        accessosRapids.BringToFront();
                        accessosRapids.WindowState = FormWindowState.Maximized;
                        accessosRapids.Focus();

                    }
                    // The handler clears the field when the window closes, so the next call
                    // creates a new window.
                    accessosRapids.FormClosed += new FormClosedEventHandler(accessosRapids_FormClosed);

                    return true;
                }
                else
                {
                    MessageBox.Show("Error: No hi ha internet");
                }

                return false;
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                return false;
            }
        }

        private void accessosRapids_FormClosed(Object sender, FormClosedEventArgs e)
        {
            // A null field makes the next veureAccessosRapids call build a new window.
            accessosRapids = null;
        }

        public void canviarVenedor(int codiVenedor, string nomVenedor, string emailVenedor)
        {
            // These vendor values are sent to the server on each update check.
            this.codiVenedor = codiVenedor;
            this.nomVenedor = nomVenedor;
            this.emailVenedor = emailVenedor;
        }

        #region Manejadors de eventos

        /// <summary>
        /// Registered in inicialitzar; it does nothing when the application exits.
        /// </summary>
        private void OnApplicationExit(object sender, EventArgs e)
        {



        }
        #endregion


        /// <summary>
        /// Returns true when navigation may go on and false to stop it. False comes from declining
        /// the update window or from any error, such as an unreachable server.
        /// </summary>
        private bool comprovarActualitzacions(string rutaNavegar, int permisos, string nomMostrar)
        {

            try
            {
                if (nomVenedor == "" || nomVenedor == null)
                {
                    // An empty or null vendor name is replaced in the field itself, so later calls
                    // also send "anonymous".
                    nomVenedor = "anonymous";

                }



                // The query carries the stored user and password, the local version and the vendor
                // name in Base64 and its code, and the server answers with its own version string.
                string url = Constants.urlApiv3 + Path.AltDirectorySeparatorChar + Constants.pluginUpdate + "/obtenirVersio&u=" + usuariJalrotor + "&ps=" + Uri.EscapeDataString(contrasenyaJalrotor) + "&ver=" + versioJalrotor + "&nomVenedor=" + Uri.EscapeDataString(Funcions.Base64Encode(nomVenedor)) + "&codiVenedor=" + codiVenedor;
                WebClient wClient = new WebClient();
                string versioServidor = wClient.DownloadString(url);


                //Es comparen part a part, com a números: 1.0.0.10 és més nova que 1.0.0.9
                int versioServidorNum = 0;
                int versioActualNum = 0;
                string[] partsServidor = versioServidor.Split('.'), partsActual = versioJalrotor.Split('.');
                for (int i = 0; i < Math.Max(partsServidor.Length, partsActual.Length); i++)
                {
                    versioServidorNum = i < partsServidor.Length ? Convert.ToInt32(partsServidor[i]) : 0;
                    versioActualNum = i < partsActual.Length ? Convert.ToInt32(partsActual[i]) : 0;
                    if (versioServidorNum != versioActualNum) break;
                }



                // After the loop the two values are either the first differing pair or, when all
                // parts match, the last equal pair, so only a newer server version enters this
                // branch.
                if (versioServidorNum > versioActualNum)
                {
                    string fitxerActualitzacions = rutaManager + Path.DirectorySeparatorChar + Constants.nomFitxerActualitzacions;

                   
                      
                        // When the updates file exists in the manager folder, the prompt is
                        // skipped and navigation goes on.
                        if (File.Exists(fitxerActualitzacions) == false)
                        {
                            FinestraActualitzar fa = new FinestraActualitzar(this, rutaNavegar, permisos, nomMostrar, versioServidor);

                            // The window is modal. Cancel lets navigation go on with the old
                            // version, and any other result stops it.
                            DialogResult result = fa.ShowDialog();
                            fa.BringToFront();
                            fa.Focus();

                            if (result == DialogResult.Cancel)
                            {
                                fa.Close();
                                return true;
                            }

                            return false;
                        }

                        return true;
                  
  
                }

                return true;
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                // On any error callers do not open the requested window.
                return false;
            }

        }

        public void afegirElementPortapapers(string element)
        {
            // Entries are kept in the order they are added, and duplicates are kept.
            portapapers.Add(element);
        }

        public string obtenirElementsPortapapers()
        {
            string totElPortapaper = "";

            foreach (string dada in portapapers)
            {
                // Each entry is followed by a semicolon, so "a" and "b" give "a;b;" and an empty
                // clipboard gives "".
                totElPortapaper = totElPortapaper + dada + ";";
            }

            return totElPortapaper;
        }

        public void esborrarPortapapers()
        {
            portapapers.Clear();
            // The action is cleared together with the list, so a new round starts from an empty
            // state.
            accioPortapapers = "";
        }

        public void setAccioPortapapers(string accio)
        {
            accioPortapapers = accio;
        }

        public string getAccioPortapapers()
        {
            return accioPortapapers;
        }
    }
}

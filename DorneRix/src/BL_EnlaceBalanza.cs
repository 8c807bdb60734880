/*
 * Lets another process drive the scale controller through files in a BPC folder beside the
 * executable. A request is IN\Info.txt, with a command line and an argument line, and it is
 * signalled by IN\Ok.txt. CustomTratarPeticionAndRespuesta consumes the signal and reads the
 * request, then empties IN and OUT. It passes the command through CompruebaPeticion to the shared
 * ControlBalanza, and CompruebaRespuesta then writes OUT\Info.txt and publishes OUT\Ok.txt. Error
 * text is kept in _sError and _sTipoError, which are reset for each request, and arguments with
 * several values are separated by '|'.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace DorneRix
{
    public class BL_EnlaceBalanza
    {
        /// <summary>
        /// Folder polled for incoming requests; _dirFilesOut is where each response is written.
        /// </summary>
        DirectoryInfo _dirFilesIn;
        DirectoryInfo _dirFilesOut;
        /// <summary>
        /// One controller instance serves every request; its MensajeError is cleared when a request
        /// starts and is read later by CompruebaErrores.
        /// </summary>
        ControlBalanza _controlBalanza = new ControlBalanza();
        string _sDirFiles = "";
        /// <summary>
        /// Per-request error text and error type, written as the third and fourth lines of the
        /// response; GetMensajeError exposes _sError.
        /// </summary>
        string _sError = "";
        string _sTipoError = "";
        
        public BL_EnlaceBalanza()
        {
            _sDirFiles = Application.StartupPath + @"\BPC";
            _dirFilesIn = new DirectoryInfo(_sDirFiles + @"\IN");
            _dirFilesOut = new DirectoryInfo(_sDirFiles + @"\OUT");
            // The folders must exist before any GetFiles call on the two DirectoryInfo fields,
            // which would otherwise throw.
            CompruebaCrearDirectoriosFicheros();
        }

        /// <summary>
        /// Checks BPC first and then IN and OUT separately, so existing folders and their contents
        /// are left alone.
        /// </summary>
        private void CompruebaCrearDirectoriosFicheros()
        {
            if (!Directory.Exists(_sDirFiles))
            {
                Directory.CreateDirectory(_sDirFiles);
            }
            if (!Directory.Exists(_sDirFiles + @"\IN"))
            {
                Directory.CreateDirectory(_sDirFiles + @"\IN");
            }
            if (!Directory.Exists(_sDirFiles + @"\OUT"))
            {
                Directory.CreateDirectory(_sDirFiles + @"\OUT");
            }  
        }

        /// <summary>
        /// Deletes every file in IN, including the request's Info.txt, so it is called only after
        /// the request has been read.
        /// </summary>
        private void InicializarDirectorioPeticion()
        {
            foreach (FileInfo fileDirIn in _dirFilesIn.GetFiles())
            {
                File.Delete(_dirFilesIn.ToString() + @"\" + fileDirIn.Name);
            }
        }

        /// <summary>
        /// Removes the previous response and signal so the other side cannot pick up a stale
        /// answer.
        /// </summary>
        private void InicializarDirectorioRespuesta()
        {
            foreach (FileInfo fileDirOut in _dirFilesOut.GetFiles())
            {
                File.Delete(_dirFilesOut.ToString() + @"\" + fileDirOut.Name);
            }
        }

        /// <summary>
        /// True for any file in IN, not only Ok.txt, while CustomTratarPeticionAndRespuesta acts
        /// only when Ok.txt is present.
        /// </summary>
        public bool GetHayPeticion()
        {
            return (_dirFilesIn.GetFiles().Length > 0);
        }

        public void CustomTratarPeticionAndRespuesta()
        {
            string sPeticion = "";
            string sValor = "";
            _sError = "";
            _sTipoError = "";
            _controlBalanza.MensajeError = "";

            // Ok.txt marks a complete request; without it nothing is read, cleared or answered.
            if (File.Exists(_dirFilesIn.ToString() + @"\Ok.txt"))
            {
                bool bSeguir = false;
                // Any exception during the delete just causes another attempt, with no pause or
                // limit, so this waits until the file can be removed.
                while (!bSeguir)
                {
                    try
                    {
                        File.Delete(_dirFilesIn.ToString() + @"\Ok.txt");
                        bSeguir = true;
                    }
                    catch
                    {
                    }
                }
                                                        
                // The seed "1" enters the loop; each pass resets line to empty and only a failed
                // read sets it again, so reading repeats until Info.txt opens. If the file has a
                // single line, sValor is null.
                String line = "1";
                while (!line.Equals(""))
                {
                    line = "";
                    try
                    {
                        using (TextReader tr = new StreamReader(_dirFilesIn.ToString() + @"\Info.txt", System.Text.Encoding.Default))
                        {
                            sPeticion = tr.ReadLine();
                            sValor = tr.ReadLine();
                        }
                    }
                    catch
                    {
                        line = "hay error";
                        continue;
                    }
                }
                
                // Clearing comes after the read, so the request is consumed and OUT holds only the
                // response about to be written.
                InicializarDirectorioPeticion();
                InicializarDirectorioRespuesta();
                                
                // A response is written even when dispatch throws; the exception message becomes
                // the error line.
                try
                {
                    CompruebaPeticion(sPeticion, sValor);
                    CompruebaRespuesta(sPeticion);                    
                }
                catch (Exception e)
                {
                    _sError = e.Message;
                    CompruebaRespuesta(sPeticion);
                }                
            }            
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Unlisted commands, including GETPESO, do nothing
        /// here, and GETPESO is answered only in CompruebaRespuesta.
        /// </summary>
        public void CompruebaPeticion(string sPeticion, string sValor)
        {
            switch (sPeticion)
            {
                case "ACTIVARBALANZA":
                    if (_controlBalanza.ActivarBalanza())
                    {
                        // An empty or missing argument also hides the PC display after a
                        // successful activation; any other value leaves it as it was.
                        if (String.IsNullOrEmpty(sValor))
                        {
                            _controlBalanza.DisplayPCOcultar();
                        }
                    }
                    break;

                case "DESACTIVARBALANZA":
                    _controlBalanza.DesactivarBalanza();
                    break;                

                case "MOSTRARDISPLAYPCPESOCONINFO":
                    CustomMostrarDisplayPCPesoConInfo(sValor);
                    break;

                case "MOSTRARDISPLAYPCUNITARIOCONINFO":
                    CustomMostrarDisplayPCUnitarioConInfo(sValor);
                    break;

                case "MOSTRARDISPLAYPCARTICULO":
                    _controlBalanza.MostrarDisplayPCArticulo();
                    break;

                case "DISPLAYPCOCULTAR":
                    _controlBalanza.DisplayPCOcultar(); 
                    break;

                case "DISPLAYPCENVIARDESCRIPCIONARTICULO":
                    _controlBalanza.DisplayPCEnviarDescripcionArticulo(sValor);
                    break;

                case "DISPLAYPCENVIARDESCRIPCIONANDPRECIO":
                    CustomEnviarDescripcionAndPrecio(sValor);
                    break;

                // Loads the message text first and then switches the PC display to its message
                // view.
                case "DISPLAYPCMOSTRARMENSAJEBLOQUEANTE":
                    _controlBalanza.DisplayPCMostrarMensajeBloqueanteEnPantalla(sValor);
                    _controlBalanza.MostrarDisplayPCMensaje();                   
                    break;

                case "MOSTRARMENSAJEDISPLAYPCANDDISPLAYAZUL":
                    _controlBalanza.MostrarMensajeDisplayPCAndDisplayAzul(sValor);                    
                    break;

                case "DISPLAYAZULMOSTRARTOTALYCAMBIO":
                    CustomDisplayAzulMostrarTotalYCambio(sValor);
                    break;

                case "IMPRIMIRFICHEROTEXTO":
                    CustomImprimirFicheroTexto(sValor);
                    break;

                case "IMPRIMIRBITMAP":
                    CustomImprimirBitmap(sValor);
                    break;

                case "IMPRESORAFEED":
                    CustomImpresoraFeed(sValor);
                    break;

                case "TARARBALANZA":
                    _controlBalanza.TararBalanzaPesoPlato();
                    break;

                case "ACTIVARCAJON":
                    _controlBalanza.ActivarCajon();
                    break;

                case "DESACTIVARCAJON":
                    _controlBalanza.DesactivarCajon();
                    break;

                case "ABRIRCAJON":
                    _controlBalanza.AbrirCajon();
                    break;

                case "CERRARAPLICACION":
                    // Execution continues after Exit, so CompruebaRespuesta still writes a
                    // response for this command.
                    Application.Exit();
                    break;

                case "ACTIVARDESACTIVARMOSTRARARTICULOSIPESOCERO":
                    CustomActivarDesactivarMostrarArticuloSiPesoCero(sValor);
                    break;

            }
        }

        /// <summary>
        /// The response holds four lines: command, return value, error and error type. Only GETPESO
        /// fills the return value; every other command leaves it empty.
        /// </summary>
        private void CompruebaRespuesta(string sPeticion)
        {
            string sValorRetorno = "";
            switch (sPeticion)
            {
                case "GETPESO":
                    sValorRetorno = Convert.ToString(_controlBalanza.GetPeso());
                    break;
            }

            // Runs before writing so that _sTipoError is set when the file is created.
            CompruebaErrores(sPeticion);

            using (StreamWriter w = File.CreateText(_dirFilesOut.ToString() + @"\Info.txt"))
            {
                w.WriteLine(sPeticion);
                w.WriteLine(sValorRetorno);
                w.WriteLine(_sError);
                w.WriteLine(_sTipoError);
                w.Close();
            }            

            // Info.txt is already closed when the signal appears, because the signal is created as
            // Ok2.txt and then renamed to Ok.txt. File.Move throws if Ok.txt exists, which the
            // earlier clearing of OUT prevents.
            StreamWriter wOk = File.CreateText(_dirFilesOut.ToString() + @"\Ok2.txt");
            wOk.Close();
            wOk.Dispose();
            //renombrar de ok2 a ok
            File.Move(_dirFilesOut.ToString() + @"\Ok2.txt", _dirFilesOut.ToString() + @"\Ok.txt");
        }

        /// <summary>
        /// An error raised here takes precedence. For example, a thrown print failure gives the
        /// type "Error1: IMPRIMIRFICHEROTEXTO", while a controller that only sets MensajeError
        /// gives "Error2: IMPRIMIRFICHEROTEXTO " followed by its UltimaOperacion.
        /// </summary>
        private void CompruebaErrores(string sTipo)
        {
            if (!_sError.Equals(""))
            {
                _sTipoError = "Error1: " + sTipo;
                return;
            }
            if (!_controlBalanza.MensajeError.Equals(""))
            {
                _sError = _controlBalanza.MensajeError;
                _sTipoError = "Error2: " + sTipo + " " + _controlBalanza.UltimaOperacion;
            }
        }

        public string GetMensajeError()
        {
            return _sError;
        }
        
        /// <summary>
        /// Expects "description|price". The price is sent only if sending the description returns
        /// true. A missing field or a bad number is swallowed without setting any error.
        /// </summary>
        private void CustomEnviarDescripcionAndPrecio(string valor)
        {
            string[] sDatos = valor.Split('|');
            bool bSeguir = true;
            try
            {
                bSeguir = _controlBalanza.DisplayPCEnviarDescripcionArticulo(sDatos[0]);
                if (bSeguir)
                {
                    _controlBalanza.DisplayPCMostrarPrecioArticulo((Single)Convert.ToDouble(sDatos[1]));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects "flag|description|price", for example "1|Pan|3". Flag 1 first switches to the
        /// article view, and only that call's result can stop the later steps, because the other
        /// results are ignored. Article behaviour 1 is sent, and failures are swallowed silently.
        /// </summary>
        private void CustomMostrarDisplayPCPesoConInfo(string valor)
        {
            string[] sDatos = valor.Split('|');
            bool bSeguir = true;
            try
            {                
                if (Convert.ToInt16(sDatos[0]) == 1)
                {                    
                    bSeguir = _controlBalanza.MostrarDisplayPCArticulo();
                }
                if (bSeguir)
                {
                    _controlBalanza.EnviaComportamientoArticulo(1);
                }
                if (bSeguir)
                {
                    _controlBalanza.DisplayPCEnviarDescripcionArticulo(sDatos[1]);
                }
                if (bSeguir)
                {
                    _controlBalanza.DisplayPCMostrarPrecioArticulo((Single)Convert.ToDouble(sDatos[2]));
                }            
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same sequence as the weight variant but sends article behaviour 0, with the same silent
        /// handling of bad or missing fields.
        /// </summary>
        private void CustomMostrarDisplayPCUnitarioConInfo(string valor)
        {
            string[] sDatos = valor.Split('|');
            bool bSeguir = true;
            try
            {
                if (Convert.ToInt16(sDatos[0]) == 1)
                {                    
                    bSeguir = _controlBalanza.MostrarDisplayPCArticulo();
                }
                if (bSeguir)
                {
                    _controlBalanza.EnviaComportamientoArticulo(0);
                }
                if (bSeguir)
                {
                    _controlBalanza.DisplayPCEnviarDescripcionArticulo(sDatos[1]);
                }
                if (bSeguir)
                {
                    _controlBalanza.DisplayPCMostrarPrecioArticulo((Single)Convert.ToDouble(sDatos[2]));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects five fields: text, number, text, number, text. Unlike the display helpers above,
        /// a parse or controller failure is reported through _sError.
        /// </summary>
        private void CustomDisplayAzulMostrarTotalYCambio(string valor)
        {
            string[] sDatos = valor.Split('|');
            try
            {
                _controlBalanza.DisplayAzulMostrarTotalYCambio(sDatos[0], (Single)Convert.ToDouble(sDatos[1]),
                                                               sDatos[2], (Single)Convert.ToDouble(sDatos[3]),
                                                               sDatos[4]);
            }
            catch (Exception exc)
            {
                _sError = exc.Message;
            }
        }
        

        /// <summary>
        /// Expects "file|value|feed"; the paper is fed by the third field only when printing
        /// returns true.
        /// </summary>
        private void CustomImprimirFicheroTexto(string valor)
        {
            string[] sDatos = valor.Split('|');
            try
            {
                if (_controlBalanza.ImprimirFicheroTexto(sDatos[0], Convert.ToInt16(sDatos[1])))
                {
                    _controlBalanza.ImpresoraFeed(Convert.ToInt16(sDatos[2]));
                }                
            }
            catch (Exception exc)
            {
                _sError = exc.Message;
            }
        }

        /// <summary>
        /// Expects "file|value"; a successful print is followed by a fixed feed of 20.
        /// </summary>
        private void CustomImprimirBitmap(string valor)
        {
            string[] sDatos = valor.Split('|');
            try
            {
                if (_controlBalanza.ImprimirBitmap(sDatos[0], Convert.ToInt16(sDatos[1])))
                {
                    _controlBalanza.ImpresoraFeed(20);
                }
            }
            catch (Exception exc)
            {
                _sError = exc.Message;
            }
        }

        /// <summary>
        /// Only the first field is used, and any further fields are ignored.
        /// </summary>
        private void CustomImpresoraFeed(string valor)
        {
            string[] sDatos = valor.Split('|');
            try
            {
                _controlBalanza.ImpresoraFeed(Convert.ToInt16(sDatos[0]));
            }
            catch (Exception exc)
            {
                _sError = exc.Message;
            }
        }

        
        /// <summary>
        /// "1" turns the option on and any other number turns it off; a non-numeric value leaves
        /// the setting unchanged and reports the parse error.
        /// </summary>
        private void CustomActivarDesactivarMostrarArticuloSiPesoCero(string valor)
        {
            try
            {
                bool bActivar = false;
                //"0" quitar
                //"1" poner
                if (Convert.ToInt16(valor) == 1)
                {
                    bActivar = true;
                }
                _controlBalanza.SetMostrarArticuloSiPesoCero(bActivar);
            }
            catch (Exception e)
            {
                _sError = e.Message;
            }
        }
    }
}

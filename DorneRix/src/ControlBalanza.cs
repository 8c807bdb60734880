/*
 * Wraps a scale, a receipt printer and a cash drawer reached through POS for .NET service objects
 * that are found by service-object name. The public calls return bool or a sentinel weight and
 * record failures in MensajeError instead of throwing. ActivarBalanza must run first: it opens,
 * claims and enables the scale and the printer, and most scale methods check _scaleActiva, while
 * the rest use _posScale directly. Display methods drive the scale's PC message window and blue
 * display through DirectIO commands; the private helpers set position, letter type and effect
 * before sending the text. Scale DirectIO events reach posScale_OnDirectIOEvent, which replays or
 * resets the cached article description and price. The cash drawer has its own activate, open and
 * deactivate cycle.
 */
using System;
using System.Drawing;
using System.Text;
using System.Drawing.Printing;
using Microsoft.PointOfService;
using System.IO;

namespace DorneRix
{
    public class ControlBalanza
    {
        #region Atributos Locales

        /// <summary>
        /// Nothing in this class assigns _usaImpresora, so ActivarBalanza and DesactivarBalanza
        /// always take their printer branches.
        /// </summary>
        private bool _usaImpresora = true;

        /// <summary>
        /// Each ActivarBalanza or ActivarCajon call creates a fresh explorer, replacing the one
        /// stored here.
        /// </summary>
        private PosExplorer _posExplorer = null;
        /// <summary>
        /// _myDevice and _posDevice are scratch values during activation. They are reset to null
        /// after each device attempt, so the null test after the next search loop sees only that
        /// loop's match and not a device left over from an earlier search.
        /// </summary>
        private DeviceInfo _myDevice = null;
        private PosCommon _posDevice = null;
        /// <summary>
        /// These are the typed handles kept after activation; each is set to null again when its
        /// device is closed.
        /// </summary>
        private Scale _posScale = null;
        private PosPrinter _posPrinter = null;
        private CashDrawer _posCashDrawer = null;

        /// <summary>
        /// These flags skip the search for a device that is already active. For the scale, the flag
        /// also gates most display and weight methods.
        /// </summary>
        private bool _scaleActiva = false;
        private bool _printerActive = false;
        private bool _cashDrawerActive = false;
        /// <summary>
        /// Caches the mode last sent with VENTA_UNITARIOS_MODO. ActivarBalanza sets it true, since
        /// an activated scale is in weighed mode.
        /// </summary>
        private bool _bDisplayPeso = false;

        /// <summary>
        /// Holds the last error text. Each failure overwrites it and success never clears it, so a
        /// caller should read it only after a false return or a -999 weight.
        /// </summary>
        private string _mensajeError = "";
        /// <summary>
        /// Names the method that failed last. Only some catch blocks and
        /// SetMostrarArticuloSiPesoCero write it, so it can lag behind MensajeError.
        /// </summary>
        private string _ultimaOperacion = "";

        /// <summary>
        /// These values are passed directly as DirectIO command numbers; TararBalanzaPesoPlato uses
        /// TARA_GLOBAL and TARA_PESO_PLATO only.
        /// </summary>
        private enum TipoTara
        {
            FIJAR_TARA = 140,
            TARA_PROGRAMABLE_1 = 150,
            TARA_PROGRAMABLE_2 = 155,
            TARA_PROGRAMABLE_3 = 160,
            TARA_PROGRAMABLE_4 = 165,
            TARA_PROGRAMABLE_5 = 170,
            TARA_GLOBAL = 175,
            TARA_PESO_PLATO = 180,
            TARA_PLU_PORCENTUAL = 185,
            TARA_PLU = 190
        }

        #region Direct_IO Ins
        /// <summary>
        /// Secuencia de comandos DirectIO para la balanza Dibal 
        /// </summary>
        private enum ScaleDIOCommand
        {
            /// <summary>
            /// Each value is converted with Convert.ToInt32 and passed as the command argument of
            /// DirectIO; the enums that follow supply the data argument.
            /// </summary>
            GET_TARE_NUMBER_OF_DECIMALS = 220,
            GET_WEIGHT_NUMBER_OF_DECIMALS = 221,
            GET_PRICE_NUMBER_OF_DECIMALS = 222,
            GET_AMOUNT_NUMBER_OF_DECIMALS = 223,
            MENSAJE_DISPLAY_BLOQUEANTE  = 224,
            MENSAJE_BLOQUEANTE = 225,
            PARAMETROS_MENSAJE_BLOQUEANTE = 226,
            MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE = 227,
            MENSAJE_BLOQUEANTE_VENTANA_PC_MENSAJE = 228,
            MENSAJE_BLOQUEANTE_BORRAR_DISPLAY_AZUL = 229,
            PESO_MINIMO = 230,
            /// <summary>
            /// Utilizado para programar la balanza en modo precio pesado/Unitario. Valores.:
            ///     1 - Pesado (Displaya el precio y el peso por defecto)
            ///     0 - Precio (Muestra el precio multiplicado por unidades en display azul)
            /// </summary>
            VENTA_UNITARIOS_MODO = 235,
            VENTA_UNITARIOS_NUM_UNIDADES = 240,
            MENSAJE_BLOQUEANTE_BMP_DISPLAY_AZUL = 250

        }

        /// <summary>
        /// Data value for MENSAJE_BLOQUEANTE; MostrarDisplayPCArticulo sends the unlock value 0.
        /// </summary>
        private enum ValoresScaleDIO_MENSAJE_BLOQUEANTE
        {
            MENSAJE_BLOQUEANTE_BLOQUEO = 1,
            MENSAJE_BLOQUEANTE_DESBLOQUEO = 0
        }

        /// <summary>
        /// Data value for MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE. ShowMessagePCDisplay and
        /// MostrarDisplayPCMensaje send VISIBLE, and DisplayPCOcultar sends NO_VISIBLE.
        /// </summary>
        public enum ValoresScaleDIO_MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE
        {
            NO_VISIBLE = 0,
            VISIBLE = 1
        }

        /// <summary>
        /// Selects which layout setting a PARAMETROS_MENSAJE_BLOQUEANTE call changes, with the
        /// setting's value in the object argument; for example, ShowMessageBlueDisplay sends (POSX,
        /// XPosition).
        /// </summary>
        private enum ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE
        {
            DISPLAY = 0,
            POSX = 1,
            POSY = 2,
            TIPOLETRA = 3,
            MAGNIFICACION = 4,
            EFECTO = 5,
            ROTACION = 6,
            TAMANYO_EN_VENTANA = 7
        }

        /// <summary>
        /// Data value for VENTA_UNITARIOS_MODO, and the value EnviaComportamientoArticulo compares
        /// against its cached mode.
        /// </summary>
        private enum ValoresScaleDIO_VENTA_UNITARIOS_MODO
        {
            PESADO = 1,
            UNITARIO = 0
        }

        #endregion

        #endregion
        #region Metodos Locales

        //Metodos de Lector y Display PC
        public bool ActivarBalanza()
        {
            // Returns true when the scale or the printer was opened in this call. If both were
            // already active, nothing is searched and the result is false. If one device fails
            // after the other succeeded, the result is still true and the failure text stays in
            // MensajeError.
            string ss = string.Empty;
            bool Resultado = false;
            _posExplorer = new PosExplorer();
            // Both device searches below walk this one collection, which lists devices with OPOS
            // or compatibility level 1 support.
            DeviceCollection tiendaHardware = _posExplorer.GetDevices(DeviceCompatibilities.OposAndCompatibilityLevel1);

            #region Activacion Scale
            if (_scaleActiva == false)
            {
                // Takes the first device that has a hardware path and whose service-object name
                // matches, ignoring case; entries without a hardware path are skipped.
                foreach (DeviceInfo HW in tiendaHardware)
                {
                    if (HW.HardwarePath != null)
                    {
                        ss = HW.ServiceObjectName;
                        if (ss.ToUpper() == "DIBAL SCALE")
                        {
                            _myDevice = HW;
                            break;
                        }
                    }
                }
                // A missing scale only records the message; the printer section below still runs.
                if (_myDevice == null)
                {
                    _mensajeError = "No se ha encontrado el dispositivo Dibal Scale";
                }
                else
                {
                    try
                    {
                        ss = _myDevice.ServiceObjectName;
                        if (ss.ToUpper() == "DIBAL SCALE")
                        {
                            // The service object is opened and DirectIOEvent is hooked before the
                            // cast, so posScale_OnDirectIOEvent receives the scale's events.
                            _posDevice = (PosCommon)_posExplorer.CreateInstance(_myDevice);
                            _posDevice.Open();
                            _posDevice.DirectIOEvent += new DirectIOEventHandler(posScale_OnDirectIOEvent);
                            _posScale = (Scale)_posDevice;
                            // _scaleActiva is set before the Claim and DirectIO(260) calls, so if
                            // one throws, the scale stays open and marked active while Resultado
                            // stays false. Like the printer, the scale must be claimed and enabled
                            // before it reads a weight.
                            _scaleActiva = true;
                            // Claim waits up to 1000 ms for exclusive access; if the claim fails,
                            // it throws into the catch below.
                            _posScale.Claim(1000);
                            _posScale.DeviceEnabled = true;
                            _posScale.DirectIO(260, (int)ValoresScaleDIO_VENTA_UNITARIOS_MODO.PESADO, null);
                            // Aligns the cache with the mode just sent, so a later
                            // EnviaComportamientoArticulo(1) is skipped as already in effect.
                            _bDisplayPeso = true;
                            Resultado = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        _mensajeError = ex.Message;
                    }
                    // Cleared whether the attempt succeeded or not; an opened scale stays
                    // reachable through _posScale.
                    _posDevice = null;
                    _myDevice = null;
                }
            }
            #endregion
            
            if (_usaImpresora == true)
            {
                #region Activacion Printer
                if (_printerActive == false)
                {
                    foreach (DeviceInfo HW in tiendaHardware)
                    {
                        if (HW.HardwarePath != null)
                        {
                            ss = HW.ServiceObjectName;
                            if (ss.ToUpper() == "DIBAL POSPRINTER")
                            {
                                _myDevice = HW;
                                break;
                            }
                        }
                    }
                    // This test relies on _myDevice being null before the loop. The scale section
                    // resets it, so a missing printer is reported here rather than the scale's
                    // device being reused.
                    if (_myDevice == null)
                    {
                        _mensajeError = "No se ha encontrado el dispositivo Dibal Scale impresora";
                    }
                    else
                    {
                        try
                        {
                            ss = _myDevice.ServiceObjectName;
                            if (ss.ToUpper() == "DIBAL POSPRINTER")
                            {
                                _posDevice = (PosCommon)_posExplorer.CreateInstance(_myDevice);
                                _posDevice.Open();
                                // Unlike the scale, the printer is claimed and enabled through the
                                // PosCommon reference before the cast.
                                _posDevice.Claim(1000);
                                _posDevice.DeviceEnabled = true;
                                _posPrinter = (PosPrinter)_posDevice;
                                // Sets Resultado even when the scale failed above, so a true
                                // result does not mean the scale is usable.
                                _printerActive = true;
                                Resultado = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            _mensajeError = ex.Message;
                        }
                    }
                    _posDevice = null;
                    _myDevice = null;
                }
                #endregion
            }
            return Resultado;
        }
        /// <summary>
        /// Closes the scale and printer opened by ActivarBalanza; the cash drawer is left to
        /// DesactivarCajon.
        /// </summary>
        public bool DesactivarBalanza()
        {
            try
            {
                // If the scale's Close throws, the outer catch returns false and _scaleActiva
                // stays true, so scale methods keep using the handle.
                if (_posScale != null)
                {
                    _posScale.Close();
                    _posScale = null;
                }
                // Cleared even when no scale handle was held, such as after a failed activation.
                _scaleActiva = false;

                if (_usaImpresora == true)
                {
                    if (_posPrinter != null)
                    {
                        // A printer close failure is caught here, so the method still returns
                        // true. In that case _printerActive stays true and MensajeError gets the
                        // text plus " PosPrinter - Close".
                        try
                        {
                            _posPrinter.Close();
                            _posPrinter = null;
                            _printerActive = false;
                        }
                        catch (Exception ex)
                        {
                            _mensajeError = ex.Message + " PosPrinter - Close";
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _mensajeError = ex.Message;
                return false;
            }
        }
        public bool MostrarDisplayPCArticulo()
        {
            // Like the other PC display methods, this returns false without touching MensajeError
            // when the scale is inactive.
            if (_scaleActiva == true)
            {
                try
                {
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_MENSAJE_BLOQUEANTE.MENSAJE_BLOQUEANTE_DESBLOQUEO), null);
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "MostrarDisplayPCArticulo";
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public bool MostrarDisplayPCMensaje()
        {
            // This only makes the PC message window visible and sets no text; ShowMessagePCDisplay
            // and DisplayPCMostrarMensajeBloqueanteEnPantalla are the calls here that send text.
            if (_scaleActiva == true)
            {
                try
                {
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE), Convert.ToInt32(ValoresScaleDIO_MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE.VISIBLE), null);
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "MostrarDisplayPCMensaje";
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Metodo que envia el comportamiento del articulo. Valores permitidos: 1 - Pesable / 0 - Unitario
        /// </summary>
        /// <param name="Valor"></param>
        /// <returns></returns>
        public bool EnviaComportamientoArticulo(int Valor)
        {
            try
            {
                // Skips the DirectIO call when the cached mode already matches; for example, with
                // _bDisplayPeso true, Valor 1 returns true at once. Any other value, such as 2, is
                // sent and leaves the cache false.
                if ((_bDisplayPeso == true && Valor == 1) || (_bDisplayPeso == false && Valor == 0))
                {
                    return true;
                }
                // There is no _scaleActiva check here. With _posScale null the call throws
                // NullReferenceException, which the catch turns into false.
                _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.VENTA_UNITARIOS_MODO), Valor, null);
                // The cache changes only after the device accepted the command, so a failed send
                // leaves the old mode recorded.
                _bDisplayPeso = Valor == 1;
                return true;
            }
            catch (Exception ex)
            {
                _ultimaOperacion = "EnviaComportamientoArticulo";
                _mensajeError = ex.Message;
                return false;
            }
        }
        public bool MostrarMensajeDisplayPCAndDisplayAzul(string sMensaje)
        {
            if (_scaleActiva == true)
            {
                try
                {
                    // Writes to the blue display at x 1, y 20 with letter type 12, then to the PC
                    // window at size 30. Both helpers catch their own DirectIO failures, so this
                    // returns true even when no text arrived, and UltimaOperacion is not set in
                    // that case.
                    ShowMessageBlueDisplay(sMensaje, 1, 20, 12, 0);
                    ShowMessagePCDisplay(sMensaje, 30);
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "MostrarMensajeDisplayPCAndDisplayAzul";
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public bool DisplayPCOcultar()
        {
            if (_scaleActiva == true)
            {
                try
                {
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE), Convert.ToInt32(ValoresScaleDIO_MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE.NO_VISIBLE), null);
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "DisplayPCOcultar";
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Hold the last price and description sent successfully; posScale_OnDirectIOEvent replays
        /// them on event 2 when _mostrarArticuloSiPesoCero is set.
        /// </summary>
        private float _precioArticulo = 0;
        private string _descripcionArticulo = "";
        private bool _mostrarArticuloSiPesoCero = false;

        public bool DisplayPCMostrarPrecioArticulo(float Precio)
        {
            if (_scaleActiva == true)
            {
                try
                {
                    // The price is multiplied by 1000 before becoming the decimal UnitPrice, so
                    // 2.5 becomes 2500. The cache is updated only if the assignment succeeds.
                    _posScale.UnitPrice = Convert.ToDecimal(Precio * 1000);
                    _precioArticulo = Precio;
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "DisplayPCMostrarPrecioArticulo " + Convert.ToString(Precio);
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public bool DisplayPCEnviarDescripcionArticulo(string Descripcion)
        {
            if (_scaleActiva == true)
            {
                try
                {
                    // The description goes through the standard DisplayText call, not DirectIO. It
                    // is cached only after success, so a replay repeats the last accepted text.
                    _posScale.DisplayText(Descripcion);
                    _descripcionArticulo = Descripcion;
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "DisplayPCEnviarDescripcionArticulo";
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public bool DisplayPCMostrarMensajeBloqueanteEnPantalla(string Mensaje)
        {
            if (_scaleActiva == true)
            {
                try
                {
                    // Sets window text size 30 and then the text. Unlike ShowMessagePCDisplay, it
                    // does not make the window visible, and a failure here returns false instead
                    // of being swallowed.
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.PARAMETROS_MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE.TAMANYO_EN_VENTANA), 30);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE_VENTANA_PC_MENSAJE), 0, Mensaje);
                    return true;
                }
                catch (Exception ex)
                {
                    _ultimaOperacion = "DisplayPCMostrarMensajeBloqueanteEnPantalla";
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        //Metodos Display Azul
        public bool DisplayAzulMostrarTotalYCambio(string MensajeTotal, float Total, string MensajeCambio, float Cambio, string InicialesMoneda)
        {
            // Both amounts use two decimals in the current culture. The change is left-padded to
            // the total's width so both numbers end in the same column after x 52; for example,
            // 12.5 and 0.5 become '12.50' and ' 0.50'. If the change is longer than the total,
            // PadLeft leaves it as is.
            string Total2 = string.Format("{0:0.00}", Total);
            string Cambio2 = string.Format("{0:0.00}", Cambio);
            Cambio2 = Cambio2.PadLeft(Total2.Length, ' ');
            try
            {
                
                // There is no _scaleActiva check here. DisplayAzulInicializar calls _posScale
                // directly, so with no scale handle it throws and the method returns false, while
                // failures inside ShowMessageBlueDisplay are only recorded.
                DisplayAzulInicializar();
                // Labels are padded to 9 characters at x 2, with the total row at y 2 and the
                // change row at y 30; amounts use letter type 10.
                ShowMessageBlueDisplay(MensajeTotal.PadRight(9), 2, 2, 12, 0);
                ShowMessageBlueDisplay(Total2, 52, 2, 10, 0);
                // The currency text starts 11 units per character after x 52 and sits 10 units
                // below its row; with '12.50' (5 characters) it starts at x 107.
                ShowMessageBlueDisplay(InicialesMoneda, 52 + (Total2.Length * 11), 12, 12, 0);

                ShowMessageBlueDisplay(MensajeCambio.PadRight(9), 2, 30, 12, 0);
                ShowMessageBlueDisplay(Cambio2, 52, 30, 10, 0);
                ShowMessageBlueDisplay(InicialesMoneda, 52 + (Cambio2.Length * 11), 40, 12, 0);
                return true;
            }
            catch (Exception ex)
            {
                _ultimaOperacion = "DisplayAzulMostrarTotalYCambio";
                _mensajeError = ex.Message + "\r\n Dibal Scale - ShowMessageDisplay";
                return false;
            }
        }
        
        //Metodos de la Balanza (Scale)
        public float GetPeso()
        {
            decimal Peso;
            // -999 is returned when the scale is inactive or the read fails. Callers must test for
            // it, since no exception leaves this method.
            double DoublePeso = -999;
            if (_scaleActiva == true)
            {
                try
                {
                    // Waits up to 5000 ms for a weight, and the raw value is divided by 1000, so
                    // 1250 becomes 1.25.
                    Peso = _posScale.ReadWeight(5000);
                    DoublePeso = Convert.ToDouble(Peso) / 1000;
                }
                catch (Exception ex)
                {
                    _mensajeError = ex.Message;
                }
            }
            return (float)DoublePeso;
        }
        public bool SetMostrarArticuloSiPesoCero(bool bMostrar)
        {
            // Only stores the flag, which takes effect on the next event 2 in
            // posScale_OnDirectIOEvent.
            _mostrarArticuloSiPesoCero = bMostrar;
            _ultimaOperacion = "SetMostrarArticuloSiPesoCero";
            return true;
        }

        //Métodos privados
        private void ShowMessageBlueDisplay(string Message, int XPosition, int YPosition, int LetterType, int Efect)
        {
            if (_scaleActiva == true)
            {
                try
                {
                    // The four layout parameters are set before MENSAJE_DISPLAY_BLOQUEANTE sends
                    // the text. If one call throws, the remaining calls and the text are skipped
                    // and only MensajeError records it.
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.PARAMETROS_MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE.POSX), XPosition);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.PARAMETROS_MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE.POSY), YPosition);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.PARAMETROS_MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE.TIPOLETRA), LetterType);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.PARAMETROS_MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE.EFECTO), Efect);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_DISPLAY_BLOQUEANTE), 0, Message);
                }
                catch (Exception ex)
                {
                    _mensajeError = ex.Message;
                }
            }
        }
        private void ShowMessagePCDisplay(string Message, int LetterSize)
        {
            if (_scaleActiva == true)
            {
                try
                {
                    // Sends size, then text, then visibility, so the window is shown only after
                    // its text is in place.
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.PARAMETROS_MENSAJE_BLOQUEANTE), Convert.ToInt32(ValoresScaleDIO_PARAMETROS_MENSAJE_BLOQUEANTE.TAMANYO_EN_VENTANA), LetterSize);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE_VENTANA_PC_MENSAJE), 0, Message);
                    _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE), Convert.ToInt32(ValoresScaleDIO_MENSAJE_BLOQUEANTE_VENTANA_PC_VISIBLE.VISIBLE), null);
                }
                catch (Exception ex)
                {
                    _mensajeError = ex.Message;
                }
            }
        }
        private void DisplayAzulInicializar()
        {
            // Clears the blue display; DisplayAzulMostrarTotalYCambio then redraws every line it
            // needs.
            _posScale.DirectIO(Convert.ToInt32(ScaleDIOCommand.MENSAJE_BLOQUEANTE_BORRAR_DISPLAY_AZUL), 0, null);
        }
        #endregion

        #region Metodos Publicos
        /// <summary>
        /// Plain accessors; since nothing in this class clears the error text, callers can reset it
        /// through the setter.
        /// </summary>
        public string MensajeError
        {
            get
            {
                return _mensajeError;
            }
            set
            {
                _mensajeError = value;
            }
        }
        public string UltimaOperacion
        {
            get
            {
                return _ultimaOperacion;
            }
            set
            {
                _ultimaOperacion = value;
            }
        }
        public bool ImprimirFicheroTexto(string Fichero, int NumColumnas)
        {
            // 25 columns selects a 20-point font, and any other column count gets 12 points.
            int TamanyoFuente = 0;
            if (NumColumnas == 25)
            {
                TamanyoFuente = 20;
            }
            else
            {
                TamanyoFuente = 12;
            }
            try
            {
                Brush TipoLetra = Brushes.Black;
                Font Letra = new Font("Courier New", TamanyoFuente);
                // The bitmap is 432 pixels wide, and the text wraps at that width both when
                // measured and when drawn.
                int Ancho = 432;
                string strTexto = "";
                // The whole file is read at once, and the reader is closed before the file is
                // deleted below.
                using (TextReader Documento = new StreamReader(Fichero, Encoding.Default))
                {
                    strTexto += Documento.ReadToEnd();
                }
                // A screen Graphics (window handle zero) is used only to measure the wrapped text
                // height; that height, rounded up, becomes the bitmap height.
                Graphics g = Graphics.FromHwnd(IntPtr.Zero);
                float AltoFichero = g.MeasureString(strTexto, Letra, Ancho).Height;
                g.Dispose();

                Bitmap Impresion = new Bitmap(Ancho, Convert.ToInt32(Math.Ceiling(AltoFichero)), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                g = Graphics.FromImage(Impresion);
                GraphicsUnit GU = GraphicsUnit.Pixel;
                // The bitmap is filled white so the black text prints on a white background.
                g.FillRectangle(Brushes.White, Impresion.GetBounds(ref GU));
                g.DrawString(strTexto, Letra, TipoLetra, new Rectangle(new Point(0, 0), Impresion.Size));
                g.Dispose();
                Letra.Dispose();
                // The text file is deleted before Doc.bmp is saved beside it, so if the save fails
                // the text is already gone. Every call uses the same Doc.bmp name in that
                // directory.
                File.Delete(Fichero);
                Impresion.Save(Path.Combine(Path.GetDirectoryName(Fichero), "Doc.bmp"));
                Impresion.Dispose();
                // The result is that of printing, and ImprimirBitmap deletes Doc.bmp once printing
                // succeeds.
                return ImprimirBitmap(Path.Combine(Path.GetDirectoryName(Fichero), "Doc.bmp"), 0);
            }
            catch (Exception ex)
            {
                _mensajeError = ex.Message;
                return false;
            }
        }
        public bool ImprimirBitmap(string Fichero, int PosX)
        {
            // There is no _printerActive check here: if the printer was never activated,
            // _posPrinter is null and the catch returns false.
            try
            {
                _posPrinter.DirectIO(210, PosX, null);//Posición en blanco del posicionador de impresion original a 0. Se le va enviando lo que hay de diferencia para mantener relación entre la izquierda de la comanda y el corte física de la tirilla
                _posPrinter.PrintBitmap(PrinterStation.Receipt, Fichero, 0, 0);
                // The file is deleted only after PrintBitmap returns; on failure it stays on disk.
                File.Delete(Fichero);
                return true;
            }
            catch (Exception ex)
            {
                _mensajeError = ex.Message;
                return false;
            }
        }
        public void ImpresoraFeed(int Milimetros)
        {
            try
            {
                // Sends DirectIO 200 with the length in millimetres, then a take-up mark feed.
                // Since the method returns nothing, errors are only recorded.
                _posPrinter.DirectIO(200, Milimetros, null);
                _posPrinter.MarkFeed(PrinterMarkFeeds.ToTakeUp);
            }
            catch (Exception ex)
            {
                _mensajeError = ex.Message;
            }
        }

        public bool TararBalanzaPesoPlato()
        {
            try
            {
                // Global tare is sent before plate-weight tare, each with data 0. If the first
                // call throws, the second is not sent.
                _posScale.DirectIO((int)TipoTara.TARA_GLOBAL, 0, null);
                _posScale.DirectIO((int)TipoTara.TARA_PESO_PLATO, 0, null);
                return true;
            }
            catch (Exception ex)
            {
                _mensajeError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Metodo para activar el Cajon.
        /// </summary>
        /// <returns>True si el CajoN se activa sin problemas.</returns>
        public bool ActivarCajon()
        {
            string ss = string.Empty;
            bool Resultado = false;
            // Builds its own explorer and device list, independent of ActivarBalanza.
            _posExplorer = new PosExplorer();
            DeviceCollection tiendaHardware = _posExplorer.GetDevices(DeviceCompatibilities.OposAndCompatibilityLevel1);

            #region Activacion Cajon
            // When the drawer is already active the search is skipped and Resultado stays false,
            // so a second call returns false without an error message.
            if (_cashDrawerActive == false)
            {
                foreach (DeviceInfo HW in tiendaHardware)
                {
                    if (HW.HardwarePath != null)
                    {
                        ss = HW.ServiceObjectName;
                        if (ss.ToUpper() == "DIBAL CASHDRAWER")
                        {
                            _myDevice = HW;
                            break;
                        }
                    }
                }
                // This test means no match only because _myDevice is null on entry; ActivarBalanza
                // leaves it null after each attempt.
                if (_myDevice == null)
                {
                    _mensajeError = "No se ha encontrado el dispositivo Dibal CashDrawer";
                }
                else
                {
                    try
                    {
                        ss = _myDevice.ServiceObjectName;
                        if (ss.ToUpper() == "DIBAL CASHDRAWER")
                        {
                            _posDevice = (PosCommon)_posExplorer.CreateInstance(_myDevice);
                            _posDevice.Open();
                            // Here the cast comes first, and Claim and enable go through the
                            // CashDrawer reference; a claim that fails within 1000 ms ends in the
                            // catch.
                            _posCashDrawer = (CashDrawer)_posDevice;
                            _posCashDrawer.Claim(1000);
                            _posCashDrawer.DeviceEnabled = true;
                            _cashDrawerActive = true;
                            Resultado = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        _mensajeError = ex.Message;
                    }
                    _posDevice = null;
                    _myDevice = null;
                }
            }
            #endregion

            return Resultado;
        }
        /// <summary>
        /// Método para desactivar el cajón.
        /// </summary>
        /// <returns>True si se desactiva sin problemas.</returns>
        public bool DesactivarCajon()
        {
            // When the drawer is not active there is nothing to close, and true is returned.
            if (_cashDrawerActive == true)
            {
                try
                {
                    // If Close throws, the handle and the active flag are kept and false is
                    // returned.
                    _posCashDrawer.Close();
                    _posCashDrawer = null;
                    _cashDrawerActive = false;
                    return true;
                }
                catch (Exception ex)
                {
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Metodo para abrir el cajón. El cajón tiene que estar activo.
        /// </summary>
        /// <returns></returns>
        public bool AbrirCajon()
        {
            // An inactive drawer also returns true without opening anything, so true alone does
            // not confirm the drawer opened.
            if (_cashDrawerActive == true)
            {
                try
                {
                    _posCashDrawer.OpenDrawer();
                    return true;
                }
                catch (Exception ex)
                {
                    _mensajeError = ex.Message;
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Métodos Delegados

        public void posScale_OnDirectIOEvent(object source, DirectIOEventArgs d)
        {
            try
            {
                // Event 1 is ignored. Event 2 replays the cached article when the flag is set.
                // Event 3 resets to weighed mode with an empty description and a zero price. Other
                // numbers do nothing.
                if (d.EventNumber != 1)
                {
                    if (d.EventNumber == 2)
                    {
                        if (_mostrarArticuloSiPesoCero == true)
                        {
                            // These calls go through the public methods, so they refresh the
                            // caches and return false rather than throwing when the scale is
                            // inactive.
                            DisplayPCEnviarDescripcionArticulo(_descripcionArticulo);
                            DisplayPCMostrarPrecioArticulo(_precioArticulo);
                        }
                    }
                    else if (d.EventNumber == 3)
                    {
                        // Resetting goes through EnviaComportamientoArticulo, so no DirectIO is
                        // sent when the cache already says weighed mode. The two calls after it
                        // also set the cached description to empty and the cached price to 0.
                        EnviaComportamientoArticulo((int)ValoresScaleDIO_VENTA_UNITARIOS_MODO.PESADO);
                        DisplayPCEnviarDescripcionArticulo("");
                        DisplayPCMostrarPrecioArticulo(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are recorded here rather than propagating out of the event handler.
                _mensajeError = ex.Message;
            }
        }


        #endregion
    }
}

/*
 * Keeps the open notification windows in creation order and stacks them above the bottom-right
 * corner of the primary screen. crearNotificacio builds the subclass for a type code, gives it the
 * next id and the vertical offset of the next free slot, and appends it, so index 0 is the lowest
 * slot. When a notification goes away, esborrarNotificacioID drops it from the list and
 * redistribuirNotificacions moves each remaining window to the slot for its new index, doing every
 * move on the main form's thread.
 */
using System;
using System.Windows.Forms;
using ZalbeTix.Utils;

namespace ZalbeTix.Notificacions
{
    public class GestorNotificacions
    {
        /// <summary>
        /// Holds Notificacio objects. A window's index here is its stacking slot, so removal and
        /// redistribution must both work from this list.
        /// </summary>
        public System.Collections.ArrayList notificacions = new System.Collections.ArrayList();
        /// <summary>
        /// Height of one slot. It matches the 100-pixel client height that Notificacio sets, and
        /// with the bottom margin each slot takes 110 pixels.
        /// </summary>
        private int alsadaNotificacions = 100;
        private int margeBaixNotificacions = 10;
        private int margeDretNotificacions = 10;
        /// <summary>
        /// Pre-incremented in crearNotificacio, so ids start at 1 and are not handed out again
        /// after a removal.
        /// </summary>
        private int darrerId = 0;

        public Notificacio crearNotificacio(int tipus, bool tancarAutomaticament)
        {
            try
            {
                Funcions.escriureLog("(crearNotificacio) Tipus: " + tipus);

                Notificacio nova = null;

                // Each case reads the slot offset before the new window is added, so the window
                // lands just above the existing ones. margeDretNotificacions goes in as the
                // amplada argument, which Notificacio_Load subtracts from the x position.
                switch(tipus)
                {
                    //guardarFitxer
                    case 1:
                        Funcions.escriureLog("(crearNotificacio) Tipus guardar fitxer, obtenir altura: " + obtenirAltura() + " - marge dret: " + margeDretNotificacions);
                        nova = new NotificacioGuardarFitxer(obtenirAltura(), margeDretNotificacions, tipus, tancarAutomaticament);
                        break;
                    //pujarFitxers
                    case 2:
                        Funcions.escriureLog("(crearNotificacio) Tipus pujar fitxer, obtenir altura: " + obtenirAltura() + " - marge dret: " + margeDretNotificacions);
                        nova = new NotificacioPujarFitxers(obtenirAltura(), margeDretNotificacions, tipus, tancarAutomaticament);
                        break;
                    //fitxerEscanejat
                    case 3:
                        Funcions.escriureLog("(crearNotificacio) Tipus pujar fitxer escanejat, obtenir altura: " + obtenirAltura() + " - marge dret: " + margeDretNotificacions);
                        nova = new NotificacioFitxerEscanejat(obtenirAltura(), margeDretNotificacions, tipus, tancarAutomaticament);
                        break;
                }

                Funcions.escriureLog("(crearNotificacio) Abans obtenir id per la notificacio");

                nova.id = ++darrerId;

                Funcions.escriureLog("(crearNotificacio) Abans afegir notificacio a la llista");

                this.notificacions.Add(nova);

                Funcions.escriureLog("(crearNotificacio) Abans retornar notificacio nova");

                return nova;
            }
            catch(Exception e)
            {
                Funcions.capturarExcepcio(e);
                return null;
            }
        }

        /// <summary>
        /// Offset from the bottom of the working area for the next slot. With none open it is 10,
        /// otherwise count × 110 + 10, so two open windows give 230.
        /// </summary>
        private int obtenirAltura()
        {
            try
            {
                if(notificacions.Count == 0)
                {
                    return 10;
                }
                else
                {
                    return (notificacions.Count * (alsadaNotificacions + margeBaixNotificacions)) + 10;
                }
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
                return 10;
            }
        }

        /// <summary>
        /// Same formula for a given index: slot 0 sits 10 pixels up, slot 1 at 120 and slot 2 at
        /// 230.
        /// </summary>
        private int obtenirAlturaNotificacio(int posicio)
        {
            return (posicio * (alsadaNotificacions + margeBaixNotificacions)) + 10;
        }

        public void redistribuirNotificacions()
        {
            try
            {
                int i = 0;

                while(i < notificacions.Count)
                {
                    var notif = (Notificacio)notificacions[i];

                    var temporal = i;

                    // Invoke blocks until the main form's thread has moved the window, so each
                    // bounds change happens on the UI thread, one window at a time. X, width and
                    // height are kept.
                    Constants.instanciaPrincipal.Invoke((MethodInvoker)delegate {
                        // Top edge = working-area height − window height − slot offset. With a
                        // 1040-pixel working area, a 100-pixel window in slot 1 goes to 1040 − 100
                        // − 120 = 820.
                        int novaAltura = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - notif.Height;

                        novaAltura -= obtenirAlturaNotificacio(temporal);

                        notif.Bounds = new System.Drawing.Rectangle(notif.Bounds.X, novaAltura, notif.Bounds.Width, notif.Bounds.Height);
                    });

                    i++;
                }
            }
            catch (Exception e)
            {
                Funcions.capturarExcepcio(e);
            }
        }

        /// <summary>
        /// Finds the list index whose id matches and removes that entry. callbackNotificacio calls
        /// this before closing the window and redistributing the rest.
        /// </summary>
        public void esborrarNotificacioID(int id)
        {
            int posicio = 0;

            for(int i = 0; i < notificacions.Count; i++)
            {
                var notificacioTemporal = (Notificacio)notificacions[i];

                if(notificacioTemporal.id == id)
                {
                    posicio = i;
                }
            }

            notificacions.RemoveAt(posicio);
        }
    }
}

/*
 * Shared settings and state for the library, all as public static fields that any code can read or
 * overwrite: plugin identifiers, temp and update names, user credentials in two forms, seller,
 * language, Manager path, the active Jalrotor and a pipe client with its connection flag.
 */
using System;

namespace BridaRel
{
    public static class Constants
    {
        /// <summary>
        /// Set once when the class is first used; URL_APIV3 wins when it is set, and the built-in
        /// address is used only otherwise.
        /// </summary>
        public static string urlApiv3 = Environment.GetEnvironmentVariable("URL_APIV3") ?? "https://apiv3.example/";

        public static string nomCarpetaTempJalrotor = "JalroTor";
        public static string nomCarpetaTemp = "JalroTorTemp";

        public static string pluginAcces = "icgdesk.acces";
        public static string pluginAuth = "nucli.auth";
        public static string pluginUpdate = "icgdesk.update";
        public static string pluginConfig = "icgdesk.conf";
        public static string pluginReport = "icgdesk.report";

        //Fitxer descarregat i carpeta on s'extreu l'actualitzacio, dins la ruta del Manager
        public static string nomFitxerActualitzacions = "actualitzacio.zip";
        public static string nomCarpetaActualitzada = "actualitzacio";

        public static string usuariJalrotor = "";
        public static string contrasenyaJalrotor = "";
        public static string usuariJalrotorSenseEncriptar = "";
        public static string contrasenyaJalrotorSenseEncriptar = "";

        public static string codiVenedor = "";
        public static string nomVenedor = "";

        public static string idioma = "";

        public static string rutaManager = "";

        /// <summary>
        /// FSWatcher reads this to send saved files back; while it is null, detected saves are
        /// dropped.
        /// </summary>
        public static Jalrotor instanciaJalrotor = null;

        public static PipeClient.Client pipeClient = null;
        public static bool connectatPipe = false;
    }
}

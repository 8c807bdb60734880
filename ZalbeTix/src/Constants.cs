/*
 * Holds process-wide settings and shared state as mutable public static fields that any part of
 * the program can read or reassign. The API base URL comes from the URL_APIV3 environment variable
 * and falls back to a built-in default when it is unset. The object references start as null.
 */
using System;
using System.Collections.Generic;

namespace ZalbeTix
{
    public static class Constants
    {
        public static string urlApiv3 = Environment.GetEnvironmentVariable("URL_APIV3") ?? "https://apiv3.example/";
        
        public static string nomCarpetaTempJalrotor = "JalroTor";
        public static string nomCarpetaManagerJalrotor = "JalroTor";

        public static string nomCarpetaTemp = "JalroTorTemp";

        public static string pluginAcces = "icgdesk.acces";
		public static string pluginAuth = "nucli.auth";
        public static string pluginUpdate = "icgdesk.update";
        public static string pluginConfig = "icgdesk.conf";
        public static string pluginReport = "icgdesk.report";

       

        /// <summary>
        /// Maps a user name to that user's key. obtenirContrasenyaJalrotorRutaLocal looks users up
        /// here and returns null for any name that is not present.
        /// </summary>
        public static Dictionary<string, string> clausJalroTor = new Dictionary<string, string>();

        public static string codiVenedor = "";
        public static string nomVenedor = "";

		public static string idioma = "";

        public static string rutaManager = "";

        public static PujadaFitxers pujadaFitxers = null;

        public static Principal instanciaPrincipal = null;
        public static ZalbeTix.Classes.Jalrotor instanciaJalrotor = null;

        public static PipeServer.Server pipeServer = null;

        public static ZalbeTix.Utils.FSWatcher escoltadorEvents = null;

        public static string rutaCarpetaLang = @"web\js\i18n\";
    }
}

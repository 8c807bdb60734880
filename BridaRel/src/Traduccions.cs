using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace BridaRel
{
    /// <summary>
    /// Texts of the native windows, read from <rutaManager>\web\js\i18n\<idioma>.json, the file the
    /// web pages translate with. A key such as "app.nativa.cancelar" walks the nested objects.
    /// </summary>
    public static class Traduccions
    {
        private static Dictionary<string, object> traduccions = new Dictionary<string, object>();

        public static void carregarTraduccions(string rutaManager, string idioma)
        {
            string fitxer = Path.Combine(rutaManager, "web", "js", "i18n", idioma + ".json");
            traduccions = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(fitxer));
        }

        /// <summary>
        /// Returns the key itself when it has no translation.
        /// </summary>
        public static string obtenirTraduccio(string clau)
        {
            object valor = traduccions;
            foreach (string part in clau.Split('.'))
            {
                Dictionary<string, object> nivell = valor as Dictionary<string, object>;
                if (nivell == null || !nivell.TryGetValue(part, out valor))
                {
                    return clau;
                }
            }
            return valor as string ?? clau;
        }
    }
}

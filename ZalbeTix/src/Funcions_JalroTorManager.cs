/*
 * Decodes the paths of files kept under the temp folder named by Constants.nomCarpetaTempJalrotor,
 * where the first segment after that prefix is a user name. Each method strips the prefix, splits
 * on the directory separator, and then picks or blanks segments.
 * obtenirContrasenyaJalrotorRutaLocal then uses the user name to look up its key in
 * Constants.clausJalroTor.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace ZalbeTix
{
    static partial class Funcions
    {
        
        public static string obtenirRutaJalrotorRutaLocal(string rutaLocal)
        {
            string rutaTemp = Path.GetTempPath();
            // The prefix must appear in rutaLocal exactly as built here, because Replace is
            // case-sensitive and removes every occurrence.
            rutaTemp += Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;
            rutaLocal = rutaLocal.Replace(rutaTemp, String.Empty);

            string[] rutaArr = rutaLocal.Split(Path.DirectorySeparatorChar);

            rutaArr[0] = null;
            rutaArr[1] = null;
            rutaArr[rutaArr.Length - 1] = null;

            string rutaFinal = String.Join("/", rutaArr);
            rutaFinal = rutaFinal.Replace("//", "/");
            rutaFinal = rutaFinal.Substring(0, rutaFinal.Length - 1);

            return rutaFinal;
        }

        public static string obtenirRutaSenceraJalrotorRutaLocal(string rutaLocal)
        {
            string rutaTemp = Path.GetTempPath();
            rutaTemp += Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;
            rutaLocal = rutaLocal.Replace(rutaTemp, String.Empty);

            string[] rutaArr = rutaLocal.Split(Path.DirectorySeparatorChar);

            rutaArr[0] = null;
            rutaArr[1] = null;

            string rutaFinal = String.Join("/", rutaArr);
            rutaFinal = rutaFinal.Replace("//", "/");

            return rutaFinal;
        }

        public static string obtenirUsuariJalrotorRutaLocal(string rutaLocal)
        {
            string rutaTemp = Path.GetTempPath();
            rutaTemp += Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;
            rutaLocal = rutaLocal.Replace(rutaTemp, String.Empty);

            string[] rutaArr = rutaLocal.Split(Path.DirectorySeparatorChar);

            string usuari = rutaArr[1];

            return usuari;
        }


        /// <summary>
        /// Returns the key stored for the path's user segment, or null when clausJalroTor has no
        /// entry for that name.
        /// </summary>
        public static string obtenirContrasenyaJalrotorRutaLocal(string rutaLocal)
        {
            string rutaTemp = Path.GetTempPath();
            rutaTemp += Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;
            rutaLocal = rutaLocal.Replace(rutaTemp, String.Empty);

            string[] rutaArr = rutaLocal.Split(Path.DirectorySeparatorChar);

            string usuari = rutaArr[1];

            if (Constants.clausJalroTor.ContainsKey(usuari))
            {
                Debug.Print("LA CLAU DE L'USUARI ES: " + usuari);
                return Constants.clausJalroTor[usuari];
            }
            else
            {
                Debug.Print("LA CLAU DE L'USUARI NO HI ES: "+usuari);
                return null;
            }

        }

        public static void escriureLog(string missatge)
        {
        }
    }
}

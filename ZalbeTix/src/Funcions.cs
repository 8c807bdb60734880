/*
 * Static helpers shared across the program: Base64 and MD5 conversions, timestamp formatting and
 * parsing, file-lock probing, path and name checks, cleanup of temporary files and a central
 * exception handler. Several helpers catch their own exceptions, pass them to capturarExcepcio and
 * return "", so their callers get an empty string rather than an exception. GetTimestamp writes
 * the same yyyyMMddHHmmssffff format that haDeGravar parses back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Net;
using System.Xml.Serialization;
using ZalbeTix.Classes;
using System.Diagnostics;
using ZalbeTix.Properties;
using System.Security.Permissions;

namespace ZalbeTix
{
    static partial class Funcions
    {
        /// <summary>
        /// Returns the Base64 of the UTF-8 bytes. A null input throws inside the try, so the error
        /// is reported and "" is returned.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            try
            {
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
                return System.Convert.ToBase64String(plainTextBytes);
            }
            catch (Exception ex)
            {
                capturarExcepcio(ex);
                return "";
            }
        }

        /// <summary>
        /// Reverses Base64Encode. Invalid Base64 or a null input is reported through
        /// capturarExcepcio and yields "", which looks the same as decoding an empty string.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (Exception ex)
            {
                capturarExcepcio(ex);
                return "";
            }
        }

        /// <summary>
        /// Reports a file as locked when it cannot be opened for exclusive reading.
        /// FileNotFoundException derives from IOException, so a missing file also returns true;
        /// other exceptions, such as UnauthorizedAccessException, are not caught and reach the
        /// caller.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                //test de obertura
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                //el arxiu està siguent usat per una altre aplicació
                return true;
            }
            finally
            {
                //tanquem l'stream
                if (stream != null)
                    stream.Close();
            }

            return false;
        }

        /// <summary>
        /// Produces an 18-digit local-time stamp, from the year down to ten-thousandths of a
        /// second, which sorts chronologically as text.
        /// </summary>
        public static string GetTimestamp(DateTime value)
        {
            return value.ToString("yyyyMMddHHmmssffff");
        }

        /// <summary>
        /// Returns seconds since the Unix epoch and keeps the fractional part. The epoch is shifted
        /// to local time, so value is expected to be a local DateTime.
        /// </summary>
        public static double ConvertToTimestamp(DateTime value)
        {
            //create Timespan by subtracting the value provided from
            //the Unix Epoch
            TimeSpan span = (value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());

            //return the total seconds (which is a UNIX timestamp)
            return span.TotalSeconds;
        }

        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {
                byte[] retVal;
                // FileShare.ReadWrite lets the hash be computed even while another process has the
                // file open for writing.
                using (FileStream file = File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

                    retVal = md5.ComputeHash(file);
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                // Gives 32 uppercase hex characters, whereas calcularHashMD5 returns lowercase, so
                // compare the two case-insensitively.
                return sb.ToString().ToUpper();
            }
            catch (Exception ex)
            {
                capturarExcepcio(ex);
                return "";
            }
        }

        /// <summary>
        /// Matches a bare extension without the dot and is case-sensitive: "mp3" is true, but
        /// ".mp3" and "MP3" are false.
        /// </summary>
        public static bool esFitxerStream(string extensio)
        {
            string[] streamExtension = new[]{"asf","wma", "wmv", "wm", "asx", "wax", "wvx", "wpl", "dvr-ms",
                "wmd", "avi", "mpg", "mpeg", "m1v", "mp2", "mp3",
                "mpa", "mpe", "mpv2", "m3u", "mid", "midi", "rmi", "aif",
                "aifc", "aiff", "au", "snd", "wav", "cda", "ivf", "wmz",
                "wms", "mov", "m4a", "mp4", "m4v", "mp4v", "3g2", "3gp2",
                "3gp", "3gpp", "aac", "adt", "adts", "m2ts"};


            if (streamExtension.Contains(extensio))
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Re-roots a file path under one folder name: the local folder prefix is removed from the
        /// file path, and either nomCarpetaConservar or, when it is null, the folder's own name is
        /// put in front. With folder C:\Backup\Docs\ and file C:\Backup\Docs\a\b.txt, nouPath is
        /// a\b.txt and the result is Docs\a\b.txt.
        /// </summary>
        public static string obtenirRutaDinsCarpeta(string rutaLocalCarpeta, string nomCarpeta, string rutaLocalFitxer, string nomCarpetaConservar)
        {
            try
            {

                string nomCarpetaInicial = (new DirectoryInfo(rutaLocalCarpeta)).Name;
                string nouPath = rutaLocalFitxer.Replace(rutaLocalCarpeta, ""); /*Lleva la ruta relativa apuntant al Backup/Nom_Carpeta/ i deixa la ruta dins de Nom_Carpeta*/
                if (nomCarpetaConservar != null)
                {
                    return nomCarpetaConservar + "\\" + nouPath;
                }
                else
                {
                    return nomCarpetaInicial + "\\" + nouPath;
                }
            }
            catch (Exception ex)
            {
                capturarExcepcio(ex);
                return "";
            }
        }


        /// <summary>
        /// Returns false as soon as the text contains any of the sixteen listed characters, so an
        /// empty string counts as valid. A null argument throws NullReferenceException, because
        /// nothing here catches it.
        /// </summary>
        public static Boolean validarString(string stringPerValidar)
        {
            Char[] chars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '!', '$', '&', '=', '¡', '¿', '·' };

            for (int i = 0; i < stringPerValidar.Length; i++)
            {
                for (int j = 0; j < chars.Length; j++)
                {
                    if (stringPerValidar[i] == chars[j])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces only the last match: ("a.b.c", ".", "-") gives "a.b-c". When Find does not
        /// occur, LastIndexOf returns -1 and Remove throws ArgumentOutOfRangeException.
        /// </summary>
        public static string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            int place = Source.LastIndexOf(Find);


            string result = Source.Remove(place, Find.Length).Insert(place, Replace);


            return result;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the string and returns 32 lowercase hex characters, or ""
        /// after reporting a failure such as a null input.
        /// </summary>
        public static String calcularHashMD5(string cadena)
        {
            try
            {
                byte[] cadenaBytes = System.Text.Encoding.ASCII.GetBytes(cadena);
                byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(cadenaBytes);
                string hashString = BitConverter.ToString(hash).Replace("-", "").ToLower();
                return hashString;
            }
            catch (Exception ex)
            {
                capturarExcepcio(ex);
                return "";
            }
        }

        /// <summary>
        /// Gathers the exception's fields, using "" for each one that is null, then shows the error
        /// in a message box. The nested handler runs only if gathering or showing throws: it
        /// appends a line to error_log.txt in the temp folder, and if that also fails, a second
        /// message box reports the new error.
        /// </summary>
        public static void capturarExcepcio(Exception ex)
        {
            try
            {
                WebClient client = new WebClient();
                NameValueCollection parametres = new NameValueCollection();
                //https://docs.microsoft.com/en-us/dotnet/api/system.exception?view=netframework-4.7.2#System_Exception_StackTrace 
                if (ex.Data != null)
                {
                    parametres.Add("data", ex.Data.ToString());
                }
                else
                {
                    parametres.Add("data", "");
                }

                if (ex.InnerException != null)
                {
                    parametres.Add("innerException", ex.InnerException.ToString());
                }
                else
                {
                    parametres.Add("innerException", "");
                }

                if (ex.Message != null)
                {
                    parametres.Add("message", ex.Message.ToString());
                }
                else
                {
                    parametres.Add("message", "");
                }

                if(ex.Source != null)
                {
                    parametres.Add("source", ex.Source.ToString());
                }
                else
                {
                    parametres.Add("source", "");
                }

                if (ex.StackTrace != null)
                {
                    parametres.Add("stackTrace", ex.StackTrace.ToString());
                }
                else
                {
                    parametres.Add("stackTrace", "");
                }

                if (ex.TargetSite != null)
                {
                    parametres.Add("targetSite", ex.TargetSite.ToString());
                }
                else
                {
                    parametres.Add("targetSite", "");
                }

                MessageBox.Show("S'ha produit un error: " + ex.Message + " - stack: " + ex.StackTrace + " - " + ex.Source + " - "+ ex.Data + " - " + ex.InnerException); 
            }
            catch (Exception e)
            {
                try
                {
                    //si no el podem mostrar ho escribim en el fitxer error_log.txt
                    DateTime momentActual = DateTime.Now;
                    string log = momentActual.ToString() + " | Data: " + e.Data.ToString() + " - Message: " + e.Message.ToString() + " - Source: " + e.Source.ToString() + " - Stack trace: " + e.StackTrace.ToString() + Environment.NewLine;

                    // The folder is created first because AppendAllText creates a missing file but
                    // not a missing directory.
                    string directoryPath = Path.GetTempPath() + Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }
                    string rutaArxiu = Path.GetTempPath() + Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor + Path.DirectorySeparatorChar+"error_log.txt";
                    System.IO.File.AppendAllText(rutaArxiu, log);

                }
                catch (Exception em)
                {
                    MessageBox.Show("S'ha produit un error: " + em.Message + " - stack: " + em.StackTrace + " - " + em.Source + " - " + em.Data + " - " + em.InnerException);
                }

            }
        }
        
        /// <summary>
        /// Returns true when the recorded stamp is empty or is more than 20 seconds older than now.
        /// A stamp 5 seconds old gives a difference of 50000 and returns false; one 25 seconds old
        /// gives 250000 and returns true. A stamp in the future gives a negative difference and
        /// returns false, and text not in the 18-digit format makes ParseExact throw
        /// FormatException.
        /// </summary>
        public static bool haDeGravar(string timestampGravat)
        {

            /**
             * Funció que s'encarrega de calcular en funció del timestamp real, el timestamp gravat si s'ha de filtrar un esdeveniment o no. 
             * */

            if (timestampGravat != string.Empty)
            {
                // Els timestamps són dates (yyyyMMddHHmmssffff): es comparen en deumil·lèsimes de segon
                Int64 unixTimestampGravat = DateTime.ParseExact(timestampGravat, "yyyyMMddHHmmssffff", System.Globalization.CultureInfo.InvariantCulture).Ticks / 1000;
                // Both values are DateTime ticks divided by 1000, so 200000 units are 20 seconds;
                // they are not Unix seconds.
                Int64 unixTimestamp = DateTime.Now.Ticks / 1000;

                if (unixTimestamp != unixTimestampGravat && (unixTimestamp - unixTimestampGravat) > 200000)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }


        }

        /// <summary>
        /// Recursively deletes the files whose extension contains ".ow" from every subdirectory of
        /// sDir and skips those that IsFileLocked reports as locked. Files lying directly in sDir
        /// are not examined. An exception stops the rest of the current level and is only written
        /// to the console, while the outer levels go on with their next directory.
        /// </summary>
        public static void esborrarFitxersTemporals(string sDir)
        {
            try
            {
                string[] directoryList = Directory.GetDirectories(sDir);

                for (int i = 0; i < directoryList.Length; i++)
                {
                    string directori = directoryList[i];
                    string[] fileList = Directory.GetFiles(directori);

                    for (int j = 0; j < fileList.Length; j++)
                    {
                        string pathAbsolutFitxer = fileList[j];
                        string extensi = Path.GetExtension(pathAbsolutFitxer);
                        // Contains also matches longer extensions that include ".ow", such as
                        // ".owx", and the test is case-sensitive.
                        if (extensi.Contains(".ow"))
                        {
                            if (Funcions.IsFileLocked(new FileInfo(pathAbsolutFitxer)) == false)
                            {
                                File.Delete(pathAbsolutFitxer);
                            }
                        }
                    }
                    //Llamada recursiva por si tuvieramos subcarpetas
                    esborrarFitxersTemporals(directori);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }


        }
    }
}

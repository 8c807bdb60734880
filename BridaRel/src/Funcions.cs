/*
 * Shared static helpers for the client. They cover Base64 and MD5 encoding, timestamp formatting
 * and comparison, path and name checks, temp-file cleanup, XML serialisation, and starting the
 * separate BridaRel Sync process and connecting to it over a named pipe. Several string helpers
 * catch their own exceptions, pass them to capturarExcepcio and return "", so callers get an empty
 * string instead of an exception. capturarExcepcio posts the error to the report API and shows a
 * message box, and falls back to a log file in the temp folder if that fails. GetTimestamp writes
 * the same yyyyMMddHHmmssffff format that haDeGravar parses, and inicialitzacioPipe builds its
 * pipe name with calcularHashMD5 and uses EasyTimer to delay the connection after launching Sync.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using BridaRel.Utils;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using BridaRel;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Timers;
using System.Management;
using System.Net;
using System.Collections.Specialized;
using System.Xml.Serialization;
using System.IO.Pipes;
using System.Security.Principal;

namespace BridaRel
{
    /// <summary>
    /// Must stay a non-generic static class, because DeserializeObject and SerializeObject are
    /// declared as extension methods.
    /// </summary>
    static class Funcions
    {
        /// <summary>
        /// Encodes the text as UTF-8 before Base64, so "é" becomes bytes C3 A9 and then "w6k=". A
        /// null input makes GetBytes throw, which is reported and turns into "".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            try
            {
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
                return System.Convert.ToBase64String(plainTextBytes);
            }
            catch (System.Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }

        }
        /// <summary>
        /// Invalid Base64 throws FormatException, which is reported with a message box and returns
        /// "". A caller therefore cannot tell a bad input apart from a valid encoding of an empty
        /// string.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            }
            catch (System.Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }

        }
        /// <summary>
        /// Tries to open the file for exclusive reading. Any IOException counts as locked, and that
        /// includes FileNotFoundException, so a missing file also reports true. Other exceptions
        /// such as UnauthorizedAccessException propagate to the caller.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The probe stream is closed at once, so the check itself does not keep the file
                // locked.
                if (stream != null)
                    stream.Close();

            }
            return false;
        }
        /// <summary>
        /// Produces an 18-digit string (4 for year, then 2 each for month, day, hour, minute and
        /// second, then 4 fractional digits). haDeGravar parses exactly this format back.
        /// </summary>
        public static String GetTimestamp(DateTime value)
        {
            return value.ToString("yyyyMMddHHmmssffff");
        }
        public static Double ConvertToTimestamp(DateTime value)
        {
            // The epoch is built with Unspecified kind, which ToLocalTime treats as UTC. For a
            // local-time value the result is therefore seconds since the Unix epoch, with a
            // fractional part.
            TimeSpan span = (value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime());
            return span.TotalSeconds;
        }
        /// <summary>
        /// Streams the file through MD5 instead of loading it into memory. The result is 32
        /// uppercase hex characters, whereas calcularHashMD5 returns lowercase.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            try
            {

                byte[] retVal;
                // FileShare.ReadWrite lets the hash be computed while another process still has
                // the file open for writing.
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    retVal = md5.ComputeHash(file);
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // "x2" always gives two digits per byte, so byte 10 becomes "0a" and then
                    // "0A", which keeps the length at 32.
                    sb.Append(retVal[i].ToString("x2").ToUpper());
                }

                return sb.ToString();
            }
            catch (System.Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }

        }

        /// <summary>
        /// Expects the extension without its dot. Contains uses ordinal, case-sensitive equality,
        /// so "mp3" is true while ".mp3" and "MP3" are false.
        /// </summary>
        public static Boolean esFitxerStream(String extensio)
        {
            String[] audiovideo = new String[] { "asf", "wma", "wmv", "wm", "asx", "wax", "wvx", "wpl", "dvr-ms", "wmd", "avi", "mpg", "mpeg", "m1v", "mp2", "mp3", "mpa", "mpe", "mpv2", "m3u", "mid", "midi", "rmi", "aif", "aifc", "aiff", "au", "snd", "wav", "cda", "ivf", "wmz", "wms", "mov", "m4a", "mp4", "m4v", "mp4v", "3g2", "3gp2", "3gp", "3gpp", "aac", "adt", "adts", "m2ts" };
            if (audiovideo.Contains(extensio))
            {
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Turns an absolute file path into a path that starts at the folder's name. For
        /// rutaLocalCarpeta "C:\Docs\Proj\" and file "C:\Docs\Proj\sub\a.txt", the name is "Proj",
        /// the remainder is "sub\a.txt", and the result is "Proj\sub\a.txt".
        /// </summary>
        public static String obtenirRutaDinsCarpeta(String rutaLocalCarpeta, String nomCarpeta, String rutaLocalFitxer, String nomCarpetaConservar)
        {
            try
            {
              
                String nomCarpetaLocal = new DirectoryInfo(rutaLocalCarpeta).Name;
                // Replace removes every occurrence of the folder path inside the file path, not
                // only a leading one.
                string rutaFitxer = rutaLocalFitxer.Replace(rutaLocalCarpeta, "");

                // When given, nomCarpetaConservar takes the place of the folder's own name as the
                // first path segment.
                if (nomCarpetaConservar != null)
                {
                    return (nomCarpetaConservar + "\\" + rutaFitxer);
                }
                else
                {
                    return (nomCarpetaLocal + "\\" + rutaFitxer);
                }
            }
            catch (System.Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }
        }

        /// <summary>
        /// Rejects the characters Windows forbids in file names, plus a few extra symbols. It
        /// returns false at the first match and true for an empty string, and a null input throws
        /// because nothing catches it here.
        /// </summary>
        public static Boolean validarString(String stringPerValidar)
        {
            char[] chars = { '\\', '/', ':', '*', '?', '\"', '<', '>', '|', '!', '$', '&', '=', '¡', '¿', '·' };

            for (int i = 0; i < stringPerValidar.Length; i++)
            {
                for (int f = 0; f < chars.Length; f++)
                {
                    if (stringPerValidar[i] == chars[f])
                    {
                        return false;
                    }
                }

            }

            return true;
        }
        /// <summary>
        /// For Source "a.b.c", Find "." and Replace "_", Place is 3 and the result is "a.b_c". When
        /// Find is absent, Source comes back unchanged.
        /// </summary>
        public static string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            int Place = Source.LastIndexOf(Find);
            if (Place < 0)
                return Source;
            string result = Source.Remove(Place, Find.Length).Insert(Place, Replace);
            return result;
        }

        /// <summary>
        /// Returns the hash as 32 lowercase hex characters, with the dashes from BitConverter
        /// removed. ASCII encoding turns each non-ASCII character into '?', so strings that differ
        /// only in such characters hash alike. inicialitzacioPipe depends on this exact output for
        /// the pipe name.
        /// </summary>
        public static string calcularHashMD5(String cadena)
        {
            try
            {
                byte[] cadenaBytes = System.Text.Encoding.ASCII.GetBytes(cadena);
                byte[] cadenaBytesCalculada = MD5.Create().ComputeHash(cadenaBytes);
                string valorMd5 = BitConverter.ToString(cadenaBytesCalculada).Replace("-", "").ToLower();

                return valorMd5;
            }
            catch (System.Exception ex)
            {
                Funcions.capturarExcepcio(ex);
                return "";
            }

        }

        /// <summary>
        /// Reports an exception remotely and to the user. If any step of that throws, it appends a
        /// line to a local log file instead.
        /// </summary>
        public static void capturarExcepcio(System.Exception ex)
        {
            try
            {
                WebClient client = new WebClient();
                NameValueCollection parametres = new NameValueCollection();
                // Each of the six form fields is sent as "" when its source is null, so the posted
                // form always carries all six keys.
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
                if (ex.Source != null)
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

                String url = Constants.urlApiv3 + "/" + Constants.pluginReport + "/enregistraExcepcio" + "&u=" + Constants.usuariJalrotor + "&ps=" + Constants.contrasenyaJalrotor + "&nomVenedor=" + Funcions.Base64Encode(Constants.nomVenedor) + "&codiVenedor=" + Constants.codiVenedor;
                // The upload runs asynchronously and its outcome is never observed, so a failed
                // upload does not reach the catch below. Only failures while building the URI or
                // the form, or while showing the box, do.
                client.UploadValuesAsync(new Uri(url), parametres);

                // MessageBox.Show is modal and blocks the calling thread until dismissed,
                // including timer or watcher threads that call in here.
                MessageBox.Show("S'ha produit un error: " + ex.Message + " - stack: " + ex.StackTrace + " - " + ex.Source + " - " + ex.Data + " - " + ex.InnerException);

            }
            catch (Exception exc)
            {
                // Logs the failure of the reporting itself (exc), not the original exception, to
                // error_log.txt in the temp subfolder, creating the folder first. An exception
                // raised here escapes to the caller.
                DateTime date = DateTime.Now;
                string errLogText = date.ToString() + " | Data: " + exc.Data.ToString() + " - Message: " + exc.Message.ToString() + " - Source: " + exc.Source.ToString() + " - Stack trace: " + exc.StackTrace.ToString() + Environment.NewLine;
                String directoryPath = Path.GetTempPath() + Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor;
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                String _filePath = Path.GetTempPath() + Path.DirectorySeparatorChar + Constants.nomCarpetaTempJalrotor + Path.DirectorySeparatorChar + "error_log.txt";
                File.AppendAllText(_filePath, errLogText);
            }
        }

        /// <summary>
        /// Returns true when nothing has been saved yet (empty string), or when more than 200000
        /// units of ten-thousandths of a second (20 s) have passed since the saved timestamp. A
        /// malformed timestamp makes ParseExact throw.
        /// </summary>
        public static Boolean haDeGravar(String timestampGravat)
        {
            if (timestampGravat != String.Empty)
            {
                // Els timestamps són dates (yyyyMMddHHmmssffff): es comparen en deumil·lèsimes de segon
                Int64 timestampGravatInt = DateTime.ParseExact(timestampGravat, "yyyyMMddHHmmssffff", System.Globalization.CultureInfo.InvariantCulture).Ticks / 1000;
                Int64 timestampNou = DateTime.Now.Ticks / 1000;

                // A saved time 25 s ago gives a difference of 250000 and returns true. One 10 s
                // ago gives 100000 and returns false. A time in the future gives a negative
                // difference and also returns false.
                if (timestampNou != timestampGravatInt)
                {
                    if ((timestampNou - timestampGravatInt) > 200000)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                }
                else { return false; }
            }
            else { return true; }
        }

        /// <summary>
        /// Strips the per-user working-folder prefix (temp path, nomCarpetaTemp, user name) from
        /// fullpath. For example, that prefix followed by "\docs\a.txt" becomes "\docs\a.txt".
        /// </summary>
        public static String obtenirRutaJalrotorPath(String fullpath, Jalrotor jalrotor)
        {
            String rutaUsuari = Path.GetTempPath() + Path.DirectorySeparatorChar + Constants.nomCarpetaTemp + Path.DirectorySeparatorChar + jalrotor.usuariJalrotor;
            return fullpath.Replace(rutaUsuari, String.Empty);
        }


        /// <summary>
        /// Walks subfolders depth-first and examines only files inside subfolders at any depth,
        /// never files directly in sDir. It deletes files whose extension contains ".ow" (such as
        /// ".ow" or ".owx") unless IsFileLocked reports them in use.
        /// </summary>
        public static void esborrarFitxersTemporals(String sDir)
        {
            try
            {
                foreach (String d in Directory.GetDirectories(sDir))
                {
                    foreach (String f in Directory.GetFiles(d))
                    {
                        string extensio = Path.GetExtension(f);
                        if (extensio.Contains(".ow"))
                        {
                            if (!Funcions.IsFileLocked(new FileInfo(f)))
                            {
                                File.Delete(f);
                            }
                        }
                    }
                    // Each recursive call has its own try, so an error in one subtree does not
                    // stop its siblings. An error while handling the files of d does skip the
                    // remaining folders at this level.
                    esborrarFitxersTemporals(d);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns object, so the caller must cast the result to T. Malformed XML makes Deserialize
        /// throw, and nothing catches that here.
        /// </summary>
        public static Object DeserializeObject<T>(this string toDeserialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            StringReader textReader = new StringReader(toDeserialize);

            return xmlSerializer.Deserialize(textReader);
        }

        /// <summary>
        /// Serialises using the static type T, not the runtime type. Because StringWriter reports
        /// UTF-16, the XML declaration says utf-16.
        /// </summary>
        public static String SerializeObject<T>(this T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            StringWriter textWriter = new StringWriter();
            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }

        /// <summary>
        /// Sets connectatPipe as soon as the process starts, before any pipe connection or
        /// handshake exists.
        /// </summary>
        public static void arrancarSync()
        {
            string rutaSync = Constants.rutaManager + Path.DirectorySeparatorChar + "BridaRel Sync.exe";
            Process.Start(rutaSync);
            Constants.connectatPipe = true;
        }

        /// <summary>
        /// Connects the shared pipe client to the Sync process, launching that process first when
        /// no running one is found. The handshake string sent after connecting is "0", user,
        /// password, manager path and language, joined by "|", so a "|" inside any field would
        /// shift the fields after it.
        /// </summary>
        public static void inicialitzacioPipe()
        {
            // The client is created only once and reused on later calls.
            if (Constants.pipeClient == null)
            {
                Debug.Print("PIPECLIENT ES NULL");
                Constants.pipeClient = new PipeClient.Client();
            }

            // Lists every process through WMI. Entries whose ExecutablePath cannot be read come
            // back null and are skipped.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process");
            foreach (ManagementObject proc in searcher.Get())
            {
                if (proc["ExecutablePath"] != null)
                {
                    string execPath = proc["ExecutablePath"].ToString();
                    String[] owner = new String[2];
                    proc.InvokeMethod("GetOwner", owner);

                    // Matches on the file name alone, whichever user owns the process.
                    if (Path.GetFileName(execPath) == "BridaRel Sync.exe")
                    {
                        // The name is "\\.\pipe\op" followed by the 32 lowercase hex characters of
                        // the MD5 of the Windows user name, so each user gets a separate pipe.
                        Constants.pipeClient.PipeName = "\\\\.\\pipe\\op" + Funcions.calcularHashMD5(Environment.UserName);

                        Constants.pipeClient.Connect();
                        // Waits a full second after Connect before sending the handshake.
                        System.Threading.Thread.Sleep(1000);

                        string cadenaInicial = "0" + "|" + Constants.usuariJalrotorSenseEncriptar + "|" + Constants.contrasenyaJalrotorSenseEncriptar + "|" + Constants.rutaManager + "|" + Constants.idioma;

                        Constants.pipeClient.SendMessage(cadenaInicial);
                        Constants.connectatPipe = true;

                        // In this branch the message handler is attached only after the handshake
                        // has been sent. Each call that reaches this line adds another
                        // subscription.
                        Constants.pipeClient.MessageReceived += Constants.instanciaJalrotor.pipeClient_MessageReceived;
                        return;
                    }
                }
            }

            // No Sync process was found, so it is started and the handler is attached before any
            // connection is made.
            arrancarSync();
            Constants.pipeClient.MessageReceived += Constants.instanciaJalrotor.pipeClient_MessageReceived;
            
            // The connection and handshake run 2000 ms later on a timer thread, while this method
            // returns after 300 ms. When the caller resumes, the handshake has not yet been sent,
            // although arrancarSync has already set connectatPipe.
            EasyTimer.SetTimeout(() =>
            {
                Debug.Print("CONNECTEM AMB EL PIPE");
                Constants.pipeClient.PipeName = "\\\\.\\pipe\\op" + Funcions.calcularHashMD5(Environment.UserName);

                Constants.pipeClient.Connect();
                System.Threading.Thread.Sleep(300);
                Debug.Print("ENVIEM CADENA INICIAL");
                string cadenaInicial = "0" + "|" + Constants.usuariJalrotorSenseEncriptar + "|" + Constants.contrasenyaJalrotorSenseEncriptar + "|" + Constants.rutaManager + "|" + Constants.idioma;
                Constants.pipeClient.SendMessage(cadenaInicial);
                Constants.connectatPipe = true;
            }, 2000);
            System.Threading.Thread.Sleep(300);
        }
        /// <summary>
        /// Returns true as soon as any process's executable file name equals "BridaRel Sync.exe".
        /// </summary>
        public static bool estaPipeArrencat()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process");
            foreach (ManagementObject proc in searcher.Get())
            {
                if (proc["ExecutablePath"] != null)
                {
                    string execPath = proc["ExecutablePath"].ToString();
                    String[] owner = new String[2];
                    proc.InvokeMethod("GetOwner", owner);
                    if (Path.GetFileName(execPath) == "BridaRel Sync.exe")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

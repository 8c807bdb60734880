// Stand-in for the file server behind Constants.urlApiv3, which cannot be had: a small HTTP/1.1
// server on 127.0.0.1 that keeps each user's files under <data folder>/<u>/. URLs have the form
// <base>/<plugin>/<method>&u=..&ps=..; paths and names travel in Base64. Sign-in (validar) checks
// usuaris.txt in the data folder, one "user password" a line; the update methods serve versio.txt
// and versio.zip from the data folder; settings go to config_<u>.json and exceptions to excepcions.log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace ApiServidor
{
    public class ServidorApi
    {
        private readonly TcpListener listener;
        private readonly string carpetaDades;

        /// <summary>One request as it came: its headers, by lower-case name, and its body.</summary>
        private class Peticio
        {
            public Dictionary<string, string> capcaleres = new Dictionary<string, string>();
            public byte[] cos;

            public string Capcalera(string nom)
            {
                string valor;
                return capcaleres.TryGetValue(nom.ToLower(), out valor) ? valor : null;
            }
        }

        public ServidorApi(int port, string carpetaDades)
        {
            this.carpetaDades = Path.GetFullPath(carpetaDades);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            Directory.CreateDirectory(carpetaDades);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Atendre(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static string LlegirLinia(Stream stream)
        {
            List<byte> linia = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0) return null;
                if (b != '\r') linia.Add((byte)b);
            }
            return Encoding.UTF8.GetString(linia.ToArray());
        }

        private static string Decodificar(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>HTTP/1.1 over one connection, request after request, until the client closes it,
        /// also in the middle of a request, as a cancelled upload does.</summary>
        private void Atendre(TcpClient client)
        {
            try
            {
                Servir(client);
            }
            catch (IOException)
            {
            }
        }

        private void Servir(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string liniaPeticio;
                while ((liniaPeticio = LlegirLinia(stream)) != null && liniaPeticio != "")
                {
                    Peticio peticio = new Peticio();
                    string capcalera;
                    while (!string.IsNullOrEmpty(capcalera = LlegirLinia(stream)))
                    {
                        peticio.capcaleres[capcalera.Substring(0, capcalera.IndexOf(':')).ToLower()] = capcalera.Substring(capcalera.IndexOf(':') + 1).Trim();
                    }
                    if (peticio.Capcalera("Expect") == "100-continue")
                    {
                        byte[] continuar = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(continuar, 0, continuar.Length);
                    }
                    peticio.cos = new byte[int.Parse(peticio.Capcalera("Content-Length") ?? "0")];
                    for (int llegits = 0; llegits < peticio.cos.Length; )
                    {
                        int llegit = stream.Read(peticio.cos, llegits, peticio.cos.Length - llegits);
                        if (llegit == 0) return;
                        llegits += llegit;
                    }

                    string estat = "200 OK";
                    byte[] resposta;
                    try
                    {
                        string[] parts = liniaPeticio.Split(' ')[1].TrimStart('/').Split('&');
                        Dictionary<string, string> parametres = parts.Skip(1).Where(p => p.Contains("="))
                            .ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));
                        string usuari = parametres.ContainsKey("u") ? parametres["u"] : "";
                        resposta = Executar(parts[0], parametres, Path.Combine(carpetaDades, usuari), peticio);
                    }
                    catch (Exception e)
                    {
                        estat = "500 Internal Server Error";
                        resposta = Encoding.UTF8.GetBytes(e.Message);
                    }
                    byte[] capcaleres = Encoding.ASCII.GetBytes("HTTP/1.1 " + estat + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + resposta.Length + "\r\n\r\n");
                    stream.Write(capcaleres, 0, capcaleres.Length);
                    stream.Write(resposta, 0, resposta.Length);
                }
            }
        }

        private byte[] Executar(string metode, Dictionary<string, string> parametres, string carpetaUsuari, Peticio peticio)
        {
            string text;
            switch (metode)
            {
                case "icgdesk.acces/obtenirInfoFitxer":
                    text = InfoFitxer(RutaFisica(carpetaUsuari, Decodificar(parametres["r"])));
                    break;
                case "icgdesk.acces/obtenirNomNouFitxerCarpeta":
                    text = Path.GetFileName(NomLliure(RutaFisica(carpetaUsuari, Decodificar(parametres["r"]) + "/" + Decodificar(parametres["nom"]))));
                    break;
                case "icgdesk.acces/pujar":
                    text = Pujar(parametres, carpetaUsuari, peticio);
                    break;
                case "icgdesk.acces/descarregar":
                    // A folder comes as a zip; &ract names the folder when &r carries the zip's name.
                    string ruta = RutaFisica(carpetaUsuari, Decodificar(parametres.ContainsKey("ract") ? parametres["ract"] : parametres["r"]));
                    if (File.Exists(ruta)) return File.ReadAllBytes(ruta);
                    string zip = Path.GetTempFileName();
                    File.Delete(zip);
                    ZipFile.CreateFromDirectory(ruta, zip);
                    byte[] contingut = File.ReadAllBytes(zip);
                    File.Delete(zip);
                    return contingut;
                case "nucli.auth/validar":
                    text = Validar(Formulari(peticio));
                    break;
                case "icgdesk.update/obtenirVersio":
                    string versio = Path.Combine(carpetaDades, "versio.txt");
                    text = File.Exists(versio) ? File.ReadAllText(versio).Trim() : "0";
                    break;
                case "icgdesk.update/descarregarVersio":
                    return File.ReadAllBytes(Path.Combine(carpetaDades, "versio.zip"));
                case "icgdesk.conf/guardarConfig":
                    File.WriteAllText(Path.Combine(carpetaDades, "config_" + parametres["u"] + ".json"), new JavaScriptSerializer().Serialize(Formulari(peticio)));
                    text = "1";
                    break;
                case "icgdesk.conf/obtenirConfig":
                    string config = Path.Combine(carpetaDades, "config_" + parametres["u"] + ".json");
                    text = File.Exists(config) ? File.ReadAllText(config) : "{}";
                    break;
                case "icgdesk.report/enregistraExcepcio":
                    File.AppendAllText(Path.Combine(carpetaDades, "excepcions.log"), DateTime.Now + " " + string.Join(" | ", Formulari(peticio).Select(p => p.Key + ": " + p.Value)) + Environment.NewLine);
                    text = "1";
                    break;
                default:
                    throw new InvalidOperationException("Unknown method " + metode);
            }
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>The fields of a form posted as application/x-www-form-urlencoded.</summary>
        private static Dictionary<string, string> Formulari(Peticio peticio)
        {
            return Encoding.UTF8.GetString(peticio.cos).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
        }

        /// <summary>The user root ("/") when md5(user) and the password, sent as the client encrypts it, match a line of usuaris.txt; else -1.</summary>
        private string Validar(Dictionary<string, string> formulari)
        {
            string usuaris = Path.Combine(carpetaDades, "usuaris.txt");
            foreach (string[] usuari in (File.Exists(usuaris) ? File.ReadAllLines(usuaris) : new string[0]).Select(l => l.Split(new[] { ' ' }, 2)).Where(c => c.Length == 2))
            {
                if (Md5(Encoding.ASCII.GetBytes(usuari[0])) == formulari["u"] && ContrasenyaXifrada(usuari[1]) == formulari["ps"]) return "/";
            }
            return "-1";
        }

        /// <summary>The password as the client sends it: AES-CBC with the key and vector it shares with the server, zero padding, Base64 twice.</summary>
        private static string ContrasenyaXifrada(string contrasenya)
        {
            using (RijndaelManaged aes = new RijndaelManaged { Key = Encoding.UTF8.GetBytes("CHANGE_ME_KEY_16"), IV = Encoding.UTF8.GetBytes("998B5B8897735126"), Mode = CipherMode.CBC, Padding = PaddingMode.Zeros })
            {
                byte[] text = Encoding.UTF8.GetBytes(contrasenya);
                string xifrat = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(text, 0, text.Length));
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(xifrat));
            }
        }

        private static string Md5(byte[] dades)
        {
            using (MD5 calcul = MD5.Create())
            {
                return BitConverter.ToString(calcul.ComputeHash(dades)).Replace("-", "").ToLower();
            }
        }

        private static string RutaFisica(string carpetaUsuari, string ruta)
        {
            string[] trossos = ruta.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (trossos.Contains("..")) throw new InvalidOperationException("Invalid path");
            return Path.Combine(new[] { carpetaUsuari }.Concat(trossos).ToArray());
        }

        private static string InfoFitxer(string ruta)
        {
            if (!File.Exists(ruta) && !Directory.Exists(ruta)) return "-1";
            FileSystemInfo info = File.Exists(ruta) ? (FileSystemInfo)new FileInfo(ruta) : new DirectoryInfo(ruta);
            string mida = "0", md5 = "";
            if (info is FileInfo)
            {
                mida = ((FileInfo)info).Length.ToString();
                md5 = Md5(File.ReadAllBytes(ruta));
            }
            return string.Join("|", Segons(info.CreationTimeUtc), Segons(info.LastWriteTimeUtc), Segons(info.LastAccessTimeUtc), mida, md5);
        }

        private static long Segons(DateTime data)
        {
            return (long)(data - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>The path itself when free, else "name (n).ext" with the first free n.</summary>
        private static string NomLliure(string ruta)
        {
            string carpeta = Path.GetDirectoryName(ruta), nom = Path.GetFileNameWithoutExtension(ruta), extensio = Path.GetExtension(ruta);
            if (Directory.Exists(ruta)) { nom = Path.GetFileName(ruta); extensio = ""; }
            for (int n = 1; File.Exists(ruta) || Directory.Exists(ruta); n++)
            {
                ruta = Path.Combine(carpeta, nom + " (" + n + ")" + extensio);
            }
            return ruta;
        }

        private string Pujar(Dictionary<string, string> parametres, string carpetaUsuari, Peticio peticio)
        {
            string nomFitxer;
            byte[] contingut = LlegirFitxerMultipart(peticio, out nomFitxer);
            string desti;
            if (peticio.Capcalera("rutaDesti") != null)
            {
                string rutaInterna = peticio.Capcalera("rutaInterna");
                desti = peticio.Capcalera("rutaDesti") + "/" + (rutaInterna == "-1" ? nomFitxer : rutaInterna);
            }
            else
            {
                // Save-back: the copy's ".ow<timestamp>" suffix is dropped from the uploaded name.
                desti = Decodificar(parametres["r"]) + "/" + Regex.Replace(nomFitxer, @"\.ow\d+$", "");
            }
            string ruta = RutaFisica(carpetaUsuari, desti);

            // The quota setting: the bytes a user may hold, in quota.txt in the data folder.
            string quota = Path.Combine(carpetaDades, "quota.txt");
            if (File.Exists(quota))
            {
                long ocupat = Directory.Exists(carpetaUsuari) ? Directory.GetFiles(carpetaUsuari, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0;
                if (ocupat + contingut.Length > long.Parse(File.ReadAllText(quota))) return "-2";
            }

            if (peticio.Capcalera("accio") == "conservar")
            {
                ruta = NomLliure(ruta);
            }
            else if (File.Exists(ruta) && !(parametres.ContainsKey("acc") && parametres["acc"] == "2"))
            {
                // Saving with versions keeps the previous content under .versions/.
                string versio = RutaFisica(carpetaUsuari, ".versions/" + desti) + "." + DateTime.Now.Ticks;
                Directory.CreateDirectory(Path.GetDirectoryName(versio));
                File.Copy(ruta, versio);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllBytes(ruta, contingut);
            return "1";
        }

        private static byte[] LlegirFitxerMultipart(Peticio peticio, out string nomFitxer)
        {
            byte[] cos = peticio.cos;
            string tipus = peticio.Capcalera("Content-Type");
            string text = Encoding.GetEncoding(28591).GetString(cos);
            string frontera = "--" + tipus.Substring(tipus.IndexOf("boundary=") + 9).Trim('"');
            int inici = text.IndexOf(frontera);
            int finalCapcaleres = text.IndexOf("\r\n\r\n", inici) + 4;
            string capcaleres = Encoding.UTF8.GetString(cos, inici, finalCapcaleres - inici);
            nomFitxer = Path.GetFileName(Regex.Match(capcaleres, "filename=\"([^\"]*)\"").Groups[1].Value.Replace('\\', '/'));
            int final = text.IndexOf("\r\n" + frontera, finalCapcaleres);
            return cos.Skip(finalCapcaleres).Take(final - finalCapcaleres).ToArray();
        }
    }
}

// Stand-in for the file server behind Constants.urlApiv3, which cannot be had: a small HTTP/1.1
// server on 127.0.0.1 that keeps each user's files under <data folder>/<u>/. URLs have the form
// <base>/<plugin>/<method>&u=..&ps=..; paths and names travel in Base64.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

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

        /// <summary>HTTP/1.1 over one connection, request after request, until the client closes it.</summary>
        private void Atendre(TcpClient client)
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
                        llegits += stream.Read(peticio.cos, llegits, peticio.cos.Length - llegits);
                    }

                    string estat = "200 OK";
                    byte[] resposta;
                    try
                    {
                        string[] parts = liniaPeticio.Split(' ')[1].TrimStart('/').Split('&');
                        Dictionary<string, string> parametres = parts.Skip(1).Where(p => p.Contains("="))
                            .ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));
                        string usuari = parametres.ContainsKey("u") ? parametres["u"] : "";
                        resposta = Encoding.UTF8.GetBytes(Executar(parts[0], parametres, Path.Combine(carpetaDades, usuari), peticio));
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

        private string Executar(string metode, Dictionary<string, string> parametres, string carpetaUsuari, Peticio peticio)
        {
            switch (metode)
            {
                case "icgdesk.acces/obtenirInfoFitxer":
                    return InfoFitxer(RutaFisica(carpetaUsuari, Decodificar(parametres["r"])));
                case "icgdesk.acces/obtenirNomNouFitxerCarpeta":
                    return Path.GetFileName(NomLliure(RutaFisica(carpetaUsuari, Decodificar(parametres["r"]) + "/" + Decodificar(parametres["nom"]))));
                case "icgdesk.acces/pujar":
                    return Pujar(parametres, carpetaUsuari, peticio);
            }
            throw new InvalidOperationException("Unknown method " + metode);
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
                using (MD5 calcul = MD5.Create())
                {
                    md5 = BitConverter.ToString(calcul.ComputeHash(File.ReadAllBytes(ruta))).Replace("-", "").ToLower();
                }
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

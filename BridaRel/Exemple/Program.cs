// Exemple d'amfitrio: fa la part del Manager i res mes. S'arrenca des de la carpeta del Manager
// (la que te BridaRel.dll, BridaRel Sync.exe i web/):
// ManagerExemple.exe usuari contrasenya idioma rutaNavegar [permisos nomMostrar codiVenedor nomVenedor emailVenedor]
using System;
using System.Windows.Forms;
using BridaRel;

namespace ManagerExemple
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Jalrotor jalrotor = new Jalrotor();
            jalrotor.inicialitzar(args[0], args[1], args[2], Application.StartupPath);

            if (!jalrotor.validarUsuariContrasenya(args[0], args[1]))
            {
                Console.WriteLine("-1");
                return 1;
            }

            jalrotor.canviarVenedor(args.Length > 6 ? Convert.ToInt32(args[6]) : 0, args.Length > 7 ? args[7] : "", args.Length > 8 ? args[8] : "");
            jalrotor.navegar(args[3], args.Length > 4 ? Convert.ToInt32(args[4]) : 2, args.Length > 5 ? args[5] : "JalroTor");

            Application.Run();
            return 0;
        }
    }
}

/*
 * COM-visible calls made by the Manager; the example host calls them in this order: inicialitzar,
 * validarUsuariContrasenya, canviarVenedor, then navegar.
 */
using System.Runtime.InteropServices;

namespace BridaRel
{
    //Metodes que crida el Manager
    [Guid("64A012D4-8594-44EA-8D57-4D209528D2B5")]
    [ComVisible(true)]
    public interface IJalrotor
    {
        void inicialitzar(string usuari, string contrasenya, string idioma, string rutaManager);
        bool validarUsuariContrasenya(string usuari, string contrasenya);
        void canviarVenedor(int codiVenedor, string nomVenedor, string emailVenedor);
        void navegar(string rutaNavegar, int permisos, string nomMostrar);
    }
}

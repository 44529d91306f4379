using System.Globalization;
using System.Text;

namespace Game_Updater
{
    internal static class BatchScript
    {
        /// <summary>
        /// cmd.exe lee los .cmd en la página de códigos OEM; esta codificación no escribe BOM.
        /// </summary>
        public static readonly Encoding FileEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);

        /// <summary>
        /// Ruta entre comillas dobles para un archivo por lotes. Un % se dobla para que no se expanda.
        /// </summary>
        public static string Quote(string path)
        {
            return "\"" + path.Replace("%", "%%") + "\"";
        }
    }
}

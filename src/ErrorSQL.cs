/*
 * Turns the Number of a SqlException into a TipoErrorSQL category for the result events;
 * DatabaseCreator calls it this way. Several numbers share one category, and any number not listed
 * falls to ErrorNoDefinido, as 208 does in LibraryTests.
 */
namespace VALTARA
{
    public static class ErrorSQL
    {
        /// <summary>
        /// Maps the number of a SqlException to its TipoErrorSQL category.
        /// </summary>
        public static TipoErrorSQL GetTipoErrorByErrorNumber(int errorNumber)
        {
            switch (errorNumber)
            {
                case 1801: return TipoErrorSQL.LaBaseDatosYaExiste;
                case 262: return TipoErrorSQL.NoHayPermisoCreacion;
                case 5133: return TipoErrorSQL.NoExistePathFicheroDatos;
                case 5170: return TipoErrorSQL.NombreFicheroDatosYaExiste;
                case 5105: return TipoErrorSQL.NombreFicheroDatosNoValido;
                // 5120 and 5123 give the same category.
                case 5120:
                case 5123: return TipoErrorSQL.NoHayPermisoAccesoFicheroDatos;
                case 18456: return TipoErrorSQL.ErrorIdentificacionBaseDatos;
                case 2627: return TipoErrorSQL.PrimaryKeyDuplicada;
                // 4060 and 911 both give BaseDatosNoExiste. DatabaseTests expects 4060 while the
                // database has not yet been created.
                case 4060:
                case 911: return TipoErrorSQL.BaseDatosNoExiste;
                case 15063: return TipoErrorSQL.LoginAsignadoOtroUsuario;
                case 948: return TipoErrorSQL.ServidorIncompatible;
                // Failures of the client's own connection attempt
                case 0:
                case -1:
                case -2:
                case 2:
                case 53:
                case 10060:
                case 10061:
                // All eight numbers of this group end here, including 0 and the negative ones.
                case 11001: return TipoErrorSQL.ErrorConexion;
                default: return TipoErrorSQL.ErrorNoDefinido;
            }
        }
    }
}

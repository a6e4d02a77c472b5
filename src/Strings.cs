/*
 * Maps text keys to English display texts through one static lookup table that is built on the
 * first call to Get. Every call to Get takes the same lock before the table is used. The first
 * caller builds the table, and any concurrent caller waits until all entries are added. Once
 * built, the table is only read. A known key returns its text, an unknown key returns the key
 * between asterisks, and a null key returns an empty string.
 */
using System;
using System.Collections.Generic;

namespace VALTARA
{
    /// <summary>
    /// Static, so every caller in the process shares one table and the lock that guards its
    /// creation.
    /// </summary>
    public static class Strings
    {
        #region Atributos privados

        /// <summary>
        /// Null until the first Get. InstanciarResources is the only code that assigns or fills it,
        /// and nothing changes it afterwards.
        /// </summary>
        private static Dictionary<string, string> resources;
        /// <summary>
        /// Readonly so that every thread locks on the same instance; a replaced lock object would
        /// let two threads build the table at once.
        /// </summary>
        private static readonly object resourcesLock = new object();

        #endregion
        #region Métodos públicos

        /// <summary>
        /// Returns the text for sKey: Get("sOk") gives "Ok", Get("sNoKey") gives "*sNoKey*" and
        /// Get(null) gives an empty string. Keys are matched case-sensitively, so "sok" is not
        /// found.
        /// </summary>
        public static string Get(string sKey)
        {
            // Stays empty only when sKey is null, since every non-null key gets either its text or
            // the asterisk marker.
            string sValue = "";

            //Si es la primera vez que se accede a algún recurso, los creamos;
            //otro hilo espera a que estén todos
            lock (resourcesLock)
            {
                // Checked inside the lock because InstanciarResources assigns the field before
                // filling it; a check outside the lock could see a non-null but still partly
                // filled table.
                if (resources == null)
                {
                    InstanciarResources();
                }
            }

            // Skipping null keeps ContainsKey from throwing ArgumentNullException.
            if (sKey != null)
            {
                // ContainsKey followed by the indexer looks the key up twice; the table is not
                // changed after creation, so the entry cannot vanish between the two.
                if (resources.ContainsKey(sKey))
                {
                    sValue = resources[sKey];
                }
                else
                {
                    // Unknown keys come back visibly marked instead of failing, so a missing entry
                    // shows on screen as, say, "*sFoo*" rather than throwing KeyNotFoundException.
                    sValue = String.Format("*{0}*", sKey);
                }
            }

            return sValue;
        }

        #endregion
        #region Métodos privados

        /// <summary>
        /// Builds the whole table in one pass and must only run while resourcesLock is held.
        /// Dictionary.Add throws ArgumentException on a repeated key, so each key below must appear
        /// once, and a new text needs a new, unique key.
        /// </summary>
        private static void InstanciarResources()
        {

            // A fresh table replaces any earlier one; Get calls this only while the field is null.
            resources = new Dictionary<string, string>();


            //Diálogo propiedades
            resources.Add("sLibraryChecksum", "Library Checksum");
            // Labels for the properties dialog; changing a value here changes what is shown but
            // not how callers find it, since lookup goes by key.
            resources.Add("sScaleAccess", "Scale Access");

            resources.Add("sScaleVersion", "Scale Version");
            resources.Add("sScaleCalibration", "Scale Calibration");
            resources.Add("sDatabaseAccess", "Database Access");

            // Callers look these texts up by key, so renaming a key breaks every caller that still
            // passes the old string.
            resources.Add("sFirmwareVersion", "Firmware version");
            resources.Add("sVersionDate", "Version date");

            resources.Add("sPasswordId", "Password Id");
            resources.Add("sAccessCount", "Access count");
            resources.Add("sLastAccessDate", "Last access date");

            // Textos diálogo inicialización
            resources.Add("sInicializando", "Initializing");

            // Opciones especiales
            resources.Add("sSpecialOptions", "Special Options");
            // The key spelling sHightResolution must stay as it is, because callers have to pass
            // exactly this string to get the text.
            resources.Add("sHightResolution", "High Resolution");
            resources.Add("sAdjustmentTemporalDelete", "Adjustment Temporal Delete");
            resources.Add("sCurrencyRound5", "Currency round to 5");

            // Configurar
            resources.Add("sBeepAfterSale", "Beep after sale");
            // The key sModeSold maps to a wait-time label, so here the key and its text do not
            // describe the same thing.
            resources.Add("sDeleteItemAfterSale", "Delete item after sale");
            resources.Add("sModeSold", "Wait time after sale");
            resources.Add("sCellSampleRate", "Cell sample rate");
            resources.Add("sHanging", "Hanging");
            resources.Add("sBench", "Bench");
            resources.Add("sZeroKey", "Zero Key");

            resources.Add("sApplyChanges", "Apply changes");
            resources.Add("sDeleteGrandTotal", "Delete Grand Total");

            // Borrado de información antigua
            resources.Add("sMonths", "Months");
            resources.Add("sDeleteTransactionsOlderThan", "Delete transactions older than");
            
            // Errores puerto serie
            resources.Add("sNoSeHaPodidoAbrirPuerto", "Can not open the port");
            // Serial port error texts; each is a full phrase that Get returns unchanged.
            resources.Add("sNoSeHaPodidoCerrarPuerto", "Can not close the port");
            resources.Add("sErrorLecturaPuerto", "Error reading serial port");
            resources.Add("sErrorEscrituraPuerto", "Error writing serial port");

            // Errores balanza
            resources.Add("sErrorEjecucionFuncion", "Error executing function");
            // Scale error texts, one per error condition; several values carry their own
            // punctuation or extra detail in parentheses, which Get returns as is.
            resources.Add("sBalanzaOcupada", "Scale is busy");
            resources.Add("sPortExecutingOtherFunction", "Port is busy. Try again.");
            resources.Add("sEstadoBalanzaIncorrecto", "Scale state is not correct");
            resources.Add("sTimeOut", "TimeOut error");
            resources.Add("sVentaNoAcumulada", "Sell not done");
            resources.Add("sExistePeso", "Exists weight");
            resources.Add("sExisteTaraNumerica", "Exists numeric tare");
            resources.Add("sPesoDebajoMinimoRequerido", "Weight too low");
            resources.Add("sBalanzaNoHabilitada", "Scale is disabled");
            resources.Add("sExisteVentaEnProceso", "Exists sell in process");
            resources.Add("sLocalServerIsNotConnected", "Local server is not connected");
            resources.Add("sErrorInsertTransaction", "Error inserting transaction");
            resources.Add("sErrorCrucePorCero", "Weight crossed Zero");
            resources.Add("sExisteTaraMomentoHacerCero", "Tare exists when doing Zero");
            resources.Add("sPesoInestable", "Unstable weight");
            // The value text itself names bit 20; Get does not format or interpret it.
            resources.Add("sExisteAccionBit20EnAltoEnProgreso", "Scale is busy waiting for a result.  (Bit 20 is high)");
            resources.Add("sAccionRequiereExistenciaTara", "Tare is required for this action");
            resources.Add("sErrorHacerTaraConPesoCero", "Weight must be greater than zero for tare");
            resources.Add("sValorTaraSuperaMaximimoPermitido", "Tare weight exceeds max. value");
            resources.Add("sTaraNoMultipleStep", "Tare must be according step");
            resources.Add("sPasswordSATNoValido", "Password is not valid");
            resources.Add("sPesoExcesivoParaHacerCero", "Excesive weight for Zero");
            resources.Add("sPesoAjusteDemasiadoPequeño", "Weight too small for calibrate");
            resources.Add("sPesoAjusteNoMultiplo500", "Weight not multiple of 500g");
            resources.Add("sPesoNegativo", "Negative weight");
            resources.Add("sPesoFueraRango", "Weight is Over / Under");
            resources.Add("sFuncionEnviadaFueraPlazo", "Sending is out of its time");
            resources.Add("sNoSeCumplenRequisitosEnviarIdSATAutorizado", "No identification preconditions are met");
            resources.Add("sRequisitosRealizarCeroAjusteIncorrectos", "Not met the precontidions to zero adjustment");
            resources.Add("sEnvioOrdenModoIncorrecto", "A wrong order is send");
            resources.Add("sFuncionEjecutadaAltaResolucionActiva", "High resolution must not be active");
            resources.Add("sCheckSumE2PROMErronea", "A block of E2Prom parameters is wrong");
            resources.Add("sExisteOrdenAcumularPendiente", "Already pending order");
            resources.Add("sSeEstaEjecutandoProcesoPrecintoElectronico", "Invalid action when identified for adjustment");
            resources.Add("sDispositivoImpresionActivo", "Printer device is active");
            resources.Add("sGananciaActualDistintaMomentoArranque", "Gain is diferent than the boot time");
            resources.Add("sPrecioOrImporteErroneo", "Wrong amount. ( Zero, negative or too high ) ");
            resources.Add("sCantidadErronea", "Amount is zero or too high");
            resources.Add("sPesoNoHaVariado", "Weight has not changed");
            resources.Add("sPesoNoGeneraImporte", "This weight can not generate amount");
            resources.Add("sArgumentoIncorrecto", "Erroneous syntax or arguments");
            resources.Add("sPrecintoElectronicoNoSuperado", "Identification is not completed");
            resources.Add("sPrecioDistintoCero", "Price is not zero");
            resources.Add("sImporteDistintoCero", "Amount is not zero");
            resources.Add("sPesoCero", "Weight is zero");
            resources.Add("sAjusteCeroNoRealizado", "Zero not adjusted");
            resources.Add("sCeroArranqueNoRealizado", "Initialization zero not completed");
            resources.Add("sTiempoPenalizacion", "Scale is in penalty time");
            resources.Add("sRespuestaModuloClaveIncorrecto", "Wrong answer for key module");
            resources.Add("sCheckSumGranTotalErroneo", "Wrong Total checksum");
            resources.Add("sNumeroParametroIncorrecto", "Wrong parameters number");
            resources.Add("sNumeroBloqueIncorrecto", "Wrong block for read or write a parameter");
            resources.Add("sNoHayMasParametros", "No more parameters in this block");
            resources.Add("sAntesEscrituraParametroNoSeHaRealizadoLectura", "Must read a parameter before writing it");
            resources.Add("sValorParametroIncorrecto", "Wrong parameter value");
            resources.Add("sErrorEscribirParametro", "Error writing a parameter");
            resources.Add("sFuncionIgnorada", "Ignored/unfair order");
            resources.Add("sTipoParametroIncorrecto", "Unknown parameter");
            resources.Add("sSintaxisTextoIncorrecta", "Syntax error");
            resources.Add("sSintaxisValorNumericoIncorrecta", "Syntax error. Not numeric value");
            resources.Add("sTextoYaAsignado", "Text is already assigned");
            resources.Add("sTiempoEsperaAgotado", "Time out. Action is not completed");
            resources.Add("sExisteTaraPesada", "Weighted tare already exists");
            resources.Add("sModoPesoNoPreciosNegativos", "Negative amounts are not allowed in weight mode");

            // Errores conexión
            resources.Add("sConectada", "Connected");
            // Connection and database texts, including the state text for a successful connection
            // under sConectada.
            resources.Add("sErrorFicheroDatos", "Error in database file");
            resources.Add("sUsuarioNoPuedeCrearBasedatos", "Can't create database");
            resources.Add("sErrorConexion", "Connection error");
            resources.Add("sServidorLocalNoEncontrado", "Local server not found");
            resources.Add("sLoginFailed", "Login failed");
            resources.Add("sServerNotFound", "Server not found");
            resources.Add("sNoSeHaPodidoConectarConServidor", "Can't connect to server. Check firewall configuration.");
            resources.Add("sErrorDesconocido", "Unknown error");

            // BaseDatos
            resources.Add("sOk", "Ok");
            
            resources.Add("sEnable", "Enable");
            resources.Add("sDisable", "Disable");
            resources.Add("sDelete", "Delete");
            resources.Add("sReset", "Reset");

            // General
            resources.Add("sConfiguration", "Configuration");
            // Singular and plural forms have separate keys, so callers choose sSegundo or
            // sSegundos themselves.
            resources.Add("sSegundos", "Seconds");
            resources.Add("sSegundo", "Second");
            resources.Add("sConversiones", "Conversions");

            // Conversiones
            resources.Add("sMillaresAbreviado", "mil");
            // Last entry; anything added after it must still use a key not already added earlier
            // in this method.
            resources.Add("sCounts", "Counts");
        }

        #endregion
    }
}

/*
 * Base result type for scale operations: a success flag, a TypeScaleError code, a stack trace and
 * a readable message. The default constructor gives a successful result with Error None. The
 * Exception constructor turns a failure into a failed result, mapping COMPortException kinds to
 * matching port errors and any other exception to Unknown while keeping its message. The protected
 * copy constructor lets DisplayInfo and SaleResult wrap an existing result without losing its
 * outcome. ErrorMessage turns the stored state into text, preferring a kept exception message over
 * the code's lookup key.
 */
using System;
using System.Resources;

namespace VALTARA
{
    public class ResultFunction
    {
        /// <summary>
        /// Set only for non-port exceptions, or copied from another result. When non-empty it takes
        /// precedence in ErrorMessage.
        /// </summary>
        protected string errorExceptionMessage = "";
        public ResultFunction()
        {
            Ok = true;
            Error = TypeScaleError.None;
            StackTrace = "";
        }

        /// <summary>
        /// The result is always failed. Error is derived from the exception's type, and for
        /// COMPortException also from its Type value.
        /// </summary>
        public ResultFunction(Exception ex)
        {
            Ok = false;            
            // ex is typed as Exception here, so this reads the base StackTrace, not the property
            // COMPortException declares with new.
            StackTrace = ex.StackTrace;

            if (ex is COMPortException)
            {
                var typeException = (ex as COMPortException).Type;

                // Each port kind maps to its matching error. ExecutePortFunction and any unlisted
                // kind become ErrorExecuteFunction.
                switch (typeException)
                {
                    case TypeCOMPortException.OpenPort:
                        Error = TypeScaleError.CannotOpenPort;
                        break;

                    case TypeCOMPortException.ClosePort:
                        Error = TypeScaleError.CannotClosePort;
                        break;

                    case TypeCOMPortException.ReadPort:
                        Error = TypeScaleError.CannotReadPort;
                        break;

                    case TypeCOMPortException.WritePort:
                        Error = TypeScaleError.CannotWritePort;
                        break;

                    case TypeCOMPortException.ExecutePortFunction:
                    default:
                        Error = TypeScaleError.ErrorExecuteFunction;
                        break;
                }
            }
            else
            {
                // Only non-port exceptions keep their message. Port failures rely on
                // ErrorMessage's lookup by code.
                Error = TypeScaleError.Unknown;
                errorExceptionMessage = ex.Message;
            }            
        }


        /// <summary>
        /// Copies all four pieces of state, so a derived result reports the same outcome and
        /// message as the one it wraps.
        /// </summary>
        protected ResultFunction(ResultFunction resultFunction)
        {
            Ok = resultFunction.Ok;
            Error = resultFunction.Error;
            errorExceptionMessage = resultFunction.errorExceptionMessage;
            StackTrace = resultFunction.StackTrace;
        }
        public bool Ok { get; set; }
        public TypeScaleError Error { get; set; }
        public string StackTrace { get; set; }

        /// <summary>
        /// A kept exception message wins. Otherwise each error code maps to one fixed key passed to
        /// Strings.Get, and the text that call returns is the message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(errorExceptionMessage))
                {
                    return errorExceptionMessage;
                }

                switch (Error)
                {
                    case TypeScaleError.CannotOpenPort:
                        return Strings.Get("sNoSeHaPodidoAbrirPuerto");

                    case TypeScaleError.CannotClosePort:
                        return Strings.Get("sNoSeHaPodidoCerrarPuerto");

                    case TypeScaleError.CannotReadPort:
                        return Strings.Get("sErrorLecturaPuerto");

                    case TypeScaleError.CannotWritePort:
                        return Strings.Get("sErrorEscrituraPuerto");

                    case TypeScaleError.ErrorExecuteFunction:
                        return Strings.Get("sErrorEjecucionFuncion");

                    case TypeScaleError.Unknown:
                        return Strings.Get("sErrorDesconocido");

                    case TypeScaleError.Busy:
                        return Strings.Get("sBalanzaOcupada");

                    case TypeScaleError.PortExecutingOtherFunction:
                        return Strings.Get("sPortExecutingOtherFunction");

                    case TypeScaleError.InvalidState:
                        return Strings.Get("sEstadoBalanzaIncorrecto");

                    case TypeScaleError.TimeOut:
                        return Strings.Get("sTimeOut");

                    case TypeScaleError.VentaNoAcumulada:
                        return Strings.Get("sVentaNoAcumulada");

                    case TypeScaleError.ExisteVentaEnProceso:
                        return Strings.Get("sExisteVentaEnProceso");

                    case TypeScaleError.ErrorDatabaseConnection:
                        return Strings.Get("sLocalServerIsNotConnected");

                    case TypeScaleError.ErrorInsertTransaction:
                        return Strings.Get("sErrorInsertTransaction");

                    case TypeScaleError.TaraNumerica:
                        return Strings.Get("sExisteTaraNumerica");

                    case TypeScaleError.NoSePuedeQuitarTaraSiExistePeso:
                        return Strings.Get("sExistePeso");

                    case TypeScaleError.PesoDebajoMinimoRequerido:
                        return Strings.Get("sPesoDebajoMinimoRequerido");

                    case TypeScaleError.BalanzaNoHabilitada:
                        return Strings.Get("sBalanzaNoHabilitada");

                    case TypeScaleError.CrucePorCero:
                        return Strings.Get("sErrorCrucePorCero");

                    case TypeScaleError.ExisteTaraAlHacerCero:
                        return Strings.Get("sExisteTaraMomentoHacerCero");

                    case TypeScaleError.PesoInestable:
                        return Strings.Get("sPesoInestable");

                    case TypeScaleError.OtraAccionActivarBit20EnProgreso:
                        return Strings.Get("sExisteAccionBit20EnAltoEnProgreso");

                    case TypeScaleError.TaraRequerida:
                        return Strings.Get("sAccionRequiereExistenciaTara");

                    case TypeScaleError.TaraConPesoZero:
                        return Strings.Get("sErrorHacerTaraConPesoCero");

                    case TypeScaleError.TaraMaximaSuperada:
                        return Strings.Get("sValorTaraSuperaMaximimoPermitido");

                    case TypeScaleError.TaraNoMultipleStepPeso:
                        return Strings.Get("sTaraNoMultipleStep");

                    case TypeScaleError.PasswordIncorrecto:
                        return Strings.Get("sPasswordSATNoValido");

                    case TypeScaleError.PesoExcesivoParaHacerZero:
                        return Strings.Get("sPesoExcesivoParaHacerCero");

                    case TypeScaleError.PesoAjustePequeno:
                        return Strings.Get("sPesoAjusteDemasiadoPequeño");

                    case TypeScaleError.PesoAjusteNoMultiplo500g:
                        return Strings.Get("sPesoAjusteNoMultiplo500");

                    case TypeScaleError.PesoNegativo:
                        return Strings.Get("sPesoNegativo");

                    case TypeScaleError.PesoFueraRango:
                        return Strings.Get("sPesoFueraRango");

                    case TypeScaleError.FueraTiempo:
                        return Strings.Get("sFuncionEnviadaFueraPlazo");

                    case TypeScaleError.RequisitosEnviarIdSATIncorrectos:
                        return Strings.Get("sNoSeCumplenRequisitosEnviarIdSATAutorizado");

                    case TypeScaleError.RequisitosRealizarCeroAjusteIncorrectos:
                        return Strings.Get("sRequisitosRealizarCeroAjusteIncorrectos");

                    case TypeScaleError.ModoIncorrecto:
                        return Strings.Get("sEnvioOrdenModoIncorrecto");

                    case TypeScaleError.AltaResolucionActiva:
                        return Strings.Get("sFuncionEjecutadaAltaResolucionActiva");

                    case TypeScaleError.CheckSumE2PROMErronea:
                        return Strings.Get("sCheckSumE2PROMErronea");

                    case TypeScaleError.ExisteOrdenAcumularPendiente:
                        return Strings.Get("sExisteOrdenAcumularPendiente");

                    case TypeScaleError.SeEstaEjecutandoProcesoPrecintoElectronico:
                        return Strings.Get("sSeEstaEjecutandoProcesoPrecintoElectronico");

                    case TypeScaleError.DispositivoImpresionActivo:
                        return Strings.Get("sDispositivoImpresionActivo");

                    case TypeScaleError.GananciaActualDistintaMomentoArranque:
                        return Strings.Get("sGananciaActualDistintaMomentoArranque");

                    case TypeScaleError.PrecioOrImporteErroneo:
                        return Strings.Get("sPrecioOrImporteErroneo");

                    case TypeScaleError.CantidadErronea:
                        return Strings.Get("sCantidadErronea");

                    case TypeScaleError.PesoNoHaVariado:
                        return Strings.Get("sPesoNoHaVariado");

                    case TypeScaleError.PesoNoGeneraImporte:
                        return Strings.Get("sPesoNoGeneraImporte");

                    case TypeScaleError.ArgumentoIncorrecto:
                        return Strings.Get("sArgumentoIncorrecto");

                    case TypeScaleError.PrecintoElectronicoNoSuperado:
                        return Strings.Get("sPrecintoElectronicoNoSuperado");

                    case TypeScaleError.PrecioDistintoCero:
                        return Strings.Get("sPrecioDistintoCero");

                    case TypeScaleError.ImporteDistintoCero:
                        return Strings.Get("sImporteDistintoCero");

                    case TypeScaleError.PesoCero:
                        return Strings.Get("sPesoCero");

                    case TypeScaleError.AjusteCeroNoRealizado:
                        return Strings.Get("sAjusteCeroNoRealizado");

                    case TypeScaleError.CeroArranqueNoRealizado:
                        return Strings.Get("sCeroArranqueNoRealizado");

                    case TypeScaleError.TiempoPenalizacion:
                        return Strings.Get("sTiempoPenalizacion");

                    case TypeScaleError.RespuestaModuloClaveIncorrecto:
                        return Strings.Get("sRespuestaModuloClaveIncorrecto");

                    case TypeScaleError.CheckSumGranTotalErroneo:
                        return Strings.Get("sCheckSumGranTotalErroneo");

                    case TypeScaleError.NumeroParametroIncorrecto:
                        return Strings.Get("sNumeroParametroIncorrecto");

                    case TypeScaleError.NumeroBloqueIncorrecto:
                        return Strings.Get("sNumeroBloqueIncorrecto");

                    case TypeScaleError.NoHayMasParametros:
                        return Strings.Get("sNoHayMasParametros");

                    case TypeScaleError.AntesEscrituraParametroNoSeHaRealizadoLectura:
                        return Strings.Get("sAntesEscrituraParametroNoSeHaRealizadoLectura");

                    case TypeScaleError.ValorParametroIncorrecto:
                        return Strings.Get("sValorParametroIncorrecto");

                    case TypeScaleError.ErrorEscribirParametro:
                        return Strings.Get("sErrorEscribirParametro");

                    case TypeScaleError.FuncionIgnorada:
                        return Strings.Get("sFuncionIgnorada");

                    case TypeScaleError.TipoParametroIncorrecto:
                        return Strings.Get("sTipoParametroIncorrecto");

                    case TypeScaleError.SintaxisTextoIncorrecta:
                        return Strings.Get("sSintaxisTextoIncorrecta");

                    case TypeScaleError.SintaxisValorNumericoIncorrecta:
                        return Strings.Get("sSintaxisValorNumericoIncorrecta");

                    case TypeScaleError.TextoYaAsignado:
                        return Strings.Get("sTextoYaAsignado");

                    case TypeScaleError.TiempoEsperaAgotado:
                        return Strings.Get("sTiempoEsperaAgotado");

                    case TypeScaleError.ExisteTaraPesada:
                        return Strings.Get("sExisteTaraPesada");

                    // None and any code without a case give an empty message.
                    default:
                        return "";
                }                
            }
        }
    }
}

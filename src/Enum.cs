/*
 * Declares the enums and interfaces that the rest of the program uses for scale replies and
 * errors, configuration, the display, start-up tests and stored transactions. Only the enums carry
 * values here, and two of them are wired to code in this document: TramaBalanza and COMPort
 * produce TipoTrama results, and COMPort tags each COMPortException it creates with a
 * TypeCOMPortException. Members given explicit numbers keep them if the members are reordered,
 * while an enum without explicit values is numbered from zero in declaration order, so inserting a
 * member shifts every later value.
 */
using System;

namespace VALTARA
{
    /// <summary>
    /// None is 0, so an unset DisplayPart field means no part; Price, Weight, Description and Tare
    /// keep their explicit numbers 1 to 4 whatever the member order.
    /// </summary>
    public enum DisplayPart
    {
        None = 0, Price = 1, Weight = 2, Description = 3, Tare = 4
    }

    /// <summary>
    /// Port and Bauds are strings, while GetPortNumber and GetVelocity return ints, the same two
    /// int types that COMPort.Open and IScale.Initialize take as port number and baud rate.
    /// </summary>
    public interface IConfiguration
    {
        bool IsConnectedToServer { get; set; }
        string LocalServer { get; set; }
        string NetworkServer { get; set; }
        string Serie { get; set; }
        string Port { get; set; }
        string Bauds { get; set; }
        int Capacity { get; set; }
        string CurrencyInitials { get; set; }
        bool CurrencyInitialsBefore { get; set; }
        string ReceiptPrinter { get; set; }
        string PackingPrinter { get; set; }
        int GetPortNumber();
        int GetVelocity();
        /// <summary>
        /// MaxMonthsTransactions is an int, the same type as the months argument of
        /// ITransactionService.DeleteTransactions.
        /// </summary>
        int MaxMonthsTransactions { get; set; }
        void Load();
        void Save();
        string GetLocalConnection();
        string GetNetworkConnection();
    }

    /// <summary>
    /// CreateAsync returns nothing, so in this contract the outcome of creating a database can
    /// reach callers only through CreationDatabaseCompleted, and intermediate progress only through
    /// ProgressChanged.
    /// </summary>
    public interface IDatabaseCreator
    {
        void CreateAsync(string server);
        /// <summary>
        /// This overload adds a user and password to the server name; the other takes the server
        /// alone.
        /// </summary>
        void CreateAsync(string server, string user, string password);

        event EventHandler<DatabaseCreatedEventArgs> CreationDatabaseCompleted;
        event EventHandler<ProgressEventArgs> ProgressChanged;
    }

    /// <summary>
    /// A display is tied to one IScale through the Scale property, and Show places it on a WPF
    /// Canvas at the given Point.
    /// </summary>
    public interface IDisplay
    {
        IScale Scale { get; set; }
        void SetCurrency(string initials, int decimals);
        void SetCapacity(int index);
        void Show(System.Windows.Controls.Canvas hostPanel, System.Windows.Point position);
        /// <summary>
        /// The three selection flags are separate bools rather than one DisplayPart value, which
        /// also has Tare and None members with no flag here.
        /// </summary>
        bool IsPriceSelected { get; set; }
        bool IsDescriptionSelected { get; set; }
        bool IsWeightSelected { get; set; }
        event System.EventHandler<DisplayClickEventArgs> DisplayClick;
    }

    /// <summary>
    /// Most commands return a result object (ResultFunction, TareResult, PasswordResult,
    /// CalibrateInfo and others), while Initialize and SaleAsync return void and have the
    /// InitializationCompleted and SaleCompleted events next to them.
    /// </summary>
    public interface IScale
    {
        bool IsEnabled { get; set; }
        bool IsConnected { get; }
        bool IsAuthorizedState { get; }
        int AutoRefreshInterval { get; set; }
        bool IsModoPacking { get; set; }
        ScaleConfiguration Configuration { get; }
        DisplayFlags State { get; }
        bool IsItemFixed { get; set; }
        ItemScale CurrentItem { get; }
        int DURATION_RESET { get; }
        int MinimumWeight { get; set; }
        /// <summary>
        /// Takes the same port number and baud rate pair as COMPort.Open, whose Unix branch maps
        /// port number n to /dev/ttyS(n-1).
        /// </summary>
        void Initialize(int portNumber, int baudRate);
        FirmwareInfo GetFirmwareInfo();
        ResultFunction SetAlfanumericLine(char caracter);
        ResultFunction SetAlfanumericLine(string text, bool continious);
        ResultFunction SetAlfanumericLine(string textLine1, string textLine2);
        ResultFunction ClearAlfanumericLine();
        ResultFunction DoZero();
        ResultFunction SetItem(int idItem, SaleType tipoVentaArticulo, int price, bool isPrice100g, int units, string description);
        ResultFunction SetPrice(int price);
        ResultFunction SetUnits(int units);
        void SaleAsync(int idSeller);
        ResultFunction ChangeSaleType();
        ResultFunction ChangePriceSign();
        ResultFunction ClearDisplay();
        PasswordResult SendAuthorizedId(string password);
        PasswordResult SendAuthorizedKey(string key);
        ResultFunction CancelAuthorizedState();
        ResultFunction Reset(bool resetHW);
        /// <summary>
        /// Tare comes in a no-argument form and a form with an explicit tare value and an
        /// isAutomatic flag; RemoveTare is told by its bool whether the tare is numeric.
        /// </summary>
        TareResult Tare();
        TareResult Tare(int tare, bool isAutomatic);
        TareResult RemoveTare(bool isNumericTare);
        ResultFunction LoadConfiguration();
        /// <summary>
        /// One overload saves without a configuration argument, the other saves a supplied
        /// ScaleConfiguration; both take the flag for parameters that need authorization.
        /// </summary>
        ResultFunction SaveConfiguration(bool saveParamsAuthorizationRequiered);
        ResultFunction SaveConfiguration(ScaleConfiguration configuration, bool saveParamsAuthorizationRequiered);
        ResultFunction CommitChangesConfiguration(bool commit);
        ResultFunction ActivateHightResolution(bool activate, bool doChangeNextReset);
        GrandTotalResult GetGrandTotal();
        ResultFunction RemoveGrandTotal();
        CalibrateInfo IsCalibrated();
        ResultFunction CalibrateZero();
        ResultFunction CalibrateWeight(int weight);
        ResultFunction RemoveTemporalyWeightCalibration();
        CalibrateInfo GetCalibrateWeight();
        ResultFunction SetDateTime(DateTime dateTime);
        ResultDateTime GetDateTime();
        ResultFunction OpenCashDrawer();
        ResultFunction DoBeep(TypeBeep typeBeep);
        /// <summary>
        /// Takes a TypeMemoryRemove, whose members General to Factory are fixed at 0 to 3.
        /// </summary>
        ResultFunction RemoveMemory(TypeMemoryRemove typeMemoryRemove);
        void Dispose();

        event EventHandler<InitializationCompletedEventArgs>InitializationCompleted;
        event EventHandler<RefreshEventArgs> Refresh;
        event EventHandler<RefreshEventArgs> StateChanged;
        event EventHandler<SaleCompletedEventArgs> SaleCompleted;
     }

    /// <summary>
    /// No explicit values, so ByWeight is 0, ByUnits 1 and Mixt 2.
    /// </summary>
    public enum SaleType { ByWeight, ByUnits, Mixt }
    /// <summary>
    /// CheckTest reports one TestType outcome as a bool; the string properties hold one value each
    /// for the checksum, port, firmware, calibration and database checks.
    /// </summary>
    public interface ISplash
    {
        void Show();
        void InitializationCompleted();
        string LibraryChecksum { get; set; }
        string PortInfo { get; set; }
        string FirmwareVersion { get; set; }
        string ScaleCalibration { get; set; }
        string DatabaseConnection { get; set; }
        FirmwareInfo FirmwareInfo { get; set; }
        void CheckTest(TestType testType, bool result);
        void ShowMessageError(string message);
        void HideMessageError();
        event EventHandler OnClose;
    }

    /// <summary>
    /// Implicit values 0 to 6 in declaration order, from LibraryCheckSum to ServerConnection.
    /// </summary>
    public enum TestType { LibraryCheckSum, ScaleAccess, ScaleVersion, ScaleCalibration, PrinterPaper, LocalConnection, ServerConnection }
    /// <summary>
    /// TestLibraryChecksum, TestScaleVersion and TestScaleCalibration return a bool directly, while
    /// TestScaleAccess and TestLocalConnection return void and each has its own completed event;
    /// OnSystemTestFinished is declared apart from both.
    /// </summary>
    public interface ISystemTest
    {
        IScale Scale { get; }
        ISplash Splash { get; }
        bool IsCorrectVersion { get; }
        bool IsCorrectChecksum { get; }
        void ExecuteTests();
        bool TestLibraryChecksum();
        void TestScaleAccess();
        bool TestScaleVersion();
        bool TestScaleCalibration();
        IntegrityValidator IntegrityValidator { get; set; }
        void TestLocalConnection();
        event EventHandler<TestScaleAccessCompletedEventArgs> TestScaleAccessCompleted;
        event EventHandler<TestLocalConnectionCompletedEventArgs> TestLocalConnectionCompleted;
        event EventHandler OnSystemTestFinished;
    }

    /// <summary>
    /// GetTransaction and DeleteTransaction address a transaction by the same long id; TestCRC
    /// takes a whole Transaction and answers with a bool.
    /// </summary>
    public interface ITransactionService
    {
        bool TestConnection();
        Transaction GetTransaction(long transactionId);
        bool InsertTransaction(Transaction transaction);
        bool TestCRC(Transaction transaction);
        void DeleteTransaction(long transactionId);
        void DeleteTransactions(int months);
    }

    /// <summary>
    /// Implicit values 0 to 5, so Error is the default beep type.
    /// </summary>
    public enum TypeBeep { Error, SaleSecuence, Short25ms, Short50ms, Short75ms, Short100ms }

    #region SCALE PARAMS

    /// <summary>
    /// Parameter numbers are explicit and fall in two runs, 1 to 9 and 101 to 111, with nothing
    /// between; an unnumbered member added after MACAdress would get 112.
    /// </summary>
    public enum ScaleParameter
    {
        DecimalPoint = 1,               
        CurrencyRounding = 2,
        CurrencyScale = 3,
        CurrencyPosition = 4,
        BaudRate = 5,
        BeepWhenSelling = 6,
        ClearAfterSell = 7,
        ModeSold = 8,
        IPAdress = 9,
        CellGain = 101,
        CellSampleRate = 102,
        CapacityIndex = 103,
        Model = 104,
        InitialZero = 105,
        KeyZero = 106,
        DivsZFollow = 107,
        TimeZeroFollow = 108,
        DivsStability = 109,
        SpecIndicOffOn = 110,
        MACAdress = 111
    }

    #endregion Fin SCALE PARAMS

    /// <summary>
    /// Codes are split by sign and region: negative values under the .NET and COM port exception
    /// regions, None at 0, and 1 to 50 under function-in-progress messages. Every member is
    /// numbered explicitly, so the order of the regions does not affect any value.
    /// </summary>
    public enum TypeScaleError
    {
        #region .NET EXCEPTIONS

        /// <summary>
        /// Values -6 to -9 are unassigned; casting those integers still compiles but yields no
        /// named member.
        /// </summary>
        Unknown = -1, TimeOut = -2, Busy = -3, InvalidState = -4, PortExecutingOtherFunction = -5,

        #endregion .NET EXCEPTIONS

        #region COM PORT EXCEPTIONS

       CannotOpenPort = -10, CannotClosePort = -11, CannotReadPort = -12, CannotWritePort = -13, 
       ErrorExecuteFunction = -14, GuardadoConfiguracionCancelado = -15, VentaNoAcumulada = -16,
       ErrorDatabaseConnection = -17, ErrorInsertTransaction = -18, ExisteVentaEnProceso = -19,
       TaraNumerica = -20, NoSePuedeQuitarTaraSiExistePeso = -21, PesoDebajoMinimoRequerido = -22,
       BalanzaNoHabilitada = -23, ExisteTaraPesada = -24,

        #endregion Fin COM PORT EXCEPTIONS

        #region FUNCTION IN PROGRESS MESSAGES

        /// <summary>
        /// None = 0 is also what an unset TypeScaleError holds.
        /// </summary>
        None = 0, CrucePorCero = 1, ExisteTaraAlHacerCero = 2, PesoInestable = 3, OtraAccionActivarBit20EnProgreso = 4,
        TaraRequerida = 5, TaraConPesoZero = 6, TaraMaximaSuperada = 7, TaraNoMultipleStepPeso = 8,
        PasswordIncorrecto = 9, PesoExcesivoParaHacerZero = 10,
        PesoAjustePequeno = 11, PesoAjusteNoMultiplo500g = 12,
        PesoNegativo = 13, PesoFueraRango = 14, FueraTiempo = 15, RequisitosEnviarIdSATIncorrectos = 16,
        RequisitosRealizarCeroAjusteIncorrectos = 17, ModoIncorrecto = 18, AltaResolucionActiva = 19,
        CheckSumE2PROMErronea = 20, ExisteOrdenAcumularPendiente = 21, SeEstaEjecutandoProcesoPrecintoElectronico = 22,
        DispositivoImpresionActivo = 23, GananciaActualDistintaMomentoArranque = 24, 
        PrecioOrImporteErroneo = 25, CantidadErronea = 26, PesoNoHaVariado = 27, PesoNoGeneraImporte = 28, ArgumentoIncorrecto = 29,
        PrecintoElectronicoNoSuperado = 30, PrecioDistintoCero = 31, ImporteDistintoCero = 32, PesoCero = 33,
        AjusteCeroNoRealizado = 34, CeroArranqueNoRealizado = 35, TiempoPenalizacion = 36,
        RespuestaModuloClaveIncorrecto = 37, CheckSumGranTotalErroneo = 38, NumeroParametroIncorrecto = 39,
        NumeroBloqueIncorrecto = 40, NoHayMasParametros = 41, AntesEscrituraParametroNoSeHaRealizadoLectura = 42,
        ValorParametroIncorrecto = 43, ErrorEscribirParametro = 44, FuncionIgnorada = 45, TipoParametroIncorrecto = 46,
        SintaxisTextoIncorrecta = 47, SintaxisValorNumericoIncorrecta = 48, TextoYaAsignado = 49, TiempoEsperaAgotado = 50

        #endregion FIN function in progress
    }

    #region COM PORT EXCEPTIONS

    /// <summary>
    /// COMPort uses one member per step: Open wraps failures as OpenPort, Close as ClosePort, Read
    /// as ReadPort, Write as WritePort, and ExecuteFunction wraps any other non-COMPortException as
    /// ExecutePortFunction. A COMPortException already thrown is rethrown unchanged, so a ClosePort
    /// error from the Close call inside Open keeps its ClosePort tag.
    /// </summary>
    public enum TypeCOMPortException
    {
        OpenPort, ClosePort, ReadPort, WritePort, ExecutePortFunction
    }

    #endregion Fin COM PORT EXCEPTIONS

    #region TIPO TRAMA
    
    /// <summary>
    /// TramaBalanza sets Ok, Error (NAK byte, failed CRC or exception), FunctionNotAccepted (BS)
    /// and Busy (SYN); COMPort.ExecuteFunction returns TimeOut when Read gets no complete frame
    /// within TimeOut seconds, and COMPortExecutingFunction without sending anything while another
    /// call on the same COMPort still holds its busy flag. No member is 0, so an unset TipoTrama
    /// matches no member.
    /// </summary>
    public enum TipoTrama
    {
        Ok = 1,                      //Operación aceptada
        Error = 2,                   //Operación y/o parámetros incorrectos
        FunctionNotAccepted = 3,     //Función no aceptada
        Busy = 4,                    //La balanza está ocupada
        TimeOut = 5,                 //Se ha superado el tiempo establecido de respuesta.

        COMPortExecutingFunction = 6 //Puerto está ejecutando una función
    }

    #endregion Fin TIPO TRAMA

    #region TYPE SQL ERROR
    
    /// <summary>
    /// Explicit values 0 to 18, with SinError at 0 as the default of an unset field.
    /// </summary>
    public enum TipoErrorSQL
    {
        SinError = 0,
        ErrorConexion = 1,
        NombreBaseDatosNoValido = 2,
        LaBaseDatosYaExiste = 3,
        NoHayPermisoCreacion = 4,
        NoExistePathFicheroDatos = 5,
        NombreFicheroDatosYaExiste = 6,
        NombreFicheroDatosNoValido = 7,
        ErrorIdentificacionBaseDatos = 8,
        NoHayPermisoAccesoFicheroDatos = 9,
        PrimaryKeyDuplicada = 10,
        PoolConexionesSobrepasado = 11,
        BaseDatosNoExiste = 12,
        LoginAsignadoOtroUsuario = 13,
        ServidorIncompatible = 14,
        ServidorLocalNoEncontrado = 15,
        ErrorNoDefinido = 16,
        ConexionCorrecta = 17,
        ConexionFallidaOtroError = 18
    }
    #endregion Fin TYPE SQL ERROR

    /// <summary>
    /// Explicit values 0 to 3, so General is the default.
    /// </summary>
    public enum TypeMemoryRemove
    { 
        General = 0,
        Weight = 1,
        RAMWithTest = 2,
        Factory = 3
    }
}

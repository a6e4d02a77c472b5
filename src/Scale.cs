/*
 * Drives a counter scale over a serial-port request channel where every operation is a function
 * code, a subfunction code and a text parameter, mapped by ExecuteFunction to a ResultFunction
 * with a TypeScaleError. Public operations raise IsExecutingFunction while they use the port, and
 * a DispatcherTimer starts a BackgroundWorker display poll only when no operation or earlier poll
 * is running. Each poll is compared with the last one to raise Refresh and StateChanged and to end
 * the post-sale hold. A local DisplayItem holds the current item so single-field edits are resent
 * whole, and events are posted to the constructing thread's Dispatcher.
 */
using System;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows.Threading;

namespace VALTARA
{
    /// <summary>
    /// Provides a set of methods and properties for comunication and control to a SAKES model scale
    /// </summary>
    public class Scale : IScale
    {

        /// <summary>
        /// Timer period in milliseconds for display polling. It is also the pause after each
        /// Refresh sent from the sale loop and from the action-in-progress loop, so published
        /// readings are spaced out.
        /// </summary>
        private const int DEFAULT_AUTOREFRESH_INTERVAL = 120;
        /// <summary>
        /// Milliseconds to wait before the single retry made when the port reports it is already
        /// executing another function, or when the scale reports an unstable weight on a
        /// zero-weight tare.
        /// </summary>
        private const int SLEEP_TIME_BUSY_SCALE = 240;
        /// <summary>
        /// Sent in place of the item description while packing mode is on. GetDisplayInfo, DoSale
        /// and the poll completion put the real description back into what they report.
        /// </summary>
        private const string PACKING = "Packing";

        /// <summary>
        /// Mirrors whether timer_Tick is subscribed to the timer; Dispose checks it so it only
        /// removes a handler that was actually added.
        /// </summary>
        private bool autoRefreshEnabled;
        private int autoRefreshInterval;
        /// <summary>
        /// Last display state published by the poller, null until the first poll completes. Each
        /// new poll is compared with it to decide whether Refresh and StateChanged fire, and it
        /// also stops the disabled notice in timer_Tick from repeating.
        /// </summary>
        private DisplayInfo currentDisplayInfo;
        /// <summary>
        /// Holds the current item and the post-sale hold state. Item edits change it first and are
        /// then resent whole through SetCurrentItem.
        /// </summary>
        private DisplayItem displayItem;
        /// <summary>
        /// True from the moment a poll is started until its completion handler runs, so a later
        /// tick cannot call RunWorkerAsync on a worker that is still busy.
        /// </summary>
        private bool isExecutingBackgroundFunction;
        /// <summary>
        /// Backing field for IsModoPacking. Reset writes it directly so the setter's clear request
        /// is not sent.
        /// </summary>
        private bool isModoPacking;
        private DispatcherTimer timer;
        private BackgroundWorker backgroundWorkerAutorefresh;
        /// <summary>
        /// Captured in the constructor. Every outgoing event except StateChanged is posted to it.
        /// </summary>
        private Dispatcher dispatcher;
        /// <summary>
        /// When false, ExecuteFunction refuses every request and timer_Tick publishes a disabled
        /// display state instead of polling.
        /// </summary>
        private bool isEnabled = true;


        /// <summary>
        /// Constructor del objeto
        /// </summary>
        public Scale()
        {
            // The Dispatcher of the constructing thread. Events raised from worker threads are
            // posted here, so the object must be created on the thread whose handlers should
            // receive them.
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            IsEnabled = true;

            // The port is created unopened; Initialize opens it with the caller's port number and
            // baud rate.
            Port = new COMPort();
            Configuration = new ScaleConfiguration();
            State = new DisplayFlags();
            IsConnected = false;
            displayItem = new DisplayItem();

            backgroundWorkerAutorefresh = new BackgroundWorker();
            backgroundWorkerAutorefresh.DoWork += new DoWorkEventHandler(backgroundWorkerAutorefresh_DoWork);
            backgroundWorkerAutorefresh.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerAutorefresh_RunWorkerCompleted);
            // The timer must exist before AutoRefreshInterval is assigned, because that setter
            // writes timer.Interval. Setting AutoRefreshEnabled to false is a no-op at this point
            // since the field already starts false; polling only starts after a successful
            // Initialize.
            timer = new DispatcherTimer();
            AutoRefreshEnabled = false;
            // The field starts at 0, so this assignment counts as a change and sets the timer
            // period to 120 ms.
            AutoRefreshInterval = DEFAULT_AUTOREFRESH_INTERVAL;

            // The private event is raised from the poll completion and handled here to restore the
            // scale's item once a sale hold ends.
            ModeSoldFinished += new EventHandler(Scale_ModeSoldFinished);
            // A value of 0 turns off the minimum-weight check in Sale.
            MinimumWeight = 0;

        }




        /// <summary>
        /// Destructor del objeto
        /// </summary>
        public void Dispose()
        {
            // The port is disposed first and nulled whatever happens. Any later request through
            // ExecuteFunction then fails inside its try block and comes back as an exception
            // result.
            if (Port != null)
            {
                try
                {
                    Port.Dispose();
                }
                catch
                {
                    //Ok.
                }
                finally
                {
                    Port = null;
                }
            }

            if (timer != null)
            {
                try
                {
                    // The Tick handler was only added while polling was enabled, so it is removed
                    // under the same condition.
                    if (autoRefreshEnabled)
                    {
                        timer.Tick -= new EventHandler(timer_Tick);
                    }
                    timer.IsEnabled = false;
                    timer.Stop();
                }
                catch
                {
                    //Ok
                }
                finally
                {
                    timer = null;
                }
            }

            // Detaching the handlers and nulling the worker makes timer_Tick skip starting a poll
            // if a tick still arrives.
            if (backgroundWorkerAutorefresh != null)
            {
                backgroundWorkerAutorefresh.DoWork -= backgroundWorkerAutorefresh_DoWork;
                backgroundWorkerAutorefresh.RunWorkerCompleted -= backgroundWorkerAutorefresh_RunWorkerCompleted;
                backgroundWorkerAutorefresh = null;
            }

            // Unhooks the handler added in the constructor. The field is then cleared directly,
            // because the AutoRefreshEnabled setter would use the timer, which is already null.
            ModeSoldFinished -= new EventHandler(Scale_ModeSoldFinished);
            this.autoRefreshEnabled = false;
        }


        #region Properties

        /// <summary>
        /// Gets value that indicate whether exists authorized state or not
        /// </summary>
        public bool IsAuthorizedState { get; private set; }

        /// <summary>
        /// Gets value that indicate whether the scale is connected or not
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets or sets the autoRefreshInterval in milliseconds
        /// </summary>
        public int AutoRefreshInterval
        {
            get
            {
                return this.autoRefreshInterval;
            }
            set
            {
                // Only a real change reaches the timer. The value is read as milliseconds, so 120
                // gives a 120 ms period.
                if (this.autoRefreshInterval != value)
                {
                    this.autoRefreshInterval = value;
                    timer.Interval = new TimeSpan(0, 0, 0, 0, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets value that indicate whether automatic refresh of the scale is enable or not.
        /// </summary>
        private bool AutoRefreshEnabled
        {
            get
            {
                return autoRefreshEnabled;
            }
            set
            {
                // Acting only on a change keeps timer_Tick from being subscribed twice, and from
                // being removed when it was never added.
                if (this.autoRefreshEnabled != value)
                {
                    this.autoRefreshEnabled = value;
                    if (value)
                    {
                        timer.Tick += new EventHandler(timer_Tick);
                        timer.IsEnabled = true;
                        timer.Start();
                    }
                    else
                    {
                        timer.Tick -= new EventHandler(timer_Tick);
                        timer.IsEnabled = false;
                        timer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Gets value that indicate whether is executing or not a function on the scale.
        /// </summary>
        private bool IsExecutingFunction { get; set; }

        private COMPort Port { get; set; }

        /// <summary>
        /// Gets the config values for the scale
        /// </summary>
        public ScaleConfiguration Configuration { get; private set; }

        /// <summary>
        /// Gets the current state returned on the last query to the scale
        /// </summary>
        public DisplayFlags State { get; private set; }

        /// <summary>
        /// Gets or sets value that indicate whether the current item is fixed ot not
        /// </summary>
        public bool IsItemFixed
        {
            get
            {
                // Stored on displayItem and copied into every DisplayInfo that GetDisplayInfo,
                // DoSale and the poll completion report.
                return displayItem.IsItemFixed;
            }
            set
            {
                displayItem.IsItemFixed = value;
            }
        }

        /// <summary>
        /// Gets the current <see cref="VALTARA.ItemScale"/> of the scale
        /// </summary>
        public ItemScale CurrentItem
        {
            get
            {
                return this.displayItem.CurrentItem;
            }
        }

        /// <summary>
        /// Gets the duration, in milliseconds, of the scale reset
        /// </summary>
        public int DURATION_RESET { get { return 18000; } }

        /// <summary>
        /// Gets or sets the minimum weight required to sell a product on Scale
        /// </summary>
        public int MinimumWeight { get; set; }

        /// <summary>
        /// Gets or sets the value that indicate whether the mode of packing is activated or not.
        /// </summary>
        public bool IsModoPacking
        {
            get
            {
                return isModoPacking;
            }
            set
            {
                // On an actual change the display is cleared through Clear, which also empties the
                // local item. The result of that request is not checked, and the item has to be
                // set again before the new description rule shows on the scale.
                if (isModoPacking != value)
                {
                    isModoPacking = value;
                    Clear();
                }
            }
        }

        #endregion


        #region Initialization of the scale

        /// <summary>
        /// Initialize the connection with the scale
        /// </summary>
        public void Initialize(int portNumber, int baudRate)
        {
            // Polling is stopped before the port is opened so the timer cannot use it during
            // setup. The flag raised here is cleared in the completion handler's finally; the
            // nested calls on the worker also clear it when they return.
            IsExecutingFunction = true;
            this.AutoRefreshEnabled = false;

            BackgroundWorker initializationWorker = new BackgroundWorker();
            initializationWorker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // Runs on a worker thread. If Open throws, the exception reaches the completion
                // handler as e.Error.
                Port.Open(portNumber, baudRate);

                ResultFunction resultInitialization;
                resultInitialization = LoadConfiguration();
                // The configuration result is overwritten here, so only the outcome of clearing
                // the display decides whether the scale counts as connected. A failed load still
                // leaves Configuration partly filled.
                resultInitialization = ClearDisplay();

                e.Result = resultInitialization;
            };
            initializationWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                try
                {
                    // Success of the final clear both marks the scale connected and starts
                    // polling. Any error stops polling and is reported through the same event as a
                    // result built from the exception.
                    if (e.Error == null)
                    {
                        var resultInitialization = e.Result as ResultFunction;
                        this.IsConnected = resultInitialization.Ok;
                        this.AutoRefreshEnabled = resultInitialization.Ok;

                        // Posted to the Dispatcher, so subscribers run on the constructing thread
                        // after this handler returns.
                        this.SendInitializationCompleted(resultInitialization);
                    }
                    else
                    {
                        this.IsConnected = false;
                        this.AutoRefreshEnabled = false;

                        this.SendInitializationCompleted(new ResultFunction(e.Error));
                    }
                }
                catch (Exception ex)
                {
                    this.IsConnected = false;
                    this.AutoRefreshEnabled = false;

                    this.SendInitializationCompleted(new ResultFunction(ex));
                }
                finally
                {
                    IsExecutingFunction = false;
                }
            };

            initializationWorker.RunWorkerAsync();
        }




        #endregion        

        /// <summary>
        /// Gets the firmware and the access info of the scale
        /// </summary>
        public FirmwareInfo GetFirmwareInfo()
        {
            try
            {
                // Two requests are chained: access info first, then firmware info only if the
                // first succeeded. Ok is set only when both parse. A failure of either replaces
                // the partly filled object with one built from that failure.
                IsExecutingFunction = true;

                FirmwareInfo resultFirmware = new FirmwareInfo();
                string response = "";
                ResultFunction result = this.ExecuteFunction('5', '5', "", out response);
                if (result.Ok)
                {
                    resultFirmware.ParseDataAccessInfo(response);

                    result = this.ExecuteFunction('5', '4', "", out response);
                    if (result.Ok)
                    {
                        resultFirmware.ParseDataFirmwareInfo(response);

                        resultFirmware.Ok = true;
                    }
                }

                if (!result.Ok)
                {
                    resultFirmware = new FirmwareInfo(result);
                }
                return resultFirmware;
            }
            catch(Exception ex)
            {
                return new FirmwareInfo(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }


        #region Display Functions

        /// <summary>
        /// Sets the alfanumeric line text.
        /// </summary>
        public ResultFunction SetAlfanumericLine(char caracter)
        {
            try
            {
                IsExecutingFunction = true;
                // The parameter is the mode digit '0' followed by the single character, two
                // characters in all.
                string parameter = "0" + caracter.ToString();
                ResultFunction result = this.ExecuteFunction('1', '3', parameter);
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Sends a text to alfanumeric line
        /// </summary>
        public ResultFunction SetAlfanumericLine(string text, bool continious)
        {
            try
            {
                IsExecutingFunction = true;
                ResultFunction result = null;
                // In continuous mode the same "2" request that ClearAlfanumericLine sends goes
                // first. If it fails, its result is returned and no text is sent.
                if (continious)
                {
                    result = this.ExecuteFunction('1', '3', "2");
                }

                if (result == null || result.Ok == true)
                {
                    // Null becomes empty, and longer text is cut to its first 100 characters.
                    string textLine1 = (text == null) ? "" : text.Substring(0, Math.Min(text.Length, 100));

                    // Mode digit "3" for continuous text or "1" otherwise, followed by the text.
                    // For example, ("ABC", false) sends "1ABC".
                    string parameter =
                        (continious ? "3" : "1")
                        + textLine1;

                    result = this.ExecuteFunction('1', '3', parameter);
                }

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Sends a two lines text to alfanumeric display
        /// </summary>
        public ResultFunction SetAlfanumericLine(string textLine1, string textLine2)
        {
            try
            {
                IsExecutingFunction = true;
                // The backtick separates the two lines in the request. Any backtick inside either
                // text is therefore turned into an apostrophe first, so the separator stays
                // unique.
                char deleteChar = '`';
                string strdeleteChar = deleteChar.ToString();

                string strTextLine1 = (textLine1 == null) ? "" : textLine1.Substring(0, Math.Min(textLine1.Length, 100));
                strTextLine1 = strTextLine1.Replace(strdeleteChar, "'");
                string strTextLine2 = (textLine2 == null) ? "" : textLine2.Substring(0, Math.Min(textLine2.Length, 100));
                strTextLine2 = strTextLine2.Replace(strdeleteChar, "'");

                // Each line is cut to 100 characters before the replacement. For example, ("A`B",
                // "C") gives "4A'B`C".
                string parameter = "4"
                    + strTextLine1
                    + strdeleteChar
                    + strTextLine2;

                ResultFunction result = this.ExecuteFunction('1', '3', parameter);
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Clears the Alfanumeric display
        /// </summary>
        public ResultFunction ClearAlfanumericLine()
        {
            try
            {
                IsExecutingFunction = true;
                string response = "";

                ResultFunction result = this.ExecuteFunction('1', '3', "2", out response);
                // The first character of the response is checked, and while it is not '0' the
                // request is sent again at most two more times, so up to three sends in all. A
                // failed request ends the loop and is returned. An empty response makes
                // response[0] throw, which comes back as an exception result.
                for (int i = 0; result.Ok && response[0] != '0' && i < 2; result = this.ExecuteFunction('1', '3', "2", out response), i++)
                {
                    //Repetir intentos.
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }




        #endregion

        /// <summary>
        /// Sends the authorized Id (user's password)
        /// </summary>
        public PasswordResult SendAuthorizedId(string id)
        {
            try
            {
                IsExecutingFunction = true;
                // Clears the scale display first, with the same request Clear sends but without
                // emptying the local item. A failure returns before the id is sent.
                ResultFunction result = ExecuteFunction('1', '2', "0");
                if (!result.Ok)
                {
                    return new PasswordResult(result);
                }

                // Mode digit "0" plus the id fixed to seven characters, filled with '0'.
                string parameter = "0" + HelperString.FixLenghtString(id, 7, '0');
                string response = "";
                result = ExecuteFunction('3', '0', parameter, out response);
                PasswordResult passwordResult = new PasswordResult(result);

                if (passwordResult.Ok)
                {
                    // A leading '1' means the id was accepted: the next three characters are kept
                    // as RandomKey for the caller, and the object is marked authorized. Any other
                    // first character turns the transport success into an InvalidState failure.
                    bool isOk = response[0] == '1';
                    if (isOk)
                    {
                        passwordResult.RandomKey = response.Substring(1, 3);
                        passwordResult.IsValidPassword = true;
                        this.IsAuthorizedState = true;
                    }
                    else
                    {
                        passwordResult.Ok = false;
                        passwordResult.Error = TypeScaleError.InvalidState;
                    }
                }
                return passwordResult;
            }
            catch (Exception ex)
            {
                return new PasswordResult(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Sends the authorized Key to the scale
        /// </summary>
        public PasswordResult SendAuthorizedKey(String key)
        {
            try
            {
                IsExecutingFunction = true;

                // Mode digit "1" plus the key fixed to four characters. Validity is simply whether
                // the scale accepted the request, and IsAuthorizedState is not changed here.
                string parameter = "1" + HelperString.FixLenghtString(key, 4, '0');
                ResultFunction result = ExecuteFunction('3', '0', parameter);

                return new PasswordResult(result)
                {
                    IsValidKey = result.Ok
                };
            }
            catch (Exception ex)
            {
                return new PasswordResult(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Cancels the authorized state.
        /// </summary>
        public ResultFunction CancelAuthorizedState()
        {
            try
            {
                // Mode digit "2" with no further data. The authorized flag is dropped only if the
                // scale accepts.
                ResultFunction result = ExecuteFunction('3', '0', "2");
                if (result.Ok)
                {
                    this.IsAuthorizedState = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }




        #region Weight Functions

        /// <summary>
        /// Zero-checking
        /// </summary>
        public ResultFunction DoZero()
        {
            try
            {
                IsExecutingFunction = true;

                // The display is cleared first. Only a timeout aborts; other failures of the clear
                // are ignored and zeroing is still tried.
                ResultFunction result = this.Clear();
                if (result.Error == TypeScaleError.TimeOut)
                {
                    return new TareResult(result);
                }

                result = this.ExecuteFunction('4', '0', "");
                // Busy means the scale is still working on the request, so the display is polled
                // for up to five seconds with Refresh events. A failure that carries no error code
                // is reported as AjusteCeroNoRealizado.
                if (result.Error == TypeScaleError.Busy)
                {
                    result = this.GetResponseActionInProgress(5, true);
                    if (!result.Ok && result.Error == 0)
                    {
                        result.Error = TypeScaleError.AjusteCeroNoRealizado;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Automatic Tare
        /// </summary>
        public TareResult Tare()
        {
            try
            {
                IsExecutingFunction = true;

                TareResult result;
                string response = "";
                // The display is cleared before the tare. A timeout stops here; other clear
                // failures do not.
                ResultFunction scaleResult = this.Clear();
                if (scaleResult.Error == TypeScaleError.TimeOut)
                {
                    return new TareResult(scaleResult);
                }

                DisplayInfo displayInfo = GetDisplayInfo();
                if (!displayInfo.Ok)
                {
                    return new TareResult(displayInfo);
                }

                // A numeric tare is undone before anything else, and the display is read again so
                // the following checks see the state without it. If the undo fails, the earlier
                // reading is used as it is.
                if (displayInfo.Flags.IsTaraNumerica)
                {
                    result = DeshacerTara();
                    if (result.Ok)
                    {
                        displayInfo = this.GetDisplayInfo();
                        if (!displayInfo.Ok)
                        {
                            return new TareResult(displayInfo);
                        }
                    }
                }

                // With a tare in place and tare plus weight at or below zero, the request removes
                // the tare. For example, Tara 0.150 and Weight -0.150 add to 0, so the tare is
                // undone.
                if (displayInfo.Flags.HayTara && displayInfo.Tara + displayInfo.Weight <= 0.0m)
                {
                    result = DeshacerTara();
                }
                else if (displayInfo.Flags.HayTara)
                {
                    // With a tare in place and exactly zero weight on top, a fixed nine-character
                    // request is sent, the same length as those built by the private Tare. An
                    // unstable-weight answer is retried once after 240 ms.
                    if (displayInfo.Weight == 0.0m)
                    {
                        ResultFunction rs = ExecuteFunction('4', '1', "030000000", out response);
                        if(rs.Error == TypeScaleError.PesoInestable)
                        {
                            System.Threading.Thread.Sleep(SLEEP_TIME_BUSY_SCALE);
                            rs = ExecuteFunction('4', '1', "030000000", out response);
                        }
                        result = new TareResult(rs);
                    }
                    else
                    {
                        // With weight on the pan over a tare, a new weighed tare is taken with the
                        // automatic flag set to the opposite of the current fixed-tare flag.
                        result = this.Tare(false, !(displayInfo.Flags.IsTaraFija), 0);
                    }
                    if (result.Ok)
                    {
                        result.ExistsTare = true;
                        // IsFixedTare is reported as the opposite of the flag read before the
                        // request, and Tare as the tare from that earlier reading, not from a
                        // fresh read.
                        result.IsFixedTare = (!displayInfo.Flags.IsTaraFija);
                        result.IsNumericTare = false;
                        result.Tare = displayInfo.Tara;
                    }
                }
                else
                {
                    // No tare yet: take a weighed, automatic tare of the current load.
                    result = this.Tare(false, true, 0);
                }

                return result;
            }
            catch (Exception ex)
            {
                return new TareResult(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Sets a tare weight
        /// </summary>
        public TareResult Tare(int tare, bool isAutomatic)
        {
            try
            {
                IsExecutingFunction = true;

                TareResult result;

                // Clears first; a timeout aborts, while other clear failures are ignored.
                ResultFunction scaleResult = Clear();
                if (scaleResult.Error == TypeScaleError.TimeOut)
                {
                    return new TareResult(scaleResult);
                }

                DisplayInfo displayInfo = GetDisplayInfo();
                if (displayInfo.Ok)
                {
                    // A numeric tare cannot be placed over a weighed tare, so that case is refused
                    // without touching the scale. A numeric tare over another numeric tare, or
                    // over none, goes ahead.
                    if (displayInfo.Flags.HayTara && !displayInfo.Flags.IsTaraNumerica)
                    {
                        result = new TareResult()
                        {
                            Ok = false,
                            Error = TypeScaleError.ExisteTaraPesada
                        };
                        return result;
                    }
                }
                else
                {
                    return new TareResult(displayInfo);
                }

                result = Tare(true, isAutomatic, tare);
                return result;
            }
            catch (Exception ex)
            {
                return new TareResult(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Builds the nine-character tare request: "02" for numeric or "01" for weighed, then "00"
        /// for automatic or "01" otherwise, then the numeric tare fixed to five characters with
        /// '0'. For a weighed tare that value is always 0, so the tare argument is not used. A busy
        /// answer is polled for six seconds with refreshes. On success the display is read again,
        /// so the result reports the tare the scale actually holds, with ExistsTare true for any
        /// non-zero tare.
        /// </summary>
        private TareResult Tare(bool isNumericTare, bool isAutomatic, int tare)
        {
            int numericTare = isNumericTare ? tare : 0;
            string parameterA = isNumericTare ? "02" : "01";
            parameterA += isAutomatic ? "00" : "01";
            parameterA += HelperString.FixLenghtString(numericTare.ToString(), 5, '0');
            string response = "";

            ResultFunction result = ExecuteFunction('4', '1', parameterA, out response);
            if (result.Error == TypeScaleError.Busy)
            {
                result = this.GetResponseActionInProgress(6, true);

                if (!result.Ok && result.Error == 0)
                {
                    result.Error = TypeScaleError.PesoInestable;
                }
            }
            if (result.Ok)
            {
                DisplayInfo displayInfo = GetDisplayInfo();
                if (displayInfo.Ok)
                {
                    return new TareResult(displayInfo)
                    {
                        Tare = displayInfo.Tara,
                        IsFixedTare = displayInfo.Flags.IsTaraFija,
                        IsNumericTare = displayInfo.Flags.IsTaraNumerica,
                        ExistsTare = displayInfo.Tara != 0.0m
                    };
                }
                else
                {
                    return new TareResult(displayInfo);
                }
            }
            else
            {
                return new TareResult(result);
            }
        }

        /// <summary>
        /// Undoes the current tare by sending "0500" plus five '0' characters, the same
        /// nine-character shape as a tare request. A busy answer is polled for five seconds without
        /// refreshes, and an unresolved failure with no code becomes Unknown.
        /// </summary>
        private TareResult DeshacerTara()
        {
            string parameter = "0500" + HelperString.FixLenghtString("0", 5, '0');
            string response = "";
            ResultFunction result = ExecuteFunction('4', '1', parameter, out response);
            if (result.Error == TypeScaleError.Busy)
            {
                result = this.GetResponseActionInProgress(5, false);
                if (!result.Ok && result.Error == 0)
                {
                    result.Error = TypeScaleError.Unknown;
                }
            }
            TareResult tareResult = new TareResult(result);
            return tareResult;
        }

        /// <summary>
        /// Removes the weight tare
        /// </summary>
        public TareResult RemoveTare(bool isNumericTare)
        {
            try
            {
                IsExecutingFunction = true;
                // Only a timeout stops here. Other read failures fall through and are judged on
                // the failed reading's flags and weight.
                DisplayInfo displayInfo = GetDisplayInfo();
                if (displayInfo.Error == TypeScaleError.TimeOut)
                {
                    return new TareResult(displayInfo);
                }

                TareResult result;
                // Removal is sent when the caller asks for the numeric tare, or when a weighed
                // tare is in place and the weight is zero or negative. Otherwise the first
                // matching reason is reported, checked in this order: no tare, then a numeric tare
                // present, then weight still on the pan.
                if (isNumericTare || (displayInfo.Weight <= 0.0m && displayInfo.Flags.HayTara && !displayInfo.Flags.IsTaraNumerica))
                {
                    result = this.DeshacerTara();
                }
                else
                {
                    result = new TareResult();
                    result.Ok = false;
                    if (!displayInfo.Flags.HayTara)
                    {
                        result.Error = TypeScaleError.TaraRequerida;
                    }
                    else if (displayInfo.Flags.IsTaraNumerica)
                    {
                        result.Error = TypeScaleError.TaraNumerica;
                    }
                    else if (displayInfo.Weight > 0.0m)
                    {
                        result.Error = TypeScaleError.NoSePuedeQuitarTaraSiExistePeso;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                return new TareResult(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #endregion

        #region Item Functions

        /// <summary>
        /// Sets an item for sales an assigns his data.
        /// </summary>
        public ResultFunction SetItem(int idItem, SaleType saleType, int price, bool isPrice100g, int units, string description)
        {
            try
            {
                IsExecutingFunction = true;
                // The local item is updated first, and the request is then built from
                // displayItem.CurrentItem. Sale type, units, sign and price therefore reflect
                // whatever DisplayItem keeps after SetItem.
                this.displayItem.SetItem(idItem, price, units, isPrice100g, description);

                string strUnits = "00";
                if (displayItem.CurrentItem.SaleType != SaleType.ByWeight)
                {
                    // Units matter only when not selling by weight. They are clamped to 1 to 99
                    // before being fixed to two characters, so 0 becomes 1 and 150 becomes 99.
                    // Sales by weight always send "00".
                    strUnits = Math.Max(1, Math.Min(99, displayItem.CurrentItem.Units)).ToString();
                    strUnits = HelperString.FixLenghtString(strUnits, 2, '0');
                }

                string negativePrice = displayItem.CurrentItem.IsNegativePrice ? "1" : "0";

                // Sign digit "1" for a negative price or "0" otherwise, then the price fixed to
                // six characters with '0'.
                string strPrice = negativePrice + HelperString.FixLenghtString(displayItem.CurrentItem.Price.ToString(), 6, '0');

                string parameter =
                    strPrice
                    + strUnits;
                // Last fixed digit: "2" for sales by units; otherwise "1" when the price is per
                // 100 g and "0" when it is not. Together with the sign, price and units this makes
                // a ten-character prefix.
                if (displayItem.CurrentItem.SaleType == SaleType.ByUnits)
                {
                    parameter += "2";
                }
                else
                {
                    parameter += (isPrice100g ? "1" : "0");
                }
                // The description is appended only if one was given. In packing mode the PACKING
                // text replaces it; otherwise it is cut to 17 characters.
                if (!string.IsNullOrEmpty(description))
                {
                    if (this.IsModoPacking)
                    {
                        parameter += PACKING;
                    }
                    else
                    {
                        parameter += description.Substring(0, Math.Min(description.Length, 17));
                    }
                }

                ResultFunction result = ExecuteFunction('1', '2', parameter);
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Changes the current item sending the scale the actual item.
        /// </summary>
        private ResultFunction SetCurrentItem()
        {
            // Resends the whole local item, because the request always carries every field. It is
            // used after each single-field edit and after a sale hold. SetItem raises and clears
            // IsExecutingFunction itself.
            ResultFunction result =
                SetItem(
                CurrentItem.IdItem,
                CurrentItem.SaleType,
                CurrentItem.Price,
                CurrentItem.IsPrice100g,
                CurrentItem.Units,
                CurrentItem.Description);

            return result;
        }

        /// <summary>
        /// Changes the current price
        /// </summary>
        public ResultFunction SetPrice(int price)
        {
            // The local item is changed before the request, and stays changed even if the
            // following send fails.
            this.displayItem.FixPrice(price);

            ResultFunction result = SetCurrentItem();

            return result;
        }

        /// <summary>
        /// Changes the current units
        /// </summary>
        public ResultFunction SetUnits(int units)
        {
            // Passing 0 here is how Scale_ModeSoldFinished returns to weight mode after a sale.
            this.displayItem.FixUnits(units);
            ResultFunction result = SetCurrentItem();

            return result;
        }

        /// <summary>
        /// Changes the scale to the next unit of sells
        /// </summary>
        public ResultFunction ChangeSaleType()
        {
            // DisplayItem picks the next sale type; SetItem then sends the units and the last
            // digit according to it.
            this.displayItem.ChangeSaleType();
            ResultFunction result = SetCurrentItem();

            return result;
        }

        /// <summary>
        /// Changes the price sign
        /// </summary>
        public ResultFunction ChangePriceSign()
        {
            // Flips the sign locally; SetItem turns it into the leading sign digit of the price.
            this.displayItem.CurrentItem.IsNegativePrice = !(this.displayItem.CurrentItem.IsNegativePrice);
            ResultFunction result = SetCurrentItem();

            return result;
        }




        #endregion

        #region Clear and GetInfo
        /// <summary>
        /// Iniciliza la venta del producto en la balanza
        /// </summary>
        public ResultFunction ClearDisplay()
        {
            try
            {
                IsExecutingFunction = true;

                ResultFunction result = Clear();
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Sends the display clear request and empties the local item only when the scale accepts
        /// it, so a failed clear keeps the item in memory. It does not touch IsExecutingFunction;
        /// its callers do.
        /// </summary>
        private ResultFunction Clear()
        {
            ResultFunction result = this.ExecuteFunction('1', '2', "0");
            if (result.Ok)
            {
                this.displayItem.Clear();
            }
            return result;
        }

        /// <summary>
        /// Reads the display with request '1','1',"1" and parses it only on success. The scale's
        /// reading is then merged with local state: connection status, the fixed-item flag and, in
        /// packing mode, the real item description instead of the PACKING text sent to the scale.
        /// </summary>
        private DisplayInfo GetDisplayInfo()
        {
            DisplayInfo displayInfo;
            string response = "";
            ResultFunction result = this.ExecuteFunction('1', '1', "1", out response);
            displayInfo = new DisplayInfo(result);

            if (displayInfo.Ok)
            {
                displayInfo.ParseDisplayInfo(response);
                displayInfo.IsConnected = this.IsConnected;
                displayInfo.IsItemFixed = this.IsItemFixed;
                if (IsModoPacking && CurrentItem != null)
                {
                    displayInfo.Description = CurrentItem.Description;
                }
            }
            return displayInfo;
        }

        #endregion

        #region Sale
        /// <summary>
        /// Sales the current model on the scale.
        /// </summary>
        public void SaleAsync(int idSeller)
        {
            // Returns at once. The sale runs on a thread-pool thread, and its outcome arrives only
            // through SaleCompleted, posted to the Dispatcher.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Sale), idSeller);
        }

        /// <summary>
        /// Sales the current model on the scale.
        /// </summary>
        private void Sale(object state)
        {
            // Raised for the whole sale so timer ticks do not poll the port while it runs.
            IsExecutingFunction = true;
            try
            {
                int idSeller = (int)state;
                // The database is checked before the scale is touched, so no sale is started on
                // the scale when the database cannot be reached. An exception from the check
                // counts as no connection.
                TransactionService transactionService = new TransactionService();
                bool isConnected = false;
                try
                {
                    isConnected = transactionService.TestConnection();
                }
                catch
                {
                    isConnected = false;
                }

                //Comprobar la conexión con la BD
                if (!isConnected)
                {
                    SendSaleCompleted(
                        new SaleResult(TypeScaleError.ErrorDatabaseConnection));
                    return;
                }

                DisplayInfo displayInfo = GetDisplayInfo();
                if (!displayInfo.Ok)
                {
                    SendSaleCompleted(new SaleResult(displayInfo));
                    return;
                }

                // A sale already in progress on the scale is refused.
                if (displayInfo.Flags.IsModoVenta)
                {
                    SendSaleCompleted(
                        new SaleResult(TypeScaleError.ExisteVentaEnProceso));
                    return;
                }

                // The displayed weight is compared with MinimumWeight divided by 1000, and only
                // for sales by weight with a positive reading. For example, MinimumWeight 20 gives
                // 0.02, so a reading of 0.015 is refused and 0.025 goes ahead.
                if (displayItem.CurrentItem.SaleType == SaleType.ByWeight && 
                    MinimumWeight > 0 &&
                    displayInfo.Weight > 0.0m && 
                    displayInfo.Weight < (decimal)(MinimumWeight/1000.0))
                {
                    SendSaleCompleted(
                        new SaleResult(TypeScaleError.PesoDebajoMinimoRequerido));
                    return;
                }


                // If the scale shows no programmed price, the local item is sent again before
                // selling. The result of that send is not checked. SetItem clears
                // IsExecutingFunction, so it is raised again for the rest of the sale.
                if (!displayInfo.Flags.HayPrecioProgramado)
                {
                    SetCurrentItem();
                    IsExecutingFunction = true;
                }
                SaleResult result = DoSale(idSeller);
                // The beep is given only when BeepWhenSelling is 1 and ModeSold is 0 in the loaded
                // configuration, and not after a timeout. It lasts 50 ms after success and 25 ms
                // after failure.
                if (result.Error != TypeScaleError.TimeOut && 
                    this.Configuration.BeepWhenSelling == 1 &&
                    this.Configuration.ModeSold == 0)
                { 
                    DoBeep(result.Ok ? TypeBeep.Short50ms : TypeBeep.Short25ms);
                }

                if (result.Ok)
                {
                    // Starts the local post-sale hold before the transaction is stored. The poll
                    // completion ends the hold once the scale leaves sale mode.
                    this.displayItem.BeginModeSold(this.Configuration.ClearAfterSell == 1);

                    bool isOk = false;
                    try
                    {
                        isOk = transactionService.InsertTransaction(result.Transaction);
                    }
                    catch
                    {
                        isOk = false;
                    }

                    // A failed insert replaces the successful scale result, so the caller sees
                    // ErrorInsertTransaction even though the scale has already registered the
                    // sale.
                    if (!isOk)
                    {
                        result = new SaleResult(TypeScaleError.ErrorInsertTransaction);
                    }
                }

                SendSaleCompleted(result);
            }
            catch (Exception ex)
            {
                SendSaleCompleted(new SaleResult(ex));
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Registers the sale on the scale and builds the transaction from the display as read just
        /// before the request, updated with any weight change seen while the scale finished.
        /// </summary>
        private SaleResult DoSale(int idSeller)
        {
            DisplayInfo displayInfo = new DisplayInfo();
            bool isTimeOut = false;
            bool isActionInProgress = false;
            bool isActionInProgressFinished = false;
            string response = "";
            ResultFunction result = ExecuteFunction('1', '1', "1", out response);
            if (!result.Ok)
            {
                return new SaleResult(result);
            }

            // Parsed into a fresh DisplayInfo rather than one built from the result. It is used
            // both for the Refresh and as the source of the transaction.
            displayInfo.ParseDisplayInfo(response);

            displayInfo.IsItemFixed = this.IsItemFixed;
            if(IsModoPacking && CurrentItem != null)
            {
                displayInfo.Description = CurrentItem.Description;
            }

            SendRefresh(displayInfo);

            // The sale request itself. A direct Ok skips the wait below and produces the
            // transaction at once.
            result = ExecuteFunction('1', '4', "", out response);

            if (result.Error == TypeScaleError.Busy)
            {
                // Busy: keep reading the display for up to six seconds while an action is in
                // progress and no error flag is set.
                long startTime = DateTime.Now.Ticks;
                do
                {
                    result = ExecuteFunction('1', '1', "1", out response);
                    if (result.Ok)
                    {
                        DisplayInfo displayInfoSale = new DisplayInfo(result);
                        displayInfoSale.ParseDisplayInfo(response);

                        // When a sale with a programmed price sees the weight move, the captured
                        // weight and amount are updated so the transaction matches what the scale
                        // settled on. The new reading is published, followed by a 120 ms pause.
                        if (displayInfoSale.Weight != displayInfo.Weight && displayInfo.Flags.HayPrecioProgramado)
                        {
                            displayInfo.Weight = displayInfoSale.Weight;
                            displayInfo.Import = displayInfoSale.Import;
                            if (IsModoPacking && CurrentItem != null)
                            {
                                displayInfoSale.Description = CurrentItem.Description;
                            }
                            SendRefresh(displayInfoSale);
                            System.Threading.Thread.Sleep(DEFAULT_AUTOREFRESH_INTERVAL);
                        }

                        isActionInProgress = displayInfoSale.Flags.HayAccionEnProgreso;
                        isActionInProgressFinished = displayInfoSale.Flags.IsUltimaAccionErroneaEstatica;
                    }

                    // Time is measured from the first busy answer, and the loop ends once six
                    // whole seconds have passed.
                    isTimeOut = new TimeSpan(DateTime.Now.Ticks - startTime).Seconds >= 6;

                }
                while (result.Ok && !isTimeOut && isActionInProgress && !isActionInProgressFinished);
            }

            if (result.Ok)
            {
                // Success needs a good last answer, no timeout and no error flag. A timeout or
                // error flag becomes VentaNoAcumulada, while a failed read returns that failure.
                if (!isTimeOut && !isActionInProgressFinished)
                {
                    return new SaleResult(result) { Transaction = this.GenerateTransaction(idSeller, displayInfo) };
                }
                else
                {
                    return new SaleResult(TypeScaleError.VentaNoAcumulada);
                }
            }
            else
            {
                return new SaleResult(result);
            }
        }

        private Transaction GenerateTransaction(int idSeller, DisplayInfo displayInfo)
        {
            Transaction transaction = new Transaction();
            // The item id comes from the local item; weight, tare, price, amount and units come
            // from the display reading passed in.
            transaction.IdItem = this.displayItem.CurrentItem.IdItem;
            transaction.IdSeller = idSeller;
            transaction.Weight = displayInfo.Weight;
            transaction.Tare = displayInfo.Tara;
            transaction.Price = displayInfo.Price;
            transaction.Import = displayInfo.Import;
            transaction.Units = displayInfo.Units;

            DateTime dt;
            try
            {
                string response = "";
                // The date is taken from the scale clock with the same request GetDateTime uses.
                // Any failure or exception falls back to the computer's local time.
                ResultFunction result = this.ExecuteFunction('5', '8', "", out response);
                ResultDateTime dateResult = new ResultDateTime(result);
                if (dateResult.Ok)
                {
                    dateResult.ParseDateTime(response);
                    dt = dateResult.DateTime;
                }
                else
                {
                    dt = DateTime.Now;
                }
            }
            catch
            {
                dt = DateTime.Now;
            }

            // Rebuilt from its parts to drop fractions of a second.
            transaction.Date = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            return transaction;
        }

        /// <summary>
        /// Runs on the Dispatcher thread when polling sees the scale leave sale mode during the
        /// local hold. EndModeSold is called even when disconnected, so the hold always ends, but
        /// the scale is only updated when connected. The chosen action either returns to weight
        /// mode through SetUnits(0) or resends the current item, and a fresh display reading is
        /// then published.
        /// </summary>
        private void Scale_ModeSoldFinished(object sender, EventArgs e)
        {
            DisplayItem.ActionAfterModelSold action = this.displayItem.EndModeSold();
            if (!this.IsConnected)
            {
                return;
            }

            switch (action)
            {
                case DisplayItem.ActionAfterModelSold.ChangeToWeightMode:
                    SetUnits(0);
                    break;

                case DisplayItem.ActionAfterModelSold.FixCurrentItem:
                    SetCurrentItem();
                    break;

                default:
                    break;
            }

            DisplayInfo displayInfo = this.GetDisplayInfo();
            if (displayInfo.Ok)
            {
                this.SendRefresh(displayInfo);
            }
        }

        #endregion

        /// <summary>
        /// Reset the scale.
        /// </summary>
        public ResultFunction Reset(bool resetHW)
        {
            try
            {
                IsExecutingFunction = true;
                // "2" when resetHW is true, "1" otherwise.
                string parameter = resetHW ? "2" : "1";

                ResultFunction result = ExecuteFunction('5', '1', parameter);
                if (result.Ok)
                {
                    // After an accepted reset, the authorized state, the local item and packing
                    // mode are dropped to match. The field is written directly so the property
                    // setter's clear request is not sent.
                    this.IsAuthorizedState = false;
                    this.displayItem.Clear();
                    this.isModoPacking = false;
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }




        #region Configuration Functions

        /// <summary>
        /// Loads the configuration from the scale
        /// </summary>
        public ResultFunction LoadConfiguration()
        {
            string value = "";
            ResultFunction result = new ResultFunction();
            try
            {
                IsExecutingFunction = true;
                
                // Reads every ScaleParameter in enum order and stores each value as it arrives.
                // The first failure stops the loop and is returned, leaving earlier values
                // assigned and later ones unchanged. With no enum values, the default
                // ResultFunction is returned.
                foreach (ScaleParameter item in Enum.GetValues(typeof(ScaleParameter)))
                {
                    result = ReadParameter(item, out value);
                    if (result.Ok)
                    {
                        Configuration.AssignValueToProperty( item, value);
                    }
                    else
                    {
                        break;
                    }
                }
                return result;
            }
            catch(Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            } 
        }


        /// <summary>
        /// Enum values above 100 stand for the same parameter number with the precision flag set:
        /// value 105 is read as number 5 with flag "1", and value 5 as number 5 with flag "0". The
        /// request is "0", then the number filled to two characters with '0', then the flag.
        /// </summary>
        private ResultFunction ReadParameter(ScaleParameter parameter, out string value)
        {
            try
            {
                value = "";
                int numParameter = (int)parameter > 100 ? (int)parameter - 100 : (int)parameter;
                bool isAcuracyPrecision = (int)parameter > 100;

                string response = "";

                string parameters =
                    "0"
                    + HelperString.FillTextWithCharacter(numParameter.ToString(), "0", 2)
                    + (isAcuracyPrecision ? "1" : "0");

                ResultFunction result =
                    ExecuteFunction('3', '2', parameters, out response);

                if (result.Ok)
                {
                    // The value is the sixth ';'-separated field of the response, with empty
                    // fields skipped. A response with fewer fields throws and is returned as an
                    // exception result with an empty value.
                    string[] values = response.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    value = values[5];
                }

                return result;
            }
            catch(Exception ex)
            {
                value = "";
                return new ResultFunction(ex);
            }
        }



        /// <summary>
        /// Saves the configuration on the scale
        /// </summary>
        public ResultFunction SaveConfiguration(bool saveParamsAuthorizationRequiered)
        {
            ResultFunction result = this.SaveConfiguration(this.Configuration, saveParamsAuthorizationRequiered);
            return result;
        }

        /// <summary>
        /// Writes values from the given configuration in enum order and stops at the first failure.
        /// Values above 100 are skipped unless saveParamsAuthorizationRequiered is true.
        /// CommitChangesConfiguration then applies or discards the writes.
        /// </summary>
        public ResultFunction SaveConfiguration(ScaleConfiguration configuration, bool saveParamsAuthorizationRequiered)
        {
            ResultFunction result;
            try
            {
                IsExecutingFunction = true;

                result = new ResultFunction();
                foreach (ScaleParameter item in Enum.GetValues(typeof(ScaleParameter)))
                {
                    if (saveParamsAuthorizationRequiered || (int)item <= 100)
                    {
                        string value = configuration.GetValueFromProperty(item);
                        result = WriteParameter(item, value);
                        if (!result.Ok)
                        {
                            break;
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// The write request carries only "1" and the new value, so the same parameter is read
        /// immediately before it. A failed read is returned and nothing is written; the value read
        /// is discarded.
        /// </summary>
        private ResultFunction WriteParameter(ScaleParameter parameter, string newValue)
        {
            try
            {
                string parameters =
                    "1"
                    + newValue;


                string parameterValue = "";
                ResultFunction resultRead = ReadParameter(parameter, out parameterValue);
                if (!resultRead.Ok)
                {
                    return resultRead;
                }

                ResultFunction resultWrite = ExecuteFunction('3', '2', parameters);
                return resultWrite;
            }
            catch(Exception ex)
            {
                return new ResultFunction(ex);
            }
        }

        /// <summary>
        /// Commits or rollback the changes done on the last <code>SaveConfiguration</code> call 
        /// </summary>
        public ResultFunction CommitChangesConfiguration(bool commit)
        {
            try
            {
                IsExecutingFunction = true;

                // "21" to commit, "20" to discard.
                string parameter = "2" + (commit ? "1" : "0");
                ResultFunction result = ExecuteFunction('3', '2', parameter);
                if (result.Ok)
                {
                    // In both cases an accepted request ends the authorized state and empties the
                    // local item.
                    this.IsAuthorizedState = false;
                    this.displayItem.Clear();
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #endregion

        /// <summary>
        /// Configure the scale to get weights in high precision (1 Kg)
        /// </summary>
        /// <param name="activate">Activate or deactivate the high precision mode</param>
        public ResultFunction ActivateHightResolution(bool activate, bool doChangeNextReset)
        {
            try
            {
                IsExecutingFunction = true;

                // The second digit depends on the flags: activate with doChangeNextReset gives
                // "31", activate without it "33", deactivate with it "30", and deactivate without
                // it "32".
                string parameter = "3";
                if (activate && doChangeNextReset == true)
                {
                    parameter += "1";
                }
                else if (activate && doChangeNextReset != true)
                {
                    parameter += "3";
                }
                else if (!activate && doChangeNextReset == true)
                {
                    parameter += "0";
                }
                else
                {
                    parameter += "2";
                }

                ResultFunction result = ExecuteFunction('3', '2', parameter);

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #region Grand Total Function's
        /// <summary>
        /// Parses the total using Configuration.DecimalPoint, so it depends on a configuration
        /// already loaded from the scale, as Initialize does.
        /// </summary>
        public GrandTotalResult GetGrandTotal()
        {
            try
            {
                IsExecutingFunction = true;
                string response = "";
                ResultFunction result = this.ExecuteFunction('1', '5', "", out response);
                GrandTotalResult value = new GrandTotalResult(result);
                if (value.Ok)
                {
                    value.ParseDataGrandTotal(response, Configuration.DecimalPoint);
                }

                return value;
            }
            catch (Exception ex)
            {
                return new GrandTotalResult(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Has no polling, so a busy or failed answer is returned as it stands.
        /// </summary>
        public ResultFunction RemoveGrandTotal()
        {
            try
            {
                IsExecutingFunction = true;
                ResultFunction result = this.ExecuteFunction('1', '6', "");

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #endregion

        #region Calibration Functions

        /// <summary>
        /// Reads the display with the same request as GetDisplayInfo but merges no local state.
        /// Only the metrological-operation flag is reported.
        /// </summary>
        public CalibrateInfo IsCalibrated()
        {
            try
            {
                IsExecutingFunction = true;

                string response = "";
                ResultFunction result = ExecuteFunction('1', '1', "1", out response);
                CalibrateInfo calibrationResult = new CalibrateInfo(result);
                if (result.Ok)
                {
                    DisplayInfo displayInfo = new DisplayInfo(result);
                    displayInfo.ParseDisplayInfo(response);

                    calibrationResult.IsCalibrated = displayInfo.Flags.IsBalanzaMetrologicamenteOperativa;
                }
                return calibrationResult;
            }
            catch (Exception ex)
            {
                return new CalibrateInfo(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }
        /// <summary>
        /// Follows the same flow as DoZero with the calibration request: clear first, abort only on
        /// timeout, and on busy poll for six seconds without Refresh events. An uncoded failure is
        /// reported as AjusteCeroNoRealizado.
        /// </summary>
        public ResultFunction CalibrateZero()
        {
            try
            {
                IsExecutingFunction = true;

                ResultFunction result = this.Clear();
                if (result.Error == TypeScaleError.TimeOut)
                {
                    return result;
                }

                result = this.ExecuteFunction('3', '1', "0");
                if (result.Error == TypeScaleError.Busy)
                {
                    result = this.GetResponseActionInProgress(6,false);
                    if (!result.Ok && result.Error == 0)
                    {
                        result.Error = TypeScaleError.AjusteCeroNoRealizado;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Mode digit "1" plus the reference weight fixed to five characters. A busy answer is
        /// polled for six seconds without refreshes, and an uncoded failure becomes PesoInestable.
        /// </summary>
        public ResultFunction CalibrateWeight(int weight)
        {
            try
            {
                IsExecutingFunction = true;

                string parameter = "1" + HelperString.FixLenghtString(weight.ToString(), 5, '0');
                ResultFunction result = ExecuteFunction('3', '1', parameter);
                if (result.Error == TypeScaleError.Busy)
                {
                    result = this.GetResponseActionInProgress(6, false);
                    if (!result.Ok && result.Error == 0)
                    {
                        result.Error = TypeScaleError.PesoInestable;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Resets the scale with the same request as Reset(true), then writes a fixed configuration
        /// value between two waits that add up to DURATION_RESET: 12500 ms before the write and
        /// |12500 - 18000| = 5500 ms after it. The method therefore blocks for about 18 s.
        /// </summary>
        public ResultFunction RemoveTemporalyWeightCalibration()
        {
            try
            {
                IsExecutingFunction = true;

                ResultFunction result = ExecuteFunction('5', '1', "2");
                if (result.Ok)
                {
                    // The authorized state and local item are dropped as in Reset; packing mode is
                    // left as it was.
                    this.IsAuthorizedState = false;
                    this.displayItem.Clear();

                    System.Threading.Thread.Sleep(12500);
                    string parameter = "5" + HelperString.FixLenghtString("0001475", 7, '0');
                    result = ExecuteFunction('3', '2', parameter);

                    System.Threading.Thread.Sleep(Math.Abs(12500 - DURATION_RESET));
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Request '3','2' with parameter "6". The response is parsed only when the request
        /// succeeded.
        /// </summary>
        public CalibrateInfo GetCalibrateWeight()
        {
            try
            {
                IsExecutingFunction = true;

                string response = "";
                ResultFunction result = ExecuteFunction('3', '2', "6", out response);
                CalibrateInfo calibrationResult = new CalibrateInfo(result);
                if (calibrationResult.Ok)
                {
                    calibrationResult.ParseCalibrateWeight(response);
                }
                return calibrationResult;
            }
            catch (Exception ex)
            {
                return new CalibrateInfo(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #endregion

        #region DateTime Functions

        public ResultFunction SetDateTime(DateTime dateTime)
        {
            try
            {
                IsExecutingFunction = true;

                // The year is sent as its offset from 2000, clamped so that earlier years become
                // 0.
                int year = Math.Max(0, dateTime.Year - 2000);

                // The date is sent as day, month and year, each filled to two characters with '0'.
                string date = HelperString.FillTextWithCharacter(dateTime.Day.ToString(), "0", 2);
                date += HelperString.FillTextWithCharacter(dateTime.Month.ToString(), "0", 2);
                date += HelperString.FillTextWithCharacter(year.ToString(), "0", 2);

                ResultFunction result = ExecuteFunction('5', '6', date);
                // The time is sent only after the date is accepted, as hour, minute and second in
                // the same two-character form. A failed date returns without setting the time.
                if (result.Ok)
                {
                    date = HelperString.FillTextWithCharacter(dateTime.Hour.ToString(), "0", 2);
                    date += HelperString.FillTextWithCharacter(dateTime.Minute.ToString(), "0", 2);
                    date += HelperString.FillTextWithCharacter(dateTime.Second.ToString(), "0", 2);

                    result = ExecuteFunction('5', '7', date);
                }
                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// The raw response is handed to ResultDateTime only on success. GenerateTransaction uses
        /// the same request for sale dates.
        /// </summary>
        public ResultDateTime GetDateTime()
        {
            try
            {
                IsExecutingFunction = true;

                string date = "";
                ResultFunction result = ExecuteFunction('5', '8', "", out date);

                ResultDateTime dateTimeResult = new ResultDateTime(result);
                if (dateTimeResult.Ok)
                {
                    dateTimeResult.ParseDateTime(date);
                }
                return dateTimeResult;
            }
            catch (Exception ex)
            {
                return new ResultDateTime(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #endregion

        /// <summary>
        /// Opens the cash drawer
        /// </summary>
        public ResultFunction OpenCashDrawer()
        {
            try
            {
                IsExecutingFunction = true;

                // Has no polling, so a busy answer is returned as a Busy failure.
                ResultFunction result = ExecuteFunction('5', '9', "");

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }


        /// <summary>
        /// Emits a beep in the scale
        /// </summary>
        public ResultFunction DoBeep(TypeBeep typeBeep)
        {
            try
            {
                IsExecutingFunction = true;

                // Each TypeBeep maps to one digit from "0" to "5"; an unlisted value sends an
                // empty parameter.
                string strBeep = "";
                switch (typeBeep)
                {
                    case TypeBeep.Short25ms:
                        strBeep = "0";
                        break;
                    case TypeBeep.Short50ms:
                        strBeep = "1";
                        break;
                    case TypeBeep.Short75ms:
                        strBeep = "2";
                        break;
                    case TypeBeep.Short100ms:
                        strBeep = "3";
                        break;
                    case TypeBeep.SaleSecuence:
                        strBeep = "4";
                        break;
                    case TypeBeep.Error:
                        strBeep = "5";
                        break;
                    default:
                        break;
                }

                // The subfunction here is the ':' character, unlike the digit subfunctions used
                // elsewhere.
                ResultFunction result = ExecuteFunction('5', ':', strBeep);

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        /// <summary>
        /// Removes the specified memory
        /// </summary>
        public ResultFunction RemoveMemory(TypeMemoryRemove typeMemoryRemove)
        {
            try
            {
                IsExecutingFunction = true;

                // "7" plus one letter per memory type; an unlisted type sends "7" alone.
                string param = "7";
                switch (typeMemoryRemove)
                {
                    case TypeMemoryRemove.General:
                        param += "G";
                        break;
                    case TypeMemoryRemove.Weight:
                        param += "P";
                        break;
                    case TypeMemoryRemove.Factory:
                        param += "K";
                        break;
                    case TypeMemoryRemove.RAMWithTest:
                        param += "Z";
                        break;
                    default:
                        break;
                }

                ResultFunction result = ExecuteFunction('3', '2', param);

                return result;
            }
            catch (Exception ex)
            {
                return new ResultFunction(ex);
            }
            finally
            {
                IsExecutingFunction = false;
            }
        }

        #region Execute Function's

        /// <summary>
        /// Overload for requests whose response text is not needed.
        /// </summary>
        private ResultFunction ExecuteFunction(char idFunction, char idSubFunction, string parameter)
        {
            string responseFunction = "";
            ResultFunction result = ExecuteFunction(idFunction, idSubFunction, parameter, out responseFunction);
            return result;
        }

        /// <summary>
        /// Request path used by every operation except polling and GetLastError. It sends one
        /// request, retries once in two cases, and maps the final frame type to Ok and a
        /// TypeScaleError. The response holds the scale's answer text for callers that parse it.
        /// </summary>
        private ResultFunction ExecuteFunction(char idFunction, char idSubFunction, string parameter, out string response)
        {
            try
            {
                ResultFunction result = new ResultFunction();
                // While disabled, nothing is sent and the response is empty.
                if (!this.IsEnabled)
                {
                    response = "";
                    result.Ok = false;
                    result.Error = TypeScaleError.BalanzaNoHabilitada;
                    return result;
                }

                TipoTrama tipoTramaResponse = this.Port.ExecuteFunction(idFunction, idSubFunction, parameter, out response);
                
                switch (tipoTramaResponse)
                {
                    // The scale refused the function: a '5','0',"1" request is sent with its
                    // outcome ignored, and the original request is repeated once.
                    case TipoTrama.FunctionNotAccepted:

                        //Limpiar display
                        this.Port.ExecuteFunction('5', '0', "1");

                        //Repite la última función
                        tipoTramaResponse = this.Port.ExecuteFunction(idFunction, idSubFunction, parameter, out response);

                        break;

                    // The port is busy with another request: wait 240 ms and try once more.
                    case TipoTrama.COMPortExecutingFunction:

                        System.Threading.Thread.Sleep(SLEEP_TIME_BUSY_SCALE);
                        tipoTramaResponse = this.Port.ExecuteFunction(idFunction, idSubFunction, parameter, out response);

                        break;

                    default:
                        break;
                }

                switch (tipoTramaResponse)
                {
                    case TipoTrama.Ok:
                        result.Ok = true;
                        result.Error = TypeScaleError.None;

                        break;

                    // Still refused after the retry: InvalidState, unless GetLastError returns a
                    // specific code, which then replaces it.
                    case TipoTrama.FunctionNotAccepted:
                        result.Ok = false;
                        result.Error = TypeScaleError.InvalidState;
                        TypeScaleError error = this.GetLastError();
                        if(error != TypeScaleError.Unknown)
                        {
                            result.Error = error;
                        }

                        break;

                    case TipoTrama.TimeOut:
                        result.Ok = false;
                        result.Error = TypeScaleError.TimeOut;

                        break;
                    case TipoTrama.Busy:
                        result.Ok = false;
                        result.Error = TypeScaleError.Busy;

                        break;
                    case TipoTrama.COMPortExecutingFunction:

                        result.Ok = false;
                        result.Error = TypeScaleError.PortExecutingOtherFunction;

                        break;

                    // An error frame gets its code from the scale directly, or Unknown if that
                    // query fails.
                    case TipoTrama.Error:
                        result.Ok = false;
                        result.Error = this.GetLastError();

                        break;

                    default:
                        result.Ok = false;
                        result.Error = TypeScaleError.Unknown;

                        break;
                }

                return result;
            }
            catch(Exception ex)
            {
                // Any exception leaves the response empty, so callers that parse it only do so
                // after checking Ok.
                response = "";
                return new ResultFunction(ex);
            }
        }

        /// <summary>
        /// Polls the display until the action in progress ends, its error flag is set, a reading
        /// fails, or timeOut seconds pass. With sendRefresh, each good reading is published and
        /// followed by a 120 ms pause; without it, readings follow each other with no pause.
        /// </summary>
        private ResultFunction GetResponseActionInProgress(int timeOut, bool sendRefresh)
        {
            ResultFunction result = new ResultFunction();
            DisplayInfo displayInfoSale = new DisplayInfo();
            bool isTimeOut = false;
            long startTime = DateTime.Now.Ticks;
            do
            {
                displayInfoSale = this.GetDisplayInfo();
                if (displayInfoSale.Ok)
                {
                    if (sendRefresh)
                    {
                        SendRefresh(displayInfoSale);
                        System.Threading.Thread.Sleep(DEFAULT_AUTOREFRESH_INTERVAL);
                    }
                }
                else
                {
                    result = displayInfoSale;
                }

                // Whole seconds since the first poll are compared with timeOut; with timeOut 5,
                // the loop ends at the first check after five seconds.
                isTimeOut = new TimeSpan(DateTime.Now.Ticks - startTime).Seconds >= timeOut;

            }
            while (result.Ok && !isTimeOut && displayInfoSale.Flags.HayAccionEnProgreso && !displayInfoSale.Flags.IsUltimaAccionErroneaEstatica);

            // A failed reading is returned as it is. A timeout becomes TimeOut, and an error flag
            // becomes the scale's error code. Otherwise the result is returned as constructed;
            // callers check for an unset error and put in their own.
            if (result.Ok)
            {
                if (isTimeOut)
                {
                    result.Ok = false;
                    result.Error = TypeScaleError.TimeOut;
                }
                else if (displayInfoSale.Flags.IsUltimaAccionErroneaEstatica)
                {
                    result.Ok = false;
                    result.Error = GetLastError();
                }
            }

            return result;
        }

        /// <summary>
        /// Asks the scale for its last error through the port directly, bypassing ExecuteFunction,
        /// so no refusal retry or IsEnabled check applies and the two cannot call each other in a
        /// loop. A busy port gets one retry after 240 ms.
        /// </summary>
        private TypeScaleError GetLastError()
        {
            TypeScaleError error = TypeScaleError.Unknown;
            try
            {
                string response = "";
                TipoTrama tipoTramaResponse = this.Port.ExecuteFunction('1', '1', "2", out response);
                if (tipoTramaResponse == TipoTrama.COMPortExecutingFunction)
                {
                    System.Threading.Thread.Sleep(SLEEP_TIME_BUSY_SCALE);
                    tipoTramaResponse = this.Port.ExecuteFunction('1', '1', "2", out response);
                }

                if (tipoTramaResponse == TipoTrama.Ok)
                {
                    // Characters 4 and 5 of the response are a hexadecimal code cast to
                    // TypeScaleError, so "1A" gives 26. A short or non-hex response, or any other
                    // exception, yields Unknown.
                    string errorHex = response.Substring(4, 2);
                    int intCode = Convert.ToInt32(errorHex, 16);
                    error = (TypeScaleError)intCode;
                }
            }
            catch
            {
                error = TypeScaleError.Unknown;
            }

            return error;
        }


        #endregion

        #region Events
        /// <summary>
        /// Handle the evento of AutoRefreshTick, ask asincronously for the state of the scale.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            //No lanzar un timer si está ejecutando función el puerto
            // o si está ejecutando una función en Background.
            if (IsExecutingFunction
                || isExecutingBackgroundFunction)
            {
                return;
            }

            // Runs on the Dispatcher thread. An enabled scale gets a background poll. A disabled
            // one gets a single Refresh with IsEnabled false, after which currentDisplayInfo stops
            // repeats until a poll replaces it.
            try
            {
                if (this.IsEnabled)
                {
                    if (this.backgroundWorkerAutorefresh != null)
                    {
                        // Set before starting so the next tick returns early; the completion
                        // handler clears it.
                        this.isExecutingBackgroundFunction = true;
                        this.backgroundWorkerAutorefresh.RunWorkerAsync();
                    }
                }
                else if (currentDisplayInfo == null || currentDisplayInfo.IsEnabled)
                {
                    DisplayInfo displayInfo = new DisplayInfo();
                    displayInfo.IsEnabled = false;
                    currentDisplayInfo = displayInfo;
                    this.SendRefresh(displayInfo);
                }
            }
            catch
            {
                // If RunWorkerAsync throws, for example because the worker is still busy, the flag
                // is released so later ticks can try again.
                this.isExecutingBackgroundFunction = false;
            }
        }


        /// <summary>
        /// Handle the Do work of the auto refresh
        /// </summary>
        private void backgroundWorkerAutorefresh_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and mirrors ExecuteFunction for the display request only. It
            // retries once after a refusal, sending '5','0',"1" first, or after a busy port, then
            // maps the frame type into the DisplayInfo. Unlike ExecuteFunction, a refusal is
            // reported as InvalidState without asking for the last error, and IsEnabled is not
            // checked because timer_Tick already does.
            DisplayInfo displayInfoResult = new DisplayInfo();
            try
            {
                string response = "";
                TipoTrama tipoTramaResponse = this.Port.ExecuteFunction('1', '1', "1", out response);

                switch (tipoTramaResponse)
                {
                    case TipoTrama.FunctionNotAccepted:

                        //Limpiar display
                        this.Port.ExecuteFunction('5', '0', "1");

                        //Repite la última función
                        tipoTramaResponse = this.Port.ExecuteFunction('1', '1', "1", out response);

                        break;

                    case TipoTrama.COMPortExecutingFunction:

                        System.Threading.Thread.Sleep(SLEEP_TIME_BUSY_SCALE);
                        tipoTramaResponse = this.Port.ExecuteFunction('1', '1', "1", out response);

                        break;

                    default:
                        break;
                }

                switch (tipoTramaResponse)
                {
                    case TipoTrama.Ok:
                        displayInfoResult.ParseDisplayInfo(response);
                        displayInfoResult.Ok = true;
                        displayInfoResult.Error = TypeScaleError.None;

                        break;
                    case TipoTrama.FunctionNotAccepted:
                        displayInfoResult.Ok = false;
                        displayInfoResult.Error = TypeScaleError.InvalidState;

                        break;
                    case TipoTrama.TimeOut:
                        displayInfoResult.Ok = false;
                        displayInfoResult.Error = TypeScaleError.TimeOut;

                        break;
                    case TipoTrama.Busy:
                        displayInfoResult.Ok = false;
                        displayInfoResult.Error = TypeScaleError.Busy;

                        break;
                    case TipoTrama.COMPortExecutingFunction:

                        displayInfoResult.Ok = false;
                        displayInfoResult.Error = TypeScaleError.PortExecutingOtherFunction;

                        break;

                    case TipoTrama.Error:
                        displayInfoResult.Ok = false;
                        displayInfoResult.Error = this.GetLastError();

                        break;

                    default:
                        displayInfoResult.Ok = false;
                        displayInfoResult.Error = TypeScaleError.Unknown;
                        break;
                }

                e.Result = displayInfoResult;
            }
            catch (Exception ex)
            {
                e.Result = new DisplayInfo(ex);
            }

        }


        /// <summary>
        /// Handle the end of the task do work of the auto refresh.
        /// </summary>
        private void backgroundWorkerAutorefresh_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                DisplayInfo resultFunction;
                bool isnextAutoRefresh = false;

                // A missing result or a worker error becomes a reading whose error is Unknown.
                if (!(e.Result is DisplayInfo) || e.Error != null)
                {
                    resultFunction = new DisplayInfo();
                    resultFunction.Error = TypeScaleError.Unknown;
                }
                else
                {
                    resultFunction = e.Result as DisplayInfo;
                }

                // Only a timeout counts as a lost connection; other errors keep IsConnected true.
                resultFunction.IsConnected = resultFunction.Error != TypeScaleError.TimeOut;
                resultFunction.IsItemFixed = this.IsItemFixed;
                if (IsModoPacking && CurrentItem != null)
                {
                    resultFunction.Description = CurrentItem.Description;
                }

                this.IsConnected = (resultFunction.Error != TypeScaleError.TimeOut);

                // Computed against the previous reading before that reading is replaced.
                bool isStateChanged = IsStateChanged(currentDisplayInfo, resultFunction);
                // Refresh is sent only when the reading differs and no post-sale hold is active.
                // The stored reading and State are still updated during the hold.
                if (currentDisplayInfo == null
                    || !currentDisplayInfo.AreEquals(resultFunction))
                {
                    isnextAutoRefresh = !displayItem.IsModeSold;

                    currentDisplayInfo = resultFunction;
                    this.State = currentDisplayInfo != null ? currentDisplayInfo.Flags : new DisplayFlags();
                }

                if (this.IsConnected)
                {
                    // The hold ends when the scale no longer reports sale mode; the handler runs
                    // later on the Dispatcher.
                    if (displayItem.IsModeSold && !resultFunction.Flags.IsModoVenta)
                    {
                        SendModeSoldFinished();
                    }
                }
                else
                {
                    // A lost connection drops the local item.
                    displayItem.Clear();
                }

                if (isnextAutoRefresh)
                {
                    this.SendRefresh(currentDisplayInfo);
                    // StateChanged only fires together with a Refresh, so a state change during
                    // the hold is not reported.
                    if (isStateChanged)
                    {
                        this.SendStateChanged(currentDisplayInfo);
                    }
                }
            }
            catch
            {
                //Ok
            }
            finally
            {
                // Always released so the next tick can poll, even if publishing threw.
                this.isExecutingBackgroundFunction = false;
            }
        }

        /// <summary>
        /// Control the changes on the scale.
        /// </summary>
        /// <param name="oldDisplayInfo">Old display info, before the display is refreshed.</param>
        /// <param name="newDisplayInfo">New display info, before the display is refreshed.</param>
        private bool IsStateChanged(DisplayInfo oldDisplayInfo, DisplayInfo newDisplayInfo)
        {
            // True on the first reading, or when a tare flag, the not-weighed-product flag, the
            // price or the units differ, or when the weight has just become stable; losing
            // stability does not count. displayItem.HasItemChanged is called only when none of the
            // other checks differ.
            if (oldDisplayInfo == null ||
                (oldDisplayInfo != null &&
                    (oldDisplayInfo.Flags.HayTara != newDisplayInfo.Flags.HayTara
                    || oldDisplayInfo.Flags.IsTaraFija != newDisplayInfo.Flags.IsTaraFija
                    || oldDisplayInfo.Flags.IsTaraNumerica != newDisplayInfo.Flags.IsTaraNumerica
                    || oldDisplayInfo.Flags.IsProductoNoPesado != newDisplayInfo.Flags.IsProductoNoPesado
                    || oldDisplayInfo.Price != newDisplayInfo.Price
                    || oldDisplayInfo.Units != newDisplayInfo.Units
                    || (!oldDisplayInfo.Flags.HayPesoEstable && newDisplayInfo.Flags.HayPesoEstable)
                    || displayItem.HasItemChanged())))
            {
                return true;
            }
            return false;
        }


        #region InitializationCompleted
        /// <summary>
        /// Event to notify the end of the aycincrone initialization function.
        /// </summary>
        public event EventHandler<InitializationCompletedEventArgs> InitializationCompleted;

        /// <summary>
        /// Posted with BeginInvoke, so the caller does not wait, and the handler list is read only
        /// when the Dispatcher runs the delegate.
        /// </summary>
        private void SendInitializationCompleted(ResultFunction resultInitialization)
        {
            this.dispatcher.BeginInvoke(
               DispatcherPriority.Normal,
               new ThreadStart(
                   delegate
                   {
                       if (InitializationCompleted != null)
                       {
                           InitializationCompleted(this, new InitializationCompletedEventArgs(resultInitialization));
                       }
                   }));

        }




        #endregion

        #region Refresh
        /// <summary>
        /// Event to notify a request for refresh in display.
        /// </summary>
        public event EventHandler<RefreshEventArgs> Refresh;

        /// <summary>
        /// Called from the poll completion, the sale thread and the polling loops. Posting to the
        /// Dispatcher keeps every handler on the constructing thread.
        /// </summary>
        private void SendRefresh(DisplayInfo displayInfo)
        {
            this.dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(
                    delegate
                    {
                        if (Refresh != null)
                        {
                            Refresh(this, new RefreshEventArgs(displayInfo));
                        }
                    }));
        }

        #endregion

        #region StateChanged
        /// <summary>
        /// Event to notify a change of the state of the scale.
        /// </summary>
        public event EventHandler<RefreshEventArgs> StateChanged;

        /// <summary>
        /// Raised synchronously, unlike the other events. Its only caller is the poll completion
        /// handler.
        /// </summary>
        private void SendStateChanged(DisplayInfo displayInfo)
        {
            if (StateChanged != null)
            {
                StateChanged(this, new RefreshEventArgs(displayInfo));
            }
        }
        #endregion

        #region ModeSoldFinished
        /// <summary>
        /// Private: only this class subscribes, in the constructor.
        /// </summary>
        private event EventHandler ModeSoldFinished;

        /// <summary>
        /// Posting defers the item restore until after the current poll completion handler has
        /// finished.
        /// </summary>
        private void SendModeSoldFinished()
        {
            this.dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(
                    delegate
                    {
                        if (ModeSoldFinished != null)
                        {
                            ModeSoldFinished(this, new EventArgs());
                        }
                    }));
        }
        #endregion

        #region SaleCompleted

        /// <summary>
        /// Event to notify the end of the asyncronous sale function.
        /// </summary>
        public event EventHandler<SaleCompletedEventArgs> SaleCompleted;

        /// <summary>
        /// Sends the event to notify the end of the asyncronous sale function.
        /// </summary>
        private void SendSaleCompleted(SaleResult saleResult)
        {
            // Called from the sale's thread-pool thread, so posting is what moves the result onto
            // the Dispatcher thread.
            this.dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new ThreadStart(
                    delegate
                    {
                        if (SaleCompleted != null)
                        {
                            SaleCompleted(this, new SaleCompletedEventArgs(saleResult));
                        }
                    }));
        }

        #endregion

        #endregion

        /// <summary>
        /// Can be toggled at any time. The change takes effect on the next request or tick, and a
        /// request already on the port is not interrupted.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                }
            }
        }
    }
}

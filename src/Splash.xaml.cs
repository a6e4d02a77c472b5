/*
 * Startup screen control that lists the result of each start-up check with an ok or error icon,
 * shows firmware details and an optional error message, and waits for the user to confirm. Show
 * places it on top of the host Canvas given to the constructor and resets it. CheckTest marks one
 * check, and InitializationCompleted stops the spinner and reveals the accept button. Clicking
 * that button removes the control and raises OnClose. The string properties raise PropertyChanged
 * with the control as its own DataContext, and the overall height grows with the error message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace VALTARA
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : UserControl, ISplash, INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Notificación de evento OnClose
        /// </summary>
        public event EventHandler OnClose;

        /// <summary>
        /// Notificación de que una propiedad ha cambiado de valor.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Private members
        /// <summary>
        /// Panel donde colocar el splash
        /// </summary>
        private Canvas hostPanel;

        /// <summary>
        /// Datos de la versión del firmware de la balanza actual
        /// </summary>
        private FirmwareInfo firmwareInfo;

        /// <summary>
        /// Checksum de la librería LibScalesDot2dot1
        /// </summary>
        private string libraryChecksum;

        /// <summary>
        /// Información de puerto de comunicación
        /// </summary>
        private string portInfo;

        /// <summary>
        /// Versión del firmware de la balanza
        /// </summary>
        private string firmwareVersion;

        /// <summary>
        /// Estado de la calibración de la balanza
        /// </summary>
        private string scaleCalibration;

        private string databaseConnection;

        /// <summary>
        /// Imagen de test ok
        /// </summary>
        private BitmapImage imageOk;

        /// <summary>
        /// Imagen de test error
        /// </summary>
        private BitmapImage imageError;
        #endregion

        #region Constructors
        public Splash(Canvas host)
        {
            InitializeComponent();
            this.hostPanel = host;
            // The control is its own DataContext, so bindings inside it resolve against the
            // properties below, which notify through PropertyChanged.
            this.DataContext = this;
            this.FirmwareInfo = new FirmwareInfo();
            // Read after InitializeComponent, which loads the resources declared in the XAML.
            this.imageOk = (BitmapImage)this.Resources["Img_Ok"];
            this.imageError = (BitmapImage)this.Resources["Img_Error"];
            btAceptar.Click += new RoutedEventHandler(btAceptar_Click);
            // The wrapped message's height is known only after layout, so the grid height is
            // recalculated whenever the text block resizes.
            tbErrorMessage.SizeChanged += new SizeChangedEventHandler((sender, e) =>
            {
                RefreshHeightGridInfo();
            });

            // Labels are looked up by key through Strings rather than set in the XAML.
            this.tbLibraryCheckSum.Text = Strings.Get("sLibraryChecksum");
            this.tbScaleAccess.Text = Strings.Get("sScaleAccess"); 
            this.tbScaleVersion.Text = Strings.Get("sScaleVersion"); 
            this.tbScaleCalibration.Text = Strings.Get("sScaleCalibration"); 
            this.tbDatabaseAccess.Text = Strings.Get("sDatabaseAccess"); 
            this.tbVersionDateLabel.Text = Strings.Get("sVersionDate");
            this.tbPasswordIdLabel.Text = Strings.Get("sPasswordId");
            this.tbAccessCountLabel.Text = Strings.Get("sAccessCount");
            this.tbAccessDateLabel.Text = Strings.Get("sLastAccessDate"); 
            this.tbAction.Text = Strings.Get("sInicializando");
            this.btAceptar.Content = Strings.Get("sOk");
        }
        #endregion

        #region Methods
        /// <summary>
        /// Muestra el splash en la ventana principal
        /// </summary>
        public void Show()
        {
            // Acts only when a host exists and the control is not already in it, so a repeated
            // Show does not reset a splash already on screen.
            if (this.hostPanel != null && !this.hostPanel.Children.Contains(this))
            {
                // Int32.MaxValue draws it over any sibling on the host canvas with a lower ZIndex.
                Panel.SetZIndex(this, Int32.MaxValue);
                Clear();
                panelSpin.Visibility = Visibility.Visible;
                spin.IsActive = true;
                this.hostPanel.Children.Add(this);
            }
        }

        /// <summary>
        /// Returns the control to its initial look: it hides the accept button, empties the text
        /// properties and removes every result icon. The error panel is handled separately by
        /// HideMessageError.
        /// </summary>
        private void Clear()
        { 
            btAceptar.Visibility = Visibility.Collapsed;
            this.FirmwareInfo = null;
            this.LibraryChecksum = "";
            this.PortInfo = "";
            this.FirmwareVersion = "";
            this.ScaleCalibration = "";
            this.DatabaseConnection = "";
            this.imgLibraryChecksum.Source = null;
            this.imgScaleAccess.Source = null;
            this.imgScaleVersion.Source = null;
            this.imgScaleCalibration.Source = null;
            this.imgDatabaseConnection.Source = null;
        }

        /// <summary>
        /// Oculta el splash
        /// </summary>
        public void Hide()
        {
            // Does nothing when there is no host or the control is not in it.
            if (this.hostPanel != null && this.hostPanel.Children.Contains(this))
            {
                this.hostPanel.Children.Remove(this);
            }
        }
        
        /// <summary>
        /// Comprueba si un test ha sido satisfactorio o no
        /// </summary>
        /// <param name="testType"></param>
        /// <param name="result"></param>
        public void CheckTest(TestType testType, bool result)
        {
            // True shows the ok image and false the error image; a test type not listed in the
            // switch changes nothing.
            ImageSource image = result ? this.imageOk : this.imageError;
            switch(testType)
            {
                case TestType.LibraryCheckSum:
                    this.imgLibraryChecksum.Source = image;
                    break;
                case TestType.ScaleAccess:
                    this.imgScaleAccess.Source = image;
                    break;
                case TestType.ScaleVersion:
                    this.imgScaleVersion.Source = image;
                    break;
                case TestType.ScaleCalibration:
                    this.imgScaleCalibration.Source = image;
                    break;
                case TestType.ServerConnection:
                    this.imgDatabaseConnection.Source = image;
                    break;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Datos de la versión del firmware de la balanza actual
        /// </summary>
        public FirmwareInfo FirmwareInfo
        {
            get
            {
                return this.firmwareInfo;
            }
            set
            {
                this.firmwareInfo = value;
                SendPropertyChanged("FirmwareInfo");
            }
        }

        /// <summary>
        /// Checksum de la librería LibScalesDot2dot1
        /// </summary>
        public string LibraryChecksum
        {
            get
            {
                return this.libraryChecksum;
            }
            set
            {
                this.libraryChecksum = value;
                SendPropertyChanged("LibraryChecksum");
            }
        }

        /// <summary>
        /// Información de puerto de comunicación
        /// </summary>
        public string PortInfo
        {
            get
            {
                return this.portInfo;
            }
            set
            {
                this.portInfo = value;
                SendPropertyChanged("PortInfo");
            }
        }

        /// <summary>
        /// Versión del firmware de la balanza
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return this.firmwareVersion;
            }
            set
            {
                this.firmwareVersion = value;
                SendPropertyChanged("FirmwareVersion");
            }
        }

        /// <summary>
        /// Estado de la calibración de la balanza
        /// </summary>
        public string ScaleCalibration
        {
            get
            {
                return this.scaleCalibration;
            }
            set
            {
                this.scaleCalibration = value;
                SendPropertyChanged("ScaleCalibration");
            }
        }

        public string DatabaseConnection
        {
            get
            {
                return this.databaseConnection;
            }
            set
            {
                this.databaseConnection = value;
                SendPropertyChanged("DatabaseConnection");
            }
        }
        #endregion

        #region ISplash
        /// <summary>
        /// Ends the waiting state: the spinner stops and the accept button appears, and clicking it
        /// hides the splash and raises OnClose.
        /// </summary>
        public void InitializationCompleted()
        {
            panelSpin.Visibility = Visibility.Collapsed;
            spin.IsActive = false;
            btAceptar.Visibility = Visibility.Visible;
        }

        public void ShowMessageError(string message)
        {
            PanelErrorMessage.Visibility = Visibility.Visible;
            tbErrorMessage.Text = message;
            // Called right away as well as from SizeChanged, because ActualHeight may still hold
            // the previous layout until WPF measures the new text.
            RefreshHeightGridInfo();
        }

        public void HideMessageError()
        {
            PanelErrorMessage.Visibility = Visibility.Collapsed;
            tbErrorMessage.Text = "";
            // With the panel collapsed, RefreshHeightGridInfo adds nothing, which returns the grid
            // to 300.
            RefreshHeightGridInfo();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Sets the outer grid to its base of 300 plus the message height capped at 220, so it
        /// ranges from 300 to 520. An explicit Height wins; NaN means the block is auto-sized, so
        /// ActualHeight is used instead. Example: a message 80 high gives 380, and one 300 high
        /// gives 520.
        /// </summary>
        private void RefreshHeightGridInfo()
        {
            double heightMsg = 0;
            if (PanelErrorMessage.Visibility == System.Windows.Visibility.Visible)
            {
                if (!double.IsNaN(tbErrorMessage.Height))
                {
                    heightMsg = tbErrorMessage.Height;
                }
                else if (!double.IsNaN(tbErrorMessage.ActualHeight))
                {
                    heightMsg = tbErrorMessage.ActualHeight;
                }           
            }
            GridInfo.Height = 300 + Math.Min(heightMsg, 220);
        }

        /// <summary>
        /// Evento clic sobre botón aceptar
        /// </summary>
        private void btAceptar_Click(object sender, RoutedEventArgs e)
        {
            // The splash is removed from the host before OnClose fires, so handlers already see it
            // gone.
            Hide();
            //Lanza evento
            if (this.OnClose != null)
            {
                this.OnClose(this, new EventArgs());
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Notifica de los cambios de las propiedades
        /// </summary>
        /// <param name="propertyName"></param>
        protected void SendPropertyChanged(String propertyName)
        {
            //Notificación de evento sobre el objeto Attributes
            if (this.PropertyChanged != null)
            {
                // Handlers receive the property name exactly as passed; it must match the
                // property's name for bindings to update.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}

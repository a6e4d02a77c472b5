/*
 * Shows a scale's live readings in a WPF control and reports which area the user clicked. Setting
 * Scale subscribes to that scale's Refresh event, and scale_Refresh passes each accepted
 * DisplayInfo to a DisplayVisualization, which is the control's DataContext. The XAML bindings
 * then redraw from that object's change notifications. A mouse-up on one of four grids (weight,
 * price, description, tare) raises DisplayClick with the matching DisplayPart. The Is...Selected
 * properties light the glow rectangle of one area, and SetCapacity writes the capacity labels.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;


namespace VALTARA
{
    /// <summary>
    /// Lógica de interacción para Display.xaml
    /// </summary>
    public partial class Display : UserControl, IDisplay
    {
        #region Fields

        /// <summary>
        /// View model bound as DataContext; every accepted refresh is copied into it, so the XAML
        /// never reads the scale directly.
        /// </summary>
        private DisplayVisualization visualization;
        private IScale scale;
        /// <summary>
        /// Each flag is written only by its own property setter. Selecting one area hides the other
        /// glows but leaves the other flags as they were, so more than one getter can return true.
        /// </summary>
        private bool isWeightSelected = false;
        private bool isPriceSelected = false;
        private bool isDescriptionSelected = false;
        private bool isTareSelected = false;
        #endregion

        #region Constructors

        public Display()
        {
            // Must run first: it creates the named grids and text blocks that the handler hookups
            // and SetCurrency depend on.
            InitializeComponent();
            this.visualization = new DisplayVisualization();
            // Bindings resolve against this instance, so replacing the field later would not
            // rebind the XAML unless DataContext is reassigned too.
            this.DataContext = this.visualization;
            // Runs after the view model exists because it writes into it. With two decimals the
            // price mask becomes "#0.00" and the price background "0000.00".
            this.SetCurrency("€", 2);
            // Preview (tunnelling) events reach the grid before any child element can handle the
            // mouse-up, so a click on text inside the grid still counts.
            this.GridWeight.PreviewMouseUp += new MouseButtonEventHandler(GridWeight_PreviewMouseUp);
            this.GridPrice.PreviewMouseUp += new MouseButtonEventHandler(GridPrice_PreviewMouseUp);
            this.GridDescription.PreviewMouseUp += new MouseButtonEventHandler(GridDescription_PreviewMouseUp);
            this.GridTare.PreviewMouseUp += new MouseButtonEventHandler(GridTare_PreviewMouseUp);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The scale whose Refresh events drive this display.
        /// </summary>
        public IScale Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                // Reassigning the same scale does nothing, so the handler is never attached twice.
                // Unhooking the old scale first keeps a display from being fed by two scales.
                if (this.scale != value)
                {
                    if (this.scale != null)
                    {
                        this.scale.Refresh -= new System.EventHandler<RefreshEventArgs>(scale_Refresh);
                    }
                    this.scale = value;
                    this.scale.Refresh += new System.EventHandler<RefreshEventArgs>(scale_Refresh);
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets the maximum, minimum and step labels for a capacity index from 0 to 9; any other
        /// index leaves the labels as they were. Paired values such as "6/15 kg" and "e = 2/5" show
        /// two ranges with their own steps.
        /// </summary>
        public void SetCapacity(int index)
        {
            switch (index)
            {
                case 0:
                    this.tbScaleMax.Text = "6 kg";
                    this.tbScaleMin.Text = "40 g";
                    this.tbStep.Text = "e = 2";
                    break;
                case 1:
                    this.tbScaleMax.Text = "15 kg";
                    this.tbScaleMin.Text = "100 g";
                    this.tbStep.Text = "e = 5";
                    break;
                case 2:
                    this.tbScaleMax.Text = "30 kg";
                    this.tbScaleMin.Text = "200 g";
                    this.tbStep.Text = "e = 10";
                    break;
                case 3:
                    this.tbScaleMax.Text = "6/15 kg";
                    this.tbScaleMin.Text = "40 g";
                    this.tbStep.Text = "e = 2/5";
                    break;
                case 4:
                    this.tbScaleMax.Text = "15/30 kg";
                    this.tbScaleMin.Text = "100 g";
                    this.tbStep.Text = "e = 5/10";
                    break;
                case 5:
                    this.tbScaleMax.Text = "12 kg";
                    this.tbScaleMin.Text = "40 g";
                    this.tbStep.Text = "e = 2";
                    break;
                case 6:
                    this.tbScaleMax.Text = "30 kg";
                    this.tbScaleMin.Text = "100 g";
                    this.tbStep.Text = "e = 5";
                    break;
                case 7:
                    this.tbScaleMax.Text = "3 kg";
                    this.tbScaleMin.Text = "20 g";
                    this.tbStep.Text = "e = 1";
                    break;
                case 8:
                    this.tbScaleMax.Text = "6 kg";
                    this.tbScaleMin.Text = "20 g";
                    this.tbStep.Text = "e = 1";
                    break;
                case 9:
                    this.tbScaleMax.Text = "3/6 kg";
                    this.tbScaleMin.Text = "20 g";
                    this.tbStep.Text = "e = 1/2";
                    break;
            }
        }

        #region Private Methods

        private void scale_Refresh(object sender, RefreshEventArgs e)
        {
            // A refresh is shown only when it reports Ok or reports a lost connection. A connected
            // but not Ok reading is dropped, so the last good values stay on screen.
            if (e.DisplayInfo.Ok || !e.DisplayInfo.IsConnected)
                this.visualization.AssignDisplayInfo(e.DisplayInfo);
        }


        #endregion

        #region IDisplay Members

        /// <summary>
        /// Places the control on the canvas at the given point only once. A null host does nothing,
        /// and if the control is already a child the call returns without moving it.
        /// </summary>
        public void Show(Canvas hostPanel, Point position)
        {
            if (hostPanel != null)
            {
                if (!hostPanel.Children.Contains(this))
                {
                    Canvas.SetTop(this, position.Y);
                    Canvas.SetLeft(this, position.X);
                    hostPanel.Children.Add(this);
                }
            }
        }

        /// <summary>
        /// Forwards to the view model. Changing the decimals also rebuilds its number mask and
        /// price background; see DisplayVisualization.CurrencyDecimals.
        /// </summary>
        public void SetCurrency(string initials, int decimals)
        {
            this.visualization.CurrencyInitials = initials;
            this.visualization.CurrencyDecimals = decimals;
        }

        #endregion
        /// <summary>
        /// True lights the price glow and hides the other three glows. False collapses only the
        /// price glow and leaves the others untouched.
        /// </summary>
        public bool IsPriceSelected
        {
            get
            {
                return this.isPriceSelected;
            }
            set
            {
                this.isPriceSelected = value;
                // Deselecting uses Collapsed, which frees layout space. Hiding the other glows
                // uses Hidden, which keeps their space, so the two paths lay out differently.
                this.RectPriceGlow.Visibility = this.isPriceSelected
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;
                if (this.isPriceSelected)
                {
                    this.RectDescriptionGlow.Visibility = Visibility.Hidden;
                    this.RectWeightGlow.Visibility = Visibility.Hidden;
					this.RectTareGlow.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsPriceSelected, for the description area.
        /// </summary>
        public bool IsDescriptionSelected
        {
            get
            {
                return this.isDescriptionSelected;
            }
            set
            {
                this.isDescriptionSelected = value;
                this.RectDescriptionGlow.Visibility = this.isDescriptionSelected
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;
                if (this.isDescriptionSelected)
                {
                    this.RectPriceGlow.Visibility = Visibility.Hidden;
                    this.RectWeightGlow.Visibility = Visibility.Hidden;
					this.RectTareGlow.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsPriceSelected, for the weight area.
        /// </summary>
        public bool IsWeightSelected
        {
            get
            {
                return this.isWeightSelected;
            }
            set
            {
                this.isWeightSelected = value;
                this.RectWeightGlow.Visibility = this.isWeightSelected
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;
                if (this.isWeightSelected)
                {
                    this.RectPriceGlow.Visibility = Visibility.Hidden;
                    this.RectDescriptionGlow.Visibility = Visibility.Hidden;
					this.RectTareGlow.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsPriceSelected, for the tare area.
        /// </summary>
        public bool IsTareSelected
        {
            get
            {
                return this.isTareSelected;
            }
            set
            {
                this.isTareSelected = value;
                this.RectTareGlow.Visibility = this.isTareSelected
                                                    ? Visibility.Visible
                                                    : Visibility.Collapsed;

                if (this.isTareSelected)
                {
                    this.RectPriceGlow.Visibility = Visibility.Hidden;
                    this.RectDescriptionGlow.Visibility = Visibility.Hidden;
					this.RectWeightGlow.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Each grid handler only maps its grid to a DisplayPart; the selection state is not
        /// changed here and is left to whoever handles DisplayClick.
        /// </summary>
        void GridWeight_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SendDisplayClick(DisplayPart.Weight);
        }

        void GridPrice_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SendDisplayClick(DisplayPart.Price);
        }

        void GridTare_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SendDisplayClick(DisplayPart.Tare);
        }

        void GridDescription_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            SendDisplayClick(DisplayPart.Description);
        }

        /// <summary>
        /// Raises DisplayClick when anyone is subscribed; with no subscribers the click is ignored.
        /// </summary>
        private void SendDisplayClick(DisplayPart part)
        {
            if (DisplayClick != null)
                DisplayClick(this, new DisplayClickEventArgs(part));
        }

        /// <summary>
        /// Raised with the clicked area on mouse-up over the weight, price, description or tare
        /// grid.
        /// </summary>
        public event EventHandler<DisplayClickEventArgs> DisplayClick;
    }
}

/*
 * Floating wait window whose OK button and waiting text can be shown or hidden through two
 * properties. Each setter stores the value and applies it to its control at once, and the OK
 * button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace KoreanWar.PC.Controls
{
    public partial class ProgressWindow : FloatableWindow
    {
        /// <summary>
        /// These defaults only feed the getters; the controls keep their markup visibility until a
        /// setter runs.
        /// </summary>
        private Visibility _OkButtonVisibility = Visibility.Collapsed;
        private Visibility _TextVisibility = Visibility.Visible;

        public ProgressWindow()
        {
            InitializeComponent();
        }

        #region Constructor
        public ProgressWindow(BitmapImage imgSrc)
        {
            InitializeComponent();

        }
        #endregion

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
             
        public Visibility OkButtonVisibility
        {
            get { return _OkButtonVisibility; }
            set { _OkButtonVisibility = value; OkButton.Visibility = value; }
        }


        public Visibility TextVisibility
        {
            get { return _TextVisibility; }
            set { _TextVisibility = value; txtWait.Visibility = value; }
        }
    }
}

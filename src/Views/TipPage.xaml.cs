using System.Windows;
using System.Windows.Input;

namespace _4gCellularControl.Views
{
    /// <summary>
    /// Shows a message with an OK button that closes it.
    /// </summary>
    public partial class TipPage : Window
    {
        public TipPage(string message)
        {
            InitializeComponent();
            Message.Text = message;
        }
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}

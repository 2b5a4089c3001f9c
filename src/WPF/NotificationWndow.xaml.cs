/*
 * Window that shows the message passed to its constructor and closes when the OK button is
 * clicked.
 */
using System.Windows;

namespace Get.Front.DalmeNix.WPF
{
    public partial class NotificationWndow
    {
        public NotificationWndow(string message)
        {
            InitializeComponent();
            lbl_Message.Text = message;

        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

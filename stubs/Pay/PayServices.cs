// Stand-in for the maker's payment service (OpenClawInstaller.Pay): its contact window is a plain window with contact text.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OpenClawInstaller.Pay.Interfaces;

namespace OpenClawInstaller.Pay.Interfaces
{
    public interface IPayServices
    {
        void OpenContactUsWindow();
    }
}

namespace OpenClawInstaller.Pay
{
    public class PayServices : IPayServices
    {
        /// <summary>
        /// Shows the contact text in a modal window over the active one.
        /// </summary>
        public void OpenContactUsWindow()
        {
            var window = new Window
            {
                Title = "联系我们",
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive),
                Content = new TextBlock
                {
                    Text = "遇到问题或有建议？请在帮助中心填写留言并提交，我们会尽快处理。",
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 360,
                    Margin = new Thickness(24)
                }
            };
            window.ShowDialog();
        }
    }
}

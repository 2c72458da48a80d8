/*
 * Holds the seller details built into the player and shows the app's message boxes. Each box is
 * titled with MainWindow.strAppName and owned by the given window.
 */
using System.Windows;
using WinPlayWPF;

namespace CSS
{
    class CUtility
    {
        /// <summary>
        /// This build's seller; a video made for another seller's player is refused.
        /// </summary>
        public static CCustomerData GetCustomerData()
        {
            // A new object is built on each call, so a caller that changes its properties does not
            // affect later calls.
            return new CCustomerData()
            {
                CustomerID = "YOURID0000",
                CustomerCompany = "Your Video Seller",
                CustomerControlPanel = "https://panel.seller.example/WinPlay.ashx",
                CustomerPhone = "+00 0000 000000",
                CustomerEMail = "support@seller.example",
                CustomerASHHandler = ""
            };
        }

        public static void ShowOKMessageBox(string strMessage, Window wndOwner)
        {
            MessageBox.Show(wndOwner, strMessage, MainWindow.strAppName, MessageBoxButton.OK);
        }

        /// <summary>
        /// True when Yes is clicked.
        /// </summary>
        public static bool ShowYesNoMessageBox(string strMessage, Window wndOwner)
        {
            // Any result other than Yes returns false.
            return MessageBox.Show(wndOwner, strMessage, MainWindow.strAppName, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }
}

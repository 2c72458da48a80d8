/*
 * Bookmark dialog. The list view shows the CDBBookMarks list loaded from the given path. Add
 * appends a bookmark at the position passed in and saves the file. Go puts the chosen bookmark's
 * position in PlayPos and closes the dialog with DialogResult true.
 */
using System.Windows;
using CSS;
using WinPlayWPF.Controllers;
using WinPlayWPF.Models;

namespace WinPlayWPF
{
    /// <summary>
    /// Lists the video's bookmarks, adds one at the current position, and returns the chosen one.
    /// </summary>
    public partial class frmAddBookMarks : Window
    {
        private CDBBookMarks dbBookMarks;
        private double dCurrentPos;

        public double PlayPos { private set; get; }

        public frmAddBookMarks(string strBookMarkPath, double dCurrentPosIn, Window wndOwner)
        {
            InitializeComponent();
            Owner = wndOwner;
            dCurrentPos = dCurrentPosIn;
            dbBookMarks = new CDBBookMarks(strBookMarkPath);
            lvBookMarks.ItemsSource = dbBookMarks.BookMarks;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            dbBookMarks.BookMarks.Add(new CBookMark() { Description = txtDescription.Text, Position = dCurrentPos });
            dbBookMarks.SerializeList();
            // Redraws the view from the list after the Add.
            lvBookMarks.Items.Refresh();
            txtDescription.Text = "";
        }

        private void btnGo_Click(object sender, RoutedEventArgs e)
        {
            CBookMark bm = lvBookMarks.SelectedItem as CBookMark;
            if (bm == null)
            {
                CUtility.ShowOKMessageBox("Please choose a bookmark.", this);
                return;
            }
            PlayPos = bm.Position;
            // Setting DialogResult closes the dialog. PlayPos stays 0 when Go was not used, so
            // ShowDialog's result tells whether PlayPos holds a chosen position.
            DialogResult = true;
        }
    }
}

/*
 * Checks that bookmarks saved by SerializeList are read back by a new CDBBookMarks on the same
 * file. The test starts from a random temp file name that has not been created, and expects an
 * empty list for it.
 */
using System.IO;
using WinPlayWPF.Controllers;
using WinPlayWPF.Models;
using Xunit;

namespace WinPlayWPF.Tests
{
    public class CDBBookMarksTests
    {
        [Fact]
        public void SavedBookMarksComeBackFromTheSameFile()
        {
            string strFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                CDBBookMarks db = new CDBBookMarks(strFile);
                Assert.Empty(db.BookMarks);
                db.BookMarks.Add(new CBookMark() { Description = "Intro", Position = 12.5 });
                db.SerializeList();

                CBookMark bm = Assert.Single(new CDBBookMarks(strFile).BookMarks);
                Assert.Equal("Intro", bm.Description);
                Assert.Equal(12.5, bm.Position);
            }
            finally
            {
                // Removes the temp file even when an assertion fails. File.Delete does not throw
                // if the file was never written.
                File.Delete(strFile);
            }
        }
    }
}

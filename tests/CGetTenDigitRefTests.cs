using CSS;
using Xunit;

namespace WinPlayWPF.Tests
{
    public class CGetTenDigitRefTests
    {
        [Fact]
        public void AuthorisationHashIsUpperCaseMD5()
        {
            // Pins CalculateMD5Hash's output to a known upper-case MD5 of a fixed input string.
            Assert.Equal("47A37DE1A5448E89512203FB77FA232E", CGetTenDigitRef.CalculateMD5Hash("OK" + "12345" + "uauth+pccode"));
        }
    }
}

/*
 * Turns this PC's processor IDs and baseboard serial numbers, read through WMI, into a ten-digit
 * reference. The joined text is hashed with MD5, and part of that hash is reduced to ten decimal
 * digits.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace CSS
{
    class CGetTenDigitRef
    {
        /// <summary>
        /// Ten decimal digits derived from this PC's processor and motherboard, read through WMI.
        /// </summary>
        public string Get10DigitRef()
        {
            string strHash = CalculateMD5Hash(ReadWMI("Win32_Processor", "ProcessorId") + ReadWMI("Win32_BaseBoard", "SerialNumber"));
            // Fifteen hex digits are 60 bits, so they always fit a ulong. The modulo keeps the
            // last ten decimal digits, and D10 pads with leading zeros, so 42 gives 0000000042.
            ulong ulRef = Convert.ToUInt64(strHash.Substring(0, 15), 16);
            return (ulRef % 10000000000UL).ToString("D10");
        }

        private static string ReadWMI(string strClass, string strProperty)
        {
            StringBuilder sb = new StringBuilder();
            using (ManagementClass mc = new ManagementClass(strClass))
            {
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // Values from all instances are appended in enumeration order, and a null
                    // property adds nothing.
                    sb.Append(Convert.ToString(mo[strProperty]));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// MD5 of the text as 32 upper-case hexadecimal characters.
        /// </summary>
        public static string CalculateMD5Hash(string strInput)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(strInput)))
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}

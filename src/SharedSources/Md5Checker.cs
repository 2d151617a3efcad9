/*
 * Computes the MD5 of a file's contents as a 32-character lowercase hex string, streaming the file
 * rather than loading it whole; a missing or unreadable file throws to the caller.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SharedSources
{
    public class Md5Checker
    {
        public static string GetHash(string pathSrc)
        {
            StringBuilder sb = new StringBuilder();
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream objStream = File.OpenRead(pathSrc))
                {
                    byte[] byteData = md5.ComputeHash(objStream);

                    foreach (byte obj in byteData)
                    {
                        sb.Append(obj.ToString("x2").ToLower());
                    }
                }
            }

            return sb.ToString();
        }
    }
}

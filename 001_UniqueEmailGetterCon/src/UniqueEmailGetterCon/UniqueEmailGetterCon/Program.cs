/*
 * Fetches a value from a web service for a user and hashed password, writes it to the file named
 * on the command line, and logs each attempt to an appending log file. Main checks for four
 * arguments, then calls getUniqueEmailAddress. That method hashes the password with SHA-1 (Base64)
 * or MD5 (hex), tries the HTTPS address first and then the HTTP address, and returns "002" if both
 * fail. writeToFile appends log lines, writeResToFile overwrites the result file, and both return
 * "003" when writing throws.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;

namespace UniqueEmailGetterCon
{
    class Program
    {
        static void Main(string[] args)
        {
            String actualDateTime = DateTime.Now.ToString();
            if (args.Length == 4)
            {
                String us = args[0];
                String pass = args[1];
                bool sha1;
                // Only the exact lowercase string "true" selects SHA-1; any other value, including
                // "True", selects MD5.
                if ((args[2]) == "true") { sha1 = true; }
                else sha1 = false;

                String path = args[3];
                writeResToFile(path, Program.getUniqueEmailAddress(us, pass, sha1));
            }
            else
            {
                // With the wrong argument count nothing is fetched and the result file is left
                // untouched; only this log line is written.
                String logError = "<" + actualDateTime + ">" + "<url= Insuficient parameter number  -USER PASSWORD SHA1 PATH" + ">";
                writeToFile("selmelia.log", logError);
            }
        }

        

       
        public static string getUniqueEmailAddress(string us, string pass, Boolean sha1)
        {
            String URL = "https://www.service.example/modelo/webserver.php?user=";
            String alt_URL = "http://www.service.example/modelo/webserver.php?user=";
            String hashedPass;
            String result;
            String actualDateTime = DateTime.Now.ToString();


            try
            {
                if (sha1) { hashedPass = strTosha1(pass); }
                else { hashedPass = strTomd5(pass); };
                // Base64 output can contain '+', '/' and '=', so the hash is escaped before it
                // goes into the query string.
                hashedPass = Uri.EscapeDataString(hashedPass);

                URL = URL + us + "&pass=";
                URL += hashedPass;

                alt_URL = alt_URL + us + "&pass=";
                alt_URL += hashedPass;

                using (WebClient wb = new WebClient())
                {
                    result = wb.DownloadString(URL);
                }


                // Drops the response's last character; an empty response makes Substring throw,
                // which sends control to the HTTP retry.
                result = result.Substring(0, (result.Length - 1));
                // Cutting at the last '=' leaves the hashed password out of the logged URL.
                String logOK = "<" + actualDateTime + ">" + "<url=" + (URL.Substring(0, URL.LastIndexOf('=') + 1)) + " >< result="+result +" >";
                writeToFile("selmelia.log", logOK);
            }
            catch
            {
                // Any exception in the first attempt, from hashing through logging, leads to this
                // retry with the same user and hash.
                try
                {
                    using (WebClient wb = new WebClient())
                    {
                        result = wb.DownloadString(alt_URL);
                    }


                    result = result.Substring(0, (result.Length - 1));
                    String logAlt = "<" + actualDateTime + ">" + "<url=" + (alt_URL.Substring(0, alt_URL.LastIndexOf('=') + 1)) + "><result=" + result + ">";
                    writeToFile("selmelia.log", logAlt);
                
                }

                catch
                {
                    result = "002";
                    String logError = "<" + actualDateTime + ">" + "<result=" + result + ">";
                    writeToFile("selmelia.log", logError);
                }
                
                
            }
            return result;

        }

        /*Funciones de encriptación*/

        private static string strTosha1(string str)
        {
            string Result = "";
            try
            {
                SHA1 SHA1Hasher = SHA1.Create();
                Encoding enc = new System.Text.ASCIIEncoding();
                byte[] data = enc.GetBytes(str);
                SHA1Hasher.ComputeHash(data);

                // Reads the digest stored by the earlier ComputeHash call, so 20 bytes become 28
                // Base64 characters; if anything throws, an empty string is returned.
                Result = Convert.ToBase64String(SHA1Hasher.Hash);
            }
            catch (Exception)
            {
            }

            return Result;


        }

        private static string strTomd5(String Value)
        {
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            byte[] data = System.Text.Encoding.ASCII.GetBytes(Value);
            data = x.ComputeHash(data);
            String ret = "";
            // Each byte becomes two lowercase hex digits, so the 16-byte digest gives 32
            // characters.
            for (int i = 0; i < data.Length; i++)
                ret += data[i].ToString("x2").ToLower();
            return ret;
        }


        /*Funciones auxiliares*/

        private static string writeToFile( String path, string line)
        {
            String result = "OK";

            try
            {
                // Append mode lets log lines build up across runs.
                System.IO.StreamWriter file = new System.IO.StreamWriter(path, true);
                file.WriteLine(line);

                file.Close();
            }
            catch
            {
                result = "003";
            }
            return result;

        }

        private static string writeResToFile(String path, string line)
        {
            String result = "OK";

            try
            {
                // Without the append flag, each run replaces the result file's contents.
                System.IO.StreamWriter file = new System.IO.StreamWriter(path);
                file.WriteLine(line);

                file.Close();
            }
            catch
            {
                result = "003";
            }
            return result;

        }
    }
}

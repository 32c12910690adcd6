/*
 * Builds the path of the per-user mail settings file under the application data folder. It creates
 * each intermediate folder on every access, so callers can read or write the file directly.
 */
using System;
using System.IO;

namespace Mivolix.Mail
{
    public static class MailEnvironment
    {
        public static string AccountFile
        {
            get
            {
                string p = Environment.GetFolderPath(
                    Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Mivolix";
                
                Directory.CreateDirectory(p);
                p += Path.DirectorySeparatorChar + "EMP-Solution";
                
                Directory.CreateDirectory(p);
                p += Path.DirectorySeparatorChar + "MailAction";
                
                Directory.CreateDirectory(p);
                
                return p + Path.DirectorySeparatorChar + "MailSettings.xml";
            }
        }
    }
}

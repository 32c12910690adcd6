/*
 * Loads a saved mail action from the XML file named by the first argument, gives it every further
 * argument as a file and runs it. When it throws ActionException, the program writes the error
 * messages to standard error and exits with 1; otherwise it exits with 0.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Mail;

namespace Host
{
    /// <summary>
    /// ホストの役目を果たす例です。保存されたアクションを読み込み、ファイルを渡して実行します。
    /// 使い方: Host.exe ACTION.xml [FILE ...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            MailActionImpl action;
            using (StreamReader sr = new StreamReader(args[0]))
            {
                action = (MailActionImpl)new XmlSerializer(typeof(MailActionImpl)).Deserialize(sr);
            }
            // Index 0 is the action file, so file paths start at 1.
            for (int i = 1; i < args.Length; i++)
            {
                action.AddFile(new ActionFile(args[i]));
            }
            try
            {
                action.DoAction();
            }
            catch (ActionException ex)
            {
                Console.Error.WriteLine(ex.Message);
                if (ex.InnerException != null)
                {
                    Console.Error.WriteLine(ex.InnerException.Message);
                }
                return 1;
            }
            Console.WriteLine("Sent: " + action.Name);
            return 0;
        }
    }
}

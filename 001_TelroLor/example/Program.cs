using System;
using System.Configuration;
using System.IO;
using IxdaVo;
using SelvaZa;
using TelroLor;

namespace TelroLorExample
{
    /// <summary>
    /// Does the web service's part: logs the user in with PVSupportWCF.Login, checks the token
    /// with CheckUser, prints the licence state and hands each request file to
    /// EvneliaServerParser.ParserMain, printing every answer. The settings (Server, Database,
    /// DatabaseSys, DatabaseDocs, DatabaseArchiv, Modul, ModulNazev) are in App.config.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("TelroLorExample USER PASSWORD [REQUESTFILE...]");
                return -1;
            }
            string modul = ConfigurationManager.AppSettings["Modul"];
            string answer = PVSupportWCF.Login(args[0], args[1], "<Set><AndroidIDF>TelroLorExample</AndroidIDF><AndroidVersion>1</AndroidVersion></Set>", modul);
            Console.WriteLine(answer);
            if (!answer.StartsWith(PVSupportWCF.ANSWER_OK))
            {
                return 1;
            }

            PVDBManager manager = new PVDBManager();
            manager.CreateConnection(PVSupportWCF.GetAppServer(), PVSupportWCF.GetAppDatabase(), args[0], args[1]);
            int iuzivatelid;
            if (!PVSupportWCF.CheckUser(manager, answer, out iuzivatelid, modul))
            {
                Console.WriteLine(PVSupportWCF.ERROR_UNKNOWNUSER);
                return 1;
            }
            manager.UzivatelID = iuzivatelid;
            Console.WriteLine(PVSupportWCF.Licence(answer, manager, modul, ConfigurationManager.AppSettings["ModulNazev"]));
            EvneliaTicket ticket = EvneliaTicket.CreateTicket(args[0], args[1], PVSupportWCF.GetAppDatabase());
            for (int i = 2; i < args.Length; i++)
            {
                string result;
                string error = EvneliaServerParser.ParserMain(ticket, manager, File.ReadAllText(args[i]), out result);
                Console.WriteLine(error != "" ? error : result);
            }
            return 0;
        }
    }
}

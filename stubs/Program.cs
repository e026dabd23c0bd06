// Starts the stand-ins for the servers that can't be had here (the SEFAZ web services and the ERP's api/Agente) and waits.
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    public class Program
    {
        /// <summary>
        /// Argumentos opcionais: o prefixo do stand-in da SEFAZ, o do ERP e a pasta de dados (o ERP usa a subpasta erp).
        /// </summary>
        static void Main(string[] args)
        {
            var prefixoSefaz = args.Length > 0 ? args[0] : "http://localhost:8090/";
            var prefixoErp = args.Length > 1 ? args[1] : "http://localhost:8091/";
            var pastaDados = args.Length > 2 ? args[2] : PastaDados();

            SefazStub.Iniciar(prefixoSefaz, pastaDados);
            Console.WriteLine("SEFAZ stand-in listening on " + prefixoSefaz + " (data: " + pastaDados + ")");
            ErpStub.Iniciar(prefixoErp, Path.Combine(pastaDados, "erp"));
            Console.WriteLine("ERP stand-in listening on " + prefixoErp + "api/Agente/");

            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// A pasta "dados" mais próxima subindo a partir da pasta do executável (stubs/dados quando
        /// ele está em stubs/bin/...); sem nenhuma, "dados" ao lado do executável.
        /// </summary>
        static string PastaDados()
        {
            var pastaExe = AppDomain.CurrentDomain.BaseDirectory;
            for (var pasta = new DirectoryInfo(pastaExe); pasta != null; pasta = pasta.Parent)
            {
                if (Directory.Exists(Path.Combine(pasta.FullName, "dados")))
                    return Path.Combine(pasta.FullName, "dados");
            }
            return Path.Combine(pastaExe, "dados");
        }
    }
}

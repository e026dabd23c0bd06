/*
 * Builds the tray icon and one Service instance, and hosts that instance over a web binding with
 * the CORS behavior on its endpoint. It then opens the host before entering the message loop,
 * which blocks and keeps the process alive without any form.
 */
using System;
using System.Drawing;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Windows.Forms;

namespace Cert
{
    static class Program
    {
        /// <summary>
        /// Põe o ícone na bandeja e abre o serviço REST no endereço do primeiro argumento (padrão http://localhost:8092/)
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "http://localhost:8092/";

            var icone = new NotifyIcon() { Icon = SystemIcons.Application, Visible = true, Text = "Agente" };
            var servico = new Service(icone);

            var host = new WebServiceHost(servico, new Uri(address));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IService), new WebHttpBinding(), "");
            endpoint.Behaviors.Add(new CorsEnabledService.EnableCorsEndpointBehavior());
            endpoint.Behaviors.Add(new CaldaNia.NFCReaderService.BehaviorAttribute());
            host.Open();

            // This call blocks until the application exits, and the host is not closed anywhere in
            // this method.
            Application.Run();
        }
    }
}

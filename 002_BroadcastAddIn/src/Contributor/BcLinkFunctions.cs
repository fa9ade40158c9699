/*
 * Exposes hidden Excel worksheet functions, registered through ExcelDna attributes, that start,
 * stop, inspect and feed a contribution link. BCSTART and BCSTOP call BcLink and turn the returned
 * connection status into a cell value: a connection error while the link failed or is still
 * waiting, otherwise a boolean. BCSTATUS only opens the status dialog. BCMONITOR checks its
 * symbol, fields and values with ContributorValidator and, only when no error text comes back,
 * subscribes them through one monitor shared by every call.
 */
using System;
using Broadcast.AddIn.Business;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Contributor
{
    public static class BcLinkFunctions
    {
        /// <summary>
        /// A single static monitor, created when the class is first used, receives the
        /// subscriptions from all BCMONITOR cells in the session.
        /// </summary>
        public static BcLinkMonitor Monitor = new BcLinkMonitor();

        [ExcelFunction(Category = "Broadcast+ Contribuidores",
                       HelpTopic = "Broadcast.Link.chm!210",
                       Name = "BCSTART",
                       Description = "Broadcast Inicializador Contribuição\n" +
                                     "Permite inicializar a contribuição",
                       IsHidden = true,
                       SuppressOverwriteError = true)]
        public static object BcStart()
        {
            // Both DisconnectionError and ConnectionWait give the same Connection error. Any other
            // status gives a boolean that is true only for Connected, so a status such as
            // Disconnected shows FALSE in the cell.
            BcLinkConnectionStatus status =
                BcLink.Connect();
            return status == BcLinkConnectionStatus.DisconnectionError
                       ? BroadcastError.Connection
                       : status == BcLinkConnectionStatus.ConnectionWait
                             ? BroadcastError.Connection
                             : status == BcLinkConnectionStatus.Connected;
        }

        [ExcelFunction(Category = "Broadcast+ Contribuidores",
                       HelpTopic = "Broadcast.Link.chm!211",
                       Name = "BCSTOP",
                       Description = "Broadcast Encerra Contribuição\n" +
                                     "Permite parar a contribuição",
                       IsHidden = true,
                       SuppressOverwriteError = true)]
        public static object BcStop()
        {
            BcLinkConnectionStatus status =
                BcLink.Disconnect();
            // The boolean is inverted here, so success means the link is no longer Connected. A
            // status of Connected after the call shows FALSE, because the disconnect did not take
            // effect.
            return status == BcLinkConnectionStatus.DisconnectionError
                       ? BroadcastError.Connection
                       : status == BcLinkConnectionStatus.ConnectionWait
                             ? BroadcastError.Connection
                             : !(status == BcLinkConnectionStatus.Connected);
        }

        [ExcelFunction(Category = "Broadcast+ Contribuidores",
                       HelpTopic = "Broadcast.Link.chm!212",
                       Name = "BCSTATUS",
                       Description = "Broadcast Status de Contribuição\n" +
                                     "Exibe a Situação(Status) da Contribuição.",
                       IsHidden = true,
                       SuppressOverwriteError = true)]
        public static object BcStatus()
        {
            // The cell shows TRUE whatever happens in the dialog.
            BcLink.ShowStatusDialog();

            return true;
        }

        [ExcelFunction(Category = "Broadcast+ Contribuidores",
                       HelpTopic = "Broadcast.Link.chm!213",
                       Name = "BCMONITOR",
                       Description = "Broadcast Monitor de Contribuição\n" +
                                     "Função que permite o envio de contribuição.",
                       IsHidden = true,
                       SuppressOverwriteError = true)]
        public static object BcMonitor([ExcelArgument(Name = "Ativo", Description = "Ativo de Contribuição")]
                                       string symbol,
                                       [ExcelArgument(Name = "Campo(s)",
                                           Description = "Campo ou Lista de Campos para contribuição.\n" +
                                                         "Os campos podem ser um range de células.")]
                                       object[] fields,
                                       [ExcelArgument(Name = "Valor(es)",
                                           Description = "Valor ou Lista de valores de campos referenciados de um range de células.")]
                                       object[] values)
        {
            // The validator signals failure by returning the error text; an empty string lets
            // the subscription go ahead.
            object isError = ContributorValidator.ValidateParameters(symbol, fields, values);
            // A non-empty string from the validator is returned to the cell as is. Any other
            // result, including a non-string value that the as cast turns into null, lets
            // Subscribe run and supply the cell value.
            return !string.IsNullOrEmpty(isError as string) ? isError : Monitor.Subscribe(symbol, fields, values);
        }
    }
}

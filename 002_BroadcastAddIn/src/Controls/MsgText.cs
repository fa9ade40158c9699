namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Texts of the message box a dialog shows when saving its configuration fails.
    /// </summary>
    public static class MsgText
    {
        public const string ErrorHeading = "Erro";
        public const string InsufficientPrivileges = "Sem permissão para gravar a configuração. Verifique o acesso à pasta de configuração.";
        public const string DBInvalidOperation = "A configuração não pôde ser gravada: operação inválida.";
        public const string UnexpectedError = "Ocorreu um erro inesperado.";
        public const string ContactSupport = "Se o problema persistir, entre em contato com o suporte.";
    }
}

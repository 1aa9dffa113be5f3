using System;
using DorvaTor;

// enviar ARQUIVO URL USUARIO SENHA | baixar URL ARQUIVO USUARIO SENHA
if (args.Length != 5 || (args[0] != "enviar" && args[0] != "baixar"))
{
    Console.Error.WriteLine("Uso: enviar ARQUIVO URL USUARIO SENHA | baixar URL ARQUIVO USUARIO SENHA");
    return 2;
}

Console.WriteLine(args[0] == "enviar"
    ? FtpHandler.EnviarArquivoFTP(args[1], args[2], args[3], args[4])
    : FtpHandler.BaixarArquivoFTP(args[1], args[2], args[3], args[4]));
return 0;

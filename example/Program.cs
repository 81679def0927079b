using System;
using U8FileServerExtendProc;

// Does SQL Server's part: EXEC DealWithFiles @cmdLine, @strErr OUTPUT
class Program
{
    static void Main(string[] args)
    {
        string strErr = "";
        // Prints 1 on success, else 0, then the error text from strErr.
        Console.WriteLine(FileServerExtendProc.DealWithFiles(args[0], ref strErr));
        Console.WriteLine(strErr);
    }
}

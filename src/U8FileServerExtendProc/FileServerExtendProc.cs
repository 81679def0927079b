/*
 * Exposes a SQL Server CLR stored procedure that runs a command line as an external process and
 * reports the result. DealWithFiles hands the command line to CreateProcess, which splits it into
 * an executable path and arguments, refuses anything but FileServerProcedure.exe, waits for it and
 * returns its exit code. Exit code 1 means success; any other code makes DealWithFiles return 0
 * with FileServer.log's text in strErr. Exceptions also yield 0 with their message in strErr.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;

namespace U8FileServerExtendProc
{
    public class FileServerExtendProc
    {
        [SqlProcedure]
        public static int DealWithFiles(string cmdLine, ref string strErr)
        {
            strErr = "";
            try
            {
                if (CreateProcess(cmdLine) == 1)
                {
                    return 1;
                }
                strErr = GetErrLog();
                return 0;
            }
            catch (Exception exception)
            {
                strErr = exception.Message;
                return 0;
            }
        }

        private static int CreateProcess(string cmdLine)
        {
            string fileName = "";
            string arguments = "";
            Process process = null;
            try
            {
                process = new Process();

                // Cuts just after the first case-insensitive match of the executable name, so
                // "C:\X\FileServerProcedure.exe -a 1" gives "C:\X\FileServerProcedure.exe".
                fileName = cmdLine.Substring(0, cmdLine.ToLower().IndexOf("FileServerProcedure.exe".ToLower()) + "FileServerProcedure.exe".Length);
                // Leaves " -a 1" in the example, leading space included.
                arguments = cmdLine.Replace(fileName, "");
                // Only the segment after the last slash or backslash is compared.
                if (!fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1).Equals("FileServerProcedure.exe", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("只能启动FileServerProcedure.exe：" + fileName);
                }

                process.StartInfo.FileName = fileName;
                process.StartInfo.Arguments = arguments;
                process.Start();
                // The SQL call blocks until the child process ends.
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                throw new Exception("创建新进程时出现异常，" + ex.Message);
            }
            finally
            {
                //程序执行完毕，释放资源
                if (process != null)
                    process.Dispose();
            }
        }

        private static string GetErrLog()
        {
            try
            {
                string strErrLog = "";
                string logFile = Environment.SystemDirectory + "\\FileServer.log";
                if (!File.Exists(logFile))
                {
                    throw new Exception(@"FileServer.log文件不存在");
                }

                string strLineTxt = "";
                StreamReader objReader = new StreamReader(logFile);
                // The whole log, not just its latest entry, becomes the error text, with each line
                // ended by "\n".
                while ((strLineTxt = objReader.ReadLine()) != null)
                {
                    strErrLog += strLineTxt + "\n";
                }
                objReader.Dispose();
                return strErrLog;
            }
            catch (Exception ex)
            {
                throw new Exception(@"从日志里面获取错误信息出错，" + ex.Message + Environment.SystemDirectory + "\\FileServer.log");
            }
        }
    }
}

/*
 * Starts external programs: opening a link or file through the shell, splitting a command line
 * into program and arguments, running a prepared process to its exit code, and launching a server
 * that must signal readiness. StartServer takes its settings from GetProcessStartInfo and then
 * waits on a named pipe whose random name it passes to the child.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;

namespace CommonUtilities
{
    public class ProcessHelper
    {
        public static void ProcessStartBroswer(string url)
        {
            // Explorer is tried twice, 200 ms apart. If both attempts throw, the URL goes to
            // Process.Start itself, and an exception there reaches the caller.
            try
            {
                //使用 explorer 启动资源管理器会通过 explorer 窗口启动浏览器。
                //explorer 在 windows 10 下有个特点：会打开一个 explorer.exe 进程，该进程会存在 10多秒钟的时间并且不会在任务管理器中显示窗口，然后自动结束。
                Process.Start("Explorer", url);
            }
            catch
            {
                //启动失败
                //再尝试一次，有时候 explorer.exe 起不来
                System.Threading.Thread.Sleep(200);
                try
                {
                    Process.Start("Explorer", url);
                }
                catch
                {
                    Process.Start(url);
                }
            }
        }

        /// <summary>
        /// 解析文件名和参数
        /// </summary>
        /// <param name="commandline"></param>
        /// <param name="executable"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static bool ParseCommandLine(string commandline, out string executable, out string arguments)
        {
            // Every false return leaves both outputs null. A parse with nothing after the program
            // name leaves arguments null, not empty.
            executable = null;
            arguments = null;

            if (string.IsNullOrWhiteSpace(commandline))
            {
                return false;
            }

            commandline = commandline.Trim();
            int offset;
            int pos;
            // A quoted name ends at the next quote, so the spaces inside it are kept. Example:
            // "C:\a b\x.exe" -v gives pos 13, executable C:\a b\x.exe and arguments -v.
            if (commandline[0] == '\"')
            {
                // "abc"
                offset = 1;
                pos = commandline.IndexOf('\"', offset);
                if (pos < 0)
                {
                    return false;
                }
            }
            else
            {
                // abc
                offset = 0;
                // An unquoted name ends at the first space or tab, or runs to the end. Example:
                // notepad a.txt gives pos 7, executable notepad and arguments a.txt.
                pos = commandline.IndexOfAny(new[] { ' ', '\t' }, offset);
                if (pos < 0)
                {
                    pos = commandline.Length;
                }
            }

            executable = commandline.Substring(offset, pos - offset).Trim();
            // The character at pos is a closing quote or a separator, so it is skipped before the
            // arguments are taken.
            if ((pos + 1) < commandline.Length)
            {
                arguments = commandline.Substring(pos + 1).Trim();
            }

            return true;
        }


        /// <summary>
        /// True means only that starting did not throw. The method does not wait, and the Process
        /// is disposed at once. A null result from Process.Start is accepted by using and also
        /// counts as success.
        /// </summary>
        public static bool TryOpenWithWindows(ProcessStartInfo info)
        {
            if (info != null)
            {
                try
                {
                    using (Process.Start(info))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    TraceHelper.TraceException(ex);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// UseShellExecute lets the shell open the path with its associated program, so documents
        /// and folders work as well as executables.
        /// </summary>
        public static bool TryOpenWithWindows(string path)
        {
            if (string.IsNullOrEmpty(path) == false)
            {
                return TryOpenWithWindows(new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = path
                });
            }

            return false;
        }

        /// <summary>
        /// 用于代码控制跑某些命令并获取返回码的时候使用
        /// 注：process 对象 start info 要填写好
        /// </summary>
        /// <param name="process"></param>
        /// <returns>-1 process or process StartInfo is null 未执行命令</returns>
        public static int TryProcessStart(Process process)
        {
            // -1 marks a call that never ran. A program that itself exits with -1 returns the same
            // value.
            if (process == null || process.StartInfo == null)
            {
                return -1;
            }

            try
            {
                // Blocks until the child exits, with no timeout.
                process.Start();
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                // Diagnostics go into the exception's Data. This inner try records its own failure
                // under CollectingError, so that failure cannot replace the original exception,
                // which the bare throw below rethrows with its stack trace.
                try
                {
                    ex.Data["CurrentDirectory"] = Environment.CurrentDirectory;
                    ex.Data["ProcessWorkingDirectory"] = process.StartInfo.WorkingDirectory;
                    var file = process.StartInfo.FileName;
                    var exeExist = File.Exists(file);
                    ex.Data["ExecutableExist"] = exeExist;
                    if (!exeExist)
                    {
                        file = Path.Combine(Environment.CurrentDirectory, process.StartInfo.FileName);
                        ex.Data["ExecutableExistInCurrentDirectory"] = File.Exists(file);
                    }
                }
                catch (Exception getDataEx)
                {
                    ex.Data["CollectingError"] = getDataEx.Message;
                }
                throw;
            }
        }

        public static Process StartServer(string fileName, string url, string phyicalPath, string argsParm = "")
        {
            try
            {
                // A fresh GUID names the pipe, so each launch waits on its own pipe. The child
                // receives the name as its fourth argument.
                var key = Guid.NewGuid().ToString();
                TraceHelper.Write("Process Start filename1===>" + fileName);

                var exeName = Path.GetFileNameWithoutExtension(fileName);
                // 当前的进程 id 传给服务端的进程
                var args = $@"""{url}"" ""{phyicalPath}"" ""{Process.GetCurrentProcess().Id}"" ""{key}"" {argsParm}".Trim();

                var startInfo = GetProcessStartInfo(fileName, args);
                TraceHelper.Write($"{DateTime.Now} Process {exeName} is starting. URL: {url} PhyicalPath: {phyicalPath}");
                // The pipe exists before the child starts, so the child can connect at once. It is
                // disposed on return and only signals readiness. The caller owns the returned
                // Process.
                using (NamedPipeServerStream pipe = new NamedPipeServerStream(key))
                {
                    Process p = Process.Start(startInfo);
                    // A server that exits without connecting is not waited for.
                    var connection = pipe.WaitForConnectionAsync();
                    // Polls every 100 ms. After the child exits, one more wait of up to a second
                    // still accepts a late connection. Otherwise the exception thrown is logged by
                    // the catch below and null is returned.
                    while (!connection.Wait(100))
                    {
                        if (p.HasExited && !connection.Wait(1000))
                        {
                            throw new InvalidOperationException($"Process {exeName} exited with code {p.ExitCode} before it connected.");
                        }
                    }
                    TraceHelper.Write($"{DateTime.Now} Process {exeName} is started.");
                    return p;
                }
            }
            catch (Exception ex)
            {
                TraceHelper.TraceException(ex);
                return null;
            }
        }

        /// <summary>
        /// On Unix, the sibling .dll with the same base name runs through dotnet, with no working
        /// directory set. Elsewhere, the sibling .exe runs with its folder as the working
        /// directory. Example: app/Server.exe on Unix gives dotnet "app/Server.dll" plus the
        /// arguments.
        /// </summary>
        public static ProcessStartInfo GetProcessStartInfo(string fileName, string arguments, bool createNoWindow = false)
        {
            try
            {
                ProcessStartInfo processStartInfo;
                var exeName = Path.GetFileNameWithoutExtension(fileName);
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    processStartInfo = new ProcessStartInfo("dotnet")
                    {
                        Arguments = $@"""{Path.GetDirectoryName(fileName)}{Path.DirectorySeparatorChar}{exeName}.dll"" {arguments}"
                    };
                }
                else
                {
                    processStartInfo = new ProcessStartInfo($@"{Path.GetDirectoryName(fileName)}{Path.DirectorySeparatorChar}{exeName}.exe")
                    {
                        Arguments = arguments,
                        WorkingDirectory = Path.GetDirectoryName(fileName),
                    };
                }
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = createNoWindow;
                return processStartInfo;
            }
            catch (Exception ex)
            {
                TraceHelper.TraceException(ex);
                return null;
            }
        }
    }
}

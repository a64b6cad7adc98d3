// Stand-in for the server process that ProcessHelper.StartServer starts with
// `dotnet ServerStub.dll "url" "path" "pid" "key"`. It connects to the named pipe called key,
// which is what the caller waits for, prints what it was given, and exits.
using System;
using System.IO.Pipes;

namespace ServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", args[3]))
            {
                pipe.Connect(10000);
            }
            Console.WriteLine($"ServerStub url={args[0]} path={args[1]} pid={args[2]} key={args[3]}");
            return 0;
        }
    }
}

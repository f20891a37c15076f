// Stand-in for the teacher's classroom server and licence server: relays lines typed on stdin to all connected students and prints what they send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ClassroomServer
{
    internal static class Program
    {
        private static readonly object sync = new object();
        private static readonly List<Student> students = new List<Student>();
        private static readonly UTF8Encoding utf8 = new UTF8Encoding(false);

        private static readonly string[] commands =
        {
            "message <text>            a tutor message",
            "personaldata              ask for the student's name and position",
            "personaldata cancel       withdraw that request",
            "screen start              start viewing the tutor's screen",
            "screen stop               stop viewing it",
            "collect <path>[|<path>]   collect the student's recording to each path",
            "exercise <file>           open an exercise file",
            "instructions <file>       show an instructions file",
            "update <src> <dst>        deliver an update package",
            "name <student name>       set the student's name",
            "classroom <name>          set the classroom name",
            "lock                      lock the student's screen",
            "unlock                    unlock it",
            "license                   licence server: every lease is answered 'license refused'",
        };

        private sealed class Student
        {
            public TcpClient Client;
            public StreamWriter Writer;
            public string EndPoint;
        }

        private static int Main(string[] args)
        {
            int port = 5150;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ClassroomServer.exe [port]");
                return 2;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + ex.Message);
                return 1;
            }
            Console.WriteLine("classroom server stand-in listening on 127.0.0.1:" + port);
            Console.WriteLine("lines typed here are sent to every connected student; understood lines:");
            foreach (string c in commands)
            {
                Console.WriteLine("  " + c);
            }
            Thread acceptThread = new Thread(() => acceptLoop(listener)) { IsBackground = true };
            acceptThread.Start();
            Console.InputEncoding = utf8;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.TrimEnd('\r');
                if (line.Trim().Length > 0)
                {
                    int count = broadcast(line);
                    Console.WriteLine("sent to " + count + " student(s): " + line);
                }
            }
            listener.Stop();
            lock (sync)
            {
                foreach (Student s in students)
                {
                    s.Client.Close();
                }
            }
            return 0;
        }

        private static void acceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                NetworkStream stream = client.GetStream();
                Student student = new Student
                {
                    Client = client,
                    Writer = new StreamWriter(stream, utf8) { AutoFlush = true, NewLine = "\n" },
                    EndPoint = client.Client.RemoteEndPoint.ToString(),
                };
                lock (sync)
                {
                    students.Add(student);
                }
                Console.WriteLine("[" + student.EndPoint + "] connected");
                new Thread(() => readLoop(student, new StreamReader(stream, utf8))) { IsBackground = true }.Start();
            }
        }

        private static void readLoop(Student student, StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.TrimEnd('\r');
                    Console.WriteLine("[" + student.EndPoint + "] " + line);
                    if (line.StartsWith("lease", StringComparison.Ordinal))
                    {
                        send(student, "license refused");
                        Console.WriteLine("[" + student.EndPoint + "] answered: license refused");
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (sync)
            {
                students.Remove(student);
            }
            student.Client.Close();
            Console.WriteLine("[" + student.EndPoint + "] disconnected");
        }

        private static int broadcast(string line)
        {
            List<Student> current;
            lock (sync)
            {
                current = new List<Student>(students);
            }
            int count = 0;
            foreach (Student s in current)
            {
                if (send(s, line))
                {
                    count++;
                }
            }
            return count;
        }

        private static bool send(Student student, string line)
        {
            try
            {
                lock (student)
                {
                    student.Writer.WriteLine(line);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

// Stand-in for the push listener program that the messaging client starts and registers with.
// It takes the client's commands as UDP datagrams on its port (the "Port=N" argument, default
// 5001, on 127.0.0.1) and acknowledges each by sending "ack" over TCP to the command's ackport.
// Each line on its standard input is a notification ("[qa]...", "[netstat]...", "[stop]"), passed
// on over TCP to the port the client registered last.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Listener
{
    class Listener
    {
        static int handlerPort;

        static int Main(string[] args)
        {
            int port = 5001;
            foreach (string arg in args) {
                Match m = Regex.Match(arg, @"Port=(\d+)");
                if (m.Success) {
                    port = Int32.Parse(m.Groups[1].Value);
                }
            }
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Console.WriteLine("listening on port " + port);
            Thread input = new Thread(PassOnNotifications);
            input.IsBackground = true;
            input.Start();
            while (true) {
                IPEndPoint from = null;
                string command = Encoding.UTF8.GetString(udp.Receive(ref from));
                Console.WriteLine("command " + command);
                Match ack = Regex.Match(command, @"ackport=(\d+)");
                if (ack.Success) {
                    handlerPort = Int32.Parse(ack.Groups[1].Value);
                    Send("ack");
                }
            }
        }

        static void PassOnNotifications()
        {
            string line;
            while ((line = Console.ReadLine()) != null) {
                if (handlerPort != 0 && line.Length > 0) {
                    Send(line);
                }
            }
        }

        // sends text to the client's port and reads its answer
        static void Send(string text)
        {
            try {
                using (TcpClient client = new TcpClient("127.0.0.1", handlerPort)) {
                    NetworkStream stream = client.GetStream();
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    stream.Write(bytes, 0, bytes.Length);
                    byte[] answer = new byte[16];
                    int n = stream.Read(answer, 0, answer.Length);
                    Console.WriteLine("sent " + text + ", answer " + Encoding.UTF8.GetString(answer, 0, n));
                }
            }
            catch (SocketException e) {
                Console.WriteLine("cannot send " + text + ": " + e.Message);
            }
        }
    }
}

using System.Net.Sockets;

namespace LorroRel.Models
{
    //**********  THE CONNECTION TO THE SCAN SERVER THAT THE PAGES SHARE  *********//
    public class Connection
    {
        public static Connection Instance { get; } = new Connection();

        public TcpClient client;
    }
}

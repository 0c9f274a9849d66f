using System;
using System.Security.Cryptography;
using System.Text;

// Stand-in for the WelmeLio framework: the identity of this machine.
namespace WelmeLio.ApplicationCore.Boot.Local
{
    public class MachineID
    {
        private static readonly MachineID _local = new MachineID(Environment.MachineName);

        private MachineID(string machineName)
        {
            using (MD5 md5 = MD5.Create())
            {
                ID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(machineName))).ToString();
            }
        }

        /// <summary>
        /// This machine, identified by its name.
        /// </summary>
        public static MachineID Local
        {
            get { return _local; }
        }

        /// <summary>
        /// The same on every call on one machine; usable as a folder name.
        /// </summary>
        public string ID { get; private set; }
    }
}

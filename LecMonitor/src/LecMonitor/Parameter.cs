/*
 * Name and value pair; ToString returns only the name, so list controls display it.
 */
using System.Runtime.InteropServices;


namespace LecMonitor
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct Parameter
    {
        public string Pname;
        public string Pvalue;
        public override string ToString()
        {
            return Pname;
        }
    };

}

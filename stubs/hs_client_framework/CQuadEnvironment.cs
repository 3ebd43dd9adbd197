// Stand-in for the host client's framework: the one environment of the client, as the quads see it.
using System;
using System.Windows;
using System.Windows.Controls;

namespace hs_client_framework
{
    public class CQuadEnvironment
    {
        public delegate void DelegateOnForegroundChanged(bool _isFront);

        public static CQuadEnvironment _item = new CQuadEnvironment();

        // the main WPF canvas of the client, set by the host
        public Canvas mainCanvas;

        // _callback gets true when the host's application comes to the front and false when it
        // goes behind. The host creates its Application before it runs a quad.
        public void registerForegroundChange(DelegateOnForegroundChanged _callback)
        {
            Application.Current.Activated += delegate { _callback(true); };
            Application.Current.Deactivated += delegate { _callback(false); };
        }

        public void sendBroadcast(string _msg, string _value)
        {
            Console.WriteLine(_msg + " " + _value);
        }
    }
}

// Stand-in for the host client's framework: the plug-in contract that the host calls on a quad.
using System.Windows.Controls;

namespace hs_client_framework
{
    public interface IQuadContent
    {
        int _id { get; set; }
        string _title { get; set; }

        void init(int _id, string _titel);
        void onBroadcast(string _msg, string _value);
        void onSetConfigState(bool _state);
        void onAbortAction();
        void onHaltPlugin();
        void onDesignData(byte[] _data);
        void onProjectData(byte[] _data);
        void onUserDefData(byte[] _data);
        void run(Canvas _display);
        void show(int _pos);
        void clear();
    }
}

/*
 * The transport PosCommander uses for each request: open, send one command, read one reply, close.
 */
namespace MelsaNex.PCPOS
{
    public interface IChannel
    {
        bool Close();
        void DiscardInBuffer();
        void DiscardOutBuffer();
        string GetResponse();
        void Init(string[] para);
        bool Open();
        int SendCommand(string command);

        bool IsOpen{get; set;}
    }
}

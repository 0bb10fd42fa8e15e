using System.Runtime.InteropServices;

namespace MelsaNex.PCPOS
{
    /// <summary>
    /// COM event source interface of PosCommander, PosInfo, Response and Transaction.
    /// No class raises an event, so it declares none.
    /// </summary>
    [Guid("3C1F4E52-9B7D-4A61-8E0F-2D5B6A7C9E14")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICSharpEvents
    {
    }
}

// Stand-in for the Windows Runtime's Windows.Foundation, with the one type the BLE code uses.
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

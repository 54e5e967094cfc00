/*
 * Payload of a drop request: cell position, amount and the requesting character's id. Pack writes
 * x, y, amount, requester in that order, and the package constructor reads them back in the same
 * order, so the two must change together.
 */
namespace SolviZo.MultiChest;

// 非持有者请求持有者代为丢出箱内某格的物品
internal sealed class RequestDrop
{
    internal readonly Vector2i Pos;
    internal readonly int Amount;
    internal readonly ZDOID Requester;

    internal RequestDrop(Vector2i pos, int amount, ZDOID requester)
    {
        Pos = pos;
        Amount = amount;
        Requester = requester;
    }

    internal RequestDrop(ZPackage package)
        : this(new Vector2i(package.ReadInt(), package.ReadInt()), package.ReadInt(), package.ReadZDOID())
    {
    }

    internal ZPackage Pack()
    {
        ZPackage package = new ZPackage();
        package.Write(Pos.x);
        package.Write(Pos.y);
        package.Write(Amount);
        package.Write(Requester);
        return package;
    }
}

/*
 * Holds one item placement and its owner and converts it to and from a BSONObject with fixed keys.
 * The satellites and obstacles arrays are written only when set and read only when present, so
 * they stay null after a round trip without them.
 */
using Peldaro;
using Kernys.Bson;

public class ItemInfo
{
    public int ItemIndex;
    public int OrbitIndex;
    public GameItemTypes ItemType;
    public int PlayerId;

    public BSONArray Satellites;
    public BSONArray Obstacles;

    public ItemInfo(int itemIndex, int orbitIndex, GameItemTypes itemType, int playerId)
    {
        ItemIndex = itemIndex;
        OrbitIndex = orbitIndex;
        ItemType = itemType;
        PlayerId = playerId;
    }


    public BSONObject ToBSONObject()
    {
        var obj = new BSONObject();
        obj["itemIndex"] = ItemIndex;
        obj["orbitIndex"] = OrbitIndex;
        // The enum is stored as an int, and FromBSONObject casts it back through int.
        obj["itemType"] = (int)ItemType;
        obj["playerId"] = PlayerId;

        if(Satellites != null)
            obj["satellites"] = Satellites;

        if(Obstacles != null)
            obj["obstacles"] = Obstacles;

        return obj;
    }

    /// <summary>
    /// The four scalar keys must be present, because they are cast directly with no presence check.
    /// </summary>
    public static ItemInfo FromBSONObject(BSONObject obj)
    {
        int itemIndex = (int)obj["itemIndex"];
        int orbitIndex = (int)obj["orbitIndex"];
        var itemType = (GameItemTypes)(int)obj["itemType"];
        int playerId = (int)obj["playerId"];

        var item = new ItemInfo(itemIndex, orbitIndex, itemType, playerId);

        if (obj.ContainsKey("satellites")) item.Satellites = (BSONArray)obj["satellites"];
        if (obj.ContainsKey("obstacles")) item.Obstacles= (BSONArray)obj["obstacles"];

        return item;
    }
}
